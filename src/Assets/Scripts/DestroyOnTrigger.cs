/*
 * Removes its own game object on the first physics step after the inherited trigger check reports
 * true.
 */
using UnityEngine;

public class DestroyOnTrigger : TriggerSinkMonoBehaviour
{
	public DestroyOnTrigger()
	{
	}

	void FixedUpdate()
	{
		if(isTriggered())
		{
			Destroy(gameObject);
		}
	}
}
