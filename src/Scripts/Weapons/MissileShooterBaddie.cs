using UnityEngine;
using System.Collections;

// A missile turret: once on screen it fires a homing missile from its
// ForwardGun after each delay of its pattern.
public class MissileShooterBaddie : MonoBehaviour {

	public ExplosionFactory.ExplosionType explosion_size = ExplosionFactory.ExplosionType.MEDIUM;
	Transform anchorForwardGun;

	public float[] pattern;
	public float missilesDelaySecond = 3f;

	void Start () {
		anchorForwardGun = transform.FindChild ("ForwardGun");
		if (anchorForwardGun == null) {
			Debug.LogError("No ForwardGun defined for shooting from!");
		}
		if (pattern.Length == 0) {
			pattern = new float[]{missilesDelaySecond};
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
				BaddieMissileMove missile = BaddieMissileFactory.GetMissile (anchorForwardGun.position, anchorForwardGun.rotation);
				missile.explosion = explosion_size;
			}
		}
	}
}
