// Job 1: the turn loop of a level.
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
		Assert.Equal(0f, Time.timeScale);
		Vector2 start = ScreenOf(ship.gameObject);
		Assert.Contains("\"SHIP\"", Screen());

		Run("drag 507 410 507 412");
		Assert.Contains("TOO SHORT", Screen());

		Run("drag 507 412 750 450", "dblclick 750 450", "frames 10");
		Assert.Equal(ShipState.Moving, ship.getShipState());
		Assert.Equal(1f, Time.timeScale);
		Run("frames 200");
		Assert.Equal(ShipState.Paused, ship.getShipState());
		Assert.True(ScreenOf(ship.gameObject).x > start.x + 100);
		NoScriptErrors();
	}
}
