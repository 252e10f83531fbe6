/*
 * Six ship states; Setup, the first member, is the default zero.
 */
using UnityEngine;

public enum ShipState
{
    Setup, 
    Repair,
    Moving,
    Paused,
    Dying,
    Dead
}
