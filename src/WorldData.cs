using System.Collections.Generic;
using UnityEngine;

// Data of worlds, rounds and world files. World files are JSON (see WorldSaveLoad); enums are written by name.

public class WorldFile
{
	public string name;
	public string folder;
}

public class WorldInfo
{
	public WorldFile localFile = new WorldFile();
	public string name;
	public bool optimizedLoad;
	public bool hasLeaderboards;
	public WorldSaveData cachedWorldData;

	public bool IsBuiltInWorld()
	{
		return localFile.folder == GameState.BUILTIN_WORLD_DIR;
	}
}

public class LocalWorldData : WorldInfo
{
	public string description;
	public bool shownInList;
	public bool selectable;
	public ItemID requiredItem;

	public LocalWorldData(string name, string description, string fileName, string folder, bool shownInList, bool selectable, bool hasLeaderboards, ItemID requiredItem, bool optimizedLoad)
	{
		this.name = name;
		this.description = description;
		localFile.name = fileName;
		localFile.folder = folder;
		this.shownInList = shownInList;
		this.selectable = selectable;
		this.hasLeaderboards = hasLeaderboards;
		this.requiredItem = requiredItem;
		this.optimizedLoad = optimizedLoad;
	}
}

public class ModWorldData
{
}

public class WorldSaveData
{
	public WorldDefinition worldDef;
}

public class WorldDefinition
{
	public string worldName;
	public string worldAuthor;
	public bool overrideMusic;
	public string overrideMusicId;
	public bool showGround;
	public bool skipIntro;
	public bool groundIsWater;

	public PlayerDefinition playerDef;
	/// <summary>Chunks (of SpawnPatternUtils.mGridSize) per region.</summary>
	public int regionLength;
	/// <summary>Seconds for the sun to go from its min to its max angle; 0 means it never sets.</summary>
	public float sunsetTime;

	/// <summary>Expected count per chunk cell (grid size square); the fraction is the chance of one more.</summary>
	public float buildingsPerChunk;
	public float pickupsPerChunk;
	public float cloudsPerChunk;
	public List<SpawnObjectInfo> spawnables = new List<SpawnObjectInfo>();
	public List<GameEventData> events = new List<GameEventData>();

	// Filled from spawnables by WorldSaveLoad's post-load step; not in the file.
	public List<SpawnObjectInfo> buildings = new List<SpawnObjectInfo>();
	public List<SpawnObjectInfo> pickups = new List<SpawnObjectInfo>();
	public List<SpawnObjectInfo> clouds = new List<SpawnObjectInfo>();

	public void SortSpawnables()
	{
		Cleanup();
		foreach (SpawnObjectInfo info in spawnables)
		{
			if (info.kind == SpawnObjectKind.Building)
				buildings.Add(info);
			else if (info.kind == SpawnObjectKind.Pickup)
				pickups.Add(info);
			else
				clouds.Add(info);
		}
	}

	/// <summary>
	/// Frees the lists built after loading. The file's data stays, because GameState keeps
	/// preloaded definitions and plays them again.
	/// </summary>
	public void Cleanup()
	{
		buildings.Clear();
		pickups.Clear();
		clouds.Clear();
	}
}

public enum SpawnObjectKind { Building, Pickup, Cloud }

public class SpawnObjectInfo
{
	public string name;
	public SpawnObjectKind kind;
	public Vector3Serialized size;
	/// <summary>Relative chance among the world's spawnables of the same kind.</summary>
	public float weight;
	public Powerup.PowerupType powerupType;
}

public enum GameEventKind { Move, Rotate }

public class GameEventData
{
	public string eventName;
	public GameEventKind kind;
	/// <summary>Spawn name of the objects it acts on; empty means the caller's object.</summary>
	public string target;
	public MoveObjectParameters move;
	public RotateObjectParameters rotate;
}

public class PlayerDefinition
{
	public float maxSpeed;
	public float speedIncreasePerRegion;
	public float floatHeight;
	public float playerScale;
	public float strafeAccel;
	public float maxStrafeSpeed;
	public float strafeBrakeFriction;
	public Vector3Serialized cameraOffset;
	public Vector3Serialized cameraRotation;
}

public class GameEnvironmentOverride
{
	public string fileName;
	public string filePath;
	public int startStageIndex;
}

public class SavedWorldState
{
	public int region;
	public WorldInfo worldInfo;
}

public class CurrentRoundStats
{
	public int multiplier;
	public int currentRoundMaxMultiplier;
	public int triComboCount;
	public int trisCollectedThisRegion;
	public int trisCollected;
	public int trisCollectedInAir;
	public int extraPoints;
	public int numJumpPowerups;
	public int numShieldPowerups;
	public int intDistance;
	public int intAirDistance;
	public int currentRegionSpeedBoostsCollected;
	public int barrelRollsThisRegion;
	public double lastFrameDistance;
	public float prevXPos;
	public double distance;
	public long score;
	public long currentRegionScore;
	public float roundStartTime;
	public float currentRoundDistanceTraveledInAir;
	public float pointRemainder;
	public bool bCurrentRegionTurnedLeft;
	public bool bCurrentRegionTurnedRight;
	public bool enteredPortal;
}

public class Vector3Serialized
{
	public float x, y, z;

	public Vector3 ToVector()
	{
		return new Vector3(x, y, z);
	}
}

public class ColorSerialized
{
	public float r, g, b, a;

	public ColorSerialized(float r, float g, float b, float a)
	{
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}

	public Color ToColor()
	{
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}
}

public class LightOverride
{
	public float mBlendInTime;
	public float mBlendOutTime;
	public float mBlendWeight;
	public float mDuration;
	public bool mOverrideSkyColor;
	public ColorSerialized mSkyColor;
}

public class MoveObjectParameters
{
	public Vector3Serialized offset;
	public OffsetSpace targetOffsetSpace;
	public float Interpolate_Time;
	public MoveObjectType moveType;
	public bool faceMovementDirection;
	public float Acceleration;
	public float Accelerate_MaxSpeed;
}

public class RotateObjectParameters
{
	public Vector3Serialized rotationOffset;
	public float Interpolate_Time;
	public MoveObjectType moveType;
}
