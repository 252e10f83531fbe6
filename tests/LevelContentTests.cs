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

	void TurnsUntil(System.Func<bool> done, int max = 12)
	{
		for (int k = 0; k < max && !done(); k++) Turns(1);
		Assert.True(done());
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
		Assert.True(ShipThrust.achievements.bullets_fired_at_you > 0);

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

	[Fact]
	public void NanodustNearTheShipIsCollectedForFiveDust()
	{
		StartTutorial();
		Assert.Contains("COLLECT NANODUST", Screen());            // first-time hint from Repair Buddy
		Assert.True(ShipThrust.achievements.tutorial_nano_dust);
		GameObject dust = Obj("NanoDustPickup");
		float before = 0;
		TurnsUntil(() => { bool gone = !dust.activeSelf; if (!gone) before = ShipThrust.gamestate.nanodust; return gone; });
		Assert.InRange(ShipThrust.gamestate.nanodust - before, 4.5f, 5f);
		Assert.Contains("REPAIR SAY: Nanodust Collected.", output.ToString());
		NoScriptErrors();
	}

	[Fact]
	public void LevelScriptsCommentScrollAndHoldForTheBossUntilItsPartsAreGone()
	{
		StartTutorial();
		ShipThrust ship = Find<ShipThrust>("Ship");
		Transform cam = Camera.main.transform, bg = Obj("Background").transform;
		TurnsUntil(() => cam.position.x > 0.8f);
		Assert.Contains("CONTACTS AHEAD.|STAY SHARP.", Screen());   // BuddyComment passed
		Assert.Equal(cam.position.x * 0.25f, bg.position.x, 3);     // parallax
		Run("key B alt");
		Assert.False(bg.gameObject.activeSelf);
		Run("key B alt");
		Assert.True(bg.gameObject.activeSelf);

		Run("collide BossGate Ship 10 0", "frames 2");              // the gate dies and frees the boss
		Assert.True(Obj("Boss").activeInHierarchy);
		Assert.Equal(0f, ship.constantMoveSpeed);
		TurnsUntil(() => output.ToString().Contains("GUN SAY: 1 missile turrets and 1 lasers to destroy!"), 25);
		Assert.Contains("GUN SAY: Hey! He's got two of 'em!", output.ToString());
		Assert.Matches(@"text   \(512, \d+\) ""\d+ SECS / \d+ SECS / \d+""", Screen());  // boss timer in Score
		float camX = cam.position.x;
		Turns(1);
		Assert.Equal(camX, cam.position.x, 3);                     // scrolling held

		Run("collide BossMissileTurret Ship 10 0", "collide BossLaser Ship 10 0");
		Assert.NotNull(Obj("Boss"));
		TurnsUntil(() => Obj("Boss") == null, 4);                  // all watched parts gone: boss dies
		Assert.Equal(0.3f, ship.constantMoveSpeed);
		Assert.Matches(@"""\d+ SECS / \d+ SECS""", Screen());            // Notify of the boss time
		NoScriptErrors();
	}
}
