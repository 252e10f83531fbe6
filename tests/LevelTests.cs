// Keys in a level, the power core, checkpoints and saves, achievements and the score;
// then the rules they rest on: power caps, save merges, achievement counting.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the tutorial through keys and clicks for checkpoints, power and score, then calls the
/// state classes directly to pin down capping, save merging and achievement counting.
/// </summary>
public class LevelTests : GameTest
{
	/// <summary>
	/// Looked up afresh on each call, so checks after a restart or jump read the ship currently in
	/// the scene.
	/// </summary>
	static ShipThrust Ship() { return Find<ShipThrust>("Ship"); }

	[Fact]
	public void LevelKeysRestartJumpBetweenCheckpointsGodModeAndQuit()
	{
		Start("tutorial");
		// Alt+Shift+F1 fills gun and shield power, sets dust to 100 and health to full, and
		// completes every inventory item.
		Run("frames 30", "key F1 alt shift");
		Assert.Equal(1f, Ship().gunPower);
		Assert.Equal(1f, Ship().shieldPower);
		Assert.Equal(100f, ShipThrust.gamestate.nanodust);
		Assert.Equal(1f, ShipThrust.gamestate.GetHealth());
		Assert.All(Ship().inventory.GetSeralizableState(), s => Assert.Equal(1f, s.progress));

		// Alt+C jumps to the midway checkpoint, C alone returns to the last checkpoint reached,
		// and R restarts at the first one, paused.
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
		// Dragging the knob at x 86 from y 384 down to 700 sends more power to the shield. Scroll
		// 60 then shifts it back towards the gun.
		Run("drag 86 384 86 700");
		Assert.Equal("PowerToHigh", toShield.CurrentClip.name);
		Assert.Equal("PowerToMed", toGun.CurrentClip.name);
		Run("scroll 60");
		Assert.Equal("PowerToMed", toShield.CurrentClip.name);
		Assert.Equal("PowerToHigh", toGun.CurrentClip.name);

		Assert.Equal(0f, Ship().shieldPower);
		// Dragging from the ship at (507, 410) and double-clicking the end starts a move, during
		// which shield power recharges from 0.
		Run("drag 507 410 850 410", "dblclick 850 410", "frames 30");
		Assert.Equal(ShipState.Moving, Ship().getShipState());
		Assert.InRange(Ship().shieldPower, 0.05f, 0.5f);
		Run("frames 100");
		Assert.Contains("LOW BATTERY WARNING!", Screen());
		NoScriptErrors();
	}

	static void ClickButton(string text)
	{
		// First throws if no button's text contains the string. The click is sent at the button's
		// stored screen position.
		MTSButton b = Object.FindObjectsOfType<MTSButton>().First(x => x.text.Contains(text));
		Game.Execute("click " + b.screen_position.x + " " + b.screen_position.y);
	}

	[Fact]
	public void PassingACheckpointSavesMergedDustAndTheLevelAndLoadListRestoreIt()
	{
		Start("tutorial");
		Run("frames 30");
		// Only the starting checkpoint is saved right after the level loads.
		Assert.Equal(new[] { "Checkpoint" }, GameStates.Load().states.Select(s => s.name));

		Run("key C alt", "frames 30");
		ClickButton("Load");
		Run("frames 30");
		ClickButton("Tutorial start");
		Run("frames 30");
		Assert.Equal(Obj("Checkpoint").transform.position, Ship().transform.position);
		// The jump to Checkpoint2 saved it with 30 dust.
		Assert.Equal(30f, GameStates.Load().states.Single(s => s.name == "Checkpoint2").state.nanodust);

		// more dust than the last run through Checkpoint2 (brought near so one turn passes it): merged forward
		ShipThrust.gamestate.nanodust = 50;
		// Moved next to the ship's start, so the one turn below passes it.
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
		// Allows up to one dust less than the saved value.
		Assert.InRange(ShipThrust.gamestate.nanodust, saved.gamestate.nanodust - 1, saved.gamestate.nanodust);

		// less dust than the best run through it: the best comes back
		Run("key R", "frames 30");
		ShipThrust.gamestate.nanodust = 10;
		Obj("Checkpoint2").transform.position = new Vector3(0.2f, 0, 0);
		Run("drag 507 410 850 410", "dblclick 850 410", "frames 200");
		Assert.Contains("MULTIVERSAL NANO DUST PASTWARD MERGE", Screen());
		Assert.True(ShipThrust.gamestate.nanodust > 30);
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
		// 5000 matches five kills at 1000 each, the session score given per kill in the save test
		// below.
		Assert.Contains("5000\"", screen);
		// After 700 frames the banner has gone.
		Run("frames 700");
		Assert.DoesNotContain("KILLBOT", Screen());
		// Five crashes into the spike wall earn SUNDAY DRIVER.
		Run("collide Ship SpikeWall", "collide Ship SpikeWall", "collide Ship SpikeWall", "collide Ship SpikeWall", "collide Ship SpikeWall");
		Assert.Contains("ACHIEVEMENT: SUNDAY DRIVER", Screen());
		NoScriptErrors();
	}

