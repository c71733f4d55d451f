using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// UI strings from Assets/Resources/Strings_&lt;language&gt;.txt, one key=value per line.
/// </summary>
public static class StringManager
{
	static Dictionary<string, string> mStrings = new Dictionary<string, string>();

	public static void LoadStrings(SystemLanguage language)
	{
		mStrings = new Dictionary<string, string>();
		string path = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Strings_" + language + ".txt");
		if (!File.Exists(path)) {
			Debug.LogWarning("No strings file: " + path);
			return;
		}
		foreach (string line in File.ReadAllLines(path)) {
			int eq = line.IndexOf('=');
			if (eq > 0) {
				mStrings[line.Substring(0, eq)] = line.Substring(eq + 1);
			}
		}
	}

	/// <summary>The key itself when it has no string.</summary>
	public static string GetString(string key)
	{
		string value;
		return mStrings.TryGetValue(key, out value) ? value : key;
	}
}
