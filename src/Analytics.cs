using UnityEngine;

/// <summary>
/// Anonymous usage statistics, sent only while the player has opted in. The statistics service is not
/// part of this build: each hit is printed to the log instead.
/// </summary>
public static class Analytics
{
	public static bool isEnabled = false;
	static string mBuild = string.Empty;

	public static void Init(string build)
	{
		mBuild = build;
	}

	public static void TrackPageView(string page)
	{
		Send("page " + page);
	}

	public static void TrackEvent(string category, string action, string label = null, int value = 0)
	{
		Send("event " + category + "/" + action + (label != null ? "/" + label + "=" + value : string.Empty));
	}

	static void Send(string hit)
	{
		if (isEnabled) {
			Debug.Log("Analytics (" + mBuild + "): " + hit);
		}
	}
}
