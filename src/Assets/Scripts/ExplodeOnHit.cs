/*
 * Passes each 2D collision on to one optional callback. With no callback set, collisions are
 * ignored.
 */
using UnityEngine;

public class ExplodeOnHit : MonoBehaviour {
	Vector3 last_pos;

	public delegate void HitDelegate(GameObject go, Collision2D collision);
	HitDelegate hit_delegate;

	void Start () {
		last_pos = transform.position;
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		if (hit_delegate != null)
		{
			hit_delegate(gameObject, collision);
		}
	}

	/// <summary>
	/// Keeps just one delegate; a later call replaces the earlier one instead of adding to it.
	/// </summary>
	public void OnHitCall(HitDelegate hit_delegate)
	{
		this.hit_delegate = hit_delegate;
	}
}
