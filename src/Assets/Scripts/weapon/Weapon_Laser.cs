/*
 * Beam weapon that spawns a laser prefab as a child at the forward gun on StartFiring and drains
 * gun power at 0.5 per second while active. Update ends the beam and calls ChangeWeapon(null)
 * after maxSecondsActive or when the gun power setter throws its capped exception. The cooldown
 * counts up from zero at each firing, and the variant button shows the remaining seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class Weapon_Laser : MonoBehaviour, IShipWeapon {
	
	bool isActive = false;
	public Material icon;
	protected string weaponName = "Laser";
	public float maxSecondsActive = 5.0f;
	public float damagePerSecond = 10.0f;
	public float cooldownSeconds = 10.0f;
	
	/// <summary>
	/// Starts high so the weapon is cool before its first use.
	/// </summary>
	float currentCooldown = 999.0f;
	float secondsActive = 0.0f;
	
	GameObject laser;
	GameObject laserPrefab;
	
	VectorLine lineToMoveTo;
	
	ShipThrust ship;
	Transform anchorForwardGun;
	
	void Awake () {
		ship = GetComponent<ShipThrust>();
	}
	
	void Start () {
		laserPrefab = Resources.Load("Laser") as GameObject;
		anchorForwardGun = transform.FindChild ("ForwardGun");
		
	}
	
	void Update () {
		// The cooldown advances every frame, whether the beam is on or not.
		currentCooldown += Time.deltaTime;
		if (isActive) {
			secondsActive += Time.deltaTime;
			if (secondsActive > maxSecondsActive) {
				isActive = false;
				if (laser) Destroy (laser);
				ship.ChangeWeapon(null);
			}
			else {
				try {
					ship.gunPower -= 0.5f * Time.deltaTime;
				}
				catch (ShipThrust.GunPowerCappedException) {
					isActive = false;
					if (laser) Destroy (laser);
					ship.ChangeWeapon(null);
				}
			}
		}
	}
	
	public string GetName () {
		return weaponName;
	}
	
	public void SetInitialTarget (Vector2 initial_target) {
		Debug.Log ("SetInitialTarget");
	}
	
	public void StartFiring () {
		secondsActive = 0f;
		currentCooldown = 0f;
		laser = Instantiate (laserPrefab, anchorForwardGun.position, this.transform.rotation) as GameObject;
		// Parented to the ship so the beam follows it.
		laser.transform.parent = transform;
		LaserDamage d = laser.GetComponent <LaserDamage> ();
		// Damage is fixed at firing time from current gun power; for example, 10 × 0.6 gives 6 per
		// second.
		d.damagePerSecond = damagePerSecond * ship.gunPower;
		ship.SayGunBuddy("Laser: Online! Keep focussed for stacking damage!");
		isActive = true;
	}
	
	public void OnWeaponChange (IShipWeapon new_weapon) {
		// Only a switch to null or a normal-shot weapon ends the beam; other switches leave it
		// running.
		if (new_weapon == null || new_weapon is Weapon_NormalShot_Base) {
			isActive = false;
			if (laser) Destroy (laser);
		}
	}
	
	public void WeaponPlotTactical (MTSVectorLineSpline path, float moveSpeed) {
	}
	
	public bool isCool ()
	{
		return GetCooldownRemaining() == 0.0f;
	}

	public float GetCooldownRemaining ()
	{
		// For example, cooldown 10 with 3.5 seconds elapsed gives 6.5; isCool holds once this
		// reaches 0.
		return Mathf.Max (0, cooldownSeconds - currentCooldown);
	}
	
	public WeaponClass getWeaponClass () {
		return WeaponClass.BEAMS;
	}
	
	public List <MTSButton> GetVariantButtons (Vector2 position, ShipThrust ship) {
		List <MTSButton> btns = new List <MTSButton> ();
		
		MTSButton btn = MTSButton.CreateWeaponButton (Vector2.zero, GetName (), icon, 
			delegate (MTSButton btn2) {
				ship.CloseMenu ();
				SetInitialTarget (position);
				ship.ChangeWeapon (this);
		});
		
		// Unlike the bomb, the click delegate is kept here; only the text and colour change.
		if (!isCool ()) {
			btn.text = GetName () + "\n" + GetCooldownRemaining ().ToString ("F2") + " s";
			btn.SetColour (MTSTheme.getTheme().ui_lowlight);
		}
		
		btns.Add (btn);
		
		return btns;
	}
}
