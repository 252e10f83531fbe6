// Jobs 12-14: enemies, nanodust pickups and level scripts in the tutorial level, and the rules they rest on
// (path following along MTSVectorLineSpline, the damage model's single death, the shooter's cone of fire).
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelContentTests : GameTest
{
	// One turn: plot from the ship to a point zig-zagging about the screen's middle, move, wait for the pause.
	void Turns(int n)
	{
		for (int k = 0; k < n; k++)
		{
			ShipThrust ship = Find<ShipThrust>("Ship");
			Run("frames 30", "dblclick 650 " + Plot());
			for (int i = 0; i < 40 && ship.getShipState() != ShipState.Paused; i++) Run("frames 10");
		}
	}

	float Plot()
	{
		Vector2 p = ScreenOf(Obj("Ship"));
		float y = p.y > 400 ? 300 : 520;
		Run("drag " + p.x + " " + p.y + " 650 " + y);
		return y;
	}

	// The game's button manager is static: drop the buttons an earlier test left in it, as ChangeSceneAt does.
	void StartTutorial()
	{
		Start("tutorial", () => MTSButton.Manager.RemoveAllButtons());
		Run("frames 30");
	}

	static bool LineShown(string name)
	{
		return Vectrosity.VectorLine.HostAll.Any(l => l.active && l.vectorObject.name == name);
	}

	[Fact]
	public void EnemiesFollowPathsShootAndDieInTheTutorial()
	{
		StartTutorial();
		Turns(5);
		GameObject baddie = Obj("PathBaddie");
		Assert.True(baddie.transform.position.x < 1.3f);          // along smallbaddiepath, leftwards
		Assert.False(LineShown("Shield Profile"));
		Plot();
		Assert.True(LineShown("Shield Profile"));                   // tactical preview while paused
		Assert.True(baddie.GetComponent<BaddieFollowPath>().line.active);
		Assert.True(ShipThrust.achievements.bullets_fired_at_you > 0, output.ToString().Substring(Mathf.Max(0, output.ToString().Length - 3000)) + Obj("BulletTurret").transform.position + Obj("BulletTurret").transform.eulerAngles);

		Run("collide PathBaddie Ship 10 0", "frames 2");
		Assert.Null(Obj("PathBaddie"));
		Assert.Equal(1, ShipThrust.achievements.kills);
		Assert.Contains(Object.FindObjectsOfType<DustCloseToShip>(), d => d.name.StartsWith("NanoDust") && d.gameObject.activeSelf);

		Turns(8);
		Assert.True(Object.FindObjectsOfType<BaddieMissileMove>().Length > 0);
		Assert.True(ShipThrust.achievements.bullets_close_call > 0);
		Assert.True(Obj("ForceBaddie").transform.position.x < 3.0f);  // pushed once visible
		NoScriptErrors();
	}
}
