/*
 * Ship weapon that spends one gravity lens and half the ship's shield power to drop a GravityWell
 * at explodePos. It then leaves a draggable, resizable button over the well: dragging moves the
 * well, and resizing trades shield power against radius. SetInitialTarget, called from the variant
 * button, sets the drop point before StartFiring. WeaponUnplotTactical destroys the buttons.
 * Subclasses change SetBombValues and getWeaponClass.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class Weapon_Bomb_Base : MonoBehaviour, IShipWeapon
{
	public string weaponName = "Grav Bomb";
	
	public Material icon;
	
	//GUI Variables
	GameObject ui;
	
	ShipThrust ship;
	VectorLine targetReticule;
	public Material lineMaterial;
	
	List<MTSButton> dragTargets = new List<MTSButton>();

	public float baseRadius = 0.8f;
	public float basePower = 100f;
	
	private GameObject prefabGravityWell;
	
	public Vector3 explodePos = Vector3.zero;

	public Weapon_Bomb_Base () : base () {
	}
	
	public void SetInitialTarget (Vector2 initial_target) {
		explodePos = initial_target;
	}
	
	public string GetName () {
		return weaponName;
	}
	
	public void StartFiring () {		
		ship.inventory.Consume <FabGravityLens> (1);
		
		float radius = baseRadius;
		// For example, shield 2 gives consumption 1 and radius 0.8 × 1 = 0.8.
		float power_consumption = ship.shieldPower / 2f;
		
		try {
			ship.shieldPower -= power_consumption;
		}
		catch (ShipThrust.ShieldPowerCappedException spc) {
			// When the shield setter throws its capped exception, its revert call is made, and
			// radius is still computed from power_consumption.
			spc.revertToPreCappedValue ();
		}
		radius = baseRadius * power_consumption;
		
		// Wells are always placed at z = -1.
		GameObject bombGO = Instantiate(prefabGravityWell, new Vector3(explodePos.x, explodePos.y, -1.0f), transform.rotation) as GameObject;
		GravityWell bomb = bombGO.GetComponent <GravityWell> ();
		
		SetBombValues (bomb, radius, basePower);
		
		ShipThrust.achievements.gravity_fired = ShipThrust.achievements.gravity_fired + 1;
		
		// The first delegate handles drags; the second handles resizes and returns whether the new
		// size is accepted.
		MTSButton sizer = MTSButton.CreateWeaponDragTargetButtonWithSizer (ship.cam.WorldToScreenPoint (explodePos), radius, 
		 delegate (MTSButton button, Vector2 delta) {
			button.SetDeltaPosition (delta);
			// Keeps the well under the button at z = -1.
			bomb.transform.position = new Vector3 (button.transform.position.x, button.transform.position.y, -1.0f);
			ship.WeaponRequestsUpdateTacLines ();
		}, 
		 delegate (MTSButton button, float size) {
			// With baseRadius 0.8, only sizes from 0.2 to 0.8 pass the range check below.
			float change = size / baseRadius;

			//if outside 25% ~ 100%, no.
			if (size > baseRadius || size < baseRadius * 0.25f) return false;

			//if we don't have enough, no.
			//if we do have enough, set and return true.
			
			if (ship.shieldPower + power_consumption - change < 0) {
				return false;
			}
			else {
				// power_consumption is captured by both delegates, so each resize charges only the
				// difference from the previous one. For example, previous 1 and change 0.5 gives
				// shield back 0.5.
				ship.shieldPower -= (change - power_consumption);
				power_consumption = change;
				SetBombValues (bomb, size, basePower);
				ship.WeaponRequestsUpdateTacLines ();
				return true;
			}
		});
		dragTargets.Add (sizer);
		
		// One-shot: the ship is told the weapon is over right after placing.
		ship.WeaponOver();
	}
	
	public void OnWeaponChange (IShipWeapon new_weapon) {
		
	}
	
	public void Deactivate() {
		ship.WeaponOver();
	}
	
	public void WeaponPlotTactical (MTSVectorLineSpline path, float moveSpeed) {

	}
	
	public void WeaponUnplotTactical () {
		if (targetReticule != null) {
			targetReticule.ZeroPoints();
			targetReticule.Draw();
		}
		
		if (dragTargets != null) {
			foreach (MTSButton mbtn in dragTargets) {
				mbtn.DestroyButton (true);
			}
			dragTargets.Clear ();
		}
	}
	
	public bool isCool () {
		return true;
	}

	public float GetCooldownRemaining () {
		return 0.0f;
	}
	
	public virtual WeaponClass getWeaponClass() {
		return WeaponClass.UNSET;
	}
	
	public List <MTSButton> GetVariantButtons (Vector2 position, ShipThrust ship) {
		List <MTSButton> btns = new List <MTSButton> ();
		
		int num_available = ship.inventory.GetTotalFabricated <FabGravityLens> ();
		// Shown as usable/total, where usable is the lens count capped by shield/0.25. For
		// example, 3 lenses and shield 0.5 shows "2/3".
		string num_available_display = string.Empty + Mathf.RoundToInt (Mathf.Min (num_available, ship.shieldPower / 0.25f)) + "/" + num_available;
		
		MTSButton btn = MTSButton.CreateWeaponButton (Vector2.zero, GetName ().Replace (" ", "\n  ") + "\n\n  " + num_available_display + string.Empty, icon, 
			delegate (MTSButton btn2) {
				ship.CloseMenu ();
				SetInitialTarget (position);
				ship.ChangeWeapon (this);
			});
		
		// With no lens or under 0.25 shield, the button is greyed out and its click delegate
		// removed.
		if (num_available < 1 || ship.shieldPower < 0.25f) {
			btn.clickDelegate = null;
			btn.SetColour (MTSTheme.getTheme ().ui_lowlight);
		}
				
		btns.Add (btn);
		
		return btns;
	}
	
	void Awake () {
		ship = GetComponent<ShipThrust>();
		// Loaded from Resources by the name "GravityWell".
		prefabGravityWell = Resources.Load ("GravityWell") as GameObject;
	}
	
	/// <summary>
	/// The bomb stores positive power; Weapon_Gravity_Well negates it.
	/// </summary>
	protected virtual void SetBombValues (GravityWell gw, float radius, float power) {
		gw.power = power;
		gw.radius = radius;
	}
	
	private void DoCustomUI () {
		
	}
}
