using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The Unity player's part: builds the scene, runs frames at the engine's fixed step and reads
/// one typed command a line, each standing for a device or a scene button.
/// </summary>
public static class Program
{
	const string Usage = "commands: frames N | key K | hold K | release K | play <file> | restart | pause | menu | edit | quit";

	public static void Main(string[] args)
	{
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Scene scene = Scene.Build();
		GameState gs = scene.gameState;
		for (int i = 0; i < 1200 && !GameState.loadSequenceDone; i++)
		{
			EngineHost.Frame();
		}
		Console.WriteLine(Usage);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (!Command(gs, line))
			{
				return;
			}
		}
		gs.OnApplicationQuit();
	}

	/// <summary>Runs one typed command, then prints the status; false once the game quits.</summary>
	public static bool Command(GameState gs, string line)
	{
		string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return true;
		}
		string arg = words.Length > 1 ? words[1] : string.Empty;
		int frames = 1;
		switch (words[0])
		{
		case "frames":
			int.TryParse(arg, out frames);
			break;
		case "key":
			EngineHost.TapKey(ParseKey(arg));
			frames = 2;
			break;
		case "hold":
			EngineHost.KeyDown(ParseKey(arg));
			break;
		case "release":
			EngineHost.KeyUp(ParseKey(arg));
			break;
		case "play":
			if (!NGUIManager.Instance().screen_Worlds.PlayWorld(arg))
			{
				Console.WriteLine("cannot play " + arg);
				return true;
			}
			frames = 10;
			break;
		case "restart":
			gs.NotifyPlayerRestart();
			break;
		case "pause":
			gs.TogglePause();
			break;
		case "menu":
			// In the editor, its exit button; elsewhere the menu button.
			if (gs.mCurrentState == CurrentGameState.GS_EditMode)
			{
				gs.EndEditMode();
			}
			else
			{
				gs.GotoLaunchScreen(true);
			}
			break;
		case "edit":
			gs.NotifyPlayerEditMode();
			break;
		case "quit":
			gs.OnApplicationQuit();
			return false;
		default:
			Console.WriteLine(Usage);
			return true;
		}
		EngineHost.Frames(frames);
		PrintStatus(gs);
		return true;
	}

	static KeyCode ParseKey(string name)
	{
		// "Left" and the like stand for the arrow keys they are bound to.
		KeyCode key;
		if (!Enum.TryParse(name, true, out key))
		{
			Enum.TryParse(name + "Arrow", true, out key);
		}
		return key;
	}

	static void PrintStatus(GameState gs)
	{
		Player player = gs.mPlayer;
		string round = player && player.roundStats != null
			? " score " + player.Score() + " distance " + (int)player.Distance() + " region " + player.Stage()
			: string.Empty;
		Console.WriteLine("[" + gs.mCurrentState + "]" + round);
	}
}
