/*
 * Starts health at 10000. ApplyDamage only subtracts and has no lower bound or death handling.
 */
using UnityEngine;

public class GoodieDamageModel : MonoBehaviour {

	public Transform explosion;

	public float health = 10000f;

	void ApplyDamage(float amount)
	{
		health -= amount;
	}
}
