/*
 * Gravity bomb that keeps the base behaviour, reporting class GRAVITY.
 */
using UnityEngine;

public class Weapon_Bomb : Weapon_Bomb_Base {
	
	public Weapon_Bomb () : base () {}
	
	public override WeaponClass getWeaponClass ()
	{
		return WeaponClass.GRAVITY;	
	}
}
