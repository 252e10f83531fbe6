// Enemies, nanodust pickups and level scripts in the tutorial level, and the rules they rest on
// (path following along MTSVectorLineSpline, the damage model's single death, the shooter's cone of fire).
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// Plays the tutorial through the harness's command strings (frames, drag, dblclick, collide,
/// trigger, key) and checks what the level's objects do, then builds bare objects by hand to pin
/// down the rules behind them.
/// </summary>
public class LevelContentTests : GameTest
{
	// One turn: plot from the ship to a point zig-zagging about the screen's middle, move, wait for the pause.
	void Turns(int n)
	{
		for (int k = 0; k < n; k++)
		{
			ShipThrust ship = Find<ShipThrust>("Ship");
			Run("frames 30", "dblclick 650 " + Plot());
			// Waits in batches of 10 frames, at most 40 batches (400 frames), and stops early once
			// the ship is paused again. A turn that never pauses is not an error here; callers
			// assert on the outcome instead.
			for (int i = 0; i < 40 && ship.getShipState() != ShipState.Paused; i++) Run("frames 10");
		}
	}

	void TurnsUntil(System.Func<bool> done, int max = 12)
	{
		// The condition is checked before each turn, so no turn runs if it already holds. The
		// final assert makes a condition never met within max turns fail the test rather than pass
		// silently.
		for (int k = 0; k < max && !done(); k++) Turns(1);
		Assert.True(done());
	}

	float Plot()
	{
		Vector2 p = ScreenOf(Obj("Ship"));
		// Alternates the target height: a ship below y 400 is sent to 300, otherwise to 520. For
		// example, a ship at (507, 410) gives a drag to (650, 300), and the next turn goes back
		// towards 520.
		float y = p.y > 400 ? 300 : 520;
		Run("drag " + p.x + " " + p.y + " 650 " + y);
		// Turns appends this y to "dblclick 650 ", so the double-click lands on the end of the
		// plotted line and starts the move.
		return y;
	}

	void StartTutorial()
	{
		Start("tutorial");
		// Lets the scene settle for 30 frames before any input is sent.
		Run("frames 30");
	}

	static bool LineShown(string name)
	{
		// Matches only active lines, so a hidden line of the same name counts as not shown.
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
		// Plotting without the double-click leaves the ship paused, which is when the preview is
		// checked.
		Plot();
		Assert.True(LineShown("Shield Profile"));                   // tactical preview while paused
		Assert.True(baddie.GetComponent<BaddieFollowPath>().line.active);
		Assert.True(ShipThrust.achievements.bullets_fired_at_you > 0);

		// The two frames let the collision be handled before the baddie's removal and the kill
		// count are checked.
		Run("collide PathBaddie Ship 10 0", "frames 2");
		Assert.Null(Obj("PathBaddie"));
		Assert.Equal(1, ShipThrust.achievements.kills);
		// The kill drops dust that is still active in the scene.
		Assert.Contains(Object.FindObjectsOfType<DustCloseToShip>(), d => d.name.StartsWith("NanoDust") && d.gameObject.activeSelf);

		Turns(8);
		// First throws if no missile was launched during the eight turns, so this also checks that
		// one is in flight.
		BaddieMissileMove missile = Object.FindObjectsOfType<BaddieMissileMove>().First();
		Host.Collide(missile.gameObject, Obj("Ship"), Vector2.zero);
		Run("frames 2");
		Assert.False(missile.gameObject.activeSelf);               // exploded on the ship
		Assert.Contains("REPAIR SAY: OOF!", output.ToString());
		Assert.NotEmpty(Obj("LaserTurret").GetComponentsInChildren<LaserDamage>(true));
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
		// Records the dust total on every check while the pickup is still there. When it
		// disappears, before holds the total from the last turn before collection.
		TurnsUntil(() => { bool gone = !dust.activeSelf; if (!gone) before = ShipThrust.gamestate.nanodust; return gone; });
		// Accepts a gain of 4.5 to 5 rather than exactly 5.
		Assert.InRange(ShipThrust.gamestate.nanodust - before, 4.5f, 5f);
		Assert.Contains("REPAIR SAY: Nanodust Collected.", output.ToString());
		NoScriptErrors();
	}

