using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The DRM-free build's platform: no store, sign-in, friends, cloud save, leaderboards or rich presence.
/// Saves go to a local file; server info comes from the UTC clock.
/// </summary>
public class DRMFreePlatform : MonoBehaviour
{
	int mLeaderboardDailyIndex;

	static string SavePath {
		get { return Path.Combine(Application.persistentDataPath, "save.txt"); }
	}

	// Sent by GameState.InitPlatform.
	void Init()
	{
		Platform.SetBackend(this);
	}

	public bool? IsSignedIn() { return false; }

	public ItemOwnershipState GetItemOwnershipStatus(string item) { return ItemOwnershipState.NotOwned; }

	/// <summary>
	/// The save file holds a line per key: key, type tag and value, tab-separated.
	/// </summary>
	public IEnumerator DoLoadLocal(Action<SaveKeyList> onLoaded)
	{
		SaveKeyList keys = new SaveKeyList();
		if (File.Exists(SavePath)) {
			foreach (string line in File.ReadAllLines(SavePath)) {
				string[] parts = line.Split(new char[] { '\t' }, 3);
				if (parts.Length == 3) {
					keys.Add(new SaveKeyList.Entry { key = parts[0], type = parts[1], value = parts[2] });
				}
			}
		}
		onLoaded(keys);
		yield break;
	}

	public void SaveLocal(SaveKeyList keys)
	{
		List<string> lines = new List<string>();
		foreach (SaveKeyList.Entry e in keys) {
			lines.Add(e.key + "\t" + e.type + "\t" + e.value);
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllLines(SavePath, lines);
	}

	public bool SupportsSaveToCloud() { return false; }

	public IEnumerator DoLoadOnline(Action<SaveKeyList> onLoaded, Action<string> onFailed)
	{
		onFailed("no cloud save in the DRM-free build");
		yield break;
	}

	public IEnumerator QueryDLCInfo() { yield break; }

	public IEnumerator GetServerInfo(Action<CurrentServerInfo> onReceived, Action<string> onFailed)
	{
		DateTime now = DateTime.UtcNow;
		CurrentServerInfo info = new CurrentServerInfo();
		// Date code: year * 1000 + UTC day of year (2024-02-01 is 2024032), the same all day for everyone;
		// the daily leaderboard index counts UTC days since 1970-01-01.
		info.dateCode = now.Year * 1000 + now.DayOfYear;
		info.dateTimeLeft = (long)(now.Date.AddDays(1) - now).TotalMilliseconds;
		info.leaderboardIndex = (int)(now.Date - DateTime.UnixEpoch).TotalDays;
		info.currentLeaderboardDate = now.Date;
		onReceived(info);
		yield break;
	}

	public IEnumerator GetRank(WorldInfo world, LeaderboardType type, Action<int, long> onRank)
	{
		onRank(0, 0);
		yield break;
	}

	public void SetLeaderboardDailyIndex(int index) { mLeaderboardDailyIndex = index; }

	public IEnumerator DownloadPortalLevel() { yield break; }

	public WorldInfo GetPortalLevelInfo() { return null; }

	public bool SupportsRichPresence() { return false; }

	public IEnumerator SetPresence(string presence) { yield break; }

	public void Shutdown() { }

	public bool HasFriendsList() { return false; }

	public string GetUsername() { return Environment.UserName; }

	public void StoreStats()
	{
		SaveGame.Save();
	}

	public void SetStat(string name, int value, bool onlyIfHigher)
	{
		string key = "stat_" + name;
		if (!onlyIfHigher || value > SaveGame.GetInt(key, 0)) {
			SaveGame.SetInt(key, value);
		}
	}

	public void DownloadScores(WorldInfo world, LeaderboardType type, int start, int count, LeaderboardFilter filter, Action<List<Hashtable>> onScores, Action<string> onFailed)
	{
		onFailed("no leaderboards");
	}
}
