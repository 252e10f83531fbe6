// The intro cutscene, title screen, sound and music, recording, menu layouts, text labels.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives scenes through the host's text commands and checks the intro cutscene, the title screen's
/// attract mode and quit key, level and boss music, the pooled sound sources, video recording and
/// replay, and the layouts of menus and vector text labels. Buttons are found by their exact text
/// and clicked at their screen_position, while screen text is searched for the coordinates printed
/// before it. Most tests end with NoScriptErrors, so any script error logged on the way fails them.
/// </summary>
public class CutsceneMenuTests : GameTest
{
	/// <summary>
	/// Returns the first button whose text matches exactly, or null; ClickButton would then throw,
	/// which is why the intro loop asserts NotNull before each click.
	/// </summary>
	static MTSButton Button(string text) { return Object.FindObjectsOfType<MTSButton>().FirstOrDefault(b => b.text == text); }

	void ClickButton(string text) { Click(Button(text).screen_position); }

	/// <summary>
	/// The invariant culture keeps the decimal point a '.' on any machine locale, so (512.5, 300)
	/// always becomes "click 512.5 300".
	/// </summary>
	void Click(Vector2 p) { Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click {0} {1}", p.x, p.y)); }

	// The screen point printed before the text that starts with the given words.
	Vector2 OnScreen(string start)
	{
		// Matches "(x, y) " followed by a quote and the escaped start text; with no match the
		// groups are empty and int.Parse throws, failing the test. For example, (412, -30) printed
		// before "GHOST BUDDY..." yields (412, -30).
		Match m = Regex.Match(Screen(), @"\((-?\d+), (-?\d+)\) """ + Regex.Escape(start));
		return new Vector2(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
	}

	[Fact]
	public void IntroPacedByNextThenPilotChoiceAndLifeSignsLeadToTheTutorial()
	{
		Start("intro");
		Run("frames 1700");
		Assert.Contains("TENACIOUS CLASS FIGHTERS", Screen());
		// Eight NEXT clicks, each followed by 700 frames, then 500 more frames reach the page with
		// the life signs and the pilot choice.
		for (int i = 0; i < 8; i++) { Assert.NotNull(Button("NEXT")); ClickButton("NEXT"); Run("frames 700"); }
		Run("frames 500");
		string s = Screen();
		Assert.Contains("SHIP LIFE SIGNS:", s);
		Assert.Contains("PRIORITY ONE - ACQUIRE PILOT", s);
		Assert.True(new Rect(0, 0, 1024, 768).Contains(OnScreen("GHOST BUDDY")));
		Assert.True(Obj("Crowd0").GetComponent<Rigidbody2D>().gravityScale == 0);
		Assert.True(Obj("IntroRoot").GetComponent<AudioSource>().isPlaying);
		tk2dSprite ship = Find<tk2dSprite>("IntroShip");
		Assert.Equal("MTS-MainShip-OrigSize/3", ship.HostSpriteName);
		float gap = Vector3.Distance(Obj("Pilot2").transform.position, ship.transform.position);
		// Choosing the accountant leads through the mismatch message, the count dropping to 3 /
		// 800, Pilot2 being deactivated and the ship sprite changing from id 3 to id 0.
		Click(OnScreen("Accountant"));
		Run("frames 150");
		Assert.Contains("MISMATCH SERVICE RECORD 'ACCOUNTANT'", Screen());
		Run("frames 450");
		Assert.Contains("SHIP LIFE SIGNS: 3 / 800", Screen());
		Assert.True(Vector3.Distance(Obj("Pilot2").transform.position, ship.transform.position) < gap / 2);
		Run("frames 300");
		Assert.False(Obj("Pilot2").activeSelf);
		Assert.Equal("MTS-MainShip-OrigSize/0", ship.HostSpriteName);
		Run("frames 400");
		Assert.Contains(" CRITICAL ", Screen());
		Assert.True(Obj("FacilityLeft").activeSelf);
		Run("frames 1200");
		Assert.Equal("tutorial", Application.loadedLevelName);
		NoScriptErrors();
	}

	[Fact]
	public void SkipIntroGoesToTheTutorial()
	{
		Start("intro");
		Run("frames 1700");
		// The button's text contains a newline, and Button compares the whole string, so the text
		// must match it exactly.
		ClickButton("SKIP\nINTRO");
		Run("frames 2");
		Assert.Equal("tutorial", Application.loadedLevelName);
		NoScriptErrors();
	}

	[Fact]
	public void TitleScreenAttractModeWhenIdleForcedRunReloadsAndQuitKey()
	{
		Start("titlescreen");
		Run("frames 30");
		Assert.Contains("\"Recycle\"", Screen());
		Assert.NotNull(Button("Keep"));
		GameObject slide = Obj("AttractSlide");
		Assert.False(slide.activeSelf);
		// About 1800 idle frames turn the attract slide on, and the camera named VectorCam is
		// disabled while it shows.
		Run("frames 1800");
		Assert.True(slide.activeSelf);
		Assert.False(GameObject.Find("VectorCam").GetComponent<Camera>().enabled);
		tk2dSpriteAnimator anim = slide.GetComponent<tk2dSpriteAnimator>();
		int frame = anim.CurrentFrame;
		Run("frames 240");
		// The slide's animator must have moved to a later frame within 240 frames.
		Assert.True(anim.CurrentFrame > frame);
		// Any mouse movement ends attract mode within two frames, restoring zoom 1 and re-enabling
		// the VectorCam camera.
		Run("mouse 100 100", "frames 2");
		Assert.False(slide.activeSelf);
		Assert.Equal(1f, Camera.main.GetComponent<tk2dCamera>().ZoomFactor);
		Assert.True(GameObject.Find("VectorCam").GetComponent<Camera>().enabled);

		GameObject outro = Obj("DemoOutro");
		Find<AttractMode>("AttractMode").ForceOn();
		Run("frames 600");
		Assert.True(slide.activeSelf);
		Assert.True(outro != null);
		Run("frames 1200");
		Assert.False(slide.activeSelf);
		Assert.True(outro == null);
		Assert.Equal("titlescreen", Application.loadedLevelName);

		// GUILayout.Items holds the immediate-mode GUI entries as "Button: text" or "Label: text"
		// strings.
		Assert.Contains("Button: http://itween.pixelplacement.com", GUILayout.Items);
		Assert.Contains(GUILayout.Items, i => i.StartsWith("Label: iTween can spin"));
		// Alt+F9 alone must not quit; with shift as well it quits, and the OpenURL recorded by the
		// earlier gui command is checked at the same time.
		Run("gui http://itween.pixelplacement.com", "key F9 alt");
		Assert.DoesNotContain("Quit", Host.Recorded);
		Run("key F9 alt shift");
		Assert.Contains("OpenURL http://itween.pixelplacement.com", Host.Recorded);
		Assert.Contains("Quit", Host.Recorded);
		NoScriptErrors();
	}

	static AudioSource[] SoundSources() { return Obj("MTSSoundManager: Audio Source Container").GetComponents<AudioSource>(); }

	[Fact]
	public void LevelMusicMutesAndBossMusicFadesInAndBackOut()
	{
		Start("tutorial");
		Run("frames 30");
		AudioSource[] s = SoundSources();
		AudioSource main = s[0], boss = s[1];
		Assert.Equal("Level1", main.clip.name);
		Assert.True(main.isPlaying);
		Assert.Equal(1f, main.volume);
		// M mutes by setting the level music's volume to 0 and a second press sets it back to 1.
		Run("key M");
		Assert.Equal(0f, main.volume);
		Run("key M");
		Assert.Equal(1f, main.volume);

		// After 30 frames the level music is part way through fading out; by 60 frames later it
		// has stopped and the boss clip plays. EndBossMusic brings the level music back to volume
		// 1 within three decimal places.
		MTSSoundManager.instance.BossMusic(MTSSoundManager.AvailableMusic.BossFight2);
		Run("frames 30");
		Assert.True(main.volume < 1f && main.volume > 0f);
		Run("frames 60");
		Assert.False(main.isPlaying);
		Assert.True(boss.isPlaying);
		Assert.Equal("BossFight2Permaloopable", boss.clip.name);
		MTSSoundManager.instance.EndBossMusic();
		Run("frames 200");
		Assert.False(boss.isPlaying);
		Assert.True(main.isPlaying);
		Assert.Equal(1f, main.volume, 3);

		// Boss music starts while the level music is at volume 0; unmuting 30 frames later must
		// not restart the level music.
		Run("key M");   // boss music starting while muted still pauses the level's
		MTSSoundManager.instance.BossMusic(MTSSoundManager.AvailableMusic.BossFight2);
		Run("frames 30", "key M");
		Assert.True(boss.isPlaying);
		Assert.False(main.isPlaying);
		NoScriptErrors();
	}

	[Fact]
	public void BusySoundPoolStealsOnlyAQuieterSource()
	{
		Start("tutorial");
		Run("frames 90");
		// Sixteen small explosions occupy all sixteen pool sources at volume 0.15.
		for (int i = 0; i < 16; i++) MTSSoundManager.instance.ExplosionSmall();
		AudioSource[] pool = SoundSources().Skip(2).ToArray();
		Assert.Equal(16, pool.Length);
		Assert.All(pool, a => Assert.True(a.isPlaying && a.volume == 0.15f));
		// A louder sound takes over exactly one quieter source. The next sixteen large ones take
		// the 15 remaining quiet sources, and the medium explosion then finds none quieter, so all
		// 16 still play at volume 1.
		MTSSoundManager.instance.ExplosionLarge();
		Assert.Equal(1, pool.Count(a => a.isPlaying && a.volume == 1f));
		Assert.Equal(15, pool.Count(a => a.isPlaying && a.volume == 0.15f));
		for (int i = 0; i < 16; i++) MTSSoundManager.instance.ExplosionLarge();
		MTSSoundManager.instance.ExplosionMedium();
		Assert.Equal(16, pool.Count(a => a.isPlaying && a.volume == 1f));
		Run("frames 70");
		Assert.DoesNotContain(pool, a => a.isPlaying);

		// A looping laser sound keeps its source while time runs and stops when time stops.
		GameObject laser = new GameObject("LaserSound");
		// Any component serves as the laser's owner. The time scale is set to 1 explicitly before
		// the laser is expected to keep playing.
		MTSSoundManager.instance.Laser(laser.AddComponent<Surrogate>());
		Time.timeScale = 1f;
		Run("frames 100");
		// Single throws unless exactly one pool source is playing, so the looping laser must hold
		// one source and no other.
		AudioSource looping = pool.Single(a => a.isPlaying);
		Assert.Equal("Sound/23", looping.clip.name);
		Time.timeScale = 0f;
		Run("frames 1");
		Assert.False(looping.isPlaying);
	}

	[Fact]
	public void RecordVideoWritesPngFramesAndVideoElementReplaysTheRecording()
	{
		Start("tutorial");
		Run("frames 30", "record", "frames 30");
		string[] pngs = System.IO.Directory.GetFiles(Application.persistentDataPath, "movie*.png").OrderBy(f => f).ToArray();
		// A range rather than one count per frame: 30 frames of recording yield between 5 and 7
		// images.
		Assert.InRange(pngs.Length, 5, 7);
		Assert.EndsWith("movie000.png", pngs[0]);
		byte[] png = System.IO.File.ReadAllBytes(pngs[0]);
		// Checks the file's leading signature bytes, then reads bytes 18 and 19 as a big-endian
		// 16-bit number that must equal 1024, the screen width used across these tests.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
		Assert.Equal(1024, png[18] * 256 + png[19]);
		Assert.Empty(VideoElement.movie);  // no fixed steps while the level is paused

		// After this mouse input and 120 frames, both the ship's recorded position and the
		// recorded camera position must have moved to larger x.
		Run("drag 507 410 750 450", "dblclick 750 450", "frames 120");
		VideoElement.FrameList first = VideoElement.movie.Values.First(), last = VideoElement.movie.Values.Last();
		// Frame entries are indexed by an element's place in FindObjectsOfType order, so the
		// ship's index is looked up the same way.
		int ship = System.Array.IndexOf(Object.FindObjectsOfType<VideoElement>(), Find<VideoElement>("Ship"));
		Vector3 start = first[ship].position, end = last[ship].position;
		Assert.True(end.x > start.x);
		Assert.True(last.camera_position.x > first.camera_position.x);

		int frames = VideoElement.movie.Count, objects = Object.FindObjectsOfType<tk2dSprite>().Length;
		// Replay puts the camera at the first recorded position and spawns a sprite without a
		// VideoElement at the ship's start. It reaches the last position after frames - 1 frames,
		// and two frames later the movie ends, the replay sprite is destroyed and the sprite count
		// is back to what it was.
		Run("replay");
		Assert.Equal(first.camera_position, Camera.main.transform.position);
		tk2dSprite replayed = Object.FindObjectsOfType<tk2dSprite>().Single(t => t.transform.position == start && !t.GetComponent<VideoElement>());
		Run("frames " + (frames - 1));
		Assert.Equal(end, replayed.transform.position);
		Run("frames 2");
		Assert.Contains("PLAYING MOVIE! (" + frames + " Elements)", output.ToString());
		Assert.Contains("MOVIE PLAYED!", output.ToString());
		Assert.True(replayed == null);
		Assert.Equal(objects, Object.FindObjectsOfType<tk2dSprite>().Length);
		NoScriptErrors();
	}

	[Fact]
	public void WeaponHexMenuStaggersItsColumnsWithEachLabelBesideItsColumn()
	{
		Start("tutorial");
		Run("frames 30", "click 600 500 1", "frames 2");
		MTSButton fast = Button("Fast Shot"), dual = Button("Dual Shot"), laser = Button("Laser");
		MTSButton single = Object.FindObjectsOfType<MTSButton>().Single(b => b.text.StartsWith("SINGLE"));
		// Offsets are in button diameters d. Dual Shot is 0.9d left of Fast Shot on the same row.
		// Laser is 0.8d further in y and 0.45d to the right, the half step that staggers columns.
		// SINGLE is 2.4d (three rows) from Fast Shot and shares Laser's x.
		float d = fast.getDiameter();
		Assert.Equal(fast.screen_position.y, dual.screen_position.y);
		Assert.Equal(0.9f * d, fast.screen_position.x - dual.screen_position.x, 2);
		Assert.Equal(0.8f * d, laser.screen_position.y - fast.screen_position.y, 2);
		Assert.Equal(0.45f * d, laser.screen_position.x - fast.screen_position.x, 2);
		Assert.Equal(2.4f * d, single.screen_position.y - fast.screen_position.y, 2);
		Assert.Equal(laser.screen_position.x, single.screen_position.x, 2);
		// The label sits 0.6d right of Laser's centre, offset in y by half a small line height
		// (font size × 1.5 / 2).
		Vector2 at = TextLine("<< BEAMS").HostTextPosition;
		Assert.Equal(laser.screen_position.x + d * 0.6f, at.x, 2);
		Assert.Equal(laser.screen_position.y + VectorTextLabel.GetFontSize(VectorTextLabel.FontSize.Small) * 1.5f / 2, at.y, 2);
		NoScriptErrors();
	}

	static List<List<MTSButton>> Columns(int n)
	{
		// Each column holds one button named B0, B1 and so on, created at the origin, so the
		// positions checked come from the layout.
		return Enumerable.Range(0, n).Select(i => new List<MTSButton> { MTSButton.CreateMenuButton(Vector2.zero, "B" + i) }).ToList();
	}

	[Fact]
	public void RadialAndCircleLayoutsKeepButtonsOnTheirArcsAndOnScreen()
	{
		Start("tutorial");
		Run("frames 2");
		Camera cam = Camera.main;
		// Radial: spread over 140 degrees, mirrored on the left of the screen.
		foreach (float vx in new[] { 0.7f, 0.2f })
		{
			RadialMenuLayout radial = MenuLayout.CreateMenu<RadialMenuLayout>();
			radial.SetPosition(cam.ViewportToWorldPoint(new Vector3(vx, 0.5f, 0)));
			List<MTSButton> buttons = Columns(3).Select(c => c[0]).ToList();
			radial.SetButtons(buttons);
			// side is +1 for a menu left of 0.4 of the screen, so the arc opens rightward, and -1
			// otherwise. For vx = 0.7 and angle 90 the expected point is x = 716.8 - 200 = 516.8,
			// y = 384.
			float cx = vx * 1024, side = vx < 0.4f ? 1 : -1;
			float[] angles = { 20, 90, 160 };
			for (int i = 0; i < 3; i++)
			{
				float a = angles[i] * Mathf.Deg2Rad * side;
				Assert.Equal(cx + Mathf.Sin(a) * 200, buttons[i].screen_position.x, 1);
				Assert.Equal(384 + Mathf.Cos(a) * (768 - 100) / 2, buttons[i].screen_position.y, 1);
				Assert.True(buttons[i].gameObject.activeSelf);
			}
			radial.Destroy();
		}
		// Circle: buttons share the visible part of the circle; a menu at the left edge keeps them right of 10%.
		foreach (float vx in new[] { 0.5f, 0.05f })
		{
			CircleLayout circle = MenuLayout.CreateMenu<CircleLayout>();
			List<List<MTSButton>> columns = Columns(4);
			Vector2 centre = new Vector2(vx * 1024, 384);
			circle.ShowMenu(cam.ScreenToWorldPoint(centre), columns);
			foreach (List<MTSButton> c in columns)
			{
				// Every button must be 100 pixels from the centre and at x 102 or more; for the
				// centred menu, column 1 lies directly to the right at x 612.
				Assert.Equal(100f, Vector2.Distance(centre, c[0].screen_position), 1);
				Assert.True(c[0].screen_position.x >= 102f);
			}
			if (vx == 0.5f) Assert.Equal(new Vector2(612, 384).x, columns[1][0].screen_position.x, 1);
			circle.Destroy();
		}
		// A weapon button's icon comes back with it when its menu is shown again elsewhere.
		CircleLayout moved = MenuLayout.CreateMenu<CircleLayout>();
		// The same weapon button is shown at two places; after the second showing its line whose
		// name starts with "RoundButtonICON:" must still be active.
		List<List<MTSButton>> weapon = new List<List<MTSButton>> { new List<MTSButton> { MTSButton.CreateWeaponButton(Vector2.zero, "W", Find<Weapon_Laser>("Ship").icon, null) } };
		moved.ShowMenu(cam.ScreenToWorldPoint(new Vector2(400, 384)), weapon);
		Run("frames 2");
		moved.ShowMenu(cam.ScreenToWorldPoint(new Vector2(600, 384)), weapon);
		Run("frames 2");
		Assert.Contains(Vectrosity.VectorLine.HostAll, l => l.ToString().StartsWith("RoundButtonICON:") && l.active);
		NoScriptErrors();
	}

	[Fact]
	public void MenuClickGoesToTheButtonUnderTheMouseOnly()
	{
		Start("tutorial");
		Run("frames 2");
		CircleLayout menu = MenuLayout.CreateMenu<CircleLayout>();
		List<List<MTSButton>> columns = Columns(2);
		menu.ShowMenu(Camera.main.ScreenToWorldPoint(new Vector2(512, 384)), columns);
		MTSButton clicked = null;
		foreach (List<MTSButton> c in columns) c[0].clickDelegate = b => clicked = b;
		// One MouseDown event is reused: with the mouse at (10, 10) nothing is hit. Over column 1
		// a MouseUp is ignored, and the MouseDown returns true and calls only that button's
		// delegate.
		Event down = new Event { type = EventType.MouseDown };
		Run("mouse 10 10");
		Assert.False(menu.HandeOnGUI(down));
		Assert.Null(clicked);
		Vector2 p = columns[1][0].screen_position;
		Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "mouse {0} {1}", p.x, p.y));
		Assert.True(menu.HandeOnGUI(new Event { type = EventType.MouseUp }) == false && clicked == null);
		Assert.True(menu.HandeOnGUI(down));
		Assert.Same(columns[1][0], clicked);
	}

