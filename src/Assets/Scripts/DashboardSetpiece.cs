/*
 * Plays a timed cockpit dialogue between three helper characters once the scene starts. Start
 * launches one coroutine that waits half a second, fetches the TextBubble on each assigned
 * transform, then posts lines in a fixed order with pauses between them. The three transforms must
 * be assigned and each must carry a TextBubble before that first half second ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DashboardSetpiece : MonoBehaviour {

	public Transform gunBuddy;
	public Transform shieldBuddy;
	public Transform repairBuddy;

	public DashboardSetpiece() {

	}

	void Start() {
		StartCoroutine(BuddyChatter());
	}

	/// <summary>
	/// Pauses add up to 12.5 s before the final status lines: 0.5, then 1 + 1 + 2, five 1 s gaps,
	/// and a final 3 s.
	/// </summary>
	public IEnumerator BuddyChatter() {
		yield return new WaitForSeconds(0.5f);
		// The components are looked up only after the first wait, so a missing TextBubble surfaces
		// as a null reference at the first AddText call.
		TextBubble gunText = gunBuddy.GetComponent<TextBubble>();
		TextBubble shieldText = shieldBuddy.GetComponent<TextBubble>();
		TextBubble repairText = repairBuddy.GetComponent<TextBubble>();


		repairText.AddText("REPAIR BUDDY ONLINE");
		yield return new WaitForSeconds(1.0f);

		gunText.AddText("GUN BUDDY ONLINE");
		yield return new WaitForSeconds(1.0f);
		
		shieldText.AddText("SHIELD BUDDY ONLINE");
		yield return new WaitForSeconds(2.0f);

		// All three bubbles are reset here, so the banter starts from blank bubbles.
		shieldText.SetText(string.Empty);
		repairText.SetText(string.Empty);
		gunText.SetText(string.Empty);

		// Each banter line resets its speaker's bubble with SetText(string.Empty) before AddText,
		// so the lines are not stacked onto earlier ones.
		repairText.SetText(string.Empty);
		repairText.AddText("STATUS: POWER SYSTEM OPTIMAL");
		yield return new WaitForSeconds(1.0f);

		gunText.SetText(string.Empty);
		gunText.AddText("My head hurts");
		yield return new WaitForSeconds(1.0f);

		shieldText.SetText(string.Empty);
		shieldText.AddText("You don't have a head");
		yield return new WaitForSeconds(1.0f);

		repairText.SetText(string.Empty);
		repairText.AddText("I'll add one next time he needs repairs");
		yield return new WaitForSeconds(1.0f);

		shieldText.SetText(string.Empty);
		shieldText.AddText("Better add a brain too");
		yield return new WaitForSeconds(1.0f);

		gunText.SetText(string.Empty);
		gunText.AddText("I'll remember this little chat next time");
		// Two AddText calls go to the same bubble with no reset between them, so this speaker's
		// turn is given as two parts.
		gunText.AddText("one of you toasters needs my pure awesome");
		yield return new WaitForSeconds(3.0f);

		// All bubbles are cleared again before the two closing status lines.
		shieldText.SetText(string.Empty);
		repairText.SetText(string.Empty);
		gunText.SetText(string.Empty);

		shieldText.AddText("STATUS: FULL POWER");
		gunText.AddText("STATUS: FULL POWER");
	}
}
