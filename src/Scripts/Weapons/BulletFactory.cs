/*
 * Pool-backed factory for player bullets. Both getters take a bullet from the "Bullet" pool and
 * differ only in the sprite frame they set.
 */
using UnityEngine;

public class BulletFactory : ObjectPoolFactory<BulletMove>{
	public static float speed = 6f;
	
	public static BulletMove GetBulletStrong(Vector3 position, Quaternion rotation){
		BulletMove b = BulletFactory.Get("Bullet", position, rotation);
		b.sprite.SetSprite("MTS-Weapons/5");
		return b;
	}
	
	public static BulletMove GetBulletWeak(Vector3 position, Quaternion rotation){
		BulletMove b = BulletFactory.Get("Bullet", position, rotation);
		b.sprite.SetSprite("MTS-Weapons/23");
		return b;
	}
}
