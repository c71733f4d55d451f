using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The one setup helper: a clean engine with a temporary save folder, and, when asked, the
/// example's scene run through its load sequence as the program runs it.
/// </summary>
public static class TestScene
{
	public static string dataPath;

	public static void ResetEngine(bool keepSave = false)
	{
		EngineHost.Reset();
		if (!keepSave || dataPath == null)
		{
			dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dataPath);
		}
		EngineHost.SetPersistentDataPath(dataPath);
		// No test reaches outside this machine: the game's web addresses go to a closed local port.
		if (Environment.GetEnvironmentVariable("UNITY_WWW_HOSTS") == null)
		{
			Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", "*=127.0.0.1:9");
		}
		GameState.loadSequenceDone = false;
		Analytics.isEnabled = false;
	}

	public static GameState Start(bool keepSave = false)
	{
		ResetEngine(keepSave);
		GameState gs = Scene.Build().gameState;
		Assert.True(RunUntil(() => GameState.loadSequenceDone, 600));
		return gs;
	}

	public static Player Play(GameState gs, string mode = "Basic")
	{
		gs.EnterGameMode(gs.FindGameModeByFilename(mode), null, null);
		Assert.True(RunUntil(() => gs.mCurrentState == CurrentGameState.GS_Playing, 60));
		return gs.mPlayer;
	}

	/// <summary>Runs frames until the condition holds; false when it never did.</summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (condition())
			{
				return true;
			}
			EngineHost.Frame();
		}
		return condition();
	}

	/// <summary>Types one command into the example program; what it printed.</summary>
	public static string Type(GameState gs, string line)
	{
		return CaptureLog(() => Program.Command(gs, line));
	}

	public static string CaptureLog(Action action)
	{
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(old);
		}
		return log.ToString();
	}
}
