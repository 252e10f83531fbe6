/*
 * Hands out pooled explosions with a random spin and a slight depth offset, then picks their size.
 */
using UnityEngine;

public class ExplosionFactory : ObjectPoolFactory<Explosion1Script>
{
	public enum ExplosionType
	{
		SMALL,
		MEDIUM,
		LARGE,
		MASSIVE,
		NORMAL,
	}

	public static Explosion1Script GetExplosion(ExplosionType size, Vector3 position, Quaternion rotation)
	{
		// Moving 0.01 toward negative z separates the explosion in depth from an object spawned at
		// the same point.
		position.z -= 0.01f;
		// The caller's rotation is discarded. Random.Range with integers excludes the maximum,
		// giving a whole-degree spin from 0 to 359.
		rotation = Quaternion.Euler(0f, 0f, Random.Range(0, 360));
		Explosion1Script exp = Get("Explosion1", position, rotation);
		exp.SetSize(size);
		return exp;
	}
}
