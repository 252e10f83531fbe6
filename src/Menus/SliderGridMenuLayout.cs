using UnityEngine;
using System.Collections.Generic;

// A grid (the checkpoint list) that gets a slider beside it when its rows run
// off the bottom of the screen; sliding scrolls the rows up.
public class SliderGridMenuLayout : GridMenuLayout {

	MTSButton slider;

	public override void SetButtons(Dictionary<IntPoint, MTSButton> buttons)
	{
		base.SetButtons(buttons);
		float overflow = grid_size.y - grid_top_left.y;
		if (overflow <= 0)
		{
			return;
		}
		float x = grid_top_left.x + grid_size.x + Camera.main.pixelHeight * MTSTheme.getTheme().roundButtonRadius_ScreenHeight_Ratio;
		float half = Camera.main.pixelHeight * MTSTheme.getTheme().roundButtonRadius_ScreenHeight_Ratio / 2;
		slider = MTSButton.CreateSliderButton(new Vector2(x, grid_top_left.y - half), new Vector2(x, half), delegate(MTSButton button, float percentage) {
			scroll.y = percentage * overflow;
			LayoutButtons(false);
		});
	}

	public override void Show()
	{
		base.Show();
		if (slider != null)
		{
			slider.Show();
		}
	}

	public override void Hide()
	{
		base.Hide();
		if (slider != null)
		{
			slider.Hide();
		}
	}

	public override void Close()
	{
		base.Close();
		if (slider != null)
		{
			slider.DestroyButton();
			slider = null;
		}
		scroll = Vector2.zero;
	}
}
