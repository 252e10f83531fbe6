/*
 * Timed normal-shot variant that fires two bullets per shot, rotated by +angle and -angle from the
 * forward gun, at double the power cost. FixedUpdate counts secondsActive and calls
 * ChangeWeapon(null) when time runs out or gun power falls below one shot's cost.
 */
using UnityEngine;

public class Weapon_DualShot : Weapon_NormalShot_Base {
	
	public float secondsActiveMax = 10.0f;
	public float angle = 45f;
	protected float secondsActive = 0.0f;
	
	public override void Start () {
		base.Start ();
		// Doubles whatever cost base.Start leaves, once per Start.
		shot_power_cost *= 2.0f;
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
	
	/// <summary>
	/// Writes two segments (four points) into shotLines from position, each length long at ±angle,
	/// so the caller must reserve four slots; line_index_pos advances by 4.
	/// </summary>
	protected override void AddLines (Vector2 position, float length, ref int line_index_pos) {	
		Vector2 rightDetour = Quaternion.Euler (0f, 0f, angle) * new Vector2 (length, 0f);
		Vector2 leftDetour = Quaternion.Euler (0f, 0f, -angle) * new Vector2 (length, 0f);
		Vector2 midToRight = (Vector2) Camera.main.WorldToScreenPoint (position + rightDetour);
		Vector2 midToLeft = (Vector2) Camera.main.WorldToScreenPoint (position + leftDetour);
				
		position = (Vector2) Camera.main.WorldToScreenPoint (position);
		
		shotLines.points2 [line_index_pos++] = position;
		shotLines.points2 [line_index_pos++] = midToRight;
		shotLines.points2 [line_index_pos++] = position;
		shotLines.points2 [line_index_pos++] = midToLeft;			
	}
	
	protected override void Fire () {
		// The cost is paid before the strength check, so strong bullets need at least 0.5 power
		// remaining after paying.
		ship.gunPower -= shot_power_cost;
		Quaternion rightRotation = anchorForwardGun.rotation;
		// Adding to eulerAngles turns the copy about z only.
		rightRotation.eulerAngles += new Vector3 (0, 0, angle);
		Quaternion leftRotation = anchorForwardGun.rotation;
		leftRotation.eulerAngles += new Vector3 (0, 0, -angle);
		if (ship.gunPower >= 0.5f) {
			BulletFactory.GetBulletStrong (anchorForwardGun.position, rightRotation);
			BulletFactory.GetBulletStrong (anchorForwardGun.position, leftRotation);
		} else {
			BulletFactory.GetBulletWeak (anchorForwardGun.position, rightRotation);
			BulletFactory.GetBulletWeak (anchorForwardGun.position, leftRotation);
		}
	}
}
