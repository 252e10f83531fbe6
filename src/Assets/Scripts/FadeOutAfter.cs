/*
 * Makes its object invisible, fades it in, holds it, fades it out, then destroys it.
 */
using UnityEngine;
using System.Collections;

public class FadeOutAfter : MonoBehaviour {

	void Start () {
		renderer.material.color = new Color(1f, 1f, 1f, 0f);
		StartCoroutine(FadeOut());
	}

	IEnumerator FadeOut()
	{
		yield return new WaitForSeconds(1f);
		// Alpha changes by 0.05 per frame rather than per second, so each fade takes about 20
		// frames and lasts longer at lower frame rates.
		for (float p = 0; p < 1f; p += 0.05f)
		{
			renderer.material.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, p));
			yield return new WaitForEndOfFrame();
		}
		yield return new WaitForSeconds(3f);
		for (float p = 1f; p > 0f; p -= 0.05f)
		{
			renderer.material.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, p));
			yield return new WaitForEndOfFrame();
		}
		Destroy(gameObject);
	}
}
