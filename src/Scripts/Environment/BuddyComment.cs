/*
 * Level marker that has the chosen ship buddy say one random entry from texts when the camera
 * first reaches the marker's x. If the camera is already well past the marker when watching
 * starts, nothing is said.
 */
using UnityEngine;
using System.Collections;

public class BuddyComment : MonoBehaviour {
	public enum BuddyOfChoice{
		SHIELD,
		REPAIR,
		GUN,
	}

	public BuddyOfChoice buddy;
	[HideInInspector]
	public Transform t;
	Transform cam_t;
	ShipThrust ship;
	public string[] texts = new string[]{
		"Something About Hamsters",
	};

	void Awake(){
		t = transform;
		ship = GameObject.Find("Ship").GetComponent<ShipThrust>();
		cam_t = Camera.main.transform;
	}

	// Use this for initialization
	void Start () {
		StartCoroutine(WatchForPassing());
	}

	/// <summary>
	/// Six frames pass before the position checks begin.
	/// </summary>
	IEnumerator WatchForPassing(){
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		while (cam_t.position.x < t.position.x){
			yield return null;
		}

		// The camera has to arrive within one unit of the marker; starting further right skips the
		// comment.
		if (cam_t.position.x > t.position.x + 1){
			yield break;
		}
		Debug.LogWarning(cam_t.camera.WorldToViewportPoint(t.position).x);

		//Actually say the stuff
		string text = texts[Random.Range(0, texts.Length)];
		// Turns literal backslash-n pairs, as typed in the inspector, into real line breaks.
		text = text.Replace("\\n", "\n");
		
		switch(buddy){
		case BuddyOfChoice.GUN:
			ship.SayGunBuddy(text);
			break;
		case BuddyOfChoice.REPAIR:
			ship.SayRepairBuddy(text);
			break;
		case BuddyOfChoice.SHIELD:
			ship.SayShieldBuddy(text);
			break;
		}
	}

	/// <summary>
	/// Draws a 20-unit vertical cyan line through the marker in the editor.
	/// </summary>
	void OnDrawGizmos(){
		if (t == null) t = transform;
		Gizmos.color = Color.cyan;
		Vector3 start = t.position-new Vector3(0f, 10f, 0f);
		Vector3 end = t.position+new Vector3(0f, 10f, 0f);
		Gizmos.DrawLine(start, end);
	}
}
