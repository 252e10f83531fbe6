/*
 * Once a camera first sees it, this pushes the body every frame with force 100 along its negative
 * local right axis.
 */
using UnityEngine;

public class BaddieConstantForceWhenVisible : MonoBehaviour
{

	public Vector2 direction;
	private bool isActive;

	void Update ()
	{
		if (!isActive) {
			return;
		}
		constantForce.force = -transform.right * 100f;
	}

	void OnBecameVisible ()
	{
		isActive = true;
	}

}
