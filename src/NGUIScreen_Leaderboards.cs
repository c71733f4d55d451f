using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The leaderboard screen for one world: one row per downloaded score.
/// </summary>
public class NGUIScreen_Leaderboards : MonoBehaviour
{
	const int ROWS_SHOWN = 10;

	[System.NonSerialized] public WorldInfo worldInfo;
	[System.NonSerialized] public List<string> rows = new List<string>();
	[System.NonSerialized] public bool loading;

	public IEnumerator TryInitWithWorld(WorldInfo world)
	{
		worldInfo = world;
		rows.Clear();
		gameObject.SetActive(true);

		if (!world.hasLeaderboards)
		{
			yield break;
		}

		// A failed or empty download leaves the board empty.
		loading = true;
		Platform.DownloadScores(world, LeaderboardType.AllTime, 0, ROWS_SHOWN, LeaderboardFilter.Friends,
			(scores) => {
				for (int i = 0; i < scores.Count; i++)
				{
					rows.Add((i + 1) + ". " + scores[i]["username"] + " " + scores[i]["score"]);
				}
				loading = false;
			},
			(failReason) => {
				Debug.LogWarning("Couldn't download leaderboard: " + failReason);
				loading = false;
			});

		while (loading)
		{
			yield return null;
		}
	}
}
