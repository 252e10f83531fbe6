using UnityEngine;
using System.Collections;

// Base of everything an ObjectPoolFactory hands out: caches its transform and
// game object, and can put itself back in the pool from a physics callback.
public class PoolableMonoBehaviour : MonoBehaviour {

	protected Transform t;
	protected GameObject go;

	protected virtual void Awake()
	{
		t = transform;
		go = gameObject;
	}

	// Deactivating inside OnCollisionEnter2D upsets the physics step, so wait
	// for the end of the frame and deactivate then.
	public void CollisionSafeSetActiveFalse()
	{
		if (go.activeSelf)
		{
			StartCoroutine(SetActiveFalseAtEndOfFrame());
		}
	}

	IEnumerator SetActiveFalseAtEndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		go.SetActive(false);
	}
}
