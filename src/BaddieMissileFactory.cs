/*
 * Hands out pooled enemy missiles from the "BaddieMissile" pool at the given position and
 * rotation.
 */
using UnityEngine;

public class BaddieMissileFactory : ObjectPoolFactory<BaddieMissileMove>
{

	public static BaddieMissileMove GetMissile (Vector3 position, Quaternion rotation)
	{
		return Get ("BaddieMissile", position, rotation);
	}

}
