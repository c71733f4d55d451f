using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the ship and lays the world out around it in cells of SpawnPatternUtils.mGridSize:
/// chunks along +x, a few cells wide along z. A cell's content depends only on the date seed and
/// the cell, so a day's world repeats. A region is worldDef.regionLength chunks; its stage begins
/// LEAD_IN chunks before the region (those chunks hold no buildings), so GetStageGridProgress
/// counts -LEAD_IN..-1 there and 0 at the region's first chunk.
/// </summary>
public class WorldSpawnManager : MonoBehaviour
{
	public const string TAG_BUILDINGS = "Building";

	const int CHUNKS_AHEAD = 8;
	const int CELLS_SIDEWAYS = 3;
	const int LEAD_IN = 3;
	/// <summary>Half width of the building-free lane along the ship's start z in its start region.</summary>
	const float LANE_HALF_WIDTH = 15f;

	[System.NonSerialized]
	public Player player;
	[System.NonSerialized]
	public WorldDefinition worldDef;

	int mCurrentStage = -1;
	int mStartStage;
	int mRegion0Chunk;
	float mStartZ;
	int mSeed;
	bool mRegionChangeRefused;
	float mLaidFromX;
	float mLaidToX;

	// Made in StartRound, so a copy of the prefab never shares them.
	[System.NonSerialized]
	Dictionary<(int x, int z), List<GameObject>> mCells;
	[System.NonSerialized]
	Dictionary<GameObject, SpawnObjectInfo> mSpawnInfo;
	[System.NonSerialized]
	List<GameObject> mRoundCleanupObjs;

	public static void StaticInit()
	{
		Powerup_RandomSpawner.lastTimeUsedRegionWarp = -Powerup_RandomSpawner.REGION_WARP_COOLDOWN;
		Powerup.ResetAllPowerupsList();
	}

	public void StartRound(WorldDefinition def)
	{
		GameState gs = GameState.Instance();
		if (mCells == null)
		{
			mCells = new Dictionary<(int x, int z), List<GameObject>>();
			mSpawnInfo = new Dictionary<GameObject, SpawnObjectInfo>();
			mRoundCleanupObjs = new List<GameObject>();
		}

		CleanupWorld(false);
		worldDef = def;
		mCurrentStage = -1;
		mRegionChangeRefused = false;
		mSeed = gs.GetDateSeed();

		// A restart keeps the ship; InitGameMode adds components and scales it, so it runs once per ship.
		if (!player)
		{
			Player prefab = gs.mPlayerPrefab[SaveGame.GetInt("ShipIndex", 0)];
			GameObject ship = (GameObject)Instantiate(prefab.gameObject, gs.mPlayerStartPoint.position, gs.mPlayerStartPoint.rotation);
			player = ship.GetComponent<Player>();
			player.InitGameMode(def.playerDef);
		}

		player.StartRound(gs.roundStats, def.playerDef);

		// The start stage begins where the ship stands: its region starts LEAD_IN chunks ahead.
		mStartStage = gs.overrideParms != null ? gs.overrideParms.startStageIndex : 0;
		mRegion0Chunk = ShipChunk() + LEAD_IN - mStartStage * def.regionLength;
		mStartZ = player.transform.position.z;
		LayOut();

		mCurrentStage = mStartStage;
		player.AdvanceToStage(mStartStage);
	}

	void Update()
	{
		if (!player || worldDef == null || GameState.Instance().mCurrentState != CurrentGameState.GS_Playing)
			return;

		LayOut();

		int stage = StageOfChunk(ShipChunk());
		if (stage > mCurrentStage && !mRegionChangeRefused)
		{
			// Asked once: inside a portal world the answer starts the way back.
			if (GameState.Instance().RegionClearedShouldContinue())
			{
				mCurrentStage++;
				player.AdvanceToStage(mCurrentStage);
			}
			else
			{
				mRegionChangeRefused = true;
			}
		}
	}

	int ShipChunk()
	{
		return (int)System.Math.Floor(player.transform.position.x / SpawnPatternUtils.mGridSize);
	}

	int RegionStartChunk(int stage)
	{
		return mRegion0Chunk + stage * worldDef.regionLength;
	}

	int StageOfChunk(int chunk)
	{
		return (int)System.Math.Floor((chunk + LEAD_IN - mRegion0Chunk) / (double)worldDef.regionLength);
	}

