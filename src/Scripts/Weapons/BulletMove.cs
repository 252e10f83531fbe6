/*
 * Pooled player bullet that follows a loaded path turned to its firing angle. On its first
 * collision it sends 1 damage and spawns a small explosion, then deactivates. Init has to run for
 * every reuse to reset state, count the shot and play the firing sound.
 */
using UnityEngine;

public class BulletMove : PoolableMonoBehaviour, IPoolableInit {

	public Transform explosion;
	bool exploded = false;
	BaddieFollowPath bfp;
	[HideInInspector]
	public tk2dSprite sprite;
	
	public float speed=6;

	/// <summary>
	/// Hides the base Awake, so the base is called explicitly to keep its setup.
	/// </summary>
	new void Awake(){
		base.Awake ();
		bfp = GetComponent<BaddieFollowPath>();
	}

	public void Init(Vector3 position, Quaternion rotation){
		if (sprite == null){
			sprite = GetComponent<tk2dSprite>();
		}

		// Every Init counts as a fired bullet.
		ShipThrust.achievements.bullets_fired++;
		
		t.position = position;
		t.rotation = rotation;
		go.SetActive(true);
		bfp.Init ();

		// Rotates the path by the firing rotation's z angle in degrees.
		bfp.rotatepath = rotation.eulerAngles.z;
		
		bfp.line = bfp.myLoadPath ( bfp.pathName );

		// Cleared on reuse so the recycled bullet can hit again.
		exploded = false;
		MTSSoundManager.instance.GoodieBullet ();
	}

	public bool isAvailable(){
		return !gameObject.activeSelf;
	}
	
	void OnCollisionEnter2D(Collision2D collision){
		if (!exploded) {
			collision.collider.SendMessage("ApplyDamage", 1f, SendMessageOptions.DontRequireReceiver);
			ExplosionFactory.GetExplosion (ExplosionFactory.ExplosionType.SMALL, transform.position, transform.rotation);
			
			CollisionSafeSetActiveFalse ();
			exploded = true;
		}
	}

	void OnBecameInvisible() {
		go.SetActive(false);
	}

}
