/*
 * Places two round buttons, labelled Recycle and Keep, side by side on screen when the object
 * starts.
 */
using UnityEngine;

public class DemoOutroTouchChoices : MonoBehaviour
{	
	public DemoOutroTouchChoices()
	{
	}

	void Start()
	{
		// Viewport coordinates are fractions of the screen. For example, on a 1920x1080 screen
		// (0.25, 0.6) maps to (480, 648) and (0.75, 0.6) maps to (1440, 648).
		MTSButton recycle_button = MTSButton.CreateStyleButton(Camera.main.ViewportToScreenPoint(new Vector2(0.25f, 0.6f)), "Recycle", MTSButton.Style.ROUND);
		MTSButton keep_button = MTSButton.CreateStyleButton(Camera.main.ViewportToScreenPoint(new Vector2(0.75f, 0.6f)), "Keep", MTSButton.Style.ROUND);
	}
}
