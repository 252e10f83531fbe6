/*
 * Keeps a three-point spline and its two drag buttons in step. Callers move the start, end or
 * middle in screen pixels, and each setter converts that to a world point in line.spline_points.
 * Redraw then re-centres an untweaked middle, rebuilds the spline and moves the buttons onto its
 * middle and end points. Show and Hide switch the line and both buttons together, and PathValid
 * checks the length against the constructor's limits.
 */
using UnityEngine;

// The plotted route: a spline through three world points (start, middle, end)
// with a large button to drag the end and a small one to bend the middle.
// An untweaked middle stays halfway between start and end.
public class PathPlotter
{
	public MTSVectorLineSpline line;
	public bool mid_tweaked = false;

	MTSButton end_button;
	MTSButton mid_button;
	float min_px;
	float max_px;
	bool shown = true;

	public PathPlotter(Vector2 start, float min_px, float max_px, DragDelegate mid_drag, DragDelegate end_drag, DoubleClickDelegate end_double_click, string end_text, Material line_material, MTSButton.Style end_style)
	{
		MTSTheme theme = MTSTheme.getTheme();
		this.min_px = min_px;
		this.max_px = max_px;
		// All three spline points begin at start, so the line has zero length until an end is set.
		line = new MTSVectorLineSpline(new Vector2[] { start, start, start }, theme.ui_normal,
			line_material != null ? line_material : theme.patherLineMaterial, theme.patherLineThickness);

		Vector2 screen_start = Camera.main.WorldToScreenPoint(start);
		// Both buttons are created at start's screen point; the Redraw at the end of the
		// constructor moves them onto the spline at once.
		mid_button = MTSButton.CreatePatherSmallButton(screen_start, mid_drag);
		end_button = MTSButton.CreatePatherLargeButton(screen_start, end_drag, end_double_click, end_style);
		end_button.text = end_text;
		Redraw();
	}

	public void Show()
	{
		shown = true;
		line.active = true;
		mid_button.Show();
		end_button.Show();
		Redraw();
	}

	public void Hide()
	{
		shown = false;
		line.active = false;
		mid_button.Hide();
		end_button.Hide();
	}

	public void SetStartPosition(Vector2 screen_position)
	{
		// Setters take screen pixels but spline_points holds world points, so each setter converts
		// through the main camera.
		line.spline_points[0] = Camera.main.ScreenToWorldPoint(screen_position);
		Redraw();
	}

	public void SetEndPosition(Vector2 screen_position)
	{
		line.spline_points[2] = Camera.main.ScreenToWorldPoint(screen_position);
		Redraw();
	}

	public void SetEndPositionDelta(Vector2 delta)
	{
		// Delta is in screen pixels: the end goes to screen space, moves, and comes back, so a
		// delta of (10, 0) slides it 10 pixels right.
		SetEndPosition((Vector2)Camera.main.WorldToScreenPoint(line.spline_points[2]) + delta);
	}

	public void SetMiddlePositionDelta(Vector2 delta)
	{
		mid_tweaked = true;
		// Setting mid_tweaked stops Redraw from re-centring the middle.
		line.spline_points[1] = Camera.main.ScreenToWorldPoint((Vector2)Camera.main.WorldToScreenPoint(line.spline_points[1]) + delta);
		Redraw();
	}

	public void ClearMidpointTweak()
	{
		mid_tweaked = false;
		Redraw();
	}

	// Valid while the path's length on screen is within min..max pixels.
	public bool PathValid()
	{
		float length = line.GetLengthSP();
		return length >= min_px && length <= max_px;
	}

	public void SetEndText(string text)
	{
		end_button.text = text;
	}

	void Redraw()
	{
		if (!mid_tweaked)
		{
			// An untweaked middle is the midpoint, e.g. start (0, 0) and end (2, 1) give (1, 0.5).
			line.spline_points[1] = Vector2.Lerp(line.spline_points[0], line.spline_points[2], 0.5f);
		}
		line.MakeSpline(line.spline_points.ToArray(), false);
		mid_button.SetPosition(Camera.main.WorldToScreenPoint(line.spline_points[1]));
		end_button.SetPosition(Camera.main.WorldToScreenPoint(line.spline_points[2]));
		// A hidden plotter still moves its points and buttons but skips drawing; Show calls Redraw
		// to catch up.
		if (shown)
		{
			line.Draw();
		}
	}
}
