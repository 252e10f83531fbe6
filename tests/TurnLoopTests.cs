// The turn loop of a level.
using UnityEngine;
using Xunit;

public class TurnLoopTests : GameTest
{
	[Fact]
	public void PlottedPathIsFollowedWithTimeRunningThenThePausesAtItsEnd()
	{
		Start("tutorial");
		Run("frames 30");
		ShipThrust ship = Find<ShipThrust>("Ship");
		Assert.Equal(ShipState.Paused, ship.getShipState());
		// Paused means time is stopped.
		Assert.Equal(0f, Time.timeScale);
		Vector2 start = ScreenOf(ship.gameObject);
		Assert.Contains("\"SHIP\"", Screen());
		Assert.Contains("PILOT INDUCTION", Screen());

		// A 2-pixel path is refused.
		Run("drag 507 410 507 412");
		Assert.Contains("TOO SHORT", Screen());

		// a path over a world unit long, then its midpoint bent upwards: the induction hints move on
		Run("drag 507 412 860 450", "frames 2");
		Assert.True(ShipThrust.achievements.tutorial_movement);
		// The bend handle sits about midway along the path: ((507 + 860) / 2, (412 + 450) / 2) ≈
		// (684, 431).
		Assert.Contains("button (684, 430) \"\"", Screen());
		Run("drag 684 430 684 600", "frames 240");
		Assert.True(ShipThrust.achievements.tutorial_movement_bend);
		Assert.Contains("button (684, 600) \"\"", Screen());
		Assert.Contains("TO END TURN", Screen());

		// A double click on the path end ends the turn and runs time at normal speed.
		Run("dblclick 860 450", "frames 10");
		Assert.Equal(ShipState.Moving, ship.getShipState());
		Assert.Equal(1f, Time.timeScale);
		Run("frames 200");
		Assert.Equal(ShipState.Paused, ship.getShipState());
		Assert.True(ScreenOf(ship.gameObject).x > start.x + 100);
		Assert.True(ShipThrust.achievements.tutorial_end_turn);
		Assert.Contains("FOR WEAPON MENU", Screen());

		// the weapon menu opened and closed, then the power core moved: on to the buddies, one a turn
		Run("click 500 300 1", "frames 30", "click 500 300 1", "drag 86 384 86 600", "frames 2");
		Assert.True(ShipThrust.achievements.tutorial_weapon_menu);
		Assert.True(ShipThrust.achievements.tutorial_power_balance);
		Run("frames 200");
		Assert.Contains("CONTROLLED BY|SHIELD BUDDY", Screen());
		NoScriptErrors();
	}

	[Fact]
	public void AShipLeftBehindByTheCameraDiesAndRespawnsAtTheCheckpoint()
	{
		Start("tutorial");
		Run("frames 30", "drag 507 410 800 410", "dblclick 800 410", "frames 5");
		ShipThrust ship = Find<ShipThrust>("Ship");
		// shoved back during the move (as a wall or a gravity well would): the path end is now off screen
		ship.transform.position += new Vector3(-2f, 0, 0);
		Run("frames 90");
		Assert.Equal(ShipState.Dead, ship.getShipState());
		Run("frames 200");
		// A destroyed Unity object compares equal to null; the respawned ship is a new object.
		Assert.True(ship == null);
		ShipThrust respawned = Find<ShipThrust>("Ship");
		Assert.Equal(ShipState.Paused, respawned.getShipState());
		Assert.Equal(Obj("Checkpoint").transform.position, respawned.transform.position);
		NoScriptErrors();
	}
}
