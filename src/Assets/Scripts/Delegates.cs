/*
 * Delegate types for weapon timeouts and nanodust level observers.
 */
using UnityEngine;

public delegate void WeaponTimedOut();
public delegate void NanodustObserver(float nanodust_level);
