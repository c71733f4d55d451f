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
	/// Region warps are left out until REGION_WARP_COOLDOWN seconds after the last one used.
	/// </summary>
	public static SpawnObjectInfo PickPickup(List<SpawnObjectInfo> pickups, System.Random random)
	{
		bool warpAllowed = Time.time - lastTimeUsedRegionWarp >= REGION_WARP_COOLDOWN;
		return WorldSpawnManager.PickWeighted(pickups, random, warpAllowed);
	}
}
