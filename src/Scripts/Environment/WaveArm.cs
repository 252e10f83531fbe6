/*
 * After initial_delay, swings the object about z by sweep_degrees and back, each leg taking about
 * sweep_time_seconds, repeating indefinitely; a sweep of 0 stops after the delay.
 */
using UnityEngine;
using System.Collections;

public class WaveArm : MonoBehaviour {

	public float initial_delay = 0.0f;
	public int sweep_degrees = 45;
	public float sweep_time_seconds = 1.0f;
	
	void Start () {
		StartCoroutine (Wave ());
	}
	
	IEnumerator Wave ()
	{
		Transform t = transform;
		float abs_sweep_degrees = Mathf.Abs (sweep_degrees);
		
		yield return new WaitForSeconds (initial_delay);
		
		while (abs_sweep_degrees > 0)
		{
			float progress = 0.0f;
			while (progress < abs_sweep_degrees)
			{
				yield return new WaitForFixedUpdate ();
				// Each fixed tick turns sweep_degrees / sweep_time_seconds × fixedDeltaTime; with
				// 45, 1 and 0.02 that is 0.9 degrees, so 50 ticks per leg. A negative sweep
				// reverses direction, since progress uses absolute values.
				Vector3 euler = new Vector3 (0, 0, (sweep_degrees / sweep_time_seconds) * Time.fixedDeltaTime);
				t.Rotate (euler);
				progress += Mathf.Abs (euler.z);
			}
			progress = 0.0f;
			while (progress < abs_sweep_degrees)
			{
				yield return new WaitForFixedUpdate ();
				Vector3 euler = new Vector3 (0, 0, (sweep_degrees / sweep_time_seconds) * Time.fixedDeltaTime);
				t.Rotate (-euler);
				progress += Mathf.Abs (euler.z);
			}
		}
	}
}
