using UnityEngine;

/// <summary>
/// Music that a world file can ask for by id; a clip's id is its name.
/// </summary>
public class GameEventAssetLibrary : MonoBehaviour
{
	public AudioClip[] musicClips;

	public AudioClip FindMusicClip(string id)
	{
		for (int i = 0; i < musicClips.Length; i++)
		{
			if (musicClips[i].name == id)
			{
				return musicClips[i];
			}
		}
		return null;
	}
}
