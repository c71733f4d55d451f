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
}