	/// <summary>
	/// Picks the first active line whose text equals the given string; labels are searched in upper
	/// case ("ab\nlonger" is found as "AB\nLONGER").
	/// </summary>
	static Vectrosity.VectorLine TextLine(string text) { return Vectrosity.VectorLine.HostAll.First(l => l.HostText == text && l.active); }

	[Fact]
	public void LabelAlignmentBoundsAndMoves()
	{
		Start("tutorial");
		Run("frames 2");
		float size = VectorTextLabel.GetFontSize(VectorTextLabel.FontSize.Medium);
		Assert.Equal(768f / 55, size, 3);
		Vector2 p = new Vector2(500, 300);
		foreach (VectorTextLabel.HorizAlign h in new[] { VectorTextLabel.HorizAlign.Left, VectorTextLabel.HorizAlign.Center, VectorTextLabel.HorizAlign.Right })
			foreach (VectorTextLabel.VertAlign v in new[] { VectorTextLabel.VertAlign.Top, VectorTextLabel.VertAlign.Middle, VectorTextLabel.VertAlign.Bottom })
			{
				VectorTextLabel label = new VectorTextLabel(p, Color.white, VectorTextLabel.FontSize.Medium, "ab\nlonger", h, v);
				Vector2 top_left = TextLine("AB\nLONGER").HostTextPosition;
				// Width is six characters (the longer line) times the font size and height is two
				// lines of 1.5 × size. With size = 768 / 55 ≈ 13.96, w ≈ 83.8 and ht ≈ 41.9, so
				// Center and Middle put the top left at about (458.1, 320.9).
				float w = 6 * size, ht = 2 * 1.5f * size;
				Assert.Equal(p.x - (h == VectorTextLabel.HorizAlign.Left ? 0 : h == VectorTextLabel.HorizAlign.Center ? w / 2 : w), top_left.x, 2);
				Assert.Equal(p.y + (v == VectorTextLabel.VertAlign.Top ? 0 : v == VectorTextLabel.VertAlign.Middle ? ht / 2 : ht), top_left.y, 2);
				// Bounds in Vectrosity's rect terms (x, y the text's left and bottom, the negative height reaching up to its top), with a buffer.
				Rect r = label.getScreenBounds(4);
				Assert.Equal(top_left.x - 4, r.x, 2);
				Assert.Equal(w + 8, r.width, 2);
				Assert.Equal(top_left.y - ht - 4, r.y, 2);
				Assert.Equal(top_left.y + 4, r.y - r.height, 2);
				label.DestroyText();
			}

		VectorTextLabel moving = new VectorTextLabel(p, Color.white, VectorTextLabel.FontSize.Small, "go", VectorTextLabel.HorizAlign.Left, VectorTextLabel.VertAlign.Top);
		Vectrosity.VectorLine line = TextLine("GO");
		// Moving the label moves the same line, and new text keeps the position.
		moving.position = new Vector2(100, 100);
		Assert.Equal(new Vector2(100, 100), line.HostTextPosition);
		moving.text = "gone";
		Assert.Equal(new Vector2(100, 100), TextLine("GONE").HostTextPosition);
		// After 100 frames the label rests at (100, 100) plus (50, -20).
		moving.MoveTo(0.5f, new Vector2(50, -20), 1f);   // ignores the level's stopped time
		Run("frames 100");
		Assert.Equal(new Vector2(150, 80), line.HostTextPosition);
		// Hiding deactivates the line without destroying it.
		moving.Hide();
		Assert.False(line.active);
	}
}

/// <summary>
/// An empty component, used only as the laser sound's owner.
/// </summary>
class Surrogate : MonoBehaviour { }
