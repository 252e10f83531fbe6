using UnityEngine;
using System.Collections.Generic;

// Hands out pooled copies of a prefab from Resources. The pool grows by one
// copy whenever nothing in it is available.
public class ObjectPoolFactory<T> where T : MonoBehaviour, IPoolableInit {

	// Set by BaddieBulletFactory; a copy made ahead of need would come alive at
	// the prefab's place, so the pool grows one copy at a time.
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
			// A new copy is made (Awake) where it is handed out, not at the prefab's place,
			// and waits inactive until Init or SetUp brings it alive (OnEnable) after they set it up.
			found = ((GameObject)Object.Instantiate(Resources.Load(prefab_name), position, rotation)).GetComponent<T>();
			found.gameObject.SetActive(false);
			pool.Add(found);
		}
		found.Init(position, rotation);
		return found;
	}
}
