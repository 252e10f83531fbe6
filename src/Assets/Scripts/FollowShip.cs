/*
 * Moves a follower, such as the camera rig, at the ship's constant forward speed. Its height is
 * set from the tilemap and from the ship's vertical offset. A background layer is dragged along
 * for parallax, and Alt+B toggles the background.
 */
using UnityEngine;

public class FollowShip : MonoBehaviour {

	public GameObject ship;

	Transform ship_t;

	Transform t;

	public Transform tilemap;

	public Transform background;

	ShipThrust shipThrustComponent;

	public float background_y_offset;

	public float background_follow_factor = 0.25f;

	void Awake()
	{
		shipThrustComponent = ((ShipThrust)ship.GetComponent("ShipThrust"));
			
		ship_t = ship.transform;
		
		t = transform;
	}

	/// <summary>
	/// The follower matches the ship's x only at Start; after that it advances by speed alone.
	/// </summary>
	void Start ()
	{
		Vector3 pos = t.position;
		pos.x = ship_t.transform.position.x;
		t.position = pos;
	}
	
	/// <summary>
	/// LateUpdate runs after this frame's Update calls have moved things.
	/// </summary>
	void LateUpdate ()
	{
		float tme = (tilemap.position.y + 1.28f);
		float dif = tme - ship_t.position.y;
		// Example: with the ship exactly at tme, offs is -0.08. With the ship 1.2 units below tme,
		// dif_frac is 1 and offs is -0.16.
		float dif_frac = dif / 1.2f;
		float offs = -0.08f * 1f - (0.08f * dif_frac);

		Vector3 newpos = new Vector3(
				t.position.x + (shipThrustComponent.constantMoveSpeed * Time.deltaTime),
				tme + offs,
				t.position.z
		);

		t.position = newpos;
		// With the default factor of 0.25, the background moves a quarter as far horizontally as
		// the follower.
		background.position = new Vector3(
				t.position.x * background_follow_factor,
			 	t.position.y - 1.2f + background_y_offset,
				background.position.z
		);
	}

	void OnGUI()
	{
		Event e = Event.current;
		if (e.isKey && e.type == EventType.keyDown && e.keyCode == KeyCode.B && e.alt && background)
		{
			background.gameObject.SetActive(!background.gameObject.activeSelf);
		}
	}
}
