/*
 * Lays a menu's button groups out on a circle around a world position and draws a small crosshair
 * at the centre. ShowMenu first hides any current menu. It then walks the circle in one-degree
 * steps with pointOnCircleVisible to find the arc whose points land inside the middle 80% of the
 * viewport. The first button of each group is spread evenly along that arc. Angles start at
 * screen-up and run clockwise, because x offsets use Sin and y offsets use Cos; radius is in
 * screen pixels.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

public class CircleLayout : BaseMenuLayout {
	public float radius = 100;
	/// <summary>
	/// Viewport-space rectangle with a 10% margin on every side; circle points outside it count as
	/// hidden.
	/// </summary>
	Rect screenBounds = new Rect(0.1f, 0.1f, 0.8f, 0.8f);

	public override void ShowMenu(Vector2 position, List<List<MTSButton>> buttons){
		HideMenu();
		this.buttons = buttons;
		transform.position = position;
		
		if (crosshairs == null){
			var points = new Vector2[4];
			crosshairs = new VectorLine("RadialCrosshair", points, lineMaterial, lineThickness, LineType.Discrete, Joins.None);
			crosshairs.SetColor(lineColour);
		}
		
		Vector2 screen_pos = Camera.main.WorldToScreenPoint(position);
		// Two horizontal and two vertical endpoints, each radius/4 from the centre, so Discrete
		// mode draws one segment per pair; radius 100 gives 25-pixel arms.
		crosshairs.points2[0] = screen_pos-new Vector2(-radius/4, 0);
		crosshairs.points2[1] = screen_pos-new Vector2(radius/4, 0);
		crosshairs.points2[2] = screen_pos-new Vector2(0, -radius/4);
		crosshairs.points2[3] = screen_pos-new Vector2(0, radius/4);
		crosshairs.active = true;
		crosshairs.SetTextureScale(1f);
		crosshairs.Draw();

		float ms_visible_cursor_ang = 0;
		float ms_visible_final_cursor_ang = 2*Mathf.PI;
		float ms_ang_inc = 1f/360f * 2*Mathf.PI;
		// The scan records where the visible arc begins (visible point after a hidden one) and
		// where it ends (visible point before a hidden one). If every point is visible, neither
		// case fires and the defaults of 0 and 2π give the full circle. If several visible pieces
		// exist, the last transition found wins.
		for (float ang = 0; ang <= 2*Mathf.PI; ang+=ms_ang_inc){
			if (pointOnCircleVisible(transform.position, ang) && !pointOnCircleVisible(transform.position, ang-ms_ang_inc)){
				ms_visible_cursor_ang = ang;
			}
			if (pointOnCircleVisible(transform.position, ang) && !pointOnCircleVisible(transform.position, ang+ms_ang_inc)){
				ms_visible_final_cursor_ang = ang;
			}
		}
		Debug.Log("FVA: "+ms_visible_cursor_ang+" LVA: "+ms_visible_final_cursor_ang);
		
		//We have to define the visible points, and then fit our buttons in there
		float ms_cursor_available = 0;
		int total_buttons = buttons.Count;
		// An end angle below the start means the arc wraps through angle 0; e.g. start 5.5 and end
		// 1.0 give (1.0+2π)-5.5 ≈ 1.78 radians.
		if (ms_visible_final_cursor_ang < ms_visible_cursor_ang){
			ms_cursor_available = (ms_visible_final_cursor_ang+2*Mathf.PI)-ms_visible_cursor_ang;
		} else {
			ms_cursor_available = ms_visible_final_cursor_ang-ms_visible_cursor_ang;
		}
		// Even spacing; e.g. four groups on the full circle are π/2 apart, placed at up, right,
		// down and left. With no groups the loop below never runs.
		float ms_button_cursor_inc = ms_cursor_available/total_buttons;
		float ms_button_cursor = ms_visible_cursor_ang;
		foreach(List<MTSButton> list in buttons){
			// Only the first button of each group is placed, so each inner list needs at least one
			// entry.
			MTSButton b = list[0];
			Vector3 ps = Camera.main.WorldToScreenPoint(transform.position);
			ps.x += Mathf.Sin(ms_button_cursor)*radius;
			ps.y += Mathf.Cos(ms_button_cursor)*radius;

			ms_button_cursor += ms_button_cursor_inc;
			b.Show ();
			b.SetPosition(ps, true);
		}
	}

	/// <summary>
	/// Tests whether the point at radius pixels and angle ang_rads from world_pos's screen position
	/// falls inside screenBounds, after converting it to viewport coordinates.
	/// </summary>
	bool pointOnCircleVisible(Vector3 world_pos, float ang_rads){
		Vector3 screen_pos = Camera.main.WorldToScreenPoint(world_pos);
		screen_pos.x += Mathf.Sin(ang_rads)*radius;
		screen_pos.y += Mathf.Cos(ang_rads)*radius;
		return screenBounds.Contains(Camera.main.ScreenToViewportPoint(screen_pos));
	}
}
