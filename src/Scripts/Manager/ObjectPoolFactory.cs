using UnityEngine;
using System.Collections.Generic;

// Hands out pooled copies of a prefab from Resources. The pool grows by
// batchSize clones whenever nothing in it is available.
public class ObjectPoolFactory<T> where T : MonoBehaviour, IPoolableInit {

	public static int batchSize = 10;

	static Dictionary<string, List<T>> pools = new Dictionary<string, List<T>>();

	public static T Get(string prefab_name, Vector3 position)
	{
		return Get(prefab_name, position, Quaternion.identity);
	}

	public static T Get(string prefab_name, Vector3 position, Quaternion rotation)
	{
		List<T> pool;
		if (!pools.TryGetValue(prefab_name, out pool))
		{
			pool = new List<T>();
			pools.Add(prefab_name, pool);
		}
		// Pooled objects die with their level; forget them.
		pool.RemoveAll(p => p == null);

		T found = pool.Find(p => p.isAvailable());
		if (found == null)
		{
			GameObject prefab = Resources.Load(prefab_name) as GameObject;
			if (prefab == null)
			{
				Debug.LogError("ObjectPoolFactory: no prefab called " + prefab_name);
				return null;
			}
			for (int i = 0; i < batchSize; i++)
			{
				GameObject clone = (GameObject)Object.Instantiate(prefab);
				clone.SetActive(false);
				T pooled = clone.GetComponent<T>();
				pool.Add(pooled);
				if (found == null)
				{
					found = pooled;
				}
			}
		}
		found.Init(position, rotation);
		return found;
	}
}
