/*
 * Hands out pooled enemy bullets from the "BaddieBullet" pool and sets sprite, damage, speed and
 * explosion on each one.
 */
using UnityEngine;

public class BaddieBulletFactory : ObjectPoolFactory<BaddieBulletMove>
{

	public enum BulletType
	{
		NORMAL, SWAMP_BOSS_1_BALL, SWAMP_BOSS_1_BALL_RED, BIG_SHOT, PEPPER
	};

	public static BaddieBulletMove GetBullet (float speed, Vector3 position, Quaternion rotation, BulletType bullet_type = BulletType.NORMAL, ExplosionFactory.ExplosionType explosion_size = ExplosionFactory.ExplosionType.NORMAL)
	{
		BaddieBulletFactory.batchSize = 50;
		BaddieBulletMove ret = Get ("BaddieBullet", position, rotation);
		ret.SetType (bullet_type);
		ret.SetBulletSpeed (speed);
		ret.explosion = explosion_size;
		// A bullet whose GameObject is active counts toward bullets_fired_at_you. One left
		// inactive, as Init does when the line to the ship is blocked, is not counted.
		if (!ret.isAvailable ()) {
			ShipThrust.achievements.bullets_fired_at_you++;
		}
		return ret;
	}

}
