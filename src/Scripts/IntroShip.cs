/*
 * Gives the cockpit ship a speech bubble, hidden from Awake on, and two sprite frames. Say passes
 * text to the bubble and moves it to the screen point three units right of the ship.
 */
using UnityEngine;

public class IntroShip : MonoBehaviour {
	protected tk2dSprite sprite;
	private TextBubble textBubble;
	
	void Awake () {
		sprite = GetComponent<tk2dSprite>();
		
		textBubble = GetComponent<TextBubble>();
		textBubble.Hide();
	}
	
	public void OpenCockpit() {
		sprite.SetSprite("MTS-MainShip-OrigSize/3");
	}
	
	public void CloseCockpit() {
		sprite.SetSprite("MTS-MainShip-OrigSize/0");
	}
	
	public void Say(string text) {
		textBubble.AddText(text);
        textBubble.MoveTo(Camera.main.WorldToScreenPoint(transform.position + new Vector3(3,0,0) ));
	}
	
	public void HideBubble() {
		textBubble.Hide();
	}
}
