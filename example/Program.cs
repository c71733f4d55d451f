using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// The Unity player's part: builds the scene, runs frames at the engine's fixed step and reads
/// one typed command a line, each standing for a device or a scene button.
/// </summary>
public static class Program
{
	const string Usage = "commands: frames N | key K | hold K | release K | play <file> | restart | pause | menu | edit"
		+ " | options | music N | sfx N | stats on|off | leaderboard <file> | click <button> | pad [name] | stick V"
		+ " | touch [x y] | touchmode | vr on|off | quit";

	public static void Main(string[] args)
	{
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		if (Array.IndexOf(args, "android") >= 0)
		{
			EngineHost.SetPlatform(RuntimePlatform.Android);
		}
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
		case "options":
			NGUIManager.Instance().screen_Launch.OnOptions();
			break;
		case "music":
		case "sfx":
			int percent;
			int.TryParse(arg, out percent);
			if (words[0] == "music")
			{
				NGUIManager.Instance().screen_Options.OnMusicVolume(percent);
			}
			else
			{
				NGUIManager.Instance().screen_Options.OnSfxVolume(percent);
			}
			break;
		case "stats":
			NGUIManager.Instance().screen_Options.OnSendStats(arg == "on");
			break;
		case "leaderboard":
			WorldInfo board = gs.FindGameModeByFilename(arg);
			if (board == null)
			{
				Console.WriteLine("no game mode " + arg);
				return true;
			}
			NGUIManager.Instance().screen_Launch.OnLeaderboards(board);
			break;
		case "click":
			EngineHost.ClickButton(arg);
			break;
		case "pad":
			// Plugged in, or unplugged with no name; the game polls for it every 30 frames.
			EngineHost.SetJoystickNames(arg.Length > 0 ? new string[] { arg } : new string[0]);
			frames = 30;
			break;
		case "stick":
			// The pad's left stick, sideways: "Joy Axis 1" in the pad profiles.
			float stick;
			float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out stick);
			EngineHost.SetAxis("Joy Axis 1", stick);
			break;
		case "touch":
			// A finger on the screen, which the player also reports as the left mouse button; none lifts it.
			string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			float x = 0f, y = 0f;
			bool down = xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				&& float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
			EngineHost.SetTouches(down ? new Touch[] { new Touch { position = new Vector2(x, y), pressure = 1f, maximumPossiblePressure = 1f } } : new Touch[0]);
			EngineHost.SetMouse(new Vector3(x, y, 0f), down);
			break;
		case "touchmode":
			gs.ToggleIOSTouchControls();
			Console.WriteLine("touch mode " + gs.currentIOSTouchMode);
			break;
		case "vr":
			gs.SetVREnabled(arg == "on");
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
		NGUIManager ui = NGUIManager.Instance();
		string status = "[" + gs.mCurrentState + "]";
		if (player && player.roundStats != null)
		{
			// Side: how far right of the start line the ship flies (left is negative).
			status += " score " + player.Score() + " distance " + (int)player.Distance() + " side " + (int)-player.transform.position.z
				+ " region " + player.Stage();
		}
		if (ui.gameHUD.hudMsgObj.activeInHierarchy)
		{
			status += " message: " + ui.gameHUD.messageLabel.text;
		}
		FPS_Display fps = UnityEngine.Object.FindObjectOfType<FPS_Display>();
		if (fps)
		{
			status += " fps " + fps.display.text;
		}
		if (ui.screen_Launch.newVersionObj.activeInHierarchy)
		{
			status += " (a new version is available)";
		}
		if (ui.screen_Options.gameObject.activeSelf)
		{
			status += " options: music " + (int)(gs.mOptions.mMusicVolume * 100f) + " sfx " + (int)(gs.mOptions.mSfXVolume * 100f)
				+ " stats " + (SaveGame.GetInt("send_stats", 0) == 1 ? "on" : "off");
		}
		if (ui.screen_Leaderboards.gameObject.activeSelf)
		{
			NGUIScreen_Leaderboards board = ui.screen_Leaderboards;
			status += " leaderboard " + board.worldInfo.localFile.name + ": " + (board.rows.Count > 0 ? string.Join(", ", board.rows) : "no scores");
		}
		if (ui.screen_GameOver.gameObject.activeSelf)
		{
			status += " game over: " + ui.screen_GameOver.deathMessageLabel.text.Replace("\n", " ");
		}
		Console.WriteLine(status);
	}
}
