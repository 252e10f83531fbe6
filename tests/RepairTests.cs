// Damage and Repair Buddy, the loadout screen, the subsystem repair screen; and the rules
// under them (repair-policy exclusivity, subsystem costs and prerequisites, inventory consume and priorities).
using System.Linq;
using UnityEngine;
using Vectrosity;
using Xunit;

public class RepairTests : GameTest
{
	static GameState State { get { return ShipThrust.gamestate; } }

	/// Plots a move from the ship's end point by (dx, dy) pixels and runs it.
	void Move(float dx, float dy, int frames = 200)
	{
		// The path end is the button labelled SHIP. Dragging it re-plots the path and a double
		// click on the new end ends the turn, so each call is one turn of repairs.
		Vector2 p = UnityEngine.Object.FindObjectsOfType<MTSButton>().First(b => b.text != null && b.text.Contains("SHIP")).screen_position;
		Run("drag " + p.x + " " + p.y + " " + (p.x + dx) + " " + (p.y + dy), "dblclick " + (p.x + dx) + " " + (p.y + dy), "frames " + frames);
	}

	/// The colour of the repair screen box labelled text (its label line, not the shadow).
	static Color Box(string text)
	{
		// Each box is drawn twice under one text, as a black shadow and as the coloured label, so
		// the first non-black active line is the label. Throws if none is showing.
		return VectorLine.HostAll.Where(l => l.active && l.HostText == text).Select(l => l.color).First(c => c != Color.black);
	}

	[Fact]
	public void CollisionsHitShieldsThenHullAndRepairBuddyRepairsByPolicyAndFabricatesWithDust()
	{
		Start("tutorial");
		// Alt+Shift+F1 gives full power first. The 100 hit is absorbed whole and leaves half the
		// shield; the two 200 hits then empty it, and the rest takes a quarter off the hull.
		Run("frames 30", "key F1 alt shift", "frames 2", "collide Ship ExplodeOnHit 100 0", "frames 3");
		Assert.Equal(1f, State.GetHealth());
		Assert.Equal(0.5f, State.shield_power, 3);
		Assert.Contains("SHIELD SAY: Damage fully absorbed by shields.", output.ToString());

		Run("collide Ship ExplodeOnHit 200 0", "frames 3", "collide Ship ExplodeOnHit 200 0", "frames 3");
		Assert.Equal(0f, State.shield_power);
		Assert.Equal(0.75f, State.GetHealth(), 3);
		Assert.Contains("SHIELD SAY: Failed to absorb fully! Damage to superstructure!", output.ToString());

		// Gun damage first: only the gun half of the hull (sections 0-2) gets repaired, with nanodust.
		State.repair_gun_damage = true;
		float[] before = State.leftDamage.Concat(State.rightDamage).Select(d => d.health).ToArray();
		float dust = State.nanodust;
		Move(100, -150);
		float[] after = State.leftDamage.Concat(State.rightDamage).Select(d => d.health).ToArray();
		// Indices 0-5 are the left sections and 6-11 the right; i % 6 < 3 keeps the first three of
		// each side, the gun sections.
		int[] repaired = Enumerable.Range(0, 12).Where(i => after[i] > before[i]).ToArray();
		Assert.NotEmpty(repaired);
		Assert.All(repaired, i => Assert.True(i % 6 < 3));
		Assert.True(State.nanodust < dust);

		State.nanodust = 0.05f;
		// 0.05 dust does not cover the damage left; two turns use it all and the buddy reports the
		// shortfall.
		Move(100, 150); Move(100, -150);
		Assert.True(State.nanodust <= 0);
		Assert.Contains("REPAIR SAY: OUT OF NANODUST! WE NEED MORE FOR REPAIR!", output.ToString());

		// Nothing to repair and damage before fab: the dust goes to the missiles fired.
		ShipInventory inv = Find<ShipThrust>("Ship").inventory;
		// Alt+Shift+F1 again, so there is no damage; taking two missiles then leaves cells to
		// fabricate.
		Run("key F1 alt shift", "frames 2");
		Assert.True(inv.Consume<FabMissile>(2));
		State.nanodust = 0.45f;
		Move(100, 150); Move(100, -150);
		Assert.Contains(inv.ItemsNeedingFab(FabGeneric.FabricationPriority.LOW).Concat(inv.ItemsNeedingFab(FabGeneric.FabricationPriority.MEDIUM)),
			f => f.GetProgress() > 0);
		// Two turns spend the 0.45 dust on fabrication, bringing it below 0.1.
		Assert.True(State.nanodust < 0.1f);
		Assert.Contains("REPAIR SAY: OUT OF NANODUST! WE NEED MORE FOR FABRICATION!", output.ToString());
		NoScriptErrors();
	}

