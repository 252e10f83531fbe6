/*
 * Shows an attract-mode slideshow once the mouse has stayed still for a while. It can also be
 * forced to play through every slide and then return to the title screen. Update polls idle time
 * in real seconds and DoAttractMode runs the slideshow as a coroutine. iTween drives the camera
 * zoom through the TweenedCameraZoom and iTweenCompleted callbacks. A static flag keeps one
 * instance alive across level loads, and OnLevelWasLoaded ends an idle run and picks the wait for
 * the new level.
 */
using UnityEngine;
using System.Collections;

public class AttractMode : MonoBehaviour
{

	/// <summary>
	/// Set by the first instance. Every later instance destroys itself in Start, so the one kept by
	/// DontDestroyOnLoad stays the only one.
	/// </summary>
	private static bool already_got_one = false;

	private float default_check_time = 60f;
	private float check_time;
	private bool attracting;
	private float slide_time = 2.5f;

	private float last_mouse_move_time;
	private Vector3 last_mouse_position;
	private Transform slide_t;
	private bool itween_completed;
	private tk2dCamera tk2dcam;
	/// <summary>
	/// The slide index is kept between runs, so an idle run resumes where the previous one stopped.
	/// ForceOn resets it to 0.
	/// </summary>
	private int frame;
	private bool level_loaded;

	void Start ()
	{
		SetWaitTimeBasedOnLevel ();
		if (AttractMode.already_got_one) {
			Destroy (gameObject);
			return;
		}
		AttractMode.already_got_one = true;
		slide_t = transform.FindChild ("AttractSlide");
		slide_t.gameObject.SetActive (false);
		DontDestroyOnLoad (gameObject);
		last_mouse_move_time = Time.realtimeSinceStartup;
		last_mouse_position = Input.mousePosition;
	}

	void Update ()
	{
		// The mouse is sampled only once per check_time interval. If it is at the same spot as the
		// last sample, the show starts; otherwise the sample and timer restart. For example, on a
		// normal level a still mouse starts the show 60 s after the last sample.
		if (!attracting && Time.realtimeSinceStartup > last_mouse_move_time + check_time) {
			if (last_mouse_position == Input.mousePosition) {
				StartCoroutine (DoAttractMode ());
			} else {
				last_mouse_move_time = Time.realtimeSinceStartup;
				last_mouse_position = Input.mousePosition;
			}
		}
	}

	IEnumerator DoAttractMode (bool forced_on = false)
	{
		attracting = true;
		if (GameObject.Find ("VectorCam"))
			GameObject.Find ("VectorCam").GetComponent<Camera> ().enabled = false;
		Hashtable param_in = new Hashtable ();
		param_in.Add ("from", 1f);
		param_in.Add ("to", 50f);
		param_in.Add ("time", 0.25f);
		param_in.Add ("ignoretimescale", true);
		param_in.Add ("easetype", iTween.EaseType.easeInOutCirc);
		param_in.Add ("onupdate", "TweenedCameraZoom");
		param_in.Add ("oncomplete", "iTweenCompleted");
		param_in.Add ("oncompletetarget", gameObject);

		Hashtable param_out = new Hashtable ();
		param_out.Add ("from", 50f);
		param_out.Add ("to", 1f);
		param_out.Add ("time", 0.25f);
		param_out.Add ("ignoretimescale", true);
		param_out.Add ("easetype", iTween.EaseType.easeInOutCirc);
		param_out.Add ("onupdate", "TweenedCameraZoom");
		param_out.Add ("oncomplete", "iTweenCompleted");
		param_out.Add ("oncompletetarget", gameObject);

		Camera cam = Camera.main;
		tk2dcam = cam.GetComponent<tk2dCamera> ();
		int culling_mask = cam.cullingMask;
		// Only layer 15 renders while the show runs; the old mask is restored afterwards.
		cam.cullingMask = (1 << 15);

		Vector3 pos = Camera.main.ViewportToWorldPoint (new Vector2 (0.5f, 0.5f));
		pos.z = Camera.main.nearClipPlane;
		slide_t.position = pos;
		slide_t.gameObject.SetActive (true);
		tk2dSpriteAnimator slide_anim = slide_t.GetComponent<tk2dSpriteAnimator> ();
		float next_slide_time = Time.realtimeSinceStartup + slide_time;

		slide_anim.PlayFromFrame (frame);
		// Evaluated as (mouse within 10 px && no level load) || forced_on. A forced run therefore
		// ignores input and level loads and ends only through the break below.
		while (Vector2.Distance (last_mouse_position, Input.mousePosition) < 10f && !level_loaded || forced_on) {
			if (Time.realtimeSinceStartup > next_slide_time) {
				itween_completed = false;
				// The camera zooms 1→50 in 0.25 s, the slide is swapped at full zoom, then it
				// zooms back 50→1. Each tween is awaited by polling itween_completed, which
				// iTweenCompleted sets.
				iTween.ValueTo (gameObject, param_in);
				while (!itween_completed) {
					yield return null;
				}
				slide_anim.PlayFromFrame (++frame);

				// After the increment, frame equal to the clip's frame count means the forced run
				// has shown every slide.
				if (forced_on && frame == slide_anim.CurrentClip.frames.Length) {
					MTSButton.Manager.RemoveAllButtons ();
					Application.LoadLevel ("titlescreen");
					break;
				}

				itween_completed = false;
				iTween.ValueTo (gameObject, param_out);
				while (!itween_completed) {
					yield return null;
				}
				next_slide_time = Time.realtimeSinceStartup + slide_time;
			}
			yield return null;
		}
		// Cleanup restores the culling mask, the zoom and VectorCam, whichever way the loop ended.
		level_loaded = false;
		slide_t.gameObject.SetActive (false);
		cam.cullingMask = culling_mask;
		tk2dcam.ZoomFactor = 1f;
		if (GameObject.Find ("VectorCam"))
			GameObject.Find ("VectorCam").GetComponent<Camera> ().enabled = true;
		attracting = false;
		yield break;
	}

	private void SetWaitTimeBasedOnLevel ()
	{
		// The wait is 30 s on titlescreen, 120 s on intro and 60 s on any other level.
		if (Application.loadedLevelName == "titlescreen") {
			check_time = 30f;
		} else if (Application.loadedLevelName == "intro") {
			check_time = default_check_time * 2f;
		} else {
			check_time = default_check_time;
		}
	}

	private void OnLevelWasLoaded (int lev_num)
	{
		level_loaded = true;
		SetWaitTimeBasedOnLevel ();
		last_mouse_move_time = Time.realtimeSinceStartup;
	}

	public void TweenedCameraZoom (float val)
	{
		tk2dcam.ZoomFactor = val;
	}

	public void iTweenCompleted ()
	{
		itween_completed = true;
	}

	public void ForceOn ()
	{
		frame = 0;
		StartCoroutine (DoAttractMode (true));
	}


	public void OnGUI ()
	{
		// Quit key? :(
		Event e = Event.current;
		// Shift+Alt+F9 quits the application.
		if (e.isKey && e.type == EventType.keyDown && e.keyCode == KeyCode.F9 && e.shift && e.alt) {
			Debug.LogWarning ("QUITTING!");
			Application.Quit ();
		}
	}

}
