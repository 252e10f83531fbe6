/*
 * Queues missile launches chosen from a menu. A variant button sets the mode, consumes that many
 * fabricated missiles and adds a PathPlotter to pathPlotters with fire set. The next FixedUpdate
 * launches missiles along each queued plotter's path, hides the plotters, clears the queue and
 * resets the cooldown. Missile callbacks create explosions, and a hit sends ApplyDamage to each
 * contact.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class Weapon_Missile_Base : MonoBehaviour, IShipWeapon {
	
	public float baseRadius = 150f;
	public float basePower = 10000f;
	public Material icon;
	public Color lineColour = Color.cyan;
	
	/// <summary>
	/// The name of the weapon. Used in the weapon menus.
	/// </summary>
	public string weaponName = "Missile";
	
	public ExplosionFactory.ExplosionType explosion = ExplosionFactory.ExplosionType.MEDIUM;
	
	/// <summary>
	/// How long in seconds one missile takes to cool down. 
	/// </summary>
	public float cooldownSeconds = 10f;
	/// <summary>
	/// How long on *this* cooldown. Starts at 999 so the weapon is instantly available.
	/// </summary>
	private float currentCooldown = 999f;
	
	
	/// <summary>
	/// Each value is also the number of missiles consumed and launched, so the casts to int are
	/// counts.
	/// </summary>
	private enum Mode : int {
		SINGLE = 1, TRI = 3, DEATH_BLOSSOM = 9
	}
	
	/// <summary>
	/// How many missiles we are firing.
	/// </summary>
	private Mode mode = Mode.SINGLE;
	
	
	/// <summary>
	/// Convert the mode enum into the text on the button.
	/// </summary>
	private string mode_string {
		get {
			switch(mode) {
			case Mode.TRI:
				return "TRIPLE\nMISSILE";
			case Mode.DEATH_BLOSSOM:
				return " MORT \nFLOWER";
			default:
				return "MISSILE";
			}
		}
	}
	
	
	/// <summary>
	/// Scales with the ship's gun power; for example, 150 × 0.5 gives 75.
	/// </summary>
	public float radius {
		get {
			return baseRadius * ship.gunPower;
		}
	}
	
	public float power { 
		get {
			return basePower;
		}
	}
		
	/// <summary>
	/// Sets fire so the next FixedUpdate launches whatever plotters are queued; with none queued it
	/// only resets the cooldown.
	/// </summary>
	public void StartFiring()
	{
		currentCooldown = 0f;
		fire = true;
	}
	
	public string GetName()
	{
		return weaponName;
	}
	
	
	public void OnWeaponChange(IShipWeapon new_weapon) {
	}
	
	public void Deactivate() {
		ship.WeaponOver();
	}
	
	


	/// <summary>
	/// The ship this weapon is mounted on.
	/// </summary>
	ShipThrust ship;
	
	private GameObject ui;
	MTSTheme theme;

	VectorLine targetReticule;
	
	
	public void WeaponPlotTactical(MTSVectorLineSpline path, float moveSpeed) {
	}
	
	public void WeaponUnplotTactical() {
		if (targetReticule != null) {
			targetReticule.ZeroPoints();
			targetReticule.Draw();
		}
	}
	
	/// <summary>
	/// Availability depends on the fabricated missile stock, not on the cooldown timer.
	/// </summary>
	public bool isCool()
	{
		if (ship.inventory.GetTotalFabricated<FabMissile>() > 0) {
		return true;
		}
		return false;
	}
	
	public float GetCooldownRemaining()
	{
		// Clamped at zero; for example, 10 − 3.5 elapsed gives 6.5 seconds.
		return Mathf.Max (0f, cooldownSeconds - currentCooldown);
	}
	
	public WeaponClass getWeaponClass()
	{
		return WeaponClass.MISSILES;
	}
	
	void Awake() {
		weaponName = "Missile";
		ship = GetComponent<ShipThrust>();

		theme = MTSTheme.getTheme();
	}

	/// <summary>
	/// Each button shows the mode's missile count over the stock. A click sets mode before
	/// SetInitialTarget because that call consumes (int)mode missiles. A button is disabled by
	/// nulling its click delegate when stock is below its count.
	/// </summary>
	public List<MTSButton> GetVariantButtons(Vector2 position, ShipThrust ship)
    {
		List<MTSButton> buttons = new List<MTSButton>();
		
		int total_missiles = ship.inventory.GetTotalFabricated<FabMissile>();
		MTSButton b = 
			MTSButton.CreateWeaponButton(Vector2.zero, "SINGLE\n\n  "+(int)Weapon_Missile_Base.Mode.SINGLE + "/" + total_missiles,
			icon,
			(clicked)=>{
				ship.CloseMenu();
				mode = Mode.SINGLE;
				SetInitialTarget(position);
				ship.ChangeWeapon(this);
			});

		if(isCool()==false)
		{
			b.text=GetName()+"\n"+GetCooldownRemaining().ToString("F2")+" s";
			b.SetColour(theme.ui_lowlight);
		}

		// No missile to fire, so grey it out.
		if (total_missiles < 1) {
			b.clickDelegate = null;
			b.SetColour (theme.ui_lowlight);
		}


		buttons.Add (b);
		
		b = 
			MTSButton.CreateWeaponButton(Vector2.zero, "TRIPLE\n\n  "+(int)Weapon_Missile_Base.Mode.TRI + "/" + total_missiles,
			icon,
			(clicked)=>{
				ship.CloseMenu();
				mode = Mode.TRI;
				SetInitialTarget(position);
				ship.ChangeWeapon(this);
			});

		// Not enough missiles to complete the macro, so grey it out.
		if (ship.inventory.GetTotalFabricated<FabMissile>() < (int)Mode.TRI) {
			b.clickDelegate = null;
			b.SetColour (theme.ui_lowlight);
		}

		buttons.Add (b);
		
		b = 
			MTSButton.CreateWeaponButton(Vector2.zero, ""+" MORT\nFLOWER\n\n  "+(int)Weapon_Missile_Base.Mode.DEATH_BLOSSOM + "/" + total_missiles,
			icon,
			(clicked)=>{
				ship.CloseMenu();
				mode = Mode.DEATH_BLOSSOM;
				SetInitialTarget(position);
				ship.ChangeWeapon(this);
			});

		// Not enough missiles to complete the macro, so grey it out.
		if (ship.inventory.GetTotalFabricated<FabMissile>() < (int)Mode.DEATH_BLOSSOM) {
			b.clickDelegate = null;
			b.SetColour (theme.ui_lowlight);
		}

		buttons.Add (b);
		
		return buttons;
	}
	
	void CreateMissile(PathPlotter pd, Vector3 position, Quaternion rotation) {
		// Samples the plotter's line in steps of 1/10 and registers both callbacks for the new
		// missile.
		MissileFactory.GetMissile(
					position,
					rotation,
					pd.line.GetPathSegments(1m/10m),
					MissileStoppedMoving,
					MissileHitThings
			);
		MTSSoundManager.instance.MissileLaunch();
		ShipThrust.achievements.missiles_fired++;
	}

	
	void FixedUpdate () {
		if (fire) {
			// Each plotter fires with the mode stored when it was queued, not the current mode.
			foreach (KeyValuePair<PathPlotter, Mode> pair in pathPlotters) {
				PathPlotter pd = pair.Key;
				
				switch(pair.Value) {
				case Mode.SINGLE:
					CreateMissile(pd, transform.position, transform.rotation);
					break;
				case Mode.TRI:
					for (int i = 0; i < (int)pair.Value; i++) {
						// Each of the three missiles is jittered by 0 to 0.1 in x and y so they do
						// not spawn at one point.
						CreateMissile(pd, transform.position + new Vector3(Random.Range(0, 0.1f), Random.Range(0, 0.1f), 0), transform.rotation);
					}
					break;
				case Mode.DEATH_BLOSSOM:
					float base_angle = 0;
					
					for (int i = 0; i < (int)pair.Value; i++) {
						// Places nine missiles on a 0.15-radius ring, 40° apart; i=1 sits at about
						// (0.096, 0.115).
						Vector3 offset = new Vector3(Mathf.Sin(base_angle * Mathf.Deg2Rad) * 0.15f, Mathf.Cos(base_angle * Mathf.Deg2Rad) * 0.15f, 0);
						this.CreateMissile(pd, transform.position + offset, transform.rotation);
						base_angle += 360f / (int) pair.Value;
					}
					break;	
				}
				
				ship.SayGunBuddy("Missiles away!");

				// Hide the position for next time.
				pd.Hide();
			}
			
			// Cleared after the loop, since removing entries during the foreach would throw.
			pathPlotters.Clear();
			fire = false;
			currentCooldown = 0;
			
		} else {
			// Not firing, so update countdown...
			currentCooldown += Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Maps each queued plotter to its mode; DoCustomUI adds to it and FixedUpdate empties it.
	/// </summary>
	private Dictionary<PathPlotter, Mode> pathPlotters = new Dictionary<PathPlotter, Mode>();
	
	
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n) {
		// Gives the signed angle in degrees, −180 to 180, from v1 to v2 about n; for example, x to
		// y about z gives atan2(1, 0), which is 90.
		return Mathf.Atan2(Vector3.Dot(n, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}
	
	
	// Callback to deal with a missile hitting another thing.
	public void MissileHitThings(GameObject missile, Collision2D collision) {
		foreach(var contact in collision.contacts) {
			// Damage goes to every contact, and the receiver is optional. The missile is not
			// deactivated here.
			contact.collider.SendMessage("ApplyDamage", 10.0f, SendMessageOptions.DontRequireReceiver);
		}

		ExplosionFactory.GetExplosion (explosion, missile.transform.position, missile.transform.rotation);
	}
	
	public void MissileStoppedMoving(GameObject missile) {
		ExplosionFactory.GetExplosion (explosion, missile.transform.position, missile.transform.rotation);
		// The stopped missile is deactivated rather than destroyed.
		missile.SetActive(false);
	}

	void DoCustomUI() {
		Debug.Log ("+++++++++++++++++ DoCustomUI");

		// Starts the plotter at the ship and labels it with the current mode's button text.
		PathPlotter pd = new PathPlotter(ship.transform.position, 30, 999, null, null, null, mode_string, theme.patherLineWeaponMaterial, MTSButton.Style.DIAMOND);
		pathPlotters.Add(pd, mode);
		fire = true;

		// Display the circle at the end position.
		pd.SetEndPosition(Camera.main.WorldToScreenPoint(explodePos));


	}
	
	public void SetInitialTarget(Vector2 initial_target) {
		// Nothing is queued unless Consume returns true for the full count.
		if (ship.inventory.Consume<FabMissile> ((int)mode)) {
			explodePos = initial_target;
			DoCustomUI();
		}
	}

	private bool fire = false;

	/// <summary>
	/// Assigned from the menu's Vector2 target, so z is 0, then converted to a screen point for the
	/// plotter's end marker.
	/// </summary>
	public Vector3 explodePos;
}
