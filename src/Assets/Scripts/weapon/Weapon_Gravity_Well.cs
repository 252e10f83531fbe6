/*
 * Gravity weapon reusing the bomb's placement and resizing, but with power negated in
 * SetBombValues, so the well gets the opposite sign.
 */
using UnityEngine;

public class Weapon_Gravity_Well : Weapon_Bomb_Base {
	
	public Weapon_Gravity_Well () : base () {
		weaponName = "Grav Well";
	}
	
	protected override void SetBombValues (GravityWell gw, float radius, float power) {
		gw.radius = radius;
		gw.power = -power;
	}
	
	public override WeaponClass getWeaponClass ()
	{
		return WeaponClass.GRAVITY;	
	}
}
