/*
 * Keeps a weapon menu's button columns and their labels, and draws them only on Show. SetButtons
 * must come first: Show lays the columns out through ShowMenu at this object's position, then puts
 * a label beside each labelled column's first button. Close destroys the buttons and labels and
 * forgets the columns, so a later Show does nothing until SetButtons is called again.
 */
using UnityEngine;
using System.Collections.Generic;

// The weapon menu: HexLayout's placement under the MenuLayout type. Each
// column of buttons is one weapon class, named by its label.
public class HexMenuLayout : HexLayout {

	/// <summary>
	/// Null before SetButtons and after Close; Show checks this.
	/// </summary>
	List<List<MTSButton>> columns;
	List<string> labels;
	List<VectorTextLabel> labelTexts = new List<VectorTextLabel>();

	public void SetButtons(List<List<MTSButton>> columns, List<string> labels)
	{
		this.columns = columns;
		this.labels = labels;
	}

	public override void Show()
	{
		if (columns == null)
		{
			return;
		}
		ShowMenu(transform.position, columns);
		// Old labels go first, so showing again does not stack duplicate labels.
		DestroyLabels();
		// Bounded by the shorter list, so columns without a matching label stay unlabelled.
		for (int i = 0; i < columns.Count && i < labels.Count; i++)
		{
			if (columns[i].Count == 0 || labels[i] == string.Empty)
			{
				continue;
			}
			MTSButton first = columns[i][0];
			// The label starts 0.6 diameters right of the first button, so a 40 px button puts it
			// 24 px to the right.
			labelTexts.Add(new VectorTextLabel(first.screen_position + new Vector2(first.getDiameter() * 0.6f, 0), lineColour,
				VectorTextLabel.FontSize.Small, labels[i], VectorTextLabel.HorizAlign.Left, VectorTextLabel.VertAlign.Middle, 12));
		}
	}

	public override void Close()
	{
		DestroyMenuButtons();
		DestroyLabels();
		columns = null;
	}

	void DestroyLabels()
	{
		foreach (VectorTextLabel label in labelTexts)
		{
			label.DestroyText();
		}
		// Clearing the list makes a second call harmless.
		labelTexts.Clear();
	}
}
