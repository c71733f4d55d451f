/*
 * Gives the game one static entry point to its platform services by passing each call and its
 * callbacks straight to the single DRMFreePlatform stored by SetBackend. Apart from the null check
 * in IsSignedIn, no member adds logic, so results, timing and failures are the backend's. Every
 * other member dereferences mBackend unchecked, so SetBackend must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The platform services the game calls (store, sign-in, saves, leaderboards, presence), forwarded to
/// the backend that registered itself: in this build DRMFreePlatform.
/// </summary>
public static class Platform
{
	/// <summary>
	/// The one backend; a later SetBackend call replaces it, and passing null makes IsSignedIn
	/// answer null again.
	/// </summary>
	static DRMFreePlatform mBackend;

	public static void SetBackend(DRMFreePlatform backend)
	{
		mBackend = backend;
	}

	/// <summary>No value until a backend has registered and finished its login.</summary>
	public static bool? IsSignedIn()
	{
		// The only member that checks for a missing backend; once one is set, its own bool? answer
		// passes through unchanged.
		return mBackend != null ? mBackend.IsSignedIn() : null;
	}

	public static ItemOwnershipState GetItemOwnershipStatus(string item) { return mBackend.GetItemOwnershipStatus(item); }

	/// <summary>
	/// Coroutine members hand back the backend's enumerator without stepping it, so the caller must
	/// run it, for example with StartCoroutine, and results arrive through the callbacks.
	/// </summary>
	public static IEnumerator DoLoadLocal(Action<SaveKeyList> onLoaded) { return mBackend.DoLoadLocal(onLoaded); }

	public static void SaveLocal(SaveKeyList keys) { mBackend.SaveLocal(keys); }

	public static bool SupportsSaveToCloud() { return mBackend.SupportsSaveToCloud(); }

	public static IEnumerator DoLoadOnline(Action<SaveKeyList> onLoaded, Action<string> onFailed) { return mBackend.DoLoadOnline(onLoaded, onFailed); }

	public static IEnumerator QueryDLCInfo() { return mBackend.QueryDLCInfo(); }

	public static IEnumerator GetServerInfo(Action<CurrentServerInfo> onReceived, Action<string> onFailed) { return mBackend.GetServerInfo(onReceived, onFailed); }

	public static IEnumerator GetRank(WorldInfo world, LeaderboardType type, Action<int, long> onRank) { return mBackend.GetRank(world, type, onRank); }

	public static void SetLeaderboardDailyIndex(int index) { mBackend.SetLeaderboardDailyIndex(index); }

	public static IEnumerator DownloadPortalLevel() { return mBackend.DownloadPortalLevel(); }

	public static WorldInfo GetPortalLevelInfo() { return mBackend.GetPortalLevelInfo(); }

	public static bool SupportsRichPresence() { return mBackend.SupportsRichPresence(); }

	public static IEnumerator SetPresence(string presence) { return mBackend.SetPresence(presence); }

	public static void Shutdown() { mBackend.Shutdown(); }

	public static bool HasFriendsList() { return mBackend.HasFriendsList(); }

	public static string GetUsername() { return mBackend.GetUsername(); }

	public static void StoreStats() { mBackend.StoreStats(); }

	public static void SetStat(string name, int value, bool onlyIfHigher) { mBackend.SetStat(name, value, onlyIfHigher); }

	/// <summary>
	/// Rows come back as one Hashtable each through onScores, or a reason string through onFailed;
	/// the leaderboard screen reads the username and score keys.
	/// </summary>
	public static void DownloadScores(WorldInfo world, LeaderboardType type, int start, int count, LeaderboardFilter filter, Action<List<Hashtable>> onScores, Action<string> onFailed)
	{
		mBackend.DownloadScores(world, type, start, count, filter, onScores, onFailed);
	}
}
