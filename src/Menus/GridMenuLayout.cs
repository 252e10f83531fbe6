using UnityEngine;
using System.Collections.Generic;

// Lays buttons out on a grid of cells keyed by IntPoint (y up). LEFT puts the
// grid's left edge at the menu position, centred vertically; TOP puts its top
// edge there, centred horizontally.
public class GridMenuLayout : MenuLayout {

	public enum Align
	{
		LEFT,
		TOP,
	}

	public Align align = Align.LEFT;

	protected Dictionary<IntPoint, MTSButton> buttons = new Dictionary<IntPoint, MTSButton>();
	protected Vector2 scroll = Vector2.zero;	// screen offset added to every cell
	protected Vector2 grid_top_left;			// screen point of the grid's top left corner
	protected Vector2 grid_size;				// screen size of the whole grid

	// The buttons come shown from MTSButton.SetUp; lay them out now.
	public virtual void SetButtons(Dictionary<IntPoint, MTSButton> buttons)
	{
		this.buttons = buttons;
		LayoutButtons(true);
	}

	protected void LayoutButtons(bool measure)
	{
		if (buttons.Count == 0)
		{
			return;
		}
		int min_x = int.MaxValue, max_y = int.MinValue;
		int max_x = int.MinValue, min_y = int.MaxValue;
		Vector2 cell = Vector2.zero;
		foreach (KeyValuePair<IntPoint, MTSButton> pair in buttons)
		{
			min_x = Mathf.Min(min_x, pair.Key.x);
			max_x = Mathf.Max(max_x, pair.Key.x);
			min_y = Mathf.Min(min_y, pair.Key.y);
			max_y = Mathf.Max(max_y, pair.Key.y);
			float d = pair.Value.getDiameter();
			cell.x = Mathf.Max(cell.x, pair.Value.style == MTSButton.Style.RECTANGLE ? d * 4 : d);
			cell.y = Mathf.Max(cell.y, d);
		}
		if (measure)
		{
			grid_size = new Vector2((max_x - min_x + 1) * cell.x, (max_y - min_y + 1) * cell.y);
			Vector2 anchor = Camera.main.WorldToScreenPoint(transform.position);
			if (align == Align.TOP)
			{
				grid_top_left = new Vector2(anchor.x - grid_size.x / 2, anchor.y);
			}
			else
			{
				grid_top_left = new Vector2(anchor.x, anchor.y + grid_size.y / 2);
			}
		}
		foreach (KeyValuePair<IntPoint, MTSButton> pair in buttons)
		{
			Vector2 offset = new Vector2((pair.Key.x - min_x + 0.5f) * cell.x, -(max_y - pair.Key.y + 0.5f) * cell.y);
			pair.Value.SetPosition(grid_top_left + scroll + offset);
		}
	}

	public override void Show()
	{
		foreach (MTSButton button in buttons.Values)
		{
			button.Show();
		}
	}

	public override void Hide()
	{
		foreach (MTSButton button in buttons.Values)
		{
			button.Hide();
		}
	}

	public override void Close()
	{
		foreach (MTSButton button in buttons.Values)
		{
			button.DestroyButton();
		}
		buttons.Clear();
	}

	// The old button goes back to its pool; the new one takes its cell.
	public virtual void ReplaceButton(IntPoint pos, MTSButton new_button)
	{
		MTSButton old_button = buttons[pos];
		buttons[pos] = new_button;
		new_button.SetPosition(old_button.screen_position);
		old_button.DestroyButton();
	}

	public void ReplaceButton(MTSButton old_button, MTSButton new_button)
	{
		foreach (KeyValuePair<IntPoint, MTSButton> pair in buttons)
		{
			if (pair.Value == old_button)
			{
				ReplaceButton(pair.Key, new_button);
				return;
			}
		}
	}
}