	/// <summary>
	/// Spawns the cells from one chunk behind the ship to CHUNKS_AHEAD ahead, CELLS_SIDEWAYS either
	/// side of its z, and recycles the cells that fell out of that.
	/// </summary>
	void LayOut()
	{
		float grid = SpawnPatternUtils.mGridSize;
		int chunk = ShipChunk();
		int zCell = (int)System.Math.Floor(player.transform.position.z / grid);
		mLaidFromX = (chunk - 1) * grid;
		mLaidToX = (chunk + CHUNKS_AHEAD + 1) * grid;

		List<(int x, int z)> gone = new List<(int x, int z)>();
		foreach (var cell in mCells)
		{
			if (cell.Key.x < chunk - 1 || System.Math.Abs(cell.Key.z - zCell) > CELLS_SIDEWAYS + 1)
				gone.Add(cell.Key);
		}
		foreach (var key in gone)
		{
			foreach (GameObject obj in mCells[key])
				Recycle(obj);
			mCells.Remove(key);
		}

		for (int x = chunk - 1; x <= chunk + CHUNKS_AHEAD; x++)
		{
			for (int z = zCell - CELLS_SIDEWAYS; z <= zCell + CELLS_SIDEWAYS; z++)
			{
				if (!mCells.ContainsKey((x, z)))
					mCells[(x, z)] = SpawnCell(x, z);
			}
		}
	}

	List<GameObject> SpawnCell(int x, int z)
	{
		List<GameObject> objs = new List<GameObject>();
		// Nothing before the start region's second chunk.
		if (x - RegionStartChunk(mStartStage) < 1)
			return objs;

		float grid = SpawnPatternUtils.mGridSize;
		System.Random random = new System.Random(unchecked(mSeed * 73856093 ^ x * 19349663 ^ z * 83492791));
		int intoRegion = x - mRegion0Chunk;
		int region = (int)System.Math.Floor(intoRegion / (double)worldDef.regionLength);
		bool leadIn = intoRegion - region * worldDef.regionLength >= worldDef.regionLength - LEAD_IN;

		int count = Count(worldDef.buildingsPerChunk, random);
		for (int i = 0; i < count; i++)
		{
			SpawnObjectInfo info = PickWeighted(worldDef.buildings, random, true);
			Vector3 pos = new Vector3((x + (float)random.NextDouble()) * grid, 0f, (z + (float)random.NextDouble()) * grid);
			bool inLane = region == mStartStage && Mathf.Abs(pos.z - mStartZ) < LANE_HALF_WIDTH + info.size.z * 0.5f;
			if (leadIn || inLane)
				continue;

			GameObject obj = Spawn(info, pos, false, objs);
			obj.tag = TAG_BUILDINGS;
			obj.layer = GameState.LAYER_BUILDINGS;
			obj.AddComponent<DestroyOnRecycle>().radius = info.size.ToVector().magnitude * 0.5f;
		}

		count = Count(worldDef.pickupsPerChunk, random);
		for (int i = 0; i < count; i++)
		{
			SpawnObjectInfo info = Powerup_RandomSpawner.PickPickup(worldDef.pickups, random);
			Vector3 pos = new Vector3((x + (float)random.NextDouble()) * grid, 0f, (z + (float)random.NextDouble()) * grid);
			Spawn(info, pos, true, objs).AddComponent<Powerup>().type = info.powerupType;
		}

		count = Count(worldDef.cloudsPerChunk, random);
		for (int i = 0; i < count; i++)
		{
			SpawnObjectInfo info = PickWeighted(worldDef.clouds, random, true);
			Vector3 pos = new Vector3((x + (float)random.NextDouble()) * grid, 0f, (z + (float)random.NextDouble()) * grid);
			GameObject obj = Spawn(info, pos, true, objs);
			obj.layer = GameState.LAYER_CLOUDS;
			obj.AddComponent<Cloud>();
		}
		return objs;
	}

	static int Count(float perChunk, System.Random random)
	{
		int count = (int)perChunk;
		if (random.NextDouble() < perChunk - count)
			count++;
		return count;
	}

	/// <summary>
	/// Picks by weight; one random draw whatever is left out, so a cell's other objects stay the same.
	/// </summary>
	public static SpawnObjectInfo PickWeighted(List<SpawnObjectInfo> infos, System.Random random, bool warpAllowed)
	{
		float total = 0f;
		foreach (SpawnObjectInfo info in infos)
		{
			if (warpAllowed || info.powerupType != Powerup.PowerupType.PT_RegionWarp)
				total += info.weight;
		}

		float pick = (float)random.NextDouble() * total;
		SpawnObjectInfo result = null;
		foreach (SpawnObjectInfo info in infos)
		{
			if (!warpAllowed && info.powerupType == Powerup.PowerupType.PT_RegionWarp)
				continue;
			result = info;
			pick -= info.weight;
			if (pick < 0f)
				break;
		}
		return result;
	}

