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
}
