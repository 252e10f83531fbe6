// The weapon menu and the bullet weapons and laser, missiles, gravity bomb and well; and the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Vectrosity;
using Xunit;

/// <summary>
/// Each test starts the tutorial scene and drives it only through interpreter lines; a "click x y
/// 1" at an empty spot opens the weapon menu there, and the same click again closes it. Private
/// state is read by reflection, screen text through Screen.
/// </summary>
public class WeaponTests : GameTest
{
	/// Records the damage SendMessage("ApplyDamage") hands to the object it is put on.
	public class DamageLog : MonoBehaviour
	{
		/// <summary>
		/// Amounts are kept in call order, so the laser test can check both growth and ordering.
		/// </summary>
		public List<float> amounts = new List<float>();
		void ApplyDamage(float amount) { amounts.Add(amount); }
	}

	/// <summary>
	/// Matches by prefix, so "Fast Shot" still finds the button once its text gains a cooldown
	/// line; returns null when nothing matches, which the bomb test relies on.
	/// </summary>
	static MTSButton Button(string text)
	{
		return Object.FindObjectsOfType<MTSButton>().FirstOrDefault(b => b.text != null && b.text.StartsWith(text));
	}

	/// <summary>
	/// Truncates each coordinate to an int, the form interpreter lines take: (684.7, 430.2) gives
	/// "684 430".
	/// </summary>
	static string At(Vector2 p) { return (int)p.x + " " + (int)p.y; }

	/// Clicks a button (after a pause, so it is not taken for a double click).
	void ClickOn(string text) { Run("frames 30", "click " + At(Button(text).screen_position), "frames 30"); }

	void Begin()
	{
		Start("tutorial");
	}

	/// Level start with full power and inventory (Alt+Shift+F1), a path plotted to the right.
	ShipThrust StartPlotted()
	{
		Begin();
		// Alt+Shift+F1 comes after the 30 settling frames; the drag starts at 507 410, where the
		// ship sits at level start.
		Run("frames 30", "key F1 alt shift", "drag 507 410 750 410");
		return Find<ShipThrust>("Ship");
	}

	/// <summary>
	/// Double-clicking the ship's label starts the turn; the 30-frame wait keeps this from pairing
	/// with an earlier click. With frames 0 the move starts and control returns at once.
	/// </summary>
	void EndTurn(int frames) { Run("frames 30", "dblclick " + At(Button("    SHIP").screen_position), "frames " + frames); }

