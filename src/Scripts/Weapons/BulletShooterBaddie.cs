/*
 * Enemy gun that waits until its renderer is visible, then cycles through the pattern delays
 * forever. After each delay it fires from the ForwardGun child, either aimed at the ship or along
 * the gun's own facing. When cone_of_fire is on, a shot is skipped while the ship lies outside the
 * cone.
 */
using UnityEngine;
using System.Collections;

public class BulletShooterBaddie : MonoBehaviour {

	public BaddieBulletFactory.BulletType bullet_type = BaddieBulletFactory.BulletType.NORMAL;
	public ExplosionFactory.ExplosionType explosion_size = ExplosionFactory.ExplosionType.SMALL;
	Transform anchorForwardGun;
	Transform ship_t;
	Transform t;

	public float[] pattern;
	public float bulletsDelaySecond = 0.1f;
	public float bulletPixelsPerSecond = 1f;

	public bool aim_at_ship = true;
	public bool cone_of_fire = true;
	public float cone_angle = 45;

	// Use this for initialization
	void Start () {
		t = transform;
		ship_t = GameObject.Find ("Ship").transform;
		anchorForwardGun = transform.FindChild ("ForwardGun");
		if (anchorForwardGun == null) {
			Debug.LogError("No ForwardGun defined for shooting from!");
		}
		// An empty pattern becomes a single repeating delay of bulletsDelaySecond.
		if (pattern.Length == 0) {
			pattern = new float[]{bulletsDelaySecond};
		}
		StartCoroutine (FiringPattern ());
	}
	
	private IEnumerator FiringPattern() {
		while (!renderer.isVisible) {
			yield return null;
		}
		while (true) {
			for(int i=0; i<pattern.Length; ++i) {
				yield return new WaitForSeconds (pattern[i]);
				
				if (cone_of_fire){
					// Vector2.Angle is unsigned, so cone_angle is a half-width: 45 allows ship
					// directions within 45 degrees either side, a 90-degree cone.
					float angle = Vector2.Angle(anchorForwardGun.up, ship_t.position - anchorForwardGun.position);
					if (angle > cone_angle){
						// A skipped shot still uses up its delay; the cycle continues with the
						// next pattern entry.
						continue;
					}
				}

				if (aim_at_ship){
					// Turns the bullet so its local up points from the gun to the ship.
					Quaternion bullet_rotation = Quaternion.FromToRotation(Vector3.up, ship_t.position - anchorForwardGun.position);
					BaddieBulletFactory.GetBullet (bulletPixelsPerSecond, anchorForwardGun.position, bullet_rotation, bullet_type, explosion_size);
				} else {
					BaddieBulletFactory.GetBullet (bulletPixelsPerSecond, anchorForwardGun.position, anchorForwardGun.rotation, bullet_type, explosion_size);
				}
			}
		}
	}
}
