using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's key/value save: ints, longs and strings in one store, read and written through Platform.
/// </summary>
public static class SaveGame
{
	const string DateCodeKey = "last_date_code";

	/// <summary>Set by the "reset" argument: the next Load clears the store instead.</summary>
	public static bool needsReset = false;

	static Dictionary<string, object> mData = new Dictionary<string, object>();

	public static void Init()
	{
		mData = new Dictionary<string, object>();
	}

	public static void Load(Dictionary<string, object> data)
	{
		mData = (data == null || needsReset) ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
		if (needsReset) {
			needsReset = false;
			Save();
		}
	}

	/// <summary>
	/// toCloud asks for a cloud copy too where the platform has one; the local save is always written.
	/// </summary>
	public static void Save(bool toCloud = true)
	{
		Platform.SaveLocal(SaveKeyList.FromDictionary(mData));
	}

	public static void DebugResetAll()
	{
		mData.Clear();
		Save();
	}

	public static int GetInt(string key, int def)
	{
		object value;
		if (mData.TryGetValue(key, out value) && (value is int || value is long)) {
			return (int)Convert.ToInt64(value);
		}
		return def;
	}

	public static void SetInt(string key, int value)
	{
		mData[key] = value;
	}

	public static long GetLong(string key)
	{
		object value;
		if (mData.TryGetValue(key, out value) && (value is int || value is long)) {
			return Convert.ToInt64(value);
		}
		return 0;
	}

	public static void SetLong(string key, long value)
	{
		mData[key] = value;
	}

	public static Dictionary<string, object> KeyListToDictionary(SaveKeyList keys)
	{
		return keys == null ? new Dictionary<string, object>() : keys.ToDictionary();
	}

	/// <summary>
	/// Per key the larger number wins; for strings the online value wins.
	/// </summary>
	public static Dictionary<string, object> MergeSaveDataDictionary(Dictionary<string, object> local, Dictionary<string, object> online)
	{
		Dictionary<string, object> merged = local == null ? new Dictionary<string, object>() : new Dictionary<string, object>(local);
		if (online == null) {
			return merged;
		}
		foreach (KeyValuePair<string, object> pair in online) {
			object localValue;
			bool bothNumbers = merged.TryGetValue(pair.Key, out localValue) && !(localValue is string) && !(pair.Value is string);
			if (!bothNumbers || Convert.ToInt64(pair.Value) > Convert.ToInt64(localValue)) {
				merged[pair.Key] = pair.Value;
			}
		}
		return merged;
	}

	public static void SerializeItem(ref int value, string key, bool save, int def)
	{
		if (save) {
			SetInt(key, value);
		} else {
			value = GetInt(key, def);
		}
	}

	/// <summary>
	/// Same keys as GameState.GetSaveKeysForLevel; false for worlds without highscores.
	/// </summary>
	public static bool GetLocalScoresForLevel(string levelName, out long daily, out long allTime)
	{
		daily = 0;
		allTime = 0;
		if (levelName != "Basic" && levelName != "Apocalypse" && levelName != "Labyrinth") {
			return false;
		}
		allTime = GetLong(levelName + "Highscore");
		if (!DailyHighscoreIsDirty()) {
			daily = GetLong(levelName + "DailyHighscore");
		}
		return true;
	}

	public static void RecordDateInfo()
	{
		SetLong(DateCodeKey, TodaysDateCode());
	}

	/// <summary>
	/// True once the date code recorded with the last daily highscore is not today's.
	/// </summary>
	public static bool DailyHighscoreIsDirty()
	{
		return GetLong(DateCodeKey) != TodaysDateCode();
	}

	static long TodaysDateCode()
	{
		GameState gs = GameState.Instance();
		return gs.serverInfo != null ? gs.serverInfo.dateCode : gs.GetDateSeed();
	}
}
