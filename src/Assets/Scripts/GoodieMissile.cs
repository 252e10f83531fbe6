/*
 * Hands out pooled missiles that fly along a given path, report their first collision and then
 * retire. The factory gets an instance, and InitAdditional gives its BaddieFollowPath a new
 * spline, restarts it at the start of the path and registers the end and hit callbacks. A missile
 * goes back to the pool by deactivating, either after a hit or when it leaves every camera's view.
 */
using UnityEngine;

[RequireComponent(typeof(BaddieFollowPath))]
public class MissileFactory : ObjectPoolFactory<GoodieMissile>
{
	public static GoodieMissile GetMissile(
		Vector3 position,
	    Quaternion rotation,
		Vector2[] path,
		BaddieFollowPath.EndPathDelegate end_delegate,
	    GoodieMissile.HitDelegate hit_delegate)
	{
		GoodieMissile missile = Get("Missile", position, rotation);
		missile.InitAdditional(path, end_delegate, hit_delegate);
		return missile;
	}
}

public class GoodieMissile : PoolableMonoBehaviour, IPoolableInit
{
	public delegate void HitDelegate(GameObject go, Collision2D collision);
	
	public HitDelegate hit_delegate;

	BaddieFollowPath bfp;

	bool exploded = false;

	public void Init(Vector3 position, Quaternion rotation)
	{
		t.position = position;
		t.rotation = rotation;
		// Clearing exploded on each Init lets a reused missile report hits again.
		exploded = false;
		go.SetActive(true);
	}

	public void InitAdditional(Vector2[] path, BaddieFollowPath.EndPathDelegate end_delegate, HitDelegate hit_delegate)
	{
		if (bfp == null)
		{
			bfp = GetComponent<BaddieFollowPath>();	
		}
		// Resetting the distance travelled before Init makes a reused missile start at the
		// beginning of the new path.
		bfp.pixelsThruPath = 0f;
		bfp.line = new MTSVectorLineSpline(path);
		
		bfp.Init();
		
		bfp.OnEndCall(end_delegate);
		this.hit_delegate = hit_delegate;
	}

	void OnEnable()
	{
		// OnEnable runs on every activation from the pool, so each launch plays the missile sound.
		MTSSoundManager.instance.Missile(this);
	}

	public bool isAvailable()
	{
		return !go.activeSelf;
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		// The flag keeps several contacts on the same step from reporting more than one hit.
		if (!exploded)
		{
			if (hit_delegate != null)
			{
				hit_delegate(go, collision);
			}
			exploded = true;
			CollisionSafeSetActiveFalse();
		}
	}

	void OnBecameInvisible()
	{
		go.SetActive(false);
	}
}
