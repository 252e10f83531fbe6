/*
 * BULLETS shares 0 with UNSET, so BEAMS, GRAVITY and MISSILES are 1, 2 and 3.
 */
using UnityEngine;

public enum WeaponClass
{
    UNSET = 0,
    BULLETS = 0,
    BEAMS,
    GRAVITY,
    MISSILES
}
