/*
 * Weapon contract covering naming, firing, cooldown queries, plotting along a spline at a move
 * speed, per-ship variant buttons and weapon class.
 */
using UnityEngine;
using System.Collections.Generic;

public interface IShipWeapon
{
	string	GetName				();
	void 	StartFiring			();
    void    OnWeaponChange      (IShipWeapon new_weapon);
    void    SetInitialTarget    (Vector2 initial_target);
    bool    isCool              ();
    float   GetCooldownRemaining();
    void    WeaponPlotTactical  (MTSVectorLineSpline path, float moveSpeed);
    List<MTSButton>   GetVariantButtons   (Vector2 position, ShipThrust ship);
    WeaponClass getWeaponClass  ();
}
