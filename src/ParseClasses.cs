/*
 * Data classes for server records, each carrying an objectId from the shared base: a single
 * high-score entry, and the current leaderboard state with its featured worlds.
 */
using System;

public class ParseClass
{
	public string objectId;
}

public class Highscore_Single : ParseClass
{
	public long score;
	public string username;
	public int dateCode;
	public string worldId;
	
	/// <summary>
	/// Sets only score and username; dateCode and worldId keep their defaults.
	/// </summary>
	public Highscore_Single(long Score, string Username)
	{
		score = Score;
		username = Username;
	}
	
	public Highscore_Single()
	{
		
	}
}

public class CurrentServerInfo : ParseClass
{
	public long dateTimeLeft;
	public long dateCode;
	public int leaderboardIndex;
	public int leaderboardDailyCount;
	public DateTime currentLeaderboardDate;
	public ModWorldData portalWorld;
	public ModWorldData feature_world_1;
	public ModWorldData feature_world_2;
}