	static bool Firing(Weapon_NormalShot_Base w)
	{
		// Reads the private isActive flag by name; renaming that field makes this throw.
		return (bool)typeof(Weapon_NormalShot_Base).GetField("isActive", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
	}

	/// <summary>
	/// Gives the world point under a screen pixel with z cleared, for comparing against where a
	/// menu click placed something.
	/// </summary>
	static Vector3 World(float x, float y) { Vector3 w = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 0)); w.z = 0; return w; }

	[Fact]
	public void WeaponMenuOpensByClassAndFastShotRunsItsTimeThenHandsBackToTheNormalShot()
	{
		ShipThrust ship = StartPlotted();
		Weapon_NormalShot normal = ship.GetComponent<Weapon_NormalShot>();
		Weapon_FastShot fast = ship.GetComponent<Weapon_FastShot>();
		// Shortened so the fast shot runs out well within one turn of 200 frames.
		fast.secondsActiveMax = 0.4f;
		// Before any choice the normal shot is the active weapon and draws a tactical line with
		// real points.
		Assert.Contains(VectorLine.HostAll, l => l.ToString() == "NormalShotTactical" && l.active && l.points2.Any(p => p != Vector2.zero));

		Run("frames 30", "click 600 500 1", "frames 5");
		string menu = Screen();
		foreach (string s in new[] { "<< BEAMS", "<< GRAVITY", "<< MISSILES", "\"FAST SHOT\"", "\"DUAL SHOT\"", "\"BACK SHOT\"", "\"LASER\"", "TRIPLE" })
			Assert.Contains(s, menu);
		Run("click 600 500 1", "frames 5");
		Assert.DoesNotContain("LASER", Screen());
		// The 30-frame wait keeps this click from being read as a double click with the one
		// before.
		Run("frames 30", "click 900 600", "frames 5");
		Assert.Contains("LASER", Screen());

		// Choosing a weapon closes the menu and moves isActive from the normal shot to the chosen
		// one.
		ClickOn("Fast Shot");
		Assert.DoesNotContain("LASER", Screen());
		Assert.True(Firing(fast));
		Assert.False(Firing(normal));
		EndTurn(15);
		Assert.NotEmpty(Object.FindObjectsOfType<BulletMove>());
		Run("frames 200");
		Assert.Equal(ShipState.Paused, ship.getShipState());
		// Once the fast shot's time is spent, firing returns to the normal shot.
		Assert.False(Firing(fast));
		Assert.True(Firing(normal));

		Run("frames 30", "click 600 500 1", "frames 5");
		MTSButton cooling = Button("Fast Shot");
		// A cooling weapon's button gets a second line with the seconds left, two decimals, and
		// lowlight colour; a weapon never fired keeps its bare name.
		Assert.Matches(@"^Fast Shot\n\d\.\d\d s$", cooling.text);
		Assert.True(fast.GetCooldownRemaining() > 9f && fast.GetCooldownRemaining() < 10f);
		Assert.Equal(MTSTheme.getTheme().ui_lowlight, cooling.target_colour);
		Assert.Equal("Dual Shot", Button("Dual Shot").text);
		NoScriptErrors();
	}

	[Fact]
	public void LaserStacksDamageOnOneTargetThenTimesOutAndCoolsDown()
	{
		ShipThrust ship = StartPlotted();
		Weapon_Laser laser = ship.GetComponent<Weapon_Laser>();
		laser.maxSecondsActive = 0.5f;
		GameObject target = Obj("BulletTurret");
		// Placed 1.2 units to the right, on the plotted path, so the beam stays on this one
		// target.
		target.transform.position = ship.transform.position + new Vector3(1.2f, 0, 0);
		DamageLog log = target.AddComponent<DamageLog>();

		Run("frames 30", "click 600 500 1");
		ClickOn("Laser");
		Assert.Single(Object.FindObjectsOfType<LaserDamage>());
		EndTurn(25);
		Assert.True(log.amounts.Count > 10);
		// Damage per hit grows while the beam stays on a target: over ten hits, none smaller than
		// the one before, the last more than three times the first.
		Assert.True(log.amounts.Last() > 3 * log.amounts.First());
		for (int i = 1; i < log.amounts.Count; i++) Assert.True(log.amounts[i] >= log.amounts[i - 1]);

		Run("frames 200");
		Assert.Empty(Object.FindObjectsOfType<LaserDamage>());
		Assert.True(Firing(ship.GetComponent<Weapon_NormalShot>()));
		Run("frames 30", "click 600 500 1", "frames 5");
		Assert.StartsWith("Laser\n", Button("Laser").text);
		Assert.Equal(MTSTheme.getTheme().ui_lowlight, Button("Laser").target_colour);
		NoScriptErrors();
	}

	[Fact]
	public void TripleMissileConsumesThreeShowsItsRouteAndFliesItToExplodeAtItsEndOrOnAHit()
	{
		ShipThrust ship = StartPlotted();
		// Alt+Shift+F1 gives nine missiles; choosing TRIPLE takes three at once, before the turn
		// starts.
		Assert.Equal(9, ship.inventory.GetTotalFabricated<FabMissile>());
		Run("frames 30", "click 700 550 1", "frames 5");
		Assert.Contains("\"SINGLE||  1/9\"", Screen());
		ClickOn("TRIPLE");
		Assert.Equal(6, ship.inventory.GetTotalFabricated<FabMissile>());
		// The chosen mode leaves a labelled route marker at the menu point, which is where the
		// missiles head.
		Assert.Contains("(700, 550) \"TRIPLE|MISSILE\"", Screen());
		Vector3 end = World(700, 550);

		GameObject victim = Obj("PathBaddie");
		DamageLog log = victim.AddComponent<DamageLog>();
		EndTurn(3);
		List<GoodieMissile> missiles = Object.FindObjectsOfType<GoodieMissile>().ToList();
		Assert.Equal(3, missiles.Count);
		int before = Object.FindObjectsOfType<Explosion1Script>().Length;
		// Simulates the first missile touching the victim.
		Host.Collide(missiles[0].gameObject, victim, Vector2.zero);
		Run("frames 2");
		Assert.Equal(new[] { 10f }, log.amounts);
		Assert.False(missiles[0].gameObject.activeSelf);
		Assert.False(victim); // 10 damage is more than its health: it blew up too
		// Two new explosions here: the missile's and the destroyed victim's.
		Assert.Equal(before + 2, Object.FindObjectsOfType<Explosion1Script>().Length);

		// Tracks each live missile's last position frame by frame, up to 300 frames; the explosion
		// count keeps its peak, so explosions already gone by the end still count.
		int explosions = before + 2;
		Dictionary<GoodieMissile, Vector3> last = new Dictionary<GoodieMissile, Vector3>();
		for (int i = 0; i < 300 && missiles.Any(m => m.gameObject.activeSelf); i++)
		{
			foreach (GoodieMissile m in missiles.Where(m => m.gameObject.activeSelf)) last[m] = m.transform.position;
			Run("frames 1");
			explosions = Mathf.Max(explosions, Object.FindObjectsOfType<Explosion1Script>().Length);
		}
		Assert.All(missiles, m => Assert.False(m.gameObject.activeSelf));
		// The two missiles that hit nothing end within 0.2 units of the route end, adding the last
		// two explosions.
		Assert.All(missiles.Skip(1), m => Assert.True(Vector2.Distance(last[m], end) < 0.2f));
		Assert.Equal(before + 4, explosions);
		NoScriptErrors();
	}

	[Fact]
	public void GravityBombSpendsALensAndShieldAndItsWellIsDraggedSizedPullsBodiesFlickersAndTimesOut()
	{
		ShipThrust ship = StartPlotted();
		Run("frames 30", "click 600 250 1");
		ClickOn("Grav\n  Bomb");
		Assert.Equal(2, ship.inventory.GetTotalFabricated<FabGravityLens>());
		// In the asserted numbers half the shield is spent and the radius is 0.8 per unit spent: 1
		// gives 0.5 left and radius 0.4.
		Assert.Equal(0.5f, ship.shieldPower, 3);
		GravityWell well = Object.FindObjectsOfType<GravityWell>().Single();
		Assert.Equal(0.4f, well.radius, 3);
		Assert.True(Vector2.Distance(well.transform.position, World(600, 250)) < 0.01f);

		Run("drag 600 250 640 270");
		Assert.True(Vector2.Distance(well.transform.position, World(640, 270)) < 0.03f); // it follows the DRAG handle one drag event behind

		Vector2 size = Button("SIZE").screen_position;
		Run("drag " + At(size) + " " + At(size - new Vector2(64, 0)));
		// Growing the radius by 0.2 costs 0.25 shield (0.2 / 0.8), leaving 0.25.
		Assert.Equal(0.6f, well.radius, 2);
		Assert.Equal(0.25f, ship.shieldPower, 2);

		GameObject body = Obj("BulletTurret");
		// 0.3 units from the centre, inside the 0.6 radius.
		body.transform.position = well.transform.position + new Vector3(0.3f, 0, 0);
		Renderer waves = well.transform.FindChild("GravWaves").renderer;
		bool flickered = false;
		EndTurn(5);
		Assert.True(body.rigidbody2D.velocity.x > 0);
		// Runs up to 20 turns of 60 frames until the well is gone; any frame with the wave
		// renderer off counts as a flicker.
		for (int turn = 0; turn < 20 && well; turn++)
		{
			if (ship.getShipState() == ShipState.Paused) EndTurn(0);
			for (int i = 0; i < 60 && well; i++) { Run("frames 1"); if (well && !waves.enabled) flickered = true; }
			Vector2 s = ScreenOf(ship.gameObject);
			// Re-plots towards whichever side the ship is not on, so it keeps moving and stays in
			// view; a ship left behind by the camera dies.
			if (ship.getShipState() == ShipState.Paused) Run("drag " + At(s) + " " + At(new Vector2(s.x > 600 ? 300 : 800, 410)));
		}
		Assert.True(flickered);
		Assert.False(well);
		NoScriptErrors();
	}

	[Fact]
	public void MissileModesConsumeTheirCountFireTheirOwnCountAndGreyOutWhenTooFew()
	{
		ShipThrust ship = StartPlotted();
		Run("frames 30", "click 600 600 1");
		ClickOn("TRIPLE");
		Run("frames 30", "click 600 600 1");
		ClickOn("SINGLE");
		// TRIPLE then SINGLE both spend at selection: 9 − 3 − 1 = 5.
		Assert.Equal(5, ship.inventory.GetTotalFabricated<FabMissile>());
		Run("frames 30", "click 600 600 1");
		// A mode needing more missiles than are left is greyed and has no delegate, so clicking it
		// spends nothing.
		Assert.Null(Button(" MORT").clickDelegate);
		Assert.Equal(MTSTheme.getTheme().ui_lowlight, Button(" MORT").target_colour);
		ClickOn(" MORT");
		Assert.Equal(5, ship.inventory.GetTotalFabricated<FabMissile>());
		Run("click 600 600 1", "frames 5");
		EndTurn(3);
		// Both chosen modes fly this turn: three plus one.
		Assert.Equal(4, Object.FindObjectsOfType<GoodieMissile>().Length);
		Run("frames 200");

		Run("frames 30", "click 600 600 1");
		ClickOn("TRIPLE");
		Run("frames 30", "click 600 600 1");
		// With two left, TRIPLE is greyed too; two SINGLEs take the stock to zero.
		Assert.Null(Button("TRIPLE").clickDelegate);
		ClickOn("SINGLE");
		Run("frames 30", "click 600 600 1");
		ClickOn("SINGLE");
		Assert.Equal(0, ship.inventory.GetTotalFabricated<FabMissile>());
		Run("frames 30", "click 600 600 1", "frames 5");
		Assert.Matches(@"^Missile\n\d+\.\d\d s$", Button("Missile").text);
		Assert.Equal(MTSTheme.getTheme().ui_lowlight, Button("Missile").target_colour);
		Assert.Null(Button("Missile").clickDelegate);   // none left to fire
		Run("click 600 600 1", "frames 5");
		Vector2 s = ScreenOf(ship.gameObject);
		Run("drag " + At(s) + " " + At(s + new Vector2(150, 0)));
		EndTurn(3);
		Assert.Equal(5, Object.FindObjectsOfType<GoodieMissile>().Length);
		NoScriptErrors();
	}

	[Fact]
	public void BombSizeStaysWithinItsLimitsAndTheShieldPowerLeft()
	{
		ShipThrust ship = StartPlotted();
		// Lowered so the limits are reached: half of 0.6 is spent, giving radius 0.24 and 0.3
		// shield left.
		ship.shieldPower = 0.6f;
		Run("frames 30", "click 600 250 1");
		ClickOn("Grav\n  Bomb");
		GravityWell well = Object.FindObjectsOfType<GravityWell>().Single();
		Assert.Equal(0.24f, well.radius, 3);
		Assert.Equal(0.3f, ship.shieldPower, 3);
		// Screen pixels per world unit along x, used to place the SIZE handle a given world
		// distance left of DRAG.
		float ppu = Camera.main.WorldToScreenPoint(Vector3.right).x - Camera.main.WorldToScreenPoint(Vector3.zero).x;
		// Each case is {distance asked for, radius after, shield after}: 0.8 would cost more
		// shield than remains and 0.1 is too small, so both leave 0.24 and 0.3; 0.4 costs 0.2,
		// leaving 0.1.
		foreach (float[] c in new[] { new[] { 0.8f, 0.24f, 0.3f }, new[] { 0.1f, 0.24f, 0.3f }, new[] { 0.4f, 0.4f, 0.1f } })
		{
			Vector2 from = Button("SIZE").screen_position;
			Vector2 to = new Vector2(Button("DRAG").screen_position.x - c[0] * ppu, from.y);
			Run("frames 30", "mouse " + At(from), "down", "mouse " + At(to), "up");
			Assert.Equal(c[1], well.radius, 2);
			Assert.Equal(c[2], ship.shieldPower, 2);
		}
		Run("frames 30", "click 600 600 1", "frames 5");
		Assert.Equal("Grav\n  Bomb\n\n  0/2", Button("Grav\n  Bomb").text);
		Assert.Null(Button("Grav\n  Bomb").clickDelegate);
		// Pressing R and waiting takes the bomb's SIZE handle away.
		Run("key R", "frames 30");
		Assert.Null(Button("SIZE"));
		NoScriptErrors();
	}

	[Fact]
	public void GravityTurnsPathsTowardsAWellAndAwayFromABombByItsDepthInside()
	{
		Begin();
		Run("frames 30");
		GravityWell[] wells = new GravityWell[2];
		for (int i = 0; i < 2; i++)
			wells[i] = ((GameObject)Object.Instantiate(Resources.Load("GravityWell"), new Vector3(50, 50, 0), Quaternion.identity)).GetComponent<GravityWell>();
		wells[1].gameObject.SetActive(false);
		// A frame lets the active well register before its radius and power are set.
		Run("frames 1");
		wells[0].radius = 1f; wells[0].power = -100f;
		// The result is a turn in degrees: a body 0.5 below the centre moving right turns a full
		// 90; 0.75 below at three times the speed, 45. A body heading straight at the centre gets
		// 0, and one 1.1 away, outside the radius, exactly 0.
		Assert.Equal(90f, GravityManager.GetGravityEffect(new Vector2(50, 49.5f), new Vector2(1, 0)), 1);
		Assert.Equal(45f, GravityManager.GetGravityEffect(new Vector2(50, 49.25f), new Vector2(3, 0)), 1);
		Assert.Equal(0f, GravityManager.GetGravityEffect(new Vector2(49.5f, 50), new Vector2(1, 0)), 1);
		Assert.Equal(0f, GravityManager.GetGravityEffect(new Vector2(50, 48.9f), new Vector2(1, 0)));
		// The pull has the power's size and points at the centre when power is negative, away when
		// positive.
		Assert.Equal(new Vector2(0, 100), GravityManager.GetGravityPull(new Vector2(50, 49.5f)));
		wells[0].power = 100f;
		Assert.Equal(-90f, GravityManager.GetGravityEffect(new Vector2(50, 49.5f), new Vector2(1, 0)), 1);
		Assert.Equal(new Vector2(0, -100), GravityManager.GetGravityPull(new Vector2(50, 49.5f)));

		wells[1].gameObject.SetActive(true);
		Run("frames 1");
		wells[1].radius = 1f; wells[1].power = 100f;
		// With both wells pushing, the point 0.75 below gets the full −90.
		Assert.Equal(-90f, GravityManager.GetGravityEffect(new Vector2(50, 49.25f), new Vector2(1, 0)), 1);
		foreach (GravityWell w in wells) Object.Destroy(w.gameObject);
		Run("frames 1");
		// After destruction and a frame, no well acts.
		Assert.Equal(0f, GravityManager.GetGravityEffect(new Vector2(50, 49.5f), new Vector2(1, 0)));
		NoScriptErrors();
	}
}
