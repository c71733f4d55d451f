/// <summary>
/// The world browser's save keys: a world is marked played under its key.
/// </summary>
public static class WorldBrowser
{
	public static string GetSaveKeyForLevelName(string levelName)
	{
		return "played_" + levelName;
	}

	public static string GetSaveKeyForLevel(WorldInfo info)
	{
		return GetSaveKeyForLevelName(info.localFile.name);
	}
}
