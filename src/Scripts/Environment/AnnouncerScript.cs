/*
 * A crowd figure that speaks through its TextBubble. Say queues text, HideBubble clears and hides
 * the bubble, and finishedSpeaking turns true once no new text is pending.
 */
using UnityEngine;
using Vectrosity;

public class AnnouncerScript : CrowdScript
{
    TextBubble textBubble;

    public override void Awake() {
        base.Awake();
        // This runs after base.Awake, so it replaces any offset set there, and Start then shows
        // the sprite "intro_people/8".
        sheet_offset = 8;
    }

    public override void Start() {
        sprite.SetSprite("intro_people/"+sheet_offset);
        textBubble = GetComponent<TextBubble>();
    }

    public void Say(string text) {
        textBubble.AddText(text);
    }

    public void HideBubble() {
        textBubble.SetText(string.Empty);
        textBubble.Hide();
    }

    public bool finishedSpeaking() {
        return !textBubble.newTextAvailable;
    }
}
