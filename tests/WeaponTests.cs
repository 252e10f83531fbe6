// Jobs 3-5: the weapon menu and the bullet weapons and laser, missiles, gravity bomb and well; and the rules they rest on.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Vectrosity;
using Xunit;

public class WeaponTests : GameTest
{
	/// Records the damage SendMessage("ApplyDamage") hands to the object it is put on.
	public class DamageLog : MonoBehaviour
	{
		public List<float> amounts = new List<float>();
		void ApplyDamage(float amount) { amounts.Add(amount); }
	}

	static MTSButton Button(string text)
	{
		return Object.FindObjectsOfType<MTSButton>().FirstOrDefault(b => b.text != null && b.text.StartsWith(text));
	}

	static string At(Vector2 p) { return (int)p.x + " " + (int)p.y; }

	/// Clicks a button (after a pause, so it is not taken for a double click).
	void ClickOn(string text) { Run("frames 30", "click " + At(Button(text).screen_position), "frames 30"); }

	/// Starts the tutorial with the button manager (a static of the game) as a fresh run has it: no buttons of earlier
	/// tests, and no last click at a later time of an earlier test's clock.
	void Begin()
	{
		MTSButton.Manager.RemoveAllButtons();
		typeof(MTSButton.MTSButtonManager).GetField("timeOfLastClick", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MTSButton.Manager, -1000f);
		Start("tutorial");
	}

	/// Level start with full power and inventory (Alt+Shift+F1), a path plotted to the right.
	ShipThrust StartPlotted()
	{
		Begin();
		Run("frames 30", "key F1 alt shift", "drag 507 410 750 410");
		return Find<ShipThrust>("Ship");
	}

	void EndTurn(int frames) { Run("frames 30", "dblclick " + At(Button("    SHIP").screen_position), "frames " + frames); }

	static bool Firing(Component w)
	{
		FieldInfo f = w is Weapon_Laser ? typeof(Weapon_Laser).GetField("isActive", BindingFlags.NonPublic | BindingFlags.Instance)
			: typeof(Weapon_NormalShot_Base).GetField("isActive", BindingFlags.NonPublic | BindingFlags.Instance);
		return (bool)f.GetValue(w);
	}

	static Vector3 World(float x, float y) { Vector3 w = Camera.main.ScreenToWorldPoint(new Vector3(x, y, 0)); w.z = 0; return w; }

