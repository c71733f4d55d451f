using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Chooses the pickup a spawn point gets, by the world's weights.
/// </summary>
public static class Powerup_RandomSpawner
{
	public const float REGION_WARP_COOLDOWN = 30f;

	/// <summary>Time.time of the last region warp used; set by Player.</summary>
	public static float lastTimeUsedRegionWarp = -REGION_WARP_COOLDOWN;

	/// <summary>
	/// Region warps are left out until REGION_WARP_COOLDOWN seconds after the last one used, jumps
	/// and shields until their unlock item is unlocked.
	/// </summary>
	public static SpawnObjectInfo PickPickup(List<SpawnObjectInfo> pickups, System.Random random)
	{
		GameState gs = GameState.Instance();
		List<SpawnObjectInfo> unlocked = pickups.FindAll((info) =>
			(info.powerupType != Powerup.PowerupType.PT_Jump || gs.mStatsLogic.IsItemUnlocked(gs.mStats, ItemID.Pickup_Jump))
			&& (info.powerupType != Powerup.PowerupType.PT_Shield || gs.mStatsLogic.IsItemUnlocked(gs.mStats, ItemID.Pickup_Shield)));
		bool warpAllowed = Time.time - lastTimeUsedRegionWarp >= REGION_WARP_COOLDOWN;
		return WorldSpawnManager.PickWeighted(unlocked, random, warpAllowed);
	}
}
