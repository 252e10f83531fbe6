/*
 * Draws a text string as Vectrosity line segments, paired with a thicker black shadow line one
 * depth below, and keeps both in step when position, colour or text change. Setting text recounts
 * the lines and the longest line, then derives an alignment offset from the horizontal and
 * vertical alignment. The position and text setters rebuild both lines with MakeText at position
 * plus that offset, then redraw. Stroke thickness and glyph size scale with the main camera's
 * pixel height, so Camera.main must exist when a label is built.
 */
using System;
using UnityEngine;
using Vectrosity;

public class VectorTextLabel {
	public enum FontSize {
		Small,
		Medium,
		Large,
		Massive
	}
	
	public enum HorizAlign {
		Left,
		Center,
		Right
	}
	
	public enum VertAlign {
		Top,
		Middle,
		Bottom
	}
	
	/// <summary>
	/// Replaced in the constructor by a value scaled to screen height.
	/// </summary>
	private float fontThickness = 2.0f;
	
	private FontSize _font_size;
	private HorizAlign h_align;
	private VertAlign v_align;
	/// <summary>
	/// Set by the text setter; read by the alignment math and getScreenBounds.
	/// </summary>
	private int textMaxLineLen = 0;
	private int textNumLines = 0;
	
	private string _text = null;

	private Color _colour;
	private Vector2 _position;
	
	/// <summary>
	/// Glyph size in pixels, derived from font_size; it must be set before text, because the text
	/// setter uses it.
	/// </summary>
	private float size;
	
	private VectorLine textLineShadow;
	private VectorLine textLine;
	
	/// <summary>
	/// Offset added to position on every MakeText; it is recomputed only when text changes.
	/// </summary>
	private Vector2 alignment = Vector2.zero;
	
	/// <summary>
	/// Only read inside MakeText, so a change shows on the next text or position change.
	/// </summary>
	public bool allCaps = true;
	
	private int depth;
	
	public VectorTextLabel(Vector2 position,		// Where to position this text label in screen coordinates
							Color colour,
							FontSize size,			// Font size
							string text,			// Text we are going to show
							HorizAlign h_align = HorizAlign.Center,	// Horizontal alignment
							VertAlign v_align = VertAlign.Middle,	// Vertical alignment
							int depth = 2) {		// The vectrosity depth to place this character at
		
		// For example, a 1080 pixel tall camera gives 1080/480 = 2.25, rounded to 2; anything
		// under 720 pixels rounds to 1 at most, and the Max keeps it at least 1.
		fontThickness = Mathf.Max(1.0f, Mathf.Round(Camera.main.pixelHeight / 480.0f));
		
		switch (size) {
			case FontSize.Small:
				break;
			case FontSize.Medium:
				break;
			case FontSize.Large:
				break;
			case FontSize.Massive:
				break;
		}
		
		this.h_align = h_align;
		this.v_align = v_align;
		// The lines don't exist yet here, so the setter stores the value and returns at its null
		// check without drawing.
		this.position = position;
		
		this.font_size = size;
		
		this.depth = depth;
		
		this.textLine = new VectorLine("Label:"+text, new Vector2[2], colour, null, fontThickness, LineType.Discrete);
		this.textLine.depth = depth;
		
		// Three times as thick and one depth lower, so it shows as an outline behind the coloured
		// text; capLength extends its segment ends by one thickness.
		this.textLineShadow = new VectorLine("Label:"+text, new Vector2[2], Color.black, null, fontThickness * 3.0f, LineType.Discrete);
		this.textLineShadow.capLength = fontThickness;
		this.textLineShadow.depth = depth - 1;
		
		// Assigned after both lines exist, so the shadow picks up the label's alpha.
		this.colour = colour;
		// Assigned last, because this is the first point where glyphs are built and drawn with the
		// final size, alignment and position.
		this.text = text;
	}
	
	public FontSize font_size {
		get { return _font_size; }
		set {
			_font_size = value;
			size = GetFontSize(value);
		}
	}
	
	public static float GetFontSize(FontSize size) {
		// Base size is one 55th of screen height; at 1080 pixels that is about 19.6, giving about
		// 15.7 for Small, 23.6 for Large and 39.3 for Massive.
		float grow = ((float)Camera.main.pixelHeight) / 55.0f;
		switch (size) {
			case FontSize.Small:
				grow *= 0.8f;
				break;
			case FontSize.Medium:
				break;
			case FontSize.Large:
				grow *= 1.2f;
				break;
			case FontSize.Massive:
				grow *= 2.0f;
				break;
		}
		return grow;
	}
	
	public Vector2 position {
		get { return _position; }
		set {
			// An unchanged value skips the rebuild.
			if (_position == value) return;
			_position = value;
			
			if (textLine == null) return;
			
			// Rebuilds with the alignment from the last text assignment; a later font_size change
			// is not reflected in it until text changes.
			textLine.MakeText(text, position + alignment, size, allCaps);
			textLineShadow.MakeText(text, position + alignment, size, allCaps);
			Draw();
		}
	}
	
