/*
 * Once triggered, marks each direct child that has a BaddieDamageModel with nano_dust, logs an
 * error for any child without one, then removes itself so this runs only once.
 */
using UnityEngine;

public class WaveKilledReward : TriggerSinkMonoBehaviour {

	void FixedUpdate () { 
		if (isTriggered ())
		{
			Transform wave = transform;
			foreach (Transform child in GetComponentsInChildren<Transform>(true))
			{
				// GetComponentsInChildren also returns this object and deeper descendants; the
				// parent check keeps direct children only.
				if (child.parent == wave)
				{
					BaddieDamageModel bdm = child.GetComponent<BaddieDamageModel> ();
					if (bdm != null)
					{
						bdm.nano_dust = true;
					}
					else
					{
						Debug.LogError ("LAST ENEMY HAS NO BDM: " + child.name);
					}
				}
			}
			Object.Destroy (this);
		}
	}
}
