/*
 * Builds the cells of a ship inventory grid as buttons, each representing a fabrication slot.
 * FabGeneric holds a cell's priority, a progress value clamped to 0..1, a lazily created radial
 * menu, and conversion to and from InventoryState by class name. Each factory takes a pooled
 * button, sets it up with the theme and the grid's cell width, routes clicks to CellClicked and
 * applies FabInit defaults. Clicking a cell replaces it in the grid, cycling empty, missile,
 * gravity lens and back to empty. The missile and lens cells run a coroutine that redraws a text
 * progress bar and blinks until progress reaches 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Vectrosity;
using Random = UnityEngine.Random;

public abstract class FabGeneric : MTSButton {

	/// <summary>
	/// NONE has no display text and acts as a starting value in UpdateText, so the first pass
	/// always redraws.
	/// </summary>
	public enum FabricationPriority
	{
	    LOW = 0,
	    MEDIUM,
	    HIGH,
	    NONE
	};

	FabricationPriority _fabrication_priority;
	public FabricationPriority fabrication_priority {
		get
		{
			return _fabrication_priority;
		}
		set 
		{
			_fabrication_priority = value;
		}
	}
	/// <summary>
	/// Any value without a case, NONE included, shows as "ERROR".
	/// </summary>
	public string fabrication_priority_string
	{
		get
		{
			switch(fabrication_priority)
			{
			case FabricationPriority.HIGH:
				return "HIGH PRI";
			case FabricationPriority.MEDIUM:
				return "MED PRI";
			case FabricationPriority.LOW:
				return "LOW PRI";
			default:
				return "ERROR";
			}
		}
	}


	protected float _progress;
	protected float progress
	{
		get
		{
			return _progress;
		}
		set 
		{
			// Every write is clamped, so 1.4 is stored as 1 and -0.2 as 0.
			_progress = Mathf.Max(0f, Mathf.Min(1f, value));
		}
	}

	protected Vector2 screen_pos;
	protected Vector2 size;

	public string name = "generic";


	protected VectorLine bg;
	protected VectorLine progressBar;
	private RadialMenuLayout _menu;

	/// <summary>
	/// The first read creates the menu, so even a Close call on a cell whose menu was never shown
	/// builds one first.
	/// </summary>
	protected RadialMenuLayout menu
	{
		get
		{
			if (_menu == null)
				_menu = MenuLayout.CreateMenu<RadialMenuLayout>();
			return _menu;
		}
	}

	public float GetProgress()
	{
		return progress;
	}

	public void SetProgress(float progress)
	{
		this.progress = progress;
	}

	public abstract void CellClicked(ShipInventory clickGrid);
	public abstract void FabInit();

	
	/// <summary>
	/// Closes whatever menu the grid has open, appends a DISSOLVE entry to the caller's list unless
	/// suppressed, opens this cell's menu at the mouse position and records it on the grid so the
	/// next call can close it.
	/// </summary>
	protected void DisplayMenu(List<MTSButton> menu_buttons, ShipInventory clickGrid, bool suppressDefault=false)
	{
		if (clickGrid.menu)
			clickGrid.menu.Close();
		if (!suppressDefault)
		{
			menu_buttons.Add(MTSButton.CreateMenuButton(Vector2.zero, "DISSOLVE", delegate(MTSButton a) {
				menu.Close();
				clickGrid.menu = null;
				// The clicked cell is found again by converting the menu's world position back to
				// screen space and asking the grid which cell contains it.
				IntPoint loc = clickGrid.GetXYAt(Camera.main.WorldToScreenPoint(menu.transform.position));
				FabEmpty fab = FabEmptyFactory.GetFabEmptyButton(clickGrid);
				clickGrid.ReplaceButton(loc, fab);
			}, MTSTheme.getTheme().ui_normal));
		}
		menu.SetPosition(Camera.main.ScreenToWorldPoint(Input.mousePosition));
		menu.SetButtons(menu_buttons);
		clickGrid.menu = menu;
	}

	/// <summary>
	/// Each unit of dust adds 0.4 progress. For example, 1 dust raises progress from 0 to 0.4, and
	/// 5 dust would give 2.0, clamped to 1.
	/// </summary>
	public void AddDust(float dust)
	{
		progress += dust / 2.5f;
	}

	public InventoryState GetSerializableState()
	{
		return new InventoryState {
			type = GetType().Name,
			progress = progress,
			priority = fabrication_priority
		};
	}

	/// <summary>
	/// A null state gives an empty cell with its FabInit defaults. Otherwise the type name picks
	/// the factory. The saved priority and progress are applied afterwards because every factory
	/// calls FabInit, which would overwrite them.
	/// </summary>
	public static FabGeneric CreateFromSerialsedState(InventoryState inv_state, ShipInventory click_grid)
	{
		FabGeneric fab_button = null;
		if (inv_state == null) fab_button = FabEmptyFactory.GetFabEmptyButton(click_grid);
		else
		{
			switch (inv_state.type)
			{
				case "FabEmpty":
					fab_button = FabEmptyFactory.GetFabEmptyButton(click_grid);
					break;
				case "FabMissile":
					fab_button = FabMissileFactory.GetFabMissileButton(click_grid);
					break;
				case "FabGravityLens":
					fab_button = FabGravityLensFactory.GetFabGravityLensButton(click_grid);
					break;
			}	
		}
		if (inv_state != null)
		{
			fab_button.fabrication_priority = inv_state.priority;
			fab_button.progress = inv_state.progress;
		}
		return fab_button;
	}
}

/// <summary>
/// Supplies pooled empty cells labelled "EMPTY" and sized to the grid's cells.
/// </summary>
public class FabEmptyFactory : ObjectPoolFactory<FabEmpty>
{
	public static FabEmpty GetFabEmptyButton(ShipInventory click_grid)
	{
		MTSTheme theme = MTSTheme.getTheme();
		FabEmpty fe = Get("FabEmpty", Vector2.zero);
		fe.SetUp(
					Vector2.zero, 
					click_grid.GetCellWidth(), 
					theme.inventoryLineThickness, 
					MTSButton.Style.SQUARE, 
					theme.inventoryLineMaterial, 
					theme.ui_normal, 
					"EMPTY",
					true,
					delegate(MTSButton a) {
						// The closure captures fe, so the click goes to the pooled instance just
						// configured.
						fe.CellClicked(click_grid);
					}
		);
		// FabInit runs after SetUp, so the cell's defaults are set on the configured button.
		fe.FabInit();
		fe.onOverOutDelegate = click_grid.on_over_out;
		return fe;
	}
}

public class FabEmpty : FabGeneric {

	/// <summary>
	/// Builds a menu entry that closes the menu, finds the cell under the menu's position and swaps
	/// in a new missile cell. The entry at 485 does the same with a gravity lens cell.
	/// </summary>
	private MTSButton fabMissileButton(ShipInventory clickGrid, MenuLayout menu)
	{
		return MTSButton.CreateMenuButton(Vector2.zero, "MISSILE", delegate(MTSButton a) {
			menu.Close();
			clickGrid.menu = null;
			IntPoint loc = clickGrid.GetXYAt(Camera.main.WorldToScreenPoint(menu.transform.position));
			FabMissile fab = FabMissileFactory.GetFabMissileButton(clickGrid);
			clickGrid.ReplaceButton(loc, fab);
		});
	}

	private MTSButton fabGravityLensButton(ShipInventory clickGrid, MenuLayout menu)
	{
		return MTSButton.CreateMenuButton(Vector2.zero, "GRAV LENS", delegate(MTSButton a) {
			menu.Close();
			clickGrid.menu = null;
			IntPoint loc = clickGrid.GetXYAt(Camera.main.WorldToScreenPoint(menu.transform.position));
			FabGravityLens fab = FabGravityLensFactory.GetFabGravityLensButton(clickGrid);
			clickGrid.ReplaceButton(loc, fab);
		});
	}

	/// <summary>
	/// Skips the menu and turns the empty cell into a missile cell directly.
	/// </summary>
	public override void CellClicked(ShipInventory clickGrid)
	{
		menu.Close();
		clickGrid.menu = null;
		clickGrid.ReplaceButton(this, FabMissileFactory.GetFabMissileButton(clickGrid));
	}

	public override void FabInit()
	{
		fabrication_priority = FabricationPriority.LOW;
		// An empty cell counts as complete, with progress at 1.
		this.progress = 1f;
	}

}

/// <summary>
/// Like the empty factory, but with the label "GRAV LENS" and the cell's iconMaterial passed to
/// SetUp.
/// </summary>
public class FabGravityLensFactory : ObjectPoolFactory<FabGravityLens>
{
	public static FabGravityLens GetFabGravityLensButton(ShipInventory click_grid)
	{
		MTSTheme theme = MTSTheme.getTheme();
		FabGravityLens fgl = Get("FabGravityLens", Vector2.zero);
		fgl.SetUp(
			Vector2.zero, 
			click_grid.GetCellWidth(), 
			theme.inventoryLineThickness, 
			MTSButton.Style.SQUARE, 
			theme.inventoryLineMaterial, 
			theme.ui_normal, 
			"GRAV LENS",
			true,
			delegate(MTSButton a) {
				fgl.CellClicked(click_grid);
			},
			null,
			null,
			10, false,
			fgl.iconMaterial
		);
		fgl.FabInit();
		fgl.onOverOutDelegate = click_grid.on_over_out;
		return fgl;
	}

}
public class FabGravityLens : FabGeneric {
	
	/// <summary>
	/// Clicking a lens cell turns it back into an empty cell, which closes the click cycle.
	/// </summary>
	public override void CellClicked(ShipInventory clickGrid)
	{
		menu.Close();
		clickGrid.menu = null;
		clickGrid.ReplaceButton(this, FabEmptyFactory.GetFabEmptyButton(clickGrid));
	}

	public override void FabInit()
	{
		name = "Gravity Lens";
		fabrication_priority = FabricationPriority.LOW;
		progress = 0f;
	}

	/// <summary>
	/// OnEnable runs each time a pooled cell is activated, so the display loop restarts on reuse.
	/// </summary>
	void OnEnable()
	{
		StartCoroutine("UpdateText");
	}
	
	/// <summary>
	/// Redraws only when progress or priority changes; the -1 and NONE starting values force the
	/// first draw. For example, progress 0.35 gives (int)3.5 = 3, so the bar reads "===-------".
	/// While progress is below 1, the label is dimmed to 80% during the first half of each
	/// real-time second and restored for the second half.
	/// </summary>
	IEnumerator UpdateText()
	{
		float last_progress = -1f;
		FabricationPriority last_priority = FabricationPriority.NONE;
		while (true)
		{
			if ((progress != last_progress) || (last_priority != fabrication_priority))
			{
				if (textLabel != null)
					textLabel.colour = MTSTheme.getTheme().ui_normal;
				if (progress < 1f)
				{
					string progress_text = new string('=', (int)(progress * 10f));
					progress_text += new string('-', 10 - (int)(progress * 10f));
					text = progress_text + "\n\nGRAV LENS\n\n" + fabrication_priority_string;
				}
				else
				{
					text = "GRAV LENS\n\n" + fabrication_priority_string;
				}
				last_progress = progress;
				last_priority = fabrication_priority;
			}
			yield return new WaitForEndOfFrame();
			if (textLabel != null)
			{
				Color orig_colour = textLabel.colour;
				Color darker_colour = orig_colour * 0.8f;
				if (progress < 1f)
				{
					textLabel.colour = darker_colour;
					// realtimeSinceStartup keeps the blink going even when Time.timeScale is zero.
					while((Time.realtimeSinceStartup % 1f) < 0.5f)
						yield return new WaitForEndOfFrame();
					textLabel.colour = orig_colour;
					while((Time.realtimeSinceStartup % 1f) >= 0.5f)
						yield return new WaitForEndOfFrame();
				}
			}
			else
			{
				// With no label there is nothing to blink, so the loop just waits one frame.
				yield return null;
			}
		}
	}
}
/// <summary>
/// Like the lens factory, but with the label "MISSILE".
/// </summary>
public class FabMissileFactory : ObjectPoolFactory<FabMissile>
{
	public static FabMissile GetFabMissileButton(ShipInventory click_grid) 
	{
		MTSTheme theme = MTSTheme.getTheme();
		FabMissile fm = Get("FabMissile", Vector2.zero);
		fm.SetUp(
			Vector2.zero, 
			click_grid.GetCellWidth(), 
			theme.inventoryLineThickness, 
			MTSButton.Style.SQUARE, 
			theme.inventoryLineMaterial, 
			theme.ui_normal, 
			"MISSILE",
			true,
			delegate(MTSButton a) {
				fm.CellClicked(click_grid);
			},
			null,
			null,
			10, false,
			fm.iconMaterial
		);
		fm.FabInit();
		fm.onOverOutDelegate = click_grid.on_over_out;
		return fm;
	}
}
public class FabMissile : FabGeneric {
	
	/// <summary>
	/// Clicking a missile cell advances it to a gravity lens cell.
	/// </summary>
	public override void CellClicked(ShipInventory clickGrid)
	{
		menu.Close();
		clickGrid.menu = null;
		clickGrid.ReplaceButton(this, FabGravityLensFactory.GetFabGravityLensButton(clickGrid));
	}

	public override void FabInit()
	{
		name = "Missile";
		fabrication_priority = FabricationPriority.LOW;
		progress = 0f;
	}

	void OnEnable(){
		StartCoroutine("UpdateText");
	}
	
	/// <summary>
	/// Same redraw and blink loop as the gravity lens cell, with the MISSILE label.
	/// </summary>
	IEnumerator UpdateText()
	{
		float last_progress = -1f;
		FabricationPriority last_priority = FabricationPriority.NONE;
		while (true)
		{
			if ((progress != last_progress) || (last_priority != fabrication_priority))
			{
				if (textLabel != null)
					textLabel.colour = MTSTheme.getTheme().ui_normal;
				if (progress < 1f)
				{
					string progress_text = new string('=', (int)(progress * 10f));
					progress_text += new string('-', 10 - (int)(progress * 10f));
					text = progress_text + "\n\nMISSILE\n\n" + fabrication_priority_string;
				}
				else
				{
					text = "MISSILE\n\n" + fabrication_priority_string;
				}
				last_progress = progress;
				last_priority = fabrication_priority;
			}
			yield return new WaitForEndOfFrame();
			if (textLabel != null)
			{
				Color orig_colour = textLabel.colour;
				Color darker_colour = orig_colour * 0.8f;
				if (progress < 1f)
				{
					textLabel.colour = darker_colour;
					while((Time.realtimeSinceStartup % 1f) < 0.5f)
						yield return new WaitForEndOfFrame();
					textLabel.colour = orig_colour;
					while((Time.realtimeSinceStartup % 1f) >= 0.5f)
						yield return new WaitForEndOfFrame();
				}
			}
			else
			{
				yield return null;
			}
		}
	}
}
