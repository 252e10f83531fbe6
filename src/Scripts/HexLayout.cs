/*
 * Lays a nested list of menu buttons out on screen around a clicked point and draws a cross marker
 * there. Each inner list becomes one staggered line of buttons, and GetGridPosition picks the
 * stagger and the side.
 */
using UnityEngine;
using System.Collections.Generic;

public class HexLayout : BaseMenuLayout {
	public float radius = 100;
	
	
	public override void ShowMenu( Vector2 position, List<List<MTSButton>> buttons ) {
		DestroyMenuButtons();
		this.buttons = buttons;
		
		transform.position = position;
		
		if( crosshairs == null ) {
			Vector2[] points = {new Vector2(), new Vector2(), new Vector2(), new Vector2()}; 
			crosshairs = new Vectrosity.VectorLine("RadialCrosshair",points, lineMaterial, lineThickness, Vectrosity.LineType.Discrete, Vectrosity.Joins.None);
			crosshairs.SetColor(lineColour);
		}
	
		Vector2 position_on_screen = Camera.main.WorldToScreenPoint(position);
		// The four points are drawn as two discrete segments: a horizontal bar and a vertical bar,
		// each radius/2 pixels long and centred on the click.
		crosshairs.points2[0] = position_on_screen - new Vector2(-radius/4, 0);
		crosshairs.points2[1] = position_on_screen - new Vector2(radius/4, 0);
		crosshairs.points2[2] = position_on_screen - new Vector2(0, -radius/4);
		crosshairs.points2[3] = position_on_screen - new Vector2(0, radius/4);
		
		crosshairs.active = true;
		
		crosshairs.SetTextureScale(1);
		crosshairs.Draw();

		int column = 0;
		int row = 0;
		Vector3 center_point = Camera.main.WorldToScreenPoint(transform.position);
		foreach( List<MTSButton> row_list in buttons ) {
			foreach( MTSButton button in row_list ) {
				button.SetPosition( GetGridPosition(center_point, button.getDiameter(), row, column), false );
				button.Show();
				row += 1;
			}
			column += 1;
			row = 0;
		}
	}
	
	Vector3 GetGridPosition(Vector3 click_point, float diameter, int x, int y ) {
		
		float radius = diameter * 0.80f;
		float square = diameter * 0.90f;
		float first_row_position = (buttons.Count) * ( diameter * 0.45f) / 2;
		// Buttons extend left of the click when it lies in the right half of the screen, otherwise
		// right. Even-indexed lists shift an extra half step, e.g. diameter 100, x 1, y 0 sits
		// 90+75+45 = 210 pixels from the click. Height depends only on y and the list count, never
		// on the click.
		if( Camera.main.ScreenToViewportPoint(click_point).x > 0.5f )
			return new Vector3(click_point.x - (x*square + (y%2 == 0 ? 75 + square*0.5f : 75) ) , first_row_position + (y * radius ), 0);
		else
			return new Vector3(click_point.x - ( -x*square - (y%2 == 0 ? 75 + square*0.5f : 75) ) , first_row_position + (y * radius ), 0);
	}
}