	[Fact]
	public void LoadoutScreenSetsRepairPolicyAndInventoryThenContinuesLoadsOrQuits()
	{
		Start("tutorial");
		Run("frames 30", "key C alt", "frames 60");   // the checkpoint midway: the loadout screen opens at the pause
		ShipThrust ship = Find<ShipThrust>("Ship");
		Assert.True(ship.adjust_loadout);
		string screen = Screen();
		foreach (string s in new[] { "REPAIR AI", "INVENTORY AND FABRICATION", "\"CLOSEST|DAMAGE|FIRST\"", "\"LOW+|FAB BEFORE|DAMAGE\"", "\"Continue\"", "\"Title|Screen\"", "\"   Load|Checkpoint\"" })
			Assert.Contains(s, screen);

		Run("click 384 691", "frames 30");   // GUN DAMAGE FIRST
		Assert.True(State.repair_gun_damage);
		Assert.False(State.repair_closest_damage);
		Run("click 384 691", "frames 30");   // the only one chosen stays chosen
		Assert.True(State.repair_gun_damage);
		Run("click 538 538", "frames 30");   // MED+ FAB BEFORE DAMAGE
		Assert.True(State.repair_med_fab_over_damage);
		Assert.False(State.repair_damage_over_fab);

		// A click cycles missile -> gravity lens -> empty -> missile; the row sets the priority.
		Run("click 223 91", "frames 30");
		InventoryState cell = ship.inventory.GetSeralizableState()[0];
		Assert.Equal("FabGravityLens", cell.type);
		Assert.Equal(FabGeneric.FabricationPriority.LOW, cell.priority);
		Assert.Contains("\"----------||GRAV LENS||LOW PRI\"", Screen());
		// Cell 8 is in the HIGH row. Three clicks from a missile run the whole cycle back to it,
		// and the priority stays HIGH whatever the item.
		string[] cycle = new[] { "FabGravityLens", "FabEmpty", "FabMissile" };
		foreach (string type in cycle)
		{
			Run("click 223 370", "frames 30");
			cell = ship.inventory.GetSeralizableState()[8];
			Assert.Equal(type, cell.type);
			Assert.Equal(FabGeneric.FabricationPriority.HIGH, cell.priority);
		}

		Run("mouse 952 69", "frames 2");
		Assert.Contains("GO AND SHOOT THINGS!", Screen());
		Run("mouse 500 300", "mouse 230 691", "frames 2");
		Assert.Contains("ADJUST DAMAGE HANDLING AND FABRICATION", Screen());

		Run("click 952 691", "frames 30");   // Load Checkpoint: a list of the saved checkpoints
		screen = Screen();
		Assert.Contains("TUTORIAL / TUTORIAL START", screen);
		Assert.Contains("TUTORIAL / TUTORIAL MIDWAY", screen);
		Assert.DoesNotContain("\"Continue\"", screen);
		Run("click 512 691", "frames 60");
		ship = Find<ShipThrust>("Ship");
		// Loading TUTORIAL START puts the ship back at x = 0, paused, with the loadout screen
		// shut.
		Assert.Equal(0f, ship.transform.position.x, 2);
		Assert.False(ship.adjust_loadout);
		Assert.Equal(ShipState.Paused, ship.getShipState());

		Run("key C alt", "frames 60", "click 952 69", "frames 30");   // Continue
		ship = Find<ShipThrust>("Ship");
		Assert.False(ship.adjust_loadout);
		screen = Screen();
		Assert.DoesNotContain("REPAIR AI", screen);
		Assert.Contains("CHECKPOINT: TUTORIAL MIDWAY", screen);
		Assert.Contains("\"SHIP\"", screen);

		Run("key C", "frames 60", "click 952 538", "frames 30");   // back at the checkpoint midway: Title Screen
		Assert.Equal("titlescreen", Application.loadedLevelName);
		NoScriptErrors();
	}

