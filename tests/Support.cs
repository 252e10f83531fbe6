// Test support: each test starts a scene of the example as the program does, with saves in a fresh folder,
// then plays input lines through the example's command interpreter.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
	protected readonly StringWriter output = new StringWriter();

	protected void Start(string scene, Action beforeStart = null)
	{
		// A new folder per test keeps saves from leaking between tests.
		Host.DataPath = Path.Combine(Path.GetTempPath(), "mts-test-" + Guid.NewGuid().ToString("N"));
		Game.Setup();
		FreshStatics();
		Host.Out = output;
		// Runs after the statics are reset and before the scene starts, so whatever it writes,
		// such as a save, is there when the level loads.
		if (beforeStart != null) beforeStart();
		Game.Start(scene);
	}

	// The game's statics outlive Host.Reset in one test process; a fresh game starts with them at their defaults.
	static void FreshStatics()
	{
		typeof(AttractMode).GetField("already_got_one", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		object fresh = new MTSButton.MTSButtonManager();
		// The shared Manager is kept, and every field, private ones too, is copied over from a new
		// one.
		foreach (FieldInfo f in fresh.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			f.SetValue(MTSButton.Manager, f.GetValue(fresh));
		ShipThrust.boss_start_real_time = ShipThrust.boss_start_elapsed_time = 0;
		VideoElement.movie.Clear();
		RepairLogic.subsystemStatus = null;
		typeof(MTSSoundManager).GetField("_audioSources", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MTSSoundManager.instance, null);
	}

	protected void Run(params string[] lines)
	{
		foreach (string line in lines) Game.Execute(line);
	}

	protected string Screen()
	{
		// Only what PrintScreen writes from here on is returned; earlier output stays in output
		// for the message checks.
		int before = output.ToString().Length;
		Game.PrintScreen();
		return output.ToString().Substring(before);
	}

	protected static GameObject Obj(string name) { return Game.FindAny(name); }

	protected static T Find<T>(string name) where T : Component { return Game.FindAny(name).GetComponent<T>(); }

	protected static Vector2 ScreenOf(GameObject g) { return Camera.main.WorldToScreenPoint(g.transform.position); }

	protected static void NoScriptErrors()
	{
		Assert.Empty(Host.Exceptions.Select(e => e.ToString()));
	}
}
