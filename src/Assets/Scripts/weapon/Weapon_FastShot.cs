/*
 * Timed rapid-fire variant of the normal shot: getSPB divides seconds per bullet by speedUp. It
 * calls ChangeWeapon(null) after secondsActiveMax or when gun power can't pay a shot.
 */
using UnityEngine;

public class Weapon_FastShot : Weapon_NormalShot_Base {
	
	public float secondsActiveMax = 10.0f;
	public float speedUp = 2.0f;
	protected float secondsActive = 0.0f;
	
	public Weapon_FastShot () : base () {}
	
	protected override float getSPB () {
		return secondsPerBullet / speedUp;
	}
	
	public override void FixedUpdate () {
		base.FixedUpdate ();
		if (!isActive) return;
		secondsActive += Time.deltaTime;
		if (secondsActive >= secondsActiveMax || ship.gunPower < shot_power_cost) {
			isActive = false;
			secondsActive = 0.0f;
			ship.ChangeWeapon (null);
		}
	}
}