	[Fact]
	public void DustDroppedByAKillAwayFromTheShipWaitsThereUntilTheShipReachesIt()
	{
		StartTutorial();
		var gains = new System.Collections.Generic.List<float>();
		float last = ShipThrust.gamestate.nanodust;
		// The observer records only increases and moves last on every call, so spending is ignored
		// and gains holds each separate pickup amount.
		ShipThrust.gamestate.nanodust_observers.Add(d => { if (d > last) gains.Add(d - last); last = d; });
		Run("collide PathBaddie SpikeWall 10 0", "frames 30");   // the path baddie drops its dust far from the ship
		Assert.Contains("\"DUST: 30\"", Screen());
		MoveShipTo(new Vector2(920, 400));                        // below the tutorial's own pickup
		// No gain yet shows the dropped dust did not travel to the ship on its own.
		Assert.Empty(gains);
		GameObject dust = Obj("NanoDust(Clone)");
		MoveShipTo(ScreenOf(dust));
		Assert.False(dust.activeSelf);
		// Exactly one gain of 5 shows the dust was taken once, on contact.
		Assert.Equal(new[] { 5f }, gains);
		NoScriptErrors();
	}

	void MoveShipTo(Vector2 to)
	{
		Vector2 from = ScreenOf(Obj("Ship"));
		// Coordinates are rounded to whole pixels for the command string. The drag plots the path,
		// the double-click at the same end commits it, and 200 frames let the move finish.
		string end = Mathf.RoundToInt(to.x) + " " + Mathf.RoundToInt(to.y);
		Run("drag " + Mathf.RoundToInt(from.x) + " " + Mathf.RoundToInt(from.y) + " " + end, "dblclick " + end, "frames 200");
	}

	[Fact]
	public void LevelScriptsCommentScrollAndHoldForTheBossUntilItsPartsAreGone()
	{
		StartTutorial();
		ShipThrust ship = Find<ShipThrust>("Ship");
		Transform cam = Camera.main.transform, bg = Obj("Background").transform;
		Renderer eyes = Obj("Eyes").GetComponent<Renderer>();
		bool blinked = false;
		// Samples 20 single frames, because a blink may last only one frame and could be missed
		// between larger steps.
		for (int i = 0; i < 20; i++) { Run("frames 1"); blinked |= !eyes.enabled; }
		Assert.True(blinked);                                        // buddy eyes flash on low power
		Assert.Equal(3.2f, bg.localScale.x, 3);                      // resized to the camera's width, not mirrored
		// Turns until the camera has scrolled past x 0.8, failing after the default 12 turns.
		TurnsUntil(() => cam.position.x > 0.8f);
		Assert.Contains("CONTACTS AHEAD.|STAY SHARP.", Screen());   // BuddyComment passed
		Assert.Equal(cam.position.x * 0.25f, bg.position.x, 3);     // parallax
		string screen = Screen();
		Assert.Contains("GUN BUDDY ONLINE", screen);                 // set pieces talk
		Assert.Contains("\"I, MARUNDUS, LAST OF MY ENSLAVED PEOPLE AND SOON", screen);
		Assert.NotEqual(0f, Obj("WavingArm").transform.eulerAngles.z);
		Assert.True(Obj("FadeSign").GetComponent<Renderer>().material.color.a > 0.5f);
		Run("key B alt");
		// Alt+B toggles the background off, and the second press brings it back.
		Assert.False(bg.gameObject.activeSelf);
		Run("key B alt");
		Assert.True(bg.gameObject.activeSelf);

		Run("collide BossGate Ship 10 0", "frames 2");              // the gate dies and frees the boss
		Assert.True(Obj("Boss").activeInHierarchy);
		// Scrolling speed drops to zero while the boss fight lasts.
		Assert.Equal(0f, ship.constantMoveSpeed);
		TurnsUntil(() => output.ToString().Contains("GUN SAY: 1 missile turrets and 1 lasers to destroy!"), 25);
		Assert.Contains("GUN SAY: Hey! He's got two of 'em!", output.ToString());
		Assert.Matches(@"text   \(512, \d+\) ""\d+ SECS / \d+ SECS / \d+""", Screen());  // boss timer in Score
		float camX = cam.position.x;
		Turns(1);
		// A whole turn later the camera has not moved, within three decimal places.
		Assert.Equal(camX, cam.position.x, 3);                     // scrolling held

		// Both watched parts are hit in the same batch of commands.
		Run("collide BossMissileTurret Ship 10 0", "collide BossLaser Ship 10 0");
		Assert.NotNull(Obj("Boss"));
		TurnsUntil(() => Obj("Boss") == null, 4);                  // all watched parts gone: boss dies
		// Once the boss is gone, scrolling resumes at 0.3.
		Assert.Equal(0.3f, ship.constantMoveSpeed);
		Assert.Matches(@"""\d+ SECS / \d+ SECS""", Screen());            // Notify of the boss time
		NoScriptErrors();
	}

