/*
 * Caches the ShipThrust component in Awake so that Clicked can log and then ask the ship to end
 * the turn.
 */
using UnityEngine;

public class EndTurnClicked : MonoBehaviour {
	public GameObject ship;
	ShipThrust shipScript;

	void Awake() 
	{
		shipScript = ship.GetComponent<ShipThrust>();
	}

	void Clicked(){
		Debug.Log ("End Turn clicked on!");
		shipScript.EndTurn ();
	}
}
