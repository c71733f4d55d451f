using UnityEngine;

/// <summary>
/// The world browser screen; its mode says what picking a world does (play it or edit it).
/// </summary>
public class NGUIScreen_Worlds : MonoBehaviour
{
	[System.NonSerialized] public WorldBrowseMode mode;
	// The world list must be rebuilt before it is shown again.
	[System.NonSerialized] public bool dirty;

	public void EnableScreenWithMode(WorldBrowseMode browseMode)
	{
		mode = browseMode;
		gameObject.SetActive(true);
	}

	public void SetDirty()
	{
		dirty = true;
	}

	/// <summary>
	/// Plays the world of this file name if the list shows it, it is selectable and its required
	/// item is unlocked; false otherwise.
	/// </summary>
	public bool PlayWorld(string fileName)
	{
		GameState gs = GameState.Instance();
		LocalWorldData world = gs.FindGameModeByFilename(fileName) as LocalWorldData;
		if (world == null || !world.shownInList || !world.selectable
			|| (world.requiredItem != ItemID.Undefined && !gs.mStatsLogic.IsItemUnlocked(gs.mStats, world.requiredItem)))
		{
			return false;
		}
		gs.EnterGameMode(world, null, null);
		return true;
	}
}
