/*
 * Pooled enemy missile that follows a spline from its launch point toward where the ship was at
 * launch, and explodes when the path ends, on a collision, or when it takes damage. Init must run
 * before each use: it resets the path follower and the exploded flag, then activates the object.
 * Explode checks exploded, so each launch spawns one explosion at most.
 */
using UnityEngine;

public class BaddieMissileMove : PoolableMonoBehaviour, IPoolableInit {

	public ExplosionFactory.ExplosionType explosion;
	Transform ship_t;
	BaddieFollowPath bfp;
	bool exploded = false;
	public float damage = 0.5f;

	int layermask = (1<<9)+(1<<10);

	/// <summary>
	/// Signed angle in degrees from v1 to v2 around axis n; e.g. from up to right around +z the
	/// cross product is (0,0,-1), giving Atan2(-1,0) = -90.
	/// </summary>
	public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
	{
	    return Mathf.Atan2(
	        Vector3.Dot(n, Vector3.Cross(v1, v2)),
	        Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
	}

	public void Init(Vector3 position, Quaternion rotation){
		if (ship_t == null){
			ship_t = GameObject.Find ("Ship").transform;
		}
		if (bfp == null){
			bfp = GetComponent<BaddieFollowPath>();
		}
		
		bfp.pixelsThruPath = 0;
		// Control points are the launch point, one unit ahead along the launch rotation, the
		// ship's position, and two units left of the ship. The ship is sampled once here, so the
		// missile does not track later ship movement.
		bfp.line = new MTSVectorLineSpline (
			new Vector2[]{position,
				(Vector2)position+(Vector2)(rotation*new Vector2(0, 1)),
				ship_t.position,
				(Vector2)ship_t.position-new Vector2(2, 0)});
		
		bfp.Init ();
		bfp.OnEndCall(a=>{
			Explode();
		});

		t.position = position;
		t.rotation = rotation;
		
		// Cleared on every reuse so a recycled missile can explode again.
		exploded = false;

		go.SetActive(true);
	}

	void OnEnable(){
		MTSSoundManager.instance.Missile(this);
	}
	
	public bool isAvailable(){
		return !go.activeSelf;
	}

	void OnCollisionEnter2D(Collision2D collision){
		if (!exploded){
			foreach (ContactPoint2D cp in collision.contacts){
				// Damage goes to the collider of each contact point, so a collision with several
				// contacts sends ApplyDamage several times.
				cp.collider.SendMessage("ApplyDamage", damage, SendMessageOptions.DontRequireReceiver);
			}
			Explode();
		}
	}

	public void ApplyDamage(float amount){
		if (!exploded){
			Explode();
		}
	}

	void OnBecameInvisible(){
		go.SetActive(false);
	}

	void Explode()
	{
		if (!exploded){
			ExplosionFactory.GetExplosion(explosion, t.position, t.rotation);
			exploded = true;
			CollisionSafeSetActiveFalse();
		}
	}
}