	// Rule tests: the tutorial stays paused, so time is let run here by hand.
	static void RunTime() { Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f; }

	/// <summary>
	/// The object is built inactive and returned that way. Callers add and configure components and
	/// then activate it, so Awake runs with their fields set. A gravity scale of 0.5 lets later
	/// checks tell whether a path follower cleared it.
	/// </summary>
	static GameObject Body(string name, float x, float y, out Rigidbody2D rb)
	{
		GameObject g = new GameObject(name);
		g.SetActive(false);                                         // fields set before Awake, as in a scene
		g.transform.position = new Vector3(x, y, 0);
		rb = g.AddComponent<Rigidbody2D>();
		rb.gravityScale = 0.5f;
		return g;
	}

	[Fact]
	public void PathFollowersMoveAlongTheSplineLoopEndBendAndGetUnstuck()
	{
		StartTutorial();
		Rigidbody2D rb;
		// Four followers start at x 5, a unit or more apart. Looper wraps, Once ends its path and
		// may give it up when stuck, Waiter starts only on a trigger, and Bent runs the same path
		// as Once past a gravity well.
		BaddieFollowPath loop = Body("Looper", 5, 0, out rb).AddComponent<BaddieFollowPath>();
		loop.pathName = "loop"; loop.loopPath = true; loop.movePixelsPerSecond = 1f;
		BaddieFollowPath once = Body("Once", 5, 1, out rb).AddComponent<BaddieFollowPath>();
		once.pathName = "smallbaddiepath"; once.movePixelsPerSecond = 3f; once.endPathWhenStuck = true;
		int ends = 0;
		once.OnEndCall(g => ends++);
		BaddieFollowPath waits = Body("Waiter", 5, -1, out rb).AddComponent<BaddieFollowPath>();
		waits.pathName = "loop"; waits.on_trigger = true;
		waits.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
		waits.gameObject.AddComponent<MeshRenderer>();
		BaddieFollowPath bent = Body("Bent", 5, -2.5f, out rb).AddComponent<BaddieFollowPath>();
		bent.pathName = "smallbaddiepath"; bent.movePixelsPerSecond = 3f;
		foreach (BaddieFollowPath f in new[] { loop, once, waits, bent }) f.gameObject.SetActive(true);
		GameObject well = (GameObject)Object.Instantiate(Resources.Load("GravityWell"), new Vector3(4.3f, -2.7f, 0), Quaternion.identity);
		well.GetComponent<GravityWell>().radius = 0.5f;             // bends only the path passing it
		// rb is the last body built, Bent's.
		Assert.Equal(0f, rb.gravityScale);                          // the path, not gravity, moves it

		RunTime();
		Run("frames 30");                                           // 0.5 s: half a unit along the loop
		// The expected position is the start plus the path's offset at distance 0.5. At
		// movePixelsPerSecond 1, 0.5 s of running gives exactly that distance.
		Vector2 expect = new Vector2(5, 0) + loop.line.GetPoint(0.5f) - loop.line.GetPoint(0);
		Assert.InRange(Vector2.Distance(Obj("Looper").transform.position, expect), 0f, 0.03f);
		// Waiter has not moved, because it waits for a trigger.
		Assert.Equal(new Vector3(5, -1, 0), Obj("Waiter").transform.position);

		float length = loop.line.GetLength();
		// About length seconds more at 60 fps puts Looper at roughly length + 0.5 along the path.
		// Wrapping brings that back to about 0.5, which the next line checks. The same span lets
		// Once, at speed 3, reach its end.
		Run("trigger Waiter Ship enter", "frames " + (int)(length * 60 + 1));
		Assert.InRange(loop.pixelsThruPath, 0.4f, 0.6f);           // wrapped round past its length
		Assert.NotEqual(new Vector3(5, -1, 0), Obj("Waiter").transform.position);
		Vector2 end = new Vector2(5, 1) + once.line.GetPoint(once.line.GetLength()) - once.line.GetPoint(0);
		Assert.InRange(Vector2.Distance(Obj("Once").transform.position, end), 0f, 0.03f);
		Assert.True(ends > 0);
		Vector2 straight = (Vector2)Obj("Once").transform.position - new Vector2(5, 1);
		// Once and Bent follow the same path at the same speed, so a displacement more than 0.1
		// away from Once's shows the well bent Bent's route.
		Assert.True(Vector2.Distance((Vector2)bent.transform.position - new Vector2(5, -2.5f), straight) > 0.1f);

		// 21 stuck collisions are sent within one frame.
		for (int i = 0; i < 21; i++) Host.Collide(Obj("Once"), Obj("SpikeWall"), Vector2.zero, true);
		Run("frames 1");
		Assert.Null(Obj("Once").GetComponent<BaddieFollowPath>());   // stuck: gives up its path
		// Giving up the path restores the gravity scale set in Body.
		Assert.Equal(0.5f, Obj("Once").GetComponent<Rigidbody2D>().gravityScale);
		NoScriptErrors();
	}