	[Fact]
	public void RepairScreenBuysSubsystemsWithDustShowsErrorsSavesAndAutoShotGatesTheNormalShot()
	{
		Start("greenlight_1", () => new SubsystemStatus { total_nanodust = 3, auto_shot = false }.Save());   // an earlier game's save: 3 and 5 back for the auto shot
		Run("frames 30");
		Assert.Equal(ShipState.Repair, Find<ShipThrust>("Ship").getShipState());
		Assert.Contains("\"NANODUST: 8\"", Screen());
		Run("click 160 460", "frames 30", "click 228 396", "frames 30");   // SMART SHOT, HIGH SHOT POWER: prerequisites missing
		Assert.Equal(Color.red, Box("SMART\nSHOT"));
		Assert.Equal(Color.red, Box("HIGH\nSHOT\nPOWER"));
		// Refused purchases take no dust.
		Assert.Equal(8f, RepairLogic.subsystemStatus.nanodust);

		Run("click 909 179", "frames 30");   // DONE leads on to the pause
		Assert.Equal(ShipState.Paused, Find<ShipThrust>("Ship").getShipState());
		Assert.DoesNotContain("AUTO|SHOT", Screen());
		Run("key F1 alt shift", "frames 2");
		int fired = ShipThrust.achievements.bullets_fired;
		Move(300, 0);
		// With the auto shot given up, not even the normal shot fires during the move.
		Assert.Equal(fired, ShipThrust.achievements.bullets_fired);   // no auto shot, no normal shot

		Run("key R", "frames 30");   // the reloaded level opens on the repair screen again
		Assert.Equal(ShipState.Repair, Find<ShipThrust>("Ship").getShipState());
		Run("click 165 533", "frames 30");   // AUTO SHOT bought
		Assert.True(RepairLogic.subsystemStatus.auto_shot);
		Assert.Equal(Color.green, Box("AUTO\nSHOT"));
		// AUTO SHOT costs 5: 8 - 5 = 3 left.
		Assert.Contains("\"NANODUST: 3\"", Screen());
		Run("click 228 469", "frames 30");   // MED SHOT POWER: not enough dust
		Assert.Equal(Color.red, Box("MED\nSHOT\nPOWER"));
		Assert.False(RepairLogic.subsystemStatus.med_shot_power);

		Run("key A", "frames 2");
		// Load reads the save back, so this checks that A wrote it, not the live status.
		Assert.True(SubsystemStatus.Load().auto_shot);   // A saved over the earlier save

		Run("click 909 179", "frames 30", "click 952 69", "frames 30", "key F1 alt shift", "frames 2");   // DONE, then the loadout screen: Continue
		fired = ShipThrust.achievements.bullets_fired;
		Move(300, 0);
		Assert.True(ShipThrust.achievements.bullets_fired > fired);
		NoScriptErrors();
	}

	[Fact]
	public void RepairPoliciesAreExclusiveWithinTheirGroupAndOneStaysChosen()
	{
		GameState g = new GameState();
		// Choosing one clears the other three of its group.
		g.repair_most_damage = true;
		Assert.Equal(new[] { false, false, false, true }, new[] { g.repair_gun_damage, g.repair_shield_damage, g.repair_closest_damage, g.repair_most_damage });
		g.repair_most_damage = false;   // the only one chosen: refused
		Assert.True(g.repair_most_damage);
		g.repair_shield_damage = true;
		g.repair_shield_damage = false;
		Assert.True(g.repair_shield_damage);
		Assert.True(g.repair_damage_over_fab);   // the other group is untouched

		// The fab group starts on damage before fab; choosing a fab flag clears it.
		g.repair_low_fab_over_damage = true;
		Assert.False(g.repair_damage_over_fab);
		g.repair_high_fab_over_damage = true;
		Assert.Equal(new[] { false, true, false, false }, new[] { g.repair_damage_over_fab, g.repair_high_fab_over_damage, g.repair_med_fab_over_damage, g.repair_low_fab_over_damage });
		g.repair_high_fab_over_damage = false;
		Assert.True(g.repair_high_fab_over_damage);
		Assert.True(g.repair_shield_damage);
	}

