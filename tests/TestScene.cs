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
		GameState.loadSequenceDone = false;
	}

	public static GameState Start(bool keepSave = false)
	{
		ResetEngine(keepSave);
		GameState gs = Scene.Build().gameState;
		for (int i = 0; i < 600 && !GameState.loadSequenceDone; i++)
		{
			EngineHost.Frame();
		}
		Assert.True(GameState.loadSequenceDone);
		return gs;
	}

	public static Player Play(GameState gs, string mode = "Basic")
	{
		gs.EnterGameMode(gs.FindGameModeByFilename(mode), null, null);
		for (int i = 0; i < 60 && gs.mCurrentState != CurrentGameState.GS_Playing; i++)
		{
			EngineHost.Frame();
		}
		Assert.Equal(CurrentGameState.GS_Playing, gs.mCurrentState);
		return gs.mPlayer;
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
