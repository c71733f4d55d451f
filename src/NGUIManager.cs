using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits on the "NGUICamera" object and owns the UI screens, which are its child objects. Screens
/// are shown and hidden by game state and by named code events.
/// </summary>
public class NGUIManager : MonoBehaviour
{
	public NGUIScreen_GameHud gameHUD;
	public NGUIScreen_Launch screen_Launch;
	public NGUIScreen_Objectives screen_Objectives;
	public NGUIScreen_Worlds screen_Worlds;
	public NGUIScreen_Leaderboards screen_Leaderboards;
	public NGUIScreen_Options screen_Options;
	public NGUIScreen_GameOver screen_GameOver;
	public GameObject dialogObj;
	public GameObject userWorldMsgObj;

	// Screen to reopen when the menu comes back; null means the root launch screen.
	public static GameObject returnToMenuActiveScreen;
	// The last code event, which also stands for states with no object (Multiplier_Levelup).
	public static string lastCodeEvent;

	[System.NonSerialized] public string dialogTitle;
	[System.NonSerialized] public string dialogText;
	[System.NonSerialized] public DialogType dialogType;
	[System.NonSerialized] public bool dialogOpen;
	[System.NonSerialized] public string userWorldName;
	[System.NonSerialized] public string userWorldAuthor;

	// The platform's own overlay dialog is open.
	public static bool standardUIDialogActive;
	static NGUIManager mInstance;
	Dictionary<string, GameObject> mCodeEventObjs = new Dictionary<string, GameObject>();

	void Awake()
	{
		mInstance = this;
		returnToMenuActiveScreen = null;
		lastCodeEvent = null;
		standardUIDialogActive = false;
	}

	public static NGUIManager Instance()
	{
		if (mInstance == null)
		{
			mInstance = FindObjectOfType<NGUIManager>();
		}
		return mInstance;
	}

	public void Init()
	{
		mCodeEventObjs.Clear();
		mCodeEventObjs["Hud_Message"] = gameHUD.hudMsgObj;
		mCodeEventObjs["GameHud"] = gameHUD.gameObject;
		mCodeEventObjs["Pause"] = gameHUD.pauseObj;
		mCodeEventObjs["DeathScreen"] = screen_GameOver.gameObject;
		DialogClose();
		UserWorldMsg_Deactivate();
	}

	public void NotifyStateChange(CurrentGameState state)
	{
		screen_Launch.gameObject.SetActive(state == CurrentGameState.GS_LaunchScreen);
		screen_Worlds.gameObject.SetActive(false);
		screen_Leaderboards.gameObject.SetActive(false);
		screen_Options.gameObject.SetActive(false);

		// The HUD and the death screen belong to a round, but appear through their code events:
		// Player sends "GameHud_Activate" once under way and "DeathScreen_Activate" after the
		// game-over camera move.
		gameHUD.gameObject.SetActive(false);
		gameHUD.pauseObj.SetActive(false);
		gameHUD.hudMsgObj.SetActive(false);
		screen_GameOver.gameObject.SetActive(false);

		if (state == CurrentGameState.GS_LaunchScreen && returnToMenuActiveScreen)
		{
			returnToMenuActiveScreen.SetActive(true);
		}
	}

	public void NotifyDLCUpdated()
	{
		// Owned modes change the world list.
		screen_Worlds.SetDirty();
	}

	public void Dialog(string title, string body, DialogType type)
	{
		dialogTitle = title;
		dialogText = body;
		dialogType = type;
		dialogOpen = true;
		dialogObj.SetActive(true);
	}

	public void DialogClose()
	{
		dialogOpen = false;
		dialogObj.SetActive(false);
	}

	public void UserWorldMsg_Activate(string worldName, string author)
	{
		userWorldName = worldName;
		userWorldAuthor = author;
		userWorldMsgObj.SetActive(true);
	}

	public void UserWorldMsg_Deactivate()
	{
		userWorldMsgObj.SetActive(false);
	}

	/// <summary>
	/// "X_Activate" shows and "X_Deactivate" hides the object registered as X; any other event is
	/// only kept as lastCodeEvent.
	/// </summary>
	public static void ActivateCodeEvent(string eventName)
	{
		lastCodeEvent = eventName;

		bool show = eventName.EndsWith("_Activate");
		if (!show && !eventName.EndsWith("_Deactivate"))
		{
			return;
		}

		string key = eventName.Substring(0, eventName.LastIndexOf('_'));
		GameObject obj;
		if (Instance().mCodeEventObjs.TryGetValue(key, out obj) && obj)
		{
			obj.SetActive(show);
		}
	}

	// A game dialog is open (the system overlay's own dialog does not count).
	public static bool DrawingDialog()
	{
		return Instance() && Instance().dialogOpen;
	}

	public static void ActivateStandardUIDialog()
	{
		standardUIDialogActive = true;
	}

	public static void DeactivateStandardUIDialog()
	{
		standardUIDialogActive = false;
	}
}
