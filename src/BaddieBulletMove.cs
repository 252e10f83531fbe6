/*
 * A pooled enemy bullet that spawns only with a clear line to the ship and follows a named
 * BaddieFollowPath path at a set speed. It records achievement stats for hits, close calls and
 * dodges. Deactivating its GameObject returns it to the pool, which isAvailable reports.
 */
using UnityEngine;

public class BaddieBulletMove : PoolableMonoBehaviour, IPoolableInit
{
	public ExplosionFactory.ExplosionType explosion;
	private int layermask = (1 << 9) | (1 << 10);

	private Transform ship_t;
	private BaddieFollowPath bfp;
	private bool exploded;
	private tk2dSprite sprite;
	private float damage_multiplier = 1f;
	private bool close_call;

	/// <summary>
	/// Signed angle in degrees from v1 to v2 about axis n. For example, v1=(1,0,0), v2=(0,1,0),
	/// n=(0,0,1) gives atan2(1,0)=90.
	/// </summary>
	public static float AngleSigned (Vector3 v1, Vector3 v2, Vector3 n)
	{
		return (Mathf.Atan2 (
			Vector3.Dot (n, Vector3.Cross (v1, v2)),
			Vector3.Dot (v1, v2)) * Mathf.Rad2Deg);
	}


	public void Init (Vector3 position, Quaternion rotation)
	{
		close_call = false;
		if (sprite == null) {
			sprite = GetComponent<tk2dSprite> ();
		}
		if (ship_t == null) {
			ship_t = GameObject.Find ("Ship").transform;
		}

		exploded = false;
		// Layers 9 and 10 block the shot. If the linecast hits, the bullet stays inactive and
		// nothing else is set up.
		RaycastHit2D hit = Physics2D.Linecast (position, ship_t.position, layermask);
		if (hit.collider == null) {
			Debug.DrawLine (position, ship_t.position, Color.green, 0.25f);
			go.SetActive (true);

			t.position = position;
			t.rotation = rotation;

			// On first use the component's own Start runs Init. On reuse, Init here resets the
			// path origin to the new position.
			if (bfp == null) {
				bfp = GetComponent<BaddieFollowPath> ();
			} else {
				bfp.Init ();
			}
			// Assigning line resets path progress; the path is then turned to the firing angle.
			bfp.line = bfp.myLoadPath (bfp.pathName);
			bfp.RotatePath (rotation.eulerAngles.z);

			MTSSoundManager.instance.BaddieBullet ();
		} else {
			Debug.DrawLine (position, hit.point, Color.red, 0.25f);
		}
	}

	public void SetBulletSpeed (float speed)
	{
		if (bfp != null) {
			bfp.movePixelsPerSecond = speed;
		}
	}

	/// <summary>
	/// sprite is only fetched in Init, so Init must have run before this. PEPPER deals 0.1 damage
	/// and every other type deals 1.
	/// </summary>
	public void SetType (BaddieBulletFactory.BulletType bullet_type)
	{
		switch (bullet_type) {
		case BaddieBulletFactory.BulletType.PEPPER:
			sprite.SetSprite ("MTS-Weapons/8");
			damage_multiplier = 0.1f;
			break;
		case BaddieBulletFactory.BulletType.NORMAL:
			sprite.SetSprite ("MTS-Weapons/21");
			damage_multiplier = 1f;
			break;
		case BaddieBulletFactory.BulletType.SWAMP_BOSS_1_BALL:
			sprite.SetSprite ("MTS-Swamp-Boss-Bullets/1");
			damage_multiplier = 1f;
			break;
		case BaddieBulletFactory.BulletType.SWAMP_BOSS_1_BALL_RED:
			sprite.SetSprite ("MTS-Swamp-Boss-Bullets/0");
			damage_multiplier = 1f;
			break;
		case BaddieBulletFactory.BulletType.BIG_SHOT:
			sprite.SetSprite ("MTS-Weapons/10");
			damage_multiplier = 1f;
			break;
		}
	}

	public bool isAvailable ()
	{
		return !go.activeSelf;
	}

	void OnCollisionEnter2D (Collision2D collision)
	{
		// exploded makes sure only the first collision deals damage, counts stats and spawns an
		// explosion.
		if (!exploded) {
			collision.collider.SendMessage ("ApplyDamage", 1f * damage_multiplier, SendMessageOptions.DontRequireReceiver);

			if (collision.collider.name == "Ship") {
				ShipThrust.achievements.hit_by_bullets++;
			} else {
				// A bullet that passed within close-call range and then hit something other than
				// the ship counts as dodged.
				if (close_call) {
					ShipThrust.achievements.bullets_dodged++;
				}
			}
			
			ExplosionFactory.GetExplosion (explosion, t.position, t.rotation);
			exploded = true;
			CollisionSafeSetActiveFalse ();
		}
	}

	private void FixedUpdate ()
	{
		// A close call is counted once per shot, when the centers come within 0.32 units.
		if (!close_call && Vector2.Distance (ship_t.position, t.position) <= 0.32f) {
			close_call = true;
			ShipThrust.achievements.bullets_close_call++;
		}
	}

	private void OnBecameInvisible ()
	{
		// Leaving view after a close call without exploding also counts as a dodge.
		if (close_call && !exploded) {
			ShipThrust.achievements.bullets_dodged++;
		}
		go.SetActive (false);
	}

}
