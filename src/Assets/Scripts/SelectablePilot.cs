/*
 * A crowd member with a hidden menu button labelled with its job title. MakeSelectable shows the
 * button and stores a callback that a click sends this pilot to. While the pilot is selectable,
 * the button follows the pilot's screen position every frame.
 */
using UnityEngine;
using Vectrosity;

public class SelectablePilot : CrowdScript {

	public Material lineMaterial;
	public Color lineColour;
	
	public delegate void PilotSelectedDelegate(SelectablePilot sp);
	PilotSelectedDelegate selectedDelegate;

	MTSButton button;
	bool selectable = false;

	public override void Awake()
	{
		 base.Awake();
		 button = MTSButton.CreateMenuButton(Camera.main.WorldToScreenPoint(transform.position), job_title);
		 button.Hide();
	}
	
	public void HideButton()
	{
		button.Hide ();
		selectable = false;
	}

	//make this pilot selectable
	public void MakeSelectable(PilotSelectedDelegate selected_delegate)
	{
		selectedDelegate = selected_delegate;
		button.Show ();
		button.clickDelegate = OnClick;
		selectable = true;
	}

	public void OnClick(MTSButton button)
	{
		// Only reached after MakeSelectable, which stores selectedDelegate before wiring up this
		// handler.
		selectedDelegate (this);
	}

	void Update()
	{
		if(selectable)
			button.SetPosition(Camera.main.WorldToScreenPoint(transform.position));
	}
}