	public Color colour {
		get { return _colour; }
		set {
			if (_colour == value) return;
			_colour = value;
			
			if (textLine == null) return;
			
			textLine.SetColor(_colour);
			Color black = Color.black;
			// The shadow keeps the label's alpha, so both fade together.
			black.a = _colour.a;
			textLineShadow.SetColor(black);
			Draw();
		}
	}
	
	public string text {
		get { return _text; }
		set {
			// A null value reaching Split after a non-null text throws; an unchanged string skips
			// the recount and rebuild.
			if (_text == value) return;
			_text = value;
			
			textNumLines = 0;
			textMaxLineLen = 0;
			// For example, "AB\nCDEF" gives 2 lines with a longest line of 4.
			foreach (string line in _text.Split(new char[] {'\n'})) {
				textNumLines++;
				if (line.Length > textMaxLineLen) textMaxLineLen = line.Length;
			}
			
			// Each character is treated as size wide and each line as 1.5 × size tall. With 2
			// lines, longest 4 and size 20: Middle gives y = 30 and Center gives x = -40.
			alignment = new Vector2(0,0);
			switch (v_align) {
				case VertAlign.Bottom:
					alignment.y = (textNumLines * (size * 1.5f));
					break;
				case VertAlign.Middle:
					alignment.y = (textNumLines * (size * 1.5f)) / 2.0f;
					break;
				case VertAlign.Top:
					alignment.y = 0.0f;
					break;
			}
			
			switch (h_align) {
				case HorizAlign.Left:
					alignment.x = 0.0f;
					break;
				case HorizAlign.Center:
					alignment.x = -(textMaxLineLen * size) / 2.0f;
					break;
				case HorizAlign.Right:
					alignment.x = -(textMaxLineLen * size);
					break;
			}
			
			if (textLine == null) return;
			
			textLine.MakeText(text, position + alignment, size, allCaps);
			textLineShadow.MakeText(text, position + alignment, size, allCaps);
			Draw();
		}
	}
	
	/// <summary>
	/// Both lines are redrawn together so the shadow never lags the text.
	/// </summary>
	private void Draw() {
		textLine.Draw();
		textLineShadow.Draw();
	}
	
	public void Show() {
		textLine.active = true;
		textLineShadow.active = true;
	}
	
	public void Hide() {
		textLine.active = false;
		textLineShadow.active = false;
	}
	
	/// <summary>
	/// Tweens both vector objects from from_pos, ignoring time scale so it also runs while paused;
	/// both use the text line's z. The stored position is not changed.
	/// </summary>
	public void MoveFrom(Vector2 from_pos, float time) {
		iTween.MoveFrom(textLine.vectorObject, iTween.Hash("time", time, "ignoretimescale", true, "position", new Vector3(from_pos.x, from_pos.y, textLine.vectorObject.transform.position.z)));
		iTween.MoveFrom(textLineShadow.vectorObject, iTween.Hash("time", time, "ignoretimescale", true, "position", new Vector3(from_pos.x, from_pos.y, textLine.vectorObject.transform.position.z)));
	}
	
	/// <summary>
	/// Linear tween after delay; like MoveFrom it leaves _position untouched.
	/// </summary>
	public void MoveTo(float delay, Vector2 to_pos, float time) {
		iTween.MoveTo(textLine.vectorObject, iTween.Hash("easetype", "linear", "delay", delay, "time", time, "ignoretimescale", true, "position", new Vector3(to_pos.x, to_pos.y, textLine.vectorObject.transform.position.z)));
		iTween.MoveTo(textLineShadow.vectorObject, iTween.Hash("easetype", "linear", "delay", delay, "time", time, "ignoretimescale", true, "position", new Vector3(to_pos.x, to_pos.y, textLine.vectorObject.transform.position.z)));
	}
	
	/// <summary>
	/// Recomputes the box from position, alignment and line counts. For position (100,200), Center,
	/// Middle, 2 lines, longest 4, size 20 and buffer 5, it returns Rect(55, 165, 90, -70), with
	/// the height negative as computed.
	/// </summary>
	public Rect getScreenBounds(float buffer = 0) {
		float w_left = position.x;
		float w_bottom = position.y;
		
		switch (h_align) {
			case HorizAlign.Center:
				w_left = w_left - (textMaxLineLen*size)/2;
				break;
			case HorizAlign.Right:
				w_left = w_left - (textMaxLineLen*size);
				break;
		}
		
		switch (v_align) {
			case VertAlign.Middle:
				w_bottom = w_bottom - (textNumLines * (size * 1.5f)) / 2;
				break;
			case VertAlign.Top:
				w_bottom = w_bottom - (textNumLines * (size * 1.5f));
				break;
		}
		
		return new Rect (w_left - buffer, w_bottom - buffer, (textMaxLineLen*size) + (buffer*2), -(textNumLines * (size * 1.5f)) - (buffer*2));
	}
	
	/// <summary>
	/// Releases both Vectrosity lines; the Show, Hide and Move methods use them directly
	/// afterwards.
	/// </summary>
	public void DestroyText() {
		VectorLine.Destroy(ref textLine);
		VectorLine.Destroy(ref textLineShadow);
	}
}
