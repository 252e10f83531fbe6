using UnityEngine;
using System.Collections.Generic;

// Base of scripts that wait for something to enter their trigger collider:
// isTriggered() is true while anything is inside it.
public class TriggerSinkMonoBehaviour : MonoBehaviour
{
	List<Collider2D> inside = new List<Collider2D>();

	void OnTriggerEnter2D(Collider2D other)
	{
		if (!inside.Contains(other))
		{
			inside.Add(other);
		}
	}

	void OnTriggerExit2D(Collider2D other)
	{
		inside.Remove(other);
	}

	public bool isTriggered()
	{
		// what was destroyed or switched off inside never leaves
		inside.RemoveAll(c => c == null || !c.gameObject.activeInHierarchy || !c.enabled);
		return inside.Count > 0;
	}
}
