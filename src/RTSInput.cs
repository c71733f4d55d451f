using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Binds the game's named inputs (cInput) to the keyboard and to the connected pad's default mapping,
/// follows pads being plugged in or out, and keeps the button prompt strings for the UI.
/// </summary>
public static class RTSInput
{
	static readonly string[] InputNames = { "Left", "Right", "Up", "Down", "Action", "MenuAction", "MenuBack", "Pause",
		"CameraToggle", "VRCamReset", "Screenshot", "MenuPageLeft", "MenuPageRight" };

	// Keyboard keys, in InputNames order; none is a key the game reads directly.
	static readonly KeyCode[] Keys = { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Space,
		KeyCode.Return, KeyCode.Backspace, KeyCode.Escape, KeyCode.F, KeyCode.Z, KeyCode.F12, KeyCode.PageUp, KeyCode.PageDown };

	static string[] mLastJoystickNames = new string[0];
	static ControllerProfile mProfile;

	/// <summary>The button prompt for each input name, for the connected pad or the keyboard.</summary>
	public static readonly Dictionary<string, string> uiControllerStrings = new Dictionary<string, string>();

	public static void InitializeInput()
	{
		ControllerProfiles.RestrictToGenericJoystickButtons();
		for (int i = 0; i < InputNames.Length; i++) {
			cInput.SetKey(InputNames[i], Keys[i]);
		}
		cInput.SetAxis("Horiz", "Left", "Right");
		TestForNewController();
	}

	/// <summary>Rebinds when the list of connected pads has changed.</summary>
	public static void TestHotPlug()
	{
		string[] names = Input.GetJoystickNames();
		if (string.Join("\n", names) != string.Join("\n", mLastJoystickNames)) {
			TestForNewController();
		}
	}

	/// <summary>
	/// Picks the profile of the last connected pad and binds its default mapping, a button or a stick
	/// direction ("Joy Axis 1-"), as each input's second key.
	/// </summary>
	public static void TestForNewController()
	{
		mLastJoystickNames = Input.GetJoystickNames();
		string joystickName = ControllerProfiles.GetPlayerJoystickName();
		mProfile = ControllerProfiles.GetProfileForJoystick(joystickName);
		Debug.Log("Controller: " + joystickName + ", profile: " + (mProfile != null ? mProfile.ID : ControllerProfiles.None));

		Dictionary<string, string> mapping = mProfile != null ? ControllerProfiles.GetDefaultMappingForProfile(mProfile) : null;
		for (int i = 0; i < InputNames.Length; i++) {
			string padInput = null;
			if (mapping != null) {
				mapping.TryGetValue(InputNames[i], out padInput);
			}
			cInput.ChangeKey(InputNames[i], Keys[i], padInput);
		}
		UpdateUIControllerStrings();
	}

	public static void UpdateUIControllerStrings()
	{
		for (int i = 0; i < InputNames.Length; i++) {
			string input = Keys[i].ToString();
			if (mProfile != null) {
				ControllerProfiles.GetDefaultMappingForProfile(mProfile).TryGetValue(InputNames[i], out input);
			}
			uiControllerStrings[InputNames[i]] = ControllerProfiles.GetUIImageForProfile(mProfile, input);
		}
	}

	public static float GetAxis(string axisName)
	{
		return cInput.GetAxis(axisName);
	}
}