	[Fact]
	public void WeaponMenuOpensByClassAndFastShotRunsItsTimeThenHandsBackToTheNormalShot()
	{
		ShipThrust ship = StartPlotted();
		Weapon_NormalShot normal = ship.GetComponent<Weapon_NormalShot>();
		Weapon_FastShot fast = ship.GetComponent<Weapon_FastShot>();
		fast.secondsActiveMax = 0.4f;
		Assert.Contains(VectorLine.HostAll, l => l.ToString() == "NormalShotTactical" && l.active && l.points2.Any(p => p != Vector2.zero));

		Run("frames 30", "click 600 500 1", "frames 5");
		string menu = Screen();
		foreach (string s in new[] { "<< BEAMS", "<< GRAVITY", "<< MISSILES", "\"FAST SHOT\"", "\"DUAL SHOT\"", "\"BACK SHOT\"", "\"LASER\"", "TRIPLE" })
			Assert.Contains(s, menu);
		Run("click 600 500 1", "frames 5");
		Assert.DoesNotContain("LASER", Screen());
		Run("frames 30", "click 900 600", "frames 5");
		Assert.Contains("LASER", Screen());

		ClickOn("Fast Shot");
		Assert.DoesNotContain("LASER", Screen());
		Assert.True(Firing(fast));
		Assert.False(Firing(normal));
		EndTurn(15);
		Assert.NotEmpty(Object.FindObjectsOfType<BulletMove>());
		Run("frames 200");
		Assert.Equal(ShipState.Paused, ship.getShipState());
		Assert.False(Firing(fast));
		Assert.True(Firing(normal));

		Run("frames 30", "click 600 500 1", "frames 5");
		MTSButton cooling = Button("Fast Shot");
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
		target.transform.position = ship.transform.position + new Vector3(1.2f, 0, 0);
		DamageLog log = target.AddComponent<DamageLog>();

		Run("frames 30", "click 600 500 1");
		ClickOn("Laser");
		Assert.Single(Object.FindObjectsOfType<LaserDamage>());
		EndTurn(25);
		Assert.True(log.amounts.Count > 10);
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
		Assert.Equal(9, ship.inventory.GetTotalFabricated<FabMissile>());
		Run("frames 30", "click 700 550 1", "frames 5");
		Assert.Contains("\"SINGLE||  1/9\"", Screen());
		ClickOn("TRIPLE");
		Assert.Equal(6, ship.inventory.GetTotalFabricated<FabMissile>());
		Assert.Contains("(700, 550) \"TRIPLE|MISSILE\"", Screen());
		Vector3 end = World(700, 550);

		GameObject victim = Obj("PathBaddie");
		DamageLog log = victim.AddComponent<DamageLog>();
		EndTurn(3);
		List<GoodieMissile> missiles = Object.FindObjectsOfType<GoodieMissile>().ToList();
		Assert.Equal(3, missiles.Count);
		int before = Object.FindObjectsOfType<Explosion1Script>().Length;
		Host.Collide(missiles[0].gameObject, victim, Vector2.zero);
		Run("frames 2");
		Assert.Equal(new[] { 10f }, log.amounts);
		Assert.False(missiles[0].gameObject.activeSelf);
		Assert.False(victim); // 10 damage is more than its health: it blew up too
		Assert.Equal(before + 2, Object.FindObjectsOfType<Explosion1Script>().Length);

		int explosions = before + 2;
		Dictionary<GoodieMissile, Vector3> last = new Dictionary<GoodieMissile, Vector3>();
		for (int i = 0; i < 300 && missiles.Any(m => m.gameObject.activeSelf); i++)
		{
			foreach (GoodieMissile m in missiles.Where(m => m.gameObject.activeSelf)) last[m] = m.transform.position;
			Run("frames 1");
			explosions = Mathf.Max(explosions, Object.FindObjectsOfType<Explosion1Script>().Length);
		}
		Assert.All(missiles, m => Assert.False(m.gameObject.activeSelf));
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
		Assert.Equal(0.5f, ship.shieldPower, 3);
		GravityWell well = Object.FindObjectsOfType<GravityWell>().Single();
		Assert.Equal(0.4f, well.radius, 3);
		Assert.True(Vector2.Distance(well.transform.position, World(600, 250)) < 0.01f);

		Run("drag 600 250 640 270");
		Assert.True(Vector2.Distance(well.transform.position, World(640, 270)) < 0.03f); // it follows the DRAG handle one drag event behind

		Vector2 size = Button("SIZE").screen_position;
		Run("drag " + At(size) + " " + At(size - new Vector2(64, 0)));
		Assert.Equal(0.6f, well.radius, 2);
		Assert.Equal(0.25f, ship.shieldPower, 2);

		GameObject body = Obj("BulletTurret");
		body.transform.position = well.transform.position + new Vector3(0.3f, 0, 0);
		Renderer waves = well.transform.FindChild("GravWaves").renderer;
		bool flickered = false;
		EndTurn(5);
		Assert.True(body.rigidbody2D.velocity.x > 0);
		for (int turn = 0; turn < 20 && well; turn++)
		{
			if (ship.getShipState() == ShipState.Paused) EndTurn(0);
			for (int i = 0; i < 60 && well; i++) { Run("frames 1"); if (well && !waves.enabled) flickered = true; }
			Vector2 s = ScreenOf(ship.gameObject);
			if (ship.getShipState() == ShipState.Paused) Run("drag " + At(s) + " " + At(new Vector2(s.x > 600 ? 300 : 800, 410)));
		}
		Assert.True(flickered);
		Assert.False(well);
		NoScriptErrors();
	}
}
