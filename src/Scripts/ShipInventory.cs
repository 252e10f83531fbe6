/*
 * A 4-column by 3-row grid of fabrication buttons. Each row has a fixed priority: row 2 high, row
 * 1 medium, row 0 low. SendDust feeds the highest priority with unfinished items, drives four fab
 * animators, and tells observers about finished items. Consume and GetTotalFabricated count only
 * items whose progress is exactly 1.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipInventory : GridMenuLayout {

	int rows = 3;
	int cols = 4;



	public MenuLayout menu; //no need to serialize as automatically regenerated

	MTSButton close_button;

	public OnOverOutDelegate on_over_out;

	public List<System.Action<FabGeneric>> fabricated_observers = new List<System.Action<FabGeneric>> ();

	public void Setup (InventoryState[] inventory_state) {
		MTSTheme theme = MTSTheme.getTheme ();

		align = GridMenuLayout.Align.LEFT;


		SetPosition(Camera.main.ViewportToWorldPoint(new Vector3(0.15f, 0.3f, 0)));


		Dictionary<IntPoint, MTSButton> buts = new Dictionary<IntPoint, MTSButton> ();
		// With no saved state, the grid gets gravity lenses at (2,2), (3,2) and (3,1) and missiles
		// in every other cell, all fully fabricated.
		if (inventory_state == null) {
			for(int x=0;x<cols;x++)
			{
				for(int y=0;y<rows;y++)
				{
					FabGeneric fg; 
					
					if ((y == 2 && (x == 2 || x == 3)) || (y == 1 && x == 3))
						fg = FabGravityLensFactory.GetFabGravityLensButton (this);
					else
						fg = FabMissileFactory.GetFabMissileButton (this);
					
					if (y == 2)
							fg.fabrication_priority = FabGeneric.FabricationPriority.HIGH;
			
					if (y == 1)
							fg.fabrication_priority = FabGeneric.FabricationPriority.MEDIUM;
				
					if (y == 0)
							fg.fabrication_priority = FabGeneric.FabricationPriority.LOW;
					
					fg.SetProgress(1f);
					
					buts.Add(new IntPoint(x,y),fg);
				}
			}
		} else {
			for(int x=0;x<cols;x++)
			{
				for(int y=0;y<rows;y++)
				{
					// Saved state is row-major, so (x=1, y=2) reads entry 9, and the array needs
					// at least rows*cols entries.
					InventoryState state = inventory_state[y*cols+x];
					FabGeneric mb = FabGeneric.CreateFromSerialsedState(state,this);
					buts.Add(new IntPoint(x,y),mb);
				}
			}
		}
		
		SetButtons (buts);
		Show ();
		
		
	}
	
	
	/// <summary>
	/// Applies the same row-priority rule to buttons placed after setup; the casts assume a
	/// FabGeneric.
	/// </summary>
	public override void ReplaceButton(IntPoint pos, MTSButton new_button)
	{
		if (pos.y == 2)
			((FabGeneric)new_button).fabrication_priority = FabGeneric.FabricationPriority.HIGH;

		if (pos.y == 1)
			((FabGeneric)new_button).fabrication_priority = FabGeneric.FabricationPriority.MEDIUM;
		
		if (pos.y == 0)
			((FabGeneric)new_button).fabrication_priority = FabGeneric.FabricationPriority.LOW;
		
		base.ReplaceButton(pos,new_button);
	}
	
	//needed by drag&drop
	public IntPoint GetXYAt(Vector2 position)
	{
		foreach(KeyValuePair<IntPoint, MTSButton> pair in buttons)
		{
			if(pair.Value.isHit(position))
				return pair.Key;
		}
		// Null means no cell was hit.
		return null;
	}
	
	
	//get the cell width of one of the cells
	public float GetCellWidth()
	{	

		
		// The width comes from the screen height: a view 1100 pixels high gives 200.
		return (Camera.main.pixelHeight/5.5f);

	}
	
	

	//count how many of type T have been fabricated
	public int GetTotalFabricated<T>() where T : FabGeneric
	{
		int count = 0;
		foreach(MTSButton b in buttons.Values)
		{
			if(b is T)
			{
				if(((T)b).GetProgress() == 1f)
					count++;
			}
		}
		return count;
	}


	//consume an fabricated item, returns false if there are less than amount fabricated
	public bool Consume<T>(int amount = 1) where T : FabGeneric
	{
		List<FabGeneric> consumers = new List<FabGeneric>();
		foreach(MTSButton b in buttons.Values)
		{
			if(b is T)
			{
				T t = b as T;
				// Takes at most amount finished items and leaves any others finished.
				if(t.GetProgress() == 1f && consumers.Count < amount)
				{	
					consumers.Add(t);
				}
			}

		}

		// Nothing is reset unless the full amount was found; an amount of 0 returns true and
		// consumes nothing.
		if(consumers.Count == amount)
		{
			foreach(FabGeneric f in consumers)
			{
					f.SetProgress(0);
			}
			return true;
		}
	


		return false;

	}
	
	
	//public and private methods to do with the dust fabricating item mechanic

	public bool DustRequired(FabGeneric.FabricationPriority priority = FabGeneric.FabricationPriority.LOW)
	{
		foreach(MTSButton b in buttons.Values)
		{
			FabGeneric fg = b as FabGeneric;
			// Priorities are compared by their enum order, and only unfinished items count.
			if(fg.fabrication_priority >= priority && fg.GetProgress() < 1f)
				return true;
		}
		return false;
	}
	
	public List<FabGeneric> ItemsNeedingFab(FabGeneric.FabricationPriority pri)
	{
		List<FabGeneric> tofab = new List<FabGeneric>();
		
		foreach(MTSButton b in buttons.Values)
		{
			FabGeneric fg = b as FabGeneric;
			if(fg.fabrication_priority == pri && fg.GetProgress() < 1f)
				tofab.Add(fg);
		}
		
		return tofab;
	}
	
	
	/// <summary>
	/// Slots 0 to 3 are filled on first use from the objects named Fab4Anim down to Fab1Anim.
	/// </summary>
	public tk2dSpriteAnimator[] fabAnim = new tk2dSpriteAnimator[4];
	public void SendDust(float amount)
	{
		//cache this animators if needed
		if (fabAnim [0] == null)
						fabAnim [0] = GameObject.Find ("Fab4Anim").GetComponent<tk2dSpriteAnimator> ();

		if (fabAnim [1] == null)
				fabAnim [1] = GameObject.Find ("Fab3Anim").GetComponent<tk2dSpriteAnimator> ();
		
		if (fabAnim [2] == null)
				fabAnim [2] = GameObject.Find ("Fab2Anim").GetComponent<tk2dSpriteAnimator> ();
		
		if (fabAnim [3] == null)
				fabAnim [3] = GameObject.Find ("Fab1Anim").GetComponent<tk2dSpriteAnimator> ();

		
		// Only the first level that has unfinished items gets dust this call.
		List<FabGeneric.FabricationPriority> prii = new List<FabGeneric.FabricationPriority> ();
		prii.Add (FabGeneric.FabricationPriority.HIGH);
		prii.Add (FabGeneric.FabricationPriority.MEDIUM);
		prii.Add (FabGeneric.FabricationPriority.LOW);

		foreach(FabGeneric.FabricationPriority pri in prii)
		{
			List<FabGeneric> tofab = ItemsNeedingFab (pri);
			
			int i = 0;
			if (tofab.Count > 0)
			{
				// Dust is split evenly: an amount of 6 over 3 items gives each item 2.
				float fab_amount = amount/tofab.Count;
				i=0;
				foreach(FabGeneric fg in tofab)
				{
					fg.AddDust(fab_amount);
					if(fg is FabMissile)
					{
							fabAnim[i].Play("MissileFab");
							fabAnim[i].Pause();
					}
					else if(fg is FabGravityLens){
							fabAnim[i].Play("GravLensFab");
							fabAnim[i].Pause();
					}
					// The frame follows progress over 13 frames, so progress 0.5 shows frame 6.
					fabAnim[i].SetFrame((int)(13f * fg.GetProgress()));
					// This fires once per completion, because only unfinished items are in tofab.
					if(fg.GetProgress() == 1f)
					{
							fabAnim[i].Play("Waiting");
							fabAnim[i].Resume();
							fabricated_observers.ForEach(x => x.Invoke(fg));
					}
					i++;
				}
				// Leftover animators go back to Waiting; the four slots expect at most four items
				// per level.
				while(i < 4)
				{
						fabAnim[i].Play("Waiting");
						fabAnim[i++].Resume();
				}
				return;
			}
		}
		
	}	


	
	public override void Hide()
	{
		if(menu != null)
			menu.Close();
		
		base.Hide ();
	}
	
	

	
	public InventoryState[] GetSeralizableState()
	{
		// Writes cells in the same y*cols+x order that Setup reads.
		InventoryState[] grid = new InventoryState[rows * cols];
		
		foreach(KeyValuePair<IntPoint, MTSButton> pair in buttons)
		{
			IntPoint pos = pair.Key;
			
			FabGeneric button = (FabGeneric)pair.Value;
			
			grid[pos.y * cols + pos.x] = button.GetSerializableState();
		}
		return grid;
	}

	public void GodModeFullProgress()
	{
		foreach (FabGeneric fb in buttons.Values) {
			fb.SetProgress(1f);		
		}
	}
}
