/*
 * Missile weapon taking all its behaviour from Weapon_Missile_Base.
 */
using UnityEngine;

public class Weapon_Missile : Weapon_Missile_Base {
	
	public Weapon_Missile ()
	{
	}
}
