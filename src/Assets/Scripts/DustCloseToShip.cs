/*
 * Spawns nanodust pickups from an object pool and collects each one when the ship comes close. On
 * enable, each pickup polls its distance to the object named "Ship". Within 0.3 units it adds 5 to
 * the shared nanodust total, has the repair buddy announce it, and deactivates so the pool can
 * reuse it. The first pickup to appear also shows a one-time tutorial line.
 */
using UnityEngine;
using System.Collections;

public class NanoDustFactory : ObjectPoolFactory<DustCloseToShip>
{
	public static DustCloseToShip GetNanoDust(Vector3 position, Quaternion rotation)
	{
		return Get("NanoDust", position, rotation);
	}
}

public class DustCloseToShip : PoolableMonoBehaviour, IPoolableInit
{
	Transform ship;
	ShipThrust ship_script;

	public DustCloseToShip()
	{
	}

	void OnEnable()
	{
		StartCoroutine(CheckIfCloseToShip());
		// Order matters here. StartCoroutine runs CheckIfCloseToShip up to its first yield right
		// away, which caches ship before TutorialBubble reads it.
		if (!ShipThrust.achievements.tutorial_nano_dust)
			StartCoroutine(TutorialBubble());
	}

	/// <summary>
	/// The pool treats an instance as free once its game object exists and is inactive.
	/// </summary>
	public bool isAvailable()
	{
		return (go != null && !go.activeSelf);
	}

	public void Init(Vector3 position, Quaternion rotation)
	{
		t.position = position;
		t.rotation = rotation;
		go.SetActive(true);
	}

	IEnumerator CheckIfCloseToShip()
	{
		// The ship lookup by name happens once per instance, and the cached transform is reused
		// across pool reuses.
		if (ship == null)
		{
			ship = GameObject.Find("Ship").transform;
			ship_script = ship.GetComponent<ShipThrust>();
		}
		// Polling every 0.25 s rather than every frame means collection can lag by up to a quarter
		// second. Distance is measured in x and y only.
		while(Vector2.Distance(t.position, ship.position) > 0.3f)
		{
			yield return new WaitForSeconds(0.25f);
		}
		ShipThrust.gamestate.nanodust += 5f;
		ship_script.SayRepairBuddy("Nanodust Collected.");
		CollisionSafeSetActiveFalse();
	}

	IEnumerator TutorialBubble()
	{
		// This checks the flag again because another pickup may have shown the tutorial in the
		// meantime; setting it afterwards stops later pickups from repeating the message.
		if (ShipThrust.achievements.tutorial_nano_dust) yield break;
		ship.GetComponent<ShipThrust>().SayRepairBuddy(
"Collect nanodust so we can fabricate more weapons.\nThese things aren't infinite, I have to make them.");
		ShipThrust.achievements.tutorial_nano_dust = true;
	}
}
