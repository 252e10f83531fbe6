/*
 * Four UI interaction states; Nothing is the default zero.
 */
using UnityEngine;

public enum UIState
{
    Nothing,
    EndPointMove,
    MidPointMove,
    Menu
}
