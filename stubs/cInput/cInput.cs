// Stand-in for the cInput plug-in: named inputs bound to keys and pad axes, and axes made of two inputs
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	// Each input's primary and secondary key.
	static Dictionary<string, KeyCode[]> mInputs = new Dictionary<string, KeyCode[]>();
	// Each input's pad axis direction ("Joy Axis 1-"), where its secondary is one.
	static Dictionary<string, string> mAxisInputs = new Dictionary<string, string>();
	// Each axis's negative and positive input names.
	static Dictionary<string, string[]> mAxes = new Dictionary<string, string[]>();
	static HashSet<KeyCode> mForbidden = new HashSet<KeyCode>();

	/// <summary>Defines an input; a forbidden key stays unbound.</summary>
	public static void SetKey(string name, KeyCode primary, KeyCode secondary = KeyCode.None)
	{
		mInputs[name] = new KeyCode[] { Allowed(primary), Allowed(secondary) };
		mAxisInputs.Remove(name);
	}

	/// <summary>
	/// Rebinds an input that is already defined. Its secondary is a key's name, a pad axis
	/// direction such as "Joy Axis 1-", or null for none.
	/// </summary>
	public static void ChangeKey(string name, KeyCode primary, string secondary)
	{
		if (!mInputs.ContainsKey(name)) {
			return;
		}
		KeyCode key;
		if (secondary == null || !Enum.TryParse(secondary, out key)) {
			key = KeyCode.None;
		}
		SetKey(name, primary, key);
		if (secondary != null && secondary.StartsWith("Joy Axis ")) {
			mAxisInputs[name] = secondary;
		}
	}

	public static void SetAxis(string axisName, string negativeInput, string positiveInput)
	{
		mAxes[axisName] = new string[] { negativeInput, positiveInput };
	}

	public static void ForbidKey(KeyCode key)
	{
		mForbidden.Add(key);
	}

	static KeyCode Allowed(KeyCode key)
	{
		return mForbidden.Contains(key) ? KeyCode.None : key;
	}

	public static bool GetKey(string name)
	{
		return Any(name, 0);
	}

	public static bool GetButton(string name)
	{
		return Any(name, 0);
	}

	public static bool GetButtonDown(string name)
	{
		return Any(name, 1);
	}

	/// <summary>-1 to 1 from the axis's two inputs.</summary>
	public static float GetAxis(string axisName)
	{
		string[] axis;
		if (!mAxes.TryGetValue(axisName, out axis)) {
			return 0f;
		}
		return Mathf.Clamp(Amount(axis[1]) - Amount(axis[0]), -1f, 1f);
	}

	// 1 while a key of the input is held, else how far its pad axis is pushed its way (0 to 1).
	static float Amount(string name)
	{
		if (GetKey(name)) {
			return 1f;
		}
		string axis;
		if (!mAxisInputs.TryGetValue(name, out axis)) {
			return 0f;
		}
		// "Joy Axis 1-" is the negative half of the pad's "Joy Axis 1".
		float raw = Input.GetAxisRaw(axis.Substring(0, axis.Length - 1));
		return Mathf.Max(0f, axis.EndsWith("-") ? -raw : raw);
	}

	// state 0: held, 1: pressed this frame, 2: released this frame.
	static bool Any(string name, int state)
	{
		KeyCode[] keys;
		if (!mInputs.TryGetValue(name, out keys)) {
			return false;
		}
		foreach (KeyCode key in keys) {
			if (key == KeyCode.None) {
				continue;
			}
			if (state == 0 ? Input.GetKey(key) : state == 1 ? Input.GetKeyDown(key) : Input.GetKeyUp(key)) {
				return true;
			}
		}
		return false;
	}
}