	[Fact]
	public void BaddieDiesOnceReleasesChildrenAndIgnoresBulletImpacts()
	{
		StartTutorial();
		Rigidbody2D rb;
		GameObject block = Body("ShootableBlock1", 1, 0.5f, out rb);
		block.AddComponent<MeshRenderer>(); block.AddComponent<BoxCollider2D>();
		// The block's inactive children are to be activated when it dies.
		block.AddComponent<BaddieDamageModel>().enable_children_on_death = true;
		GameObject child = new GameObject("Freed");
		child.transform.parent = block.transform;
		child.SetActive(false);
		block.SetActive(true);
		Run("frames 3");
		Material m = block.GetComponent<Renderer>().material;
		// No flash at rest.
		Assert.Equal(Color.clear, m.GetColor("_FlashColor"));

		GameObject shot = new GameObject("Shot");
		shot.tag = "IgnoreImpactDamage"; shot.AddComponent<BoxCollider2D>();
		Host.Collide(block, shot, new Vector2(9, 0));              // bullets do their damage, not impacts
		Run("frames 1");
		Assert.NotNull(Obj("ShootableBlock1"));
		Assert.Equal(Color.clear, m.GetColor("_FlashColor"));
		Host.Collide(block, Obj("Ship"), new Vector2(2, 0));
		Run("frames 1");
		// A hit from the ship at speed 2 flashes red, and the flash clears after two more frames.
		Assert.Equal(Color.red, m.GetColor("_FlashColor"));        // flashes when hit
		Run("frames 2");
		Assert.Equal(Color.clear, m.GetColor("_FlashColor"));

		int explosions = Object.FindObjectsOfType<Explosion1Script>().Length;
		Host.Collide(block, Obj("Ship"), new Vector2(4, 0));
		// Two lethal hits land in the same frame. The asserts below check for one broken brick, no
		// kill and one new explosion, so the death is handled once.
		Host.Collide(block, Obj("Ship"), new Vector2(4, 0));
		Run("frames 2");
		Assert.Null(Obj("ShootableBlock1"));
		Assert.Equal(1, ShipThrust.achievements.bricks_broken);     // once, and as a brick
		Assert.Equal(0, ShipThrust.achievements.kills);
		Assert.Equal(explosions + 1, Object.FindObjectsOfType<Explosion1Script>().Length);
		Assert.True(child.activeSelf);
		// The freed child is detached from the dead block, so it outlives it.
		Assert.Null(child.transform.parent);
		NoScriptErrors();
	}

