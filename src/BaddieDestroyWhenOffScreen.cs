/*
 * Destroys an object once it has been on screen and then left it. The check runs once per second
 * against the viewport widened by 10% on each side.
 */
using UnityEngine;
using System.Collections;

public class BaddieDestroyWhenOffScreen : MonoBehaviour
{

	private bool visibileOnce;
	private Rect screenBounds = new Rect (-0.1f, -0.1f, 1.2f, 1.2f);
	private Transform t;
	private Camera cam;

	void Start ()
	{
		t = transform;
		cam = Camera.main;
		StartCoroutine (ReapCheck ());
	}

	public IEnumerator ReapCheck ()
	{
		while (true) {
			yield return new WaitForSeconds (1f);
			Vector2 vp_pos = cam.WorldToViewportPoint (t.position);
			bool on_screen = screenBounds.Contains (vp_pos);
			// An object that never enters the widened viewport is never destroyed here.
			if (!visibileOnce && on_screen) {
				visibileOnce = true;
			} else if (visibileOnce && !on_screen) {
				Destroy (gameObject);
				break;
			}

		}
	}

}
