using UnityEngine;

/// <summary>
/// IShipWeapon
///
/// Launch a short medium speed burst of weak missiles.
///
/// Inherits all functionality from Weapon_NormalShot_Base.
/// </summary>
public class Weapon_NormalShot : Weapon_NormalShot_Base {
}