	/// <summary>An object named by its spawn name, sitting on the ground, with a box of its size.</summary>
	GameObject Spawn(SpawnObjectInfo info, Vector3 pos, bool trigger, List<GameObject> cellObjs)
	{
		Vector3 size = info.size.ToVector();
		GameObject obj = new GameObject(info.name);
		obj.transform.position = new Vector3(pos.x, size.y * 0.5f, pos.z);
		BoxCollider box = obj.AddComponent<BoxCollider>();
		box.size = size;
		box.isTrigger = trigger;
		mSpawnInfo[obj] = info;
		cellObjs.Add(obj);
		return obj;
	}

	void Recycle(GameObject obj)
	{
		mSpawnInfo.Remove(obj);
		if (!obj)
			return;

		SpawnObjectScriptBase script = obj.GetComponent<SpawnObjectScriptBase>();
		if (script)
			script.RecycledIntoPool();

		// DestroyOnRecycle has destroyed its object already; nothing is pooled here.
		if (obj)
			DestroyImmediate(obj);
	}

	public int CurrentStage()
	{
		return mCurrentStage;
	}

	public float GridSize()
	{
		return SpawnPatternUtils.mGridSize;
	}

	/// <summary>
	/// The ship's chunk index into the current stage's region; negative in the lead-in before it.
	/// </summary>
	public int GetStageGridProgress()
	{
		if (!player)
			return 0;
		return ShipChunk() - RegionStartChunk(mCurrentStage);
	}

	public bool ObjectIsRelevantToPlayer(Vector3 pos, float radius)
	{
		return pos.x + radius >= mLaidFromX && pos.x - radius <= mLaidToX;
	}

	public void AddRoundCleanupObj(GameObject obj)
	{
		mRoundCleanupObjs.Add(obj);
	}

	/// <summary>
	/// Hands the renderer to the ship's shadow; it is then set up (IsSetup) and shown with the ship.
	/// </summary>
	public void SetupShadowComponent(PlaneShadow shadow, MeshRenderer mesh)
	{
		if (shadow)
			shadow.shadowRenderer = mesh;
	}

	public SpawnObjectInfo GetSpawnableDefFromObj(GameObject obj)
	{
		SpawnObjectInfo info;
		if (obj && mSpawnInfo.TryGetValue(obj, out info))
			return info;
		return null;
	}

	/// <summary>The live spawned objects with this spawn name (the targets of world events).</summary>
	public List<GameObject> FindSpawned(string spawnName)
	{
		List<GameObject> result = new List<GameObject>();
		foreach (var pair in mSpawnInfo)
		{
			if (pair.Key && pair.Value.name == spawnName)
				result.Add(pair.Key);
		}
		return result;
	}

	/// <summary>
	/// Debug: the ship now stands where the given stage begins; the stages up to it are then
	/// entered one per frame as usual.
	/// </summary>
	public void OverrideStage(int stage)
	{
		mRegion0Chunk = ShipChunk() + LEAD_IN - stage * worldDef.regionLength;
	}

	/// <summary>
	/// Moves the ship to where the next stage begins (the lead-in before the next region, free of
	/// buildings); the stage change then runs in Update as usual.
	/// </summary>
	public void WarpPlayerThroughRegion()
	{
		Vector3 pos = player.transform.position;
		pos.x = (RegionStartChunk(mCurrentStage + 1) - LEAD_IN) * SpawnPatternUtils.mGridSize;
		player.transform.position = pos;
	}

	/// <summary>
	/// Destroys what this round spawned and stops all movements. With destroyPlayer the ship goes
	/// too (GameState destroys this manager next); the camera root is detached first, as the game
	/// does before its own cleanups, so the camera outlives the ship.
	/// </summary>
	public void CleanupWorld(bool destroyPlayer)
	{
		foreach (List<GameObject> objs in mCells.Values)
		{
			foreach (GameObject obj in objs)
				Recycle(obj);
		}
		mCells.Clear();
		mSpawnInfo.Clear();

		foreach (GameObject obj in mRoundCleanupObjs)
		{
			if (obj)
				Destroy(obj);
		}
		mRoundCleanupObjs.Clear();

		if (destroyPlayer && player)
		{
			// Its coroutines (the intro's camera slide) would parent the camera under it again.
			player.StopAllCoroutines();
			GameState.Instance().primaryCameraRoot.parent = null;
			Destroy(player.gameObject);
			player = null;
		}

		MovementManager.Cleanup();
	}
}
