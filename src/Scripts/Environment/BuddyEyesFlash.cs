using UnityEngine;
using System.Collections;

public class BuddyEyesFlash : MonoBehaviour {
	public enum GunOrShield{
		NONE,
		GUN,
		SHIELD
	};
	public GunOrShield buddy;

	void Start () {
		StartCoroutine( FlashIfZero() );
	}

	IEnumerator FlashIfZero(){
		//Find the ship reference
		ShipThrust ship = GameObject.Find("Ship").GetComponent<ShipThrust>();

		//Find the animation component
		tk2dSpriteAnimator anim = GetComponent<tk2dSpriteAnimator>();
		
		while (true){
			//Flash while current power is "0"
			while ((buddy == GunOrShield.GUN && ship.gunPower <= 0.1f) ||
				(buddy == GunOrShield.SHIELD && ship.shieldPower <= 0.1f)){
				//Just close the eyes or something
				float wait_till = Time.realtimeSinceStartup + 0.125f;
				while (Time.realtimeSinceStartup < wait_till){
					yield return null;
				}
				renderer.enabled = false;

				//Wait just for a tick before turning them on again
				wait_till = Time.realtimeSinceStartup + 0.125f;
				while (Time.realtimeSinceStartup < wait_till){
					yield return null;
				}
				// Each cycle is 0.25 s and ends with the eyes visible, so leaving the loop never
				// leaves them hidden.
				renderer.enabled = true;
			}
			
			//Default is to keep them open
			renderer.enabled = true;
			yield return null;
		}		
	}
}
