using UnityEngine;

public class DemoOutroTouchChoices : MonoBehaviour
{	
	public DemoOutroTouchChoices()
	{
	}

	void Start()
	{
		MTSButton b1 = MTSButton.CreateStyleButton(Camera.main.ViewportToScreenPoint(new Vector2(0.25f, 0.6f)), "Recycle", MTSButton.Style.ROUND);
		MTSButton b2 = MTSButton.CreateStyleButton(Camera.main.ViewportToScreenPoint(new Vector2(0.75f, 0.6f)), "Keep", MTSButton.Style.ROUND);
	}
}
