using UnityEngine;

// A wall speaker in the intro that announces through its TextBubble.
public class SpeakerScript : MonoBehaviour {
	private TextBubble textBubble;

	void Awake () {
		textBubble = GetComponent<TextBubble>();
	}

	public void Say(string text) {
		textBubble.AddText(text);
	}

	public void HideBubble() {
		textBubble.SetText(string.Empty);
		textBubble.Hide();
	}
}