	[Fact]
	public void ShootersFireOnlyWithinTheirConeAimingAtTheShip()
	{
		StartTutorial();
		Rigidbody2D rb;
		// The two shooters differ only in position, and the test expects just the first to fire at
		// the ship.
		foreach (var (name, x, y) in new[] { ("InCone", 0.5f, -0.8f), ("OutOfCone", 1.2f, -0.3f) })
		{
			GameObject g = Body(name, x, y, out rb);
			// Kinematic, so neither shooter drifts under gravity.
			rb.isKinematic = true;
			g.AddComponent<MeshRenderer>();
			new GameObject("ForwardGun").transform.parent = g.transform;
			// The gun sits at the body's origin, so bullets start from the positions used below.
			g.transform.FindChild("ForwardGun").localPosition = Vector3.zero;
			BulletShooterBaddie s = g.AddComponent<BulletShooterBaddie>();
			s.pattern = new[] { 0.5f };
			g.SetActive(true);
		}
		RunTime();
		Run("frames 40");                                           // one shot each, in 0.5 s
		// A single shot means OutOfCone held its fire.
		Assert.Equal(1, ShipThrust.achievements.bullets_fired_at_you);
		BaddieBulletMove bullet = Object.FindObjectsOfType<BaddieBulletMove>().Single();
		Vector2 from = new Vector2(0.5f, -0.8f), toShip = (Vector2)Obj("Ship").transform.position - from;
		Vector2 flown = (Vector2)bullet.transform.position - from;
		Assert.True(flown.magnitude > 0.05f);
		Assert.InRange(Vector2.Angle(flown, toShip), 0f, 3f);       // aimed at the ship
		// The bullet's path line is kept so that reuse can be checked after the bullet returns to
		// the pool.
		MTSVectorLineSpline path = bullet.GetComponent<BaddieFollowPath>().line;
		Host.Collide(bullet.gameObject, Obj("SpikeWall"), Vector2.zero);   // back to the pool, then reused

		Find<BulletShooterBaddie>("OutOfCone").cone_of_fire = false;
		Run("frames 30");
		// Both shooters fire once more, raising the count from 1 to 3.
		Assert.Equal(3, ShipThrust.achievements.bullets_fired_at_you);
		Assert.NotSame(path, bullet.GetComponent<BaddieFollowPath>().line);
		Assert.DoesNotContain(path, Vectrosity.VectorLine.HostAll);   // its old path freed, not left behind
		NoScriptErrors();
	}

	[Fact]
	public async Task AnEmptyFiringPatternOrSweepIdlesWithoutHangingTheGame()
	{
		StartTutorial();
		GameObject parent = new GameObject("Turret");
		// The renderer places the turret on screen, and its child point has an empty pattern.
		parent.AddComponent<MeshRenderer>();                         // on screen at the ship's start
		GameObject point = new GameObject("EmptyPattern");
		point.transform.parent = parent.transform;
		point.AddComponent<AttachPointBullet>().pattern = new float[0];
		// A sweep of zero degrees is the other degenerate case.
		new GameObject("StillArm").AddComponent<WaveArm>().sweep_degrees = 0;
		RunTime();
		Task frames = Task.Run(() => Run("frames 60"));
		// The frames run on another thread. WhenAny returns whichever task ends first, so a hang
		// fails after 20 s instead of blocking the test run.
		Assert.Same(frames, await Task.WhenAny(frames, Task.Delay(20000)));   // a loop that never yields would never return
		Assert.Equal(0, ShipThrust.achievements.bullets_fired_at_you);
		NoScriptErrors();
	}
}
