using System;
using UnityEngine;

/// <summary>
/// The objectives screen, shown in the pause menu with the abilities the player has selected.
/// </summary>
public class NGUIScreen_Objectives : MonoBehaviour
{
	[NonSerialized] public string selectedAbilities = string.Empty;

	public void UpdateSelectedAbilities(Player player)
	{
		selectedAbilities = ActiveAbilityNames();
	}

	// Names of the active Ability_* items, comma separated.
	public static string ActiveAbilityNames()
	{
		GameState gs = GameState.Instance();
		string names = string.Empty;
		foreach (ItemID item in Enum.GetValues(typeof(ItemID)))
		{
			string name = item.ToString();
			if (name.StartsWith("Ability_") && gs.mStatsLogic.IsAbilityActive(gs.mStats, item))
			{
				names += (names.Length > 0 ? ", " : string.Empty) + name.Substring("Ability_".Length);
			}
		}
		return names;
	}
}