	[Fact]
	public void SubsystemsCostDustAndNeedTheirPrerequisites()
	{
		SubsystemStatus s = new SubsystemStatus();
		Assert.Equal(20f, s.nanodust);
		Assert.Throws<SubsystemStatus.PrereqNotMet>(() => s.high_shot_power = true);
		s.med_shot_power = true;
		s.high_shot_power = true;
		// Medium and high shot power together take 10 of the 20.
		Assert.Equal(10f, s.nanodust);
		for (int i = 0; i < 3; i++) { s.high_shot_power = false; s.high_shot_power = true; }   // giving one up refunds it
		Assert.Equal(10f, s.nanodust);
		s.smart_shot = true;
		s.auto_shot = false;   // what needs it goes too
		Assert.False(s.smart_shot);
		Assert.Throws<SubsystemStatus.PrereqNotMet>(() => s.smart_shot = true);
		// Giving up low shot power takes medium and high with it. From 10, auto shot returned 5,
		// smart shot came and went, and medium and high return 10, so the last 5 is low shot
		// power's: 30.
		s.low_shot_power = false;
		Assert.Equal(new[] { false, false }, new[] { s.med_shot_power, s.high_shot_power });
		Assert.Equal(30f, s.nanodust);

		SubsystemStatus poor = new SubsystemStatus { total_nanodust = 4 };
		// With 4 dust the purchase is refused whole: nothing is set and nothing is taken.
		Assert.Throws<SubsystemStatus.NotEnoughNanoDust>(() => poor.med_shot_power = true);
		Assert.False(poor.med_shot_power);
		Assert.Equal(4f, poor.nanodust);
	}

	[Fact]
	public void InventoryConsumesOnlyWholeItemsAndDustGoesToTheHighestPriorityFirst()
	{
		Start("tutorial");
		Run("frames 30");
		ShipInventory inv = Find<ShipThrust>("Ship").inventory;
		Assert.Equal(9, inv.GetTotalFabricated<FabMissile>());
		Assert.False(inv.DustRequired());
		Assert.False(inv.Consume<FabGravityLens>(4));   // only three: none taken
		Assert.Equal(3, inv.GetTotalFabricated<FabGravityLens>());
		Assert.True(inv.Consume<FabMissile>(3));
		Assert.Equal(6, inv.GetTotalFabricated<FabMissile>());
		Assert.True(inv.DustRequired(FabGeneric.FabricationPriority.HIGH));

		// The three missiles taken leave three cells to refill: one in the HIGH row and two in
		// lower rows.
		FabGeneric high = inv.ItemsNeedingFab(FabGeneric.FabricationPriority.HIGH).Single();
		FabGeneric[] lower = inv.ItemsNeedingFab(FabGeneric.FabricationPriority.MEDIUM).Concat(inv.ItemsNeedingFab(FabGeneric.FabricationPriority.LOW)).ToArray();
		Assert.Equal(2, lower.Length);
		int made = 0;
		inv.fabricated_observers.Add(f => made++);
		inv.SendDust(1f);
		// One unit of dust gives 0.4 progress, so an item takes 2.5. The next 2 would bring it to
		// 1.2, but it stops at 1.
		Assert.Equal(0.4f, high.GetProgress(), 3);
		Assert.All(lower, f => Assert.Equal(0f, f.GetProgress()));
		inv.SendDust(2f);   // completes the high one; the rest is not passed on
		Assert.Equal(1f, high.GetProgress());
		Assert.Equal(1, made);
		Assert.False(inv.DustRequired(FabGeneric.FabricationPriority.HIGH));
		inv.SendDust(1f);
		Assert.Equal(0.4f, inv.ItemsNeedingFab(FabGeneric.FabricationPriority.MEDIUM).Single().GetProgress(), 3);
		Assert.All(inv.ItemsNeedingFab(FabGeneric.FabricationPriority.LOW), f => Assert.Equal(0f, f.GetProgress()));
		NoScriptErrors();
	}
}
