using UnityEngine;

/// <summary>
/// The world editor, created by GameState for edit mode; it holds the world being edited.
/// </summary>
public class WorldEditor : MonoBehaviour
{
	[System.NonSerialized] public WorldSaveData worldData;
	[System.NonSerialized] public GameEnvironmentOverride overrideParms;

	public void Init()
	{
		worldData = null;
		overrideParms = null;
	}

	// False when the world file can't be read.
	public bool LoadWorldDef(string fileName, string filePath, GameEnvironmentOverride parms)
	{
		worldData = WorldSaveLoad.LoadFromFile(fileName, false, filePath, false);
		overrideParms = parms;
		return worldData != null && worldData.worldDef != null;
	}
}