	[Fact]
	public void PowerIsCappedBetweenEmptyAndFullAndShieldsPassTheOverflowToTheHull()
	{
		Start("tutorial");
		Run("frames 30");
		ShipThrust ship = Ship();
		ship.gunPower = 0.6f;
		// The setter stores the capped value, then throws. The remainder is the part over the cap,
		// 1.3 - 1 = 0.3.
		ShipThrust.GunPowerCappedException over = Assert.Throws<ShipThrust.GunPowerCappedException>(() => ship.gunPower = 1.3f);
		Assert.Equal(1f, ship.gunPower);
		Assert.Equal(0.3f, over._remainder, 4);
		// Reverting restores the value from before the throwing set, 0.6, not the cap.
		over.revertToPreCappedValue();
		Assert.Equal(0.6f, ship.gunPower);

		ship.shieldPower = 0.2f;
		ShipThrust.ShieldPowerCappedException under = Assert.Throws<ShipThrust.ShieldPowerCappedException>(() => ship.shieldPower = -0.5f);
		Assert.Equal(0f, ship.shieldPower);
		// Below the floor, the remainder is the requested value minus 0, so the whole -0.5.
		Assert.Equal(-0.5f, under._remainder);
		under.revertToPreCappedValue();
		Assert.Equal(0.2f, ship.shieldPower);

		DashboardScript dashboard = Find<DashboardScript>("Dashboard");
		float health = ShipThrust.gamestate.GetHealth();
		dashboard.TakeDamage(0.05f);
		// Damage of 0.05 is taken from shields alone, 0.2 - 0.05 = 0.15, leaving health unchanged.
		Assert.Equal(0.15f, ship.shieldPower, 4);
		Assert.Equal(health, ShipThrust.gamestate.GetHealth());
		dashboard.TakeDamage(0.35f);
		Assert.Equal(0f, ship.shieldPower);
		// Damage of 0.35 against 0.15 of shields leaves 0.2 of overflow, and health drops by half
		// of it, 0.1.
		Assert.Equal(health - 0.2f / 2, ShipThrust.gamestate.GetHealth(), 3);
	}

	[Fact]
	public void SavingAtACheckpointKeepsTheBestAndCarriesGainsToLaterCheckpoints()
	{
		Start("tutorial");
		Run("frames 30");
		GameStates states = new GameStates();
		foreach (string name in new[] { "A", "B", "C" })
		{
			states.checkpoint_name = name;
			states.gamestate.score = 100;
			// One GameStates saves A, B and C in order, each with score 100 and the default 30
			// dust.
			states.Save(Ship());
		}
		states.checkpoint_name = "B";
		states.gamestate.nanodust = 50;
		states.gamestate.score = 250;
		states.achievements.kills = 1; // session score 1000, added to the score when saving
		// Resaving B with dust 50 and score 250 + 1000 session = 1250 carries both values forward
		// to C but leaves A at 30 and 100. The save also resets the session score.
		states.Save(Ship());
		Assert.Equal(new[] { 30f, 50f, 50f }, states.states.Select(s => s.state.nanodust));
		Assert.Equal(new[] { 100, 1250, 1250 }, states.states.Select(s => s.state.score));
		Assert.Equal(0, states.achievements.GetSessionScore());

		GameStates loaded = GameStates.Load();
		Assert.Equal("B", loaded.checkpoint_name);
		Assert.Equal(1250, loaded.gamestate.score);
		// The loaded current state is a separate object from the stored B entry.
		Assert.NotSame(loaded.states[1].state, loaded.gamestate);
		Assert.Equal(1, loaded.achievements.kills);
		Assert.Equal(0, loaded.achievements.GetSessionScore());

		loaded.checkpoint_name = "Z";
		// Saving under a name not in the list with the true flag gives a score of 0 and adds no
		// fourth entry.
		loaded.Save(Ship(), true);
		Assert.Equal(0, GameStates.Load().gamestate.score);
		Assert.Equal(3, GameStates.Load().states.Length);
	}

	[Fact]
	public void AchievementsAreAnnouncedOnceWhenACountCrossesItsNextThreshold()
	{
		Start("tutorial");
		Run("frames 30");
		Achievements a = ShipThrust.achievements;
		a.kills = 5;
		// Going from 5 to 60 kills crosses the next threshold.
		a.kills = 60;
		Assert.Contains("KILLBOT SENIOR", Screen());

		a.flying_time += 6;
		Assert.Contains("LONG DISTANCE FLYER", Screen());
		a.bullets_dodged = 50;
		Assert.Contains("NOT EVEN THERE", Screen());
		a.flying_time += 6;
		// A second flying-time step leaves the dodge announcement in place, so the first
		// flying-time achievement is not announced again.
		Assert.Contains("NOT EVEN THERE", Screen());
		// 60 kills × 1000 + 50 dodges × 100 = 65000. Flying time adds nothing to the session
		// score.
		Assert.Equal(60 * 1000 + 50 * 100, a.GetSessionScore());
		a.ResetSessionScore();
		a.damage += 2;
		// After the reset, 2 units of damage score 20, so 10 per unit.
		Assert.Equal(20, a.GetSessionScore());
	}
}
