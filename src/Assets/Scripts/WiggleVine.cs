/*
 * Shifts the object by the configured offsets once, then sways its local z rotation while its
 * renderer is visible. Each time it becomes visible again, the restarted coroutine picks a new
 * random swing and frequency.
 */
using UnityEngine;
using System.Collections;

public class WiggleVine : MonoBehaviour {
	
	public float y_offset = 0.09f;
	public float x_offset = 0;
	Transform t;

	// Use this for initialization
	void Start () {
		t = transform;
		
		t.position += new Vector3(x_offset, y_offset, 0.0f);
		StartCoroutine(Wiggle());
	}
	
	IEnumerator Wiggle() {
		while (!renderer.isVisible) {
			yield return null;
		}
		
		
		float vis_time = Time.fixedTime;
		
		Quaternion rotation = t.localRotation;
		float swing_amount = Random.Range(0.01f, 0.2f);
		float freq = Random.Range(1.0f, 4.0f);
		
		while (renderer.isVisible) {
			Quaternion new_rotation = rotation;

			// Writes the quaternion's z component directly, about every 0.1 s, as a sine of time
			// scaled by freq and swing_amount.
			new_rotation.z = Mathf.Sin( (vis_time + Time.fixedTime) * freq) * swing_amount;
			
			t.localRotation = new_rotation;
			yield return new WaitForSeconds(0.1f);
		}
		StartCoroutine(Wiggle());
	}
}
