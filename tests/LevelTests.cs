// Jobs 2, 6, 9 and 10: keys in a level, the power core, checkpoints and saves, achievements and the score;
// then the rules they rest on: power caps, save merges, achievement counting.
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
	static ShipThrust Ship() { return Find<ShipThrust>("Ship"); }

	[Fact]
	public void LevelKeysRestartJumpBetweenCheckpointsGodModeAndQuit()
	{
		Start("tutorial");
		Run("frames 30", "key F1 alt shift");
		Assert.Equal(1f, Ship().gunPower);
		Assert.Equal(1f, Ship().shieldPower);
		Assert.Equal(100f, ShipThrust.gamestate.nanodust);
		Assert.Equal(1f, ShipThrust.gamestate.GetHealth());
		Assert.All(Ship().inventory.GetSeralizableState(), s => Assert.Equal(1f, s.progress));

		Run("key C alt", "frames 30");
		Assert.Equal(Obj("Checkpoint2").transform.position, Ship().transform.position);
		Run("key C", "frames 30");
		Assert.Equal(Obj("Checkpoint2").transform.position, Ship().transform.position);
		Run("key R", "frames 30");
		Assert.Equal(Obj("Checkpoint").transform.position, Ship().transform.position);
		Assert.Equal(ShipState.Paused, Ship().getShipState());
		Run("key Escape", "frames 5");
		Assert.Equal("titlescreen", Application.loadedLevelName);
		NoScriptErrors();
	}

	[Fact]
	public void PowerKnobAndScrollWheelShiftPowerFlowAndBatteriesRechargeWhileMoving()
	{
		Start("tutorial");
		Run("frames 30");
		tk2dSpriteAnimator toGun = Find<tk2dSpriteAnimator>("PowerToGun"), toShield = Find<tk2dSpriteAnimator>("PowerToShield");
		Run("drag 86 384 86 700");
		Assert.Equal("PowerToHigh", toShield.CurrentClip.name);
		Assert.Equal("PowerToMed", toGun.CurrentClip.name);
		Run("scroll 60");
		Assert.Equal("PowerToMed", toShield.CurrentClip.name);
		Assert.Equal("PowerToHigh", toGun.CurrentClip.name);

		Assert.Equal(0f, Ship().shieldPower);
		Run("drag 507 410 850 410", "dblclick 850 410", "frames 30");
		Assert.Equal(ShipState.Moving, Ship().getShipState());
		Assert.InRange(Ship().shieldPower, 0.05f, 0.5f);
		Run("frames 100");
		Assert.Contains("LOW BATTERY WARNING!", Screen());
		NoScriptErrors();
	}

	static void ClickButton(string text)
	{
		MTSButton b = Object.FindObjectsOfType<MTSButton>().First(x => x.text.Contains(text));
		Game.Execute("click " + b.screen_position.x + " " + b.screen_position.y);
	}

	[Fact]
	public void PassingACheckpointSavesMergedDustAndTheLevelAndLoadListRestoreIt()
	{
		Start("tutorial");
		Run("frames 30");
		Assert.Equal(new[] { "Checkpoint" }, GameStates.Load().states.Select(s => s.name));

		Run("key C alt", "frames 30");
		ClickButton("Load");
		Run("frames 30");
		ClickButton("Tutorial start");
		Run("frames 30");
		Assert.Equal(Obj("Checkpoint").transform.position, Ship().transform.position);
		Assert.Equal(30f, GameStates.Load().states.Single(s => s.name == "Checkpoint2").state.nanodust);

		// more dust than the last run through Checkpoint2 (brought near so one turn passes it): merged forward
		ShipThrust.gamestate.nanodust = 50;
		Obj("Checkpoint2").transform.position = new Vector3(0.2f, 0, 0);
		Run("drag 507 410 850 410", "dblclick 850 410", "frames 200");
		string screen = Screen();
		Assert.Contains("VS PREVIOUS CHECKPOINT BEST", screen);
		Assert.Contains("MULTIVERSAL NANO DUST FUTURE MERGE", screen);
		GameStates saved = GameStates.Load();
		Assert.Equal("Checkpoint2", saved.checkpoint_name);
		Assert.Equal("Tutorial midway", saved.gamestate.description);
		Assert.True(saved.gamestate.nanodust > 30);

		Run("key C", "frames 30");
		Assert.Equal("Tutorial midway", ShipThrust.gamestate.description);
		Assert.InRange(ShipThrust.gamestate.nanodust, saved.gamestate.nanodust - 1, saved.gamestate.nanodust);
		NoScriptErrors();
	}

	[Fact]
	public void KillsShowAnAchievementAndRaiseTheScoreDisplay()
	{
		Start("tutorial");
		Run("frames 30");
		foreach (string name in new[] { "PathBaddie", "BulletTurret", "MissileTurret", "LaserTurret", "ForceBaddie" })
			Obj(name).SendMessage("ApplyDamage", 100f);
		Run("frames 10");
		Assert.Equal(5, ShipThrust.achievements.kills);
		string screen = Screen();
		Assert.Contains("\"ACHIEVEMENT: KILLBOT JUNIOR (5+ KILLS)\"", screen);
		Assert.Contains("\"5000\"", screen);
		Run("frames 700");
		Assert.DoesNotContain("KILLBOT", Screen());
		Run("collide Ship SpikeWall", "collide Ship SpikeWall", "collide Ship SpikeWall", "collide Ship SpikeWall", "collide Ship SpikeWall");
		Assert.Contains("ACHIEVEMENT: SUNDAY DRIVER", Screen());
		NoScriptErrors();
	}
}
