/*
 * Shows lines of text as a VectorTextLabel on screen, typing queued lines out character by
 * character in real time, with an optional VectorLine from the text to this object. AddText splits
 * its text into lines and queues them, and Update then takes one line at a time, grows the last
 * entry of lines as it types, trims to maxTextLines and calls Refresh each frame. SetText instead
 * replaces all text at once, with no typing. Refresh draws at the anchor or at the MoveTo point,
 * fades and hides when speechNoticeFade is set, and the looped speakNoise plays only while shown
 * text is still typing.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

/// @brief A speech bubble: lines of VectorTextLabel text at the speech anchor,
/// typed out over real time, with an optional line back to the speaker.
/// An object may carry several.
public class TextBubble : MonoBehaviour
{
    public GameObject speechAnchor;             ///< where the text sits (default: this object)
    public float y_anchor_offset = 0f;          ///< world units above the anchor
    public float x_origin_offset = 0f;          ///< the speech line points at this object + offsets
    public float y_origin_offset = 0f;
    public bool speechLine = true;
    public bool speechNoticeFade = false;       ///< fade out a while after the last text
    public bool startHidden = false;
    public int maxTextLines = 4;                ///< only the last lines are kept
    public VectorTextLabel.FontSize text_size = VectorTextLabel.FontSize.Medium;
    public Color text_colour = Color.cyan;
    public VectorTextLabel.HorizAlign h_align = VectorTextLabel.HorizAlign.Left;
    public VectorTextLabel.VertAlign v_align = VectorTextLabel.VertAlign.Bottom;
    public AudioClip speakNoise;                ///< plays while text is typing
    [HideInInspector]
    public bool newTextAvailable = false;       ///< true until all added text is typed

    const float charactersPerSecond = 40f;
    const float noticeFadeAfterSeconds = 3f;
    const float noticeFadeSeconds = 2f;

    List<string> lines = new List<string>();
    Queue<string> unsaid = new Queue<string>();
    string saying;                              // the line being typed, null when none
    float sayingSince;
    float textTime;
    bool shown = true;
    bool moved;
    Vector2 movedTo;
    VectorTextLabel label;
    VectorTextLabel.HorizAlign labelHAlign;
    VectorTextLabel.VertAlign labelVAlign;
    VectorTextLabel.FontSize labelSize;
    VectorLine line;
    AudioSource voice;

    void Start()
    {
        // Text added before Start, for example from another script's Awake, keeps the bubble
        // visible despite startHidden.
        if (startHidden && lines.Count == 0 && unsaid.Count == 0)
        {
            Hide();
        }
    }

    public void AddText(string text)
    {
        foreach (string l in text.Split('\n'))
        {
            unsaid.Enqueue(l);
        }
        newTextAvailable = true;
        // Restarts the fade clock that Refresh measures from.
        textTime = Time.realtimeSinceStartup;
        Show();
    }

    public void SetText(string text)
    {
        unsaid.Clear();
        // Any line half typed is dropped along with the queue.
        saying = null;
        newTextAvailable = false;
        lines.Clear();
        // Splitting an empty string would leave one empty line, so none is stored; the text is
        // then empty and no speech line is drawn.
        if (text != string.Empty)
        {
            lines.AddRange(text.Split('\n'));
        }
        TrimLines();
        textTime = Time.realtimeSinceStartup;
        Show();
    }

    public void Show()
    {
        shown = true;
        Refresh();
    }

    public void Hide()
    {
        shown = false;
        HideLines();
    }

    /// Puts the text at a screen point instead of at the anchor.
    public void MoveTo(Vector2 screen_position)
    {
        moved = true;
        movedTo = screen_position;
        Refresh();
    }

    void Update()
    {
        if (saying == null && unsaid.Count > 0)
        {
            saying = unsaid.Dequeue();
            sayingSince = Time.realtimeSinceStartup;
            // An empty placeholder is added, which the next lines overwrite with the typed part.
            lines.Add(string.Empty);
        }
        if (saying != null)
        {
            // The fade clock is held at now while typing, so fading counts from when the last line
            // finished.
            textTime = Time.realtimeSinceStartup;
            // One character appears at once, then 40 per second: after 0.5 s, 1 + 20 = 21
            // characters. A 10-character line is complete after 0.225 s. An empty line gives 0 and
            // finishes in the same frame.
            int typed = Mathf.Min(saying.Length, 1 + (int)((Time.realtimeSinceStartup - sayingSince) * charactersPerSecond));
            lines[lines.Count - 1] = saying.Substring(0, typed);
            if (typed == saying.Length)
            {
                saying = null;
            }
            TrimLines();
        }
        newTextAvailable = saying != null || unsaid.Count > 0;
        Voice(shown && newTextAvailable);
        Refresh();
    }

    void TrimLines()
    {
        // At least one line is kept even if maxTextLines is 0 or negative, so the line being typed
        // is never removed and lines[lines.Count - 1] stays valid.
        while (lines.Count > Mathf.Max(1, maxTextLines))
        {
            lines.RemoveAt(0);
        }
    }

    void Voice(bool on)
    {
        // With no clip, nothing happens. A source is never created just to be stopped.
        if (speakNoise == null || (!on && voice == null))
        {
            return;
        }
        if (voice == null)
        {
            voice = gameObject.AddComponent<AudioSource>();
            voice.playOnAwake = false;
            voice.loop = true;
        }
        voice.clip = speakNoise;
        if (on && !voice.isPlaying)
        {
            voice.Play();
        }
        else if (!on && voice.isPlaying)
        {
            voice.Stop();
        }
    }

    void Refresh()
    {
        if (!shown || Camera.main == null)
        {
            return;
        }
        GameObject anchor = speechAnchor != null ? speechAnchor : gameObject;
        // Once MoveTo has been called, the anchor is no longer used for the text position.
        Vector2 position = moved ? movedTo : (Vector2)Camera.main.WorldToScreenPoint(anchor.transform.position + new Vector3(0, y_anchor_offset, 0));
        Color colour = text_colour;
        if (speechNoticeFade)
        {
            // With t seconds since textTime, alpha is scaled by clamp(1 - (t - 3) / 2): t = 4
            // gives 0.5 and t = 5 gives 0. Before 3 s the value is clamped to 1.
            colour.a *= Mathf.Clamp01(1f - (Time.realtimeSinceStartup - textTime - noticeFadeAfterSeconds) / noticeFadeSeconds);
            if (colour.a <= 0f)
            {
                // Hide clears shown, so later Refresh calls do nothing until AddText, SetText or
                // Show.
                Hide();
                return;
            }
        }
        string text = string.Join("\n", lines.ToArray());
        // Alignment and size are only passed when the label is built, so a change in any of them
        // rebuilds the label. Otherwise the existing label is updated in place.
        if (label == null || labelHAlign != h_align || labelVAlign != v_align || labelSize != text_size)
        {
            if (label != null)
            {
                label.DestroyText();
            }
            label = new VectorTextLabel(position, colour, text_size, text, h_align, v_align);
            labelHAlign = h_align;
            labelVAlign = v_align;
            labelSize = text_size;
        }
        else
        {
            label.position = position;
            label.colour = colour;
            label.text = text;
        }
        label.Show();

        if (speechLine && text.Trim().Length > 0)
        {
            if (line == null)
            {
                line = new VectorLine("SpeechLine", new Vector2[2], colour, null, 2f);
            }
            line.points2[0] = position;
            // The line ends at this object plus the origin offsets, not at the speech anchor.
            line.points2[1] = Camera.main.WorldToScreenPoint(transform.position + new Vector3(x_origin_offset, y_origin_offset, 0));
            line.SetColor(colour);
            line.active = true;
            line.Draw();
        }
        else if (line != null)
        {
            line.active = false;
        }
    }

    void HideLines()
    {
        if (label != null)
        {
            label.Hide();
        }
        if (line != null)
        {
            line.active = false;
        }
        Voice(false);
    }

    /// <summary>
    /// The shown flag is kept, so the next Update after re-enabling draws again.
    /// </summary>
    void OnDisable()
    {
        HideLines();
    }

    void OnDestroy()
    {
        if (label != null)
        {
            label.DestroyText();
        }
        VectorLine.Destroy(ref line);
    }
}
