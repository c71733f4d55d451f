using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pickup: when the ship's collider enters its trigger and the ship can take it, the ship is
/// told and the pickup is used up.
/// </summary>
public class Powerup : SpawnObjectScriptBase
{
	public enum PowerupType { PT_Boost, PT_Coin, PT_Jump, PT_Shield, PT_Pain, PT_RegionWarp }

	public PowerupType type;
	public AudioClip touchSound;

	/// <summary>The pickups that are live (enabled) in the world.</summary>
	public static List<Powerup> sAllPowerups = new List<Powerup>();

	public static void ResetAllPowerupsList()
	{
		sAllPowerups.Clear();
	}

	void OnEnable()
	{
		sAllPowerups.Add(this);
	}

	void OnDisable()
	{
		sAllPowerups.Remove(this);
	}

	void OnTriggerEnter(Collider other)
	{
		Player player = GameState.Instance().mPlayer;
		if (player && other == player.GetComponent<Collider>() && player.CanGrabPowerup(type))
		{
			player.NotifyTouchedPowerup(type, touchSound);
			gameObject.SetActive(false);
		}
	}
}
