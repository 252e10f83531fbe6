// Jobs 15-20: intro cutscene, title screen, sound and music, recording, menu layouts, text labels.
using System.Linq;
using UnityEngine;
using Xunit;

public class CutsceneMenuTests : GameTest
{
	static MTSButton Button(string text) { return Object.FindObjectsOfType<MTSButton>().FirstOrDefault(b => b.text == text); }

	void ClickButton(string text)
	{
		Vector2 p = Button(text).screen_position;
		Run("click " + p.x + " " + p.y);
	}

	[Fact]
	public void IntroPacedByNextThenPilotChoiceAndLifeSignsLeadToTheTutorial()
	{
		Start("intro");
		Run("frames 1700");
		Assert.Contains("TENACIOUS CLASS FIGHTERS", Screen());
		for (int i = 0; i < 8; i++) { Assert.NotNull(Button("NEXT")); ClickButton("NEXT"); Run("frames 700"); }
		Run("frames 500");
		string s = Screen();
		Assert.Contains("SHIP LIFE SIGNS:", s);
		Assert.Contains("PRIORITY ONE - ACQUIRE PILOT", s);
		Assert.True(Obj("Crowd0").GetComponent<Rigidbody2D>().gravityScale == 0);
		Assert.True(Obj("IntroRoot").GetComponent<AudioSource>().isPlaying);
		ClickButton("Chef");
		Run("frames 150");
		Assert.Contains("MISMATCH SERVICE RECORD 'CHEF'", Screen());
		Run("frames 450");
		Assert.Contains("SHIP LIFE SIGNS: 3 / 800", Screen());
		Run("frames 300");
		Assert.False(Obj("Pilot1").activeSelf);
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
		Run("frames 1800");
		Assert.True(slide.activeSelf);
		tk2dSpriteAnimator anim = slide.GetComponent<tk2dSpriteAnimator>();
		int frame = anim.CurrentFrame;
		Run("frames 240");
		Assert.True(anim.CurrentFrame > frame);
		Run("mouse 100 100", "frames 2");
		Assert.False(slide.activeSelf);
		Assert.Equal(1f, Camera.main.GetComponent<tk2dCamera>().ZoomFactor);

		GameObject outro = Obj("DemoOutro");
		Find<AttractMode>("AttractMode").ForceOn();
		Run("frames 600");
		Assert.True(slide.activeSelf);
		Assert.True(outro != null);
		Run("frames 1200");
		Assert.False(slide.activeSelf);
		Assert.True(outro == null);
		Assert.Equal("titlescreen", Application.loadedLevelName);

		Run("gui http://itween.pixelplacement.com", "key F9 alt shift");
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
		Run("key M");
		Assert.Equal(0f, main.volume);
		Run("key M");
		Assert.Equal(1f, main.volume);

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
		NoScriptErrors();
	}

	[Fact]
	public void BusySoundPoolStealsOnlyAQuieterSource()
	{
		Start("tutorial");
		Run("frames 90");
		for (int i = 0; i < 16; i++) MTSSoundManager.instance.ExplosionSmall();
		AudioSource[] pool = SoundSources().Skip(2).ToArray();
		Assert.Equal(16, pool.Length);
		Assert.All(pool, a => Assert.True(a.isPlaying && a.volume == 0.15f));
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
		MTSSoundManager.instance.Laser(laser.AddComponent<Surrogate>());
		Time.timeScale = 1f;
		Run("frames 100");
		AudioSource looping = pool.Single(a => a.isPlaying);
		Assert.Equal("Sound/23", looping.clip.name);
		Time.timeScale = 0f;
		Run("frames 1");
		Assert.False(looping.isPlaying);
	}
}

class Surrogate : MonoBehaviour { }
