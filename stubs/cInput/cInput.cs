// Stand-in for the cInput plug-in: named inputs bound to keys and axes
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	// Each input's primary and secondary key.
	static Dictionary<string, KeyCode[]> mInputs = new Dictionary<string, KeyCode[]>();
	// Each axis's negative and positive input names.
	static Dictionary<string, string[]> mAxes = new Dictionary<string, string[]>();
	static HashSet<KeyCode> mForbidden = new HashSet<KeyCode>();

	/// <summary>Defines an input; a forbidden key stays unbound.</summary>
	public static void SetKey(string name, KeyCode primary, KeyCode secondary = KeyCode.None)
	{
		mInputs[name] = new KeyCode[] { Allowed(primary), Allowed(secondary) };
	}

	/// <summary>Rebinds an input that is already defined.</summary>
	public static void ChangeKey(string name, KeyCode primary, KeyCode secondary = KeyCode.None)
	{
		if (mInputs.ContainsKey(name)) {
			SetKey(name, primary, secondary);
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

	/// <summary>-1, 0 or 1 from the keys of the axis's two inputs.</summary>
	public static float GetAxis(string axisName)
	{
		string[] axis;
		if (!mAxes.TryGetValue(axisName, out axis)) {
			return 0f;
		}
		return (GetKey(axis[1]) ? 1f : 0f) - (GetKey(axis[0]) ? 1f : 0f);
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
