using UnityEngine;

public class RotateTowardsShip : MonoBehaviour {

	private Transform t;
	private Transform ship;
	public float turnAnglePerSecond = 90.0f;
	public float range = 2.5f;
	Vector3 z_axis = new Vector3(0, 0, 1);

	/// <summary>
	/// Returns degrees in (-180, 180]. The sign is positive when v2 lies counterclockwise of v1
	/// about n. For example, up to left about +z gives +90.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
		return Mathf.Atan2(
				Vector3.Dot(n, Vector3.Cross(v1, v2)),
				Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	void Start () {
		t = transform;
		ship = GameObject.Find ("Ship").transform;
	}
	
	void FixedUpdate () {
		//only turn enemies when close enough to the ship
		//this is an attempt to counteract lag when there are lots of off screen enemies
		if (Vector2.Distance (t.position, ship.position) > range)
						return;

		Vector2 forwards = (t.rotation * Vector3.up).normalized;
		Vector2 vect = (ship.position - t.position).normalized;

		float angle = AngleSigned(forwards, vect, z_axis);

		if (angle < 0f) {
			// The clamp comes before the deltaTime scale. At 90/s with dt 0.02, a 120-degree error
			// turns 1.8 degrees, and a 10-degree error turns only 0.2.
			angle = Mathf.Max(angle,-turnAnglePerSecond) * Time.deltaTime;
		} else {
			angle = Mathf.Min(angle,turnAnglePerSecond) * Time.deltaTime;

		}

		t.eulerAngles = t.eulerAngles + new Vector3(0,0,angle);

	}


}
