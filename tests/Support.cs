// Test support: each test starts a scene of the example as the program does, with saves in a fresh folder,
// then plays input lines through the example's command interpreter.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest
{
	protected readonly StringWriter output = new StringWriter();

	protected void Start(string scene, Action beforeStart = null)
	{
		Host.DataPath = Path.Combine(Path.GetTempPath(), "mts-test-" + Guid.NewGuid().ToString("N"));
		MTSButton.Manager.RemoveAllButtons();   // the game's static button list: empty as in a fresh process
		Game.Setup();
		Host.Out = output;
		if (beforeStart != null) beforeStart();
		Game.Start(scene);
	}

	protected void Run(params string[] lines)
	{
		foreach (string line in lines) Game.Execute(line);
	}

	protected string Screen()
	{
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
