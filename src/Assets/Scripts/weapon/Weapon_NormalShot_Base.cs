using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
 
/// <summary>
/// Weapon_NormalShot_Base
/// 
/// Base class for shooting bullets. See below for more comments
/// </summary>
public class Weapon_NormalShot_Base : MonoBehaviour, IShipWeapon {

	/// <summary>
	/// How much power each bullet costs. Default is 0.05f
	/// </summary>
	protected float shot_power_cost = 0.05f; 
	/// <summary>
	/// Time in seconds that pass between shooting a bullet.
	/// </summary>
	public float secondsPerBullet = 0.5f;
		
	/// <summary>
	/// The seconds cooldown the weapon has when not in use. Starting value is the amount of cooldown available when the weapon becomes active.
	/// This cooldown is independent on the secondsPerBullet until the weapon stops firing.
	/// </summary>
	public float cooldownSeconds = 10f;
	/// <summary>
	/// Variable for holding the current cooldown time.
	/// </summary>
	protected float currentCooldown = 999f;
		
	/// <summary>
	/// The weapon name for use in the buttons.
	/// </summary>
	public string weaponName = "Base Shot";
	
	protected float bulletTimeSinceLast = 0f;
	protected bool isActive = false;
	
	/// <summary>
	/// The line that shows the weapon will be fired.
	/// </summary>
	protected VectorLine shotLines;
	
	protected ShipThrust ship;
	protected float anchorRotationOffset = 270;

    /// <summary>
    /// The icon used in the weapon menu for this weapon
    /// </summary>
	public Material icon;
	/// <summary>
	/// The anchor transform for the forward gun.
	/// </summary>
	protected Transform anchorForwardGun;
	private Transform t;
	private MTSTheme theme;
	
	void Awake() {
		ship = GetComponent<ShipThrust>();
		theme = MTSTheme.getTheme();
		t = transform;
	}
	
	public virtual void Start()
	{
		anchorForwardGun = t.FindChild("ForwardGun");
	}
	
	protected virtual float getSPB()
	{
		return secondsPerBullet;
	}

	public virtual void FixedUpdate()
	{
		if (isActive == false)
		{
			// Cooldown counts only while inactive. It starts at 999 so the weapon is ready at
			// once.
			currentCooldown += Time.deltaTime;
		}
		else
		{
			bulletTimeSinceLast += Time.deltaTime;
			if (bulletTimeSinceLast >= getSPB())
			{
				// Resetting to zero rather than subtracting drops the excess, so shots come at the
				// first fixed step at or past getSPB.
				bulletTimeSinceLast = 0;
				try 
				{
					Fire();
				}
				catch (ShipThrust.GunPowerCappedException e)
				{
					e.revertToPreCappedValue();
				}
			}
		}
	}
	
	
	public string GetName()
	{
		return weaponName;
	}
	
	public void SetInitialTarget(Vector2 initial_target) {
		Debug.Log ("SetInitialTarget");
	}
	
	public void StartFiring()
	{
		currentCooldown = 0;		// Begin counting cooldown from when fire begins.
		bulletTimeSinceLast = 0;
		isActive = true;
	}
	
	
	public void OnWeaponChange(IShipWeapon new_weapon)
	{
		// Stops only when switching to another bullet or laser weapon, or to none. Other weapons
		// leave this one firing.
		if (new_weapon == null || new_weapon is Weapon_NormalShot_Base || new_weapon is Weapon_Laser) {
			WeaponUnplotTactical();
			isActive = false;
			// Changing after this weapon is fired from list. This deactivates until we pick this back up.
		}
	}
	
	public void WeaponUnplotTactical() {
		if (shotLines != null) {
			shotLines.active = false;
			shotLines.ZeroPoints();
			shotLines.Draw();
		}
	}
	
