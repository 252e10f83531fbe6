/*
 * Plays a short scripted scene in which three characters speak through their text bubbles at the
 * same time. Start launches three independent coroutines. Each waits half a second, then adds one
 * text fragment to its bubble every 1.5 seconds. Only the first character's sequence ends with an
 * animation, played one second after its last fragment. Each Transform must carry a TextBubble,
 * and the first also a tk2dSpriteAnimator, because GetComponent returns null when the component is
 * missing and the next call on it throws.
 */
using UnityEngine;
using System.Collections;

public class AliensSetpiece : MonoBehaviour {

	public Transform marundus;
	public Transform blob;
	public Transform technos;

	// Use this for initialization
	void Start () {
		// The coroutines run side by side and do not wait on each other, so the three bubbles fill
		// in step, 1.5 seconds per fragment.
		StartCoroutine(MarundusChatter());
		StartCoroutine(BlobChatter());
		StartCoroutine(TechnosChatter());
	}

	public System.Collections.IEnumerator MarundusChatter() {
		yield return new WaitForSeconds(0.5f);
		TextBubble text = marundus.GetComponent<TextBubble>();
		text.AddText("I, Marundus, last of my enslaved people and soon");
		yield return new WaitForSeconds(1.5f);
		text.AddText("      to enter the veil give you my ship and her");
		yield return new WaitForSeconds(1.5f);
		text.AddText("                        technologies to salvage.");
		yield return new WaitForSeconds(1.5f);
		text.AddText("       Strength to your snout, fellow traveller.");
		yield return new WaitForSeconds(1f);
		// The clip plays one second after the last fragment is added, not when the bubble finishes
		// showing it.
		tk2dSpriteAnimator mardundusAnim = marundus.GetComponent<tk2dSpriteAnimator>();
		mardundusAnim.Play("MarundusDie");
	}
	public System.Collections.IEnumerator BlobChatter() {
		yield return new WaitForSeconds(0.5f);
		TextBubble text = blob.GetComponent<TextBubble>();
		text.AddText("Stealing our Amorphous Stealth System is");
		yield return new WaitForSeconds(1.5f);
		text.AddText("              punishable by dissolution!");
		yield return new WaitForSeconds(1.5f);
		text.AddText("               Your very cells will pay!");
	}
	public System.Collections.IEnumerator TechnosChatter() {
		yield return new WaitForSeconds(0.5f);
		TextBubble text = technos.GetComponent<TextBubble>();
		text.AddText("   The Technos Combine reward you with Chaos");
		yield return new WaitForSeconds(1.5f);
		text.AddText("                          Vortex Technology.");
		yield return new WaitForSeconds(1.5f);
		text.AddText("May your runtime be long and recursion free.");
	}
	
}