	/// <summary>
	/// Line method for showing where the ship will be firing.
	/// </summary>
	/// <param name='path'>
	/// Path for ship to take.
	/// </param>
	/// <param name='movePixelsPerSecond'>
	/// The pixel speed of the ship.
	/// </param>
	public void WeaponPlotTactical(MTSVectorLineSpline path, float movePixelsPerSecond) {

		if (!RepairLogic.subsystemStatus.auto_shot) {
			WeaponUnplotTactical();
			return;
		}
		if (isActive == false)
		{
			WeaponUnplotTactical();
			
			return;
		}
		
		// How many of these lines to use, just allow a lot for now.
		// Assuming 'normal' shooting rate, so 1 bullet per every 0.5 seconds. The path is traversed every 1/50th of a second.
		// So we need 50 * 2 lines to show every 100 ticks - a long way ahead.

		if (shotLines == null) {
			// 400 points hold 200 discrete segments, because AddLines writes two points per shot.
			Vector2[] points = new Vector2[400];
			shotLines = new VectorLine("NormalShotTactical", points, theme.tacticalLineMaterial, theme.tacticalLineThickness, LineType.Discrete, Joins.Weld);
			shotLines.SetColor(theme.ui_normal);
		}
		shotLines.active = true;
		
		// Spacing between predicted shots. For example, 200 px/s * 0.5 s = 100 px.
		float pixelStep = movePixelsPerSecond * getSPB();
		float pathLength = path.GetLength();
		
		int line_index = 0;

		// The first predicted shot is placed where the ship will be when the next bullet is due.
		// For example, (0.5 - 0.2) s * 200 px/s = 60 px along. This is clamped to 0 when getSPB
		// drops below the elapsed time.
		float along = (getSPB() - bulletTimeSinceLast) * movePixelsPerSecond;
		if (along < 0) {
			along = 0;
		}
		
		float bullet_speed = BulletFactory.speed;
		
		while (along <= pathLength) {
			// Remaining path time times bullet speed. With a 1000 px path, along = 60 and 200
			// px/s, that is 4.7 s times BulletFactory.speed.
			float length = (pathLength - along) * (1 / movePixelsPerSecond) * bullet_speed;
			
			AddLines(path.GetNumPixelsThroughPath(along) + (Vector2) (anchorForwardGun.position-t.position), length, ref line_index);
			along += pixelStep;
		}
		// Clears points left over from a longer plot on an earlier call.
		shotLines.ZeroPoints(line_index);
		shotLines.SetTextureScale(2.0f);
		shotLines.Draw();	
	}
	
	
	
	protected virtual void AddLines(Vector2 position, float length, ref int line_index_pos) {
		// Uses current power for every predicted shot; power is not reduced per shot along the
		// path.
		if (ship.gunPower >= shot_power_cost) {
			
			Vector2 start_point = Camera.main.WorldToScreenPoint(position);
			Vector2 end_point = new Vector2(length, 0);
			end_point = Quaternion.AngleAxis(anchorRotationOffset - anchorForwardGun.eulerAngles.z, new Vector3(0, 0, 1)) * end_point;
			end_point = Camera.main.WorldToScreenPoint(position + end_point);
			
			shotLines.points2[line_index_pos++] = start_point;
			shotLines.points2[line_index_pos++] = end_point;
		}
	}
	
	
	
	protected virtual void Fire()
	{
		if (!RepairLogic.subsystemStatus.auto_shot) {
			return;
		}
		
		// Power is deducted before the strength check, so a shot needs 0.5 remaining after paying
		// its cost to be strong.
		ship.gunPower -= shot_power_cost;
		
		Quaternion quat = anchorForwardGun.rotation;
		Vector3 vec = quat.eulerAngles;
		// With the default offset of 270 this adds nothing. Subclasses that change the offset turn
		// the bullet to match the plotted line.
		vec.z += 270-anchorRotationOffset;//adjusting for rotation offset
		quat.eulerAngles = vec;		
		
		if (ship.gunPower >= 0.5f) {
			BulletFactory.GetBulletStrong(anchorForwardGun.position, quat);
		} else {
			BulletFactory.GetBulletWeak(anchorForwardGun.position, quat);
		}
	}
	
	public bool isCool()
	{
		// An exact compare works because GetCooldownRemaining clamps at 0.
		if ( GetCooldownRemaining() == 0)
		{
			return true;
		}
		return false;
	}
	
	public float GetCooldownRemaining()
	{
		return Mathf.Max (0f, cooldownSeconds - currentCooldown);
	}

	public WeaponClass getWeaponClass()
	{
		return WeaponClass.UNSET;
	}

    /// <summary>
    /// Return the menu buttons for this weapon, inserting any variants on the weapon that
    /// are supported. We return a list to support possibly giving different button styles
    /// for each.
    /// </summary>
    /// <param name="position">
    /// The centre of the button cluster.
    /// </param>
    /// <param name="ship">
    /// The ship.
    /// </param>
	public List<MTSButton> GetVariantButtons(Vector2 position, ShipThrust ship)
    {
		List<MTSButton> buttons = new List<MTSButton>();

		MTSButton b = MTSButton.CreateWeaponButton(Vector2.zero, GetName(),
			icon,
			(clicked)=>{
				ship.CloseMenu();
				SetInitialTarget(position);
				ship.ChangeWeapon(this);
			});
		// This greys the button but leaves it clickable.
		if(isCool()==false)
		{
			b.text=GetName()+"\n"+GetCooldownRemaining().ToString("F2")+" s";
			b.SetColour(theme.ui_lowlight);
		}

		buttons.Add (b);
		return buttons;
    }
}
