using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using UnityEngine;

/// <summary>
/// The player's stats by PlayerStatType (lifetime and this round), a level with objectives, items
/// unlocked by level, selected abilities and the score multiplier. The level table is
/// Assets/Resources/Levels.json; progress is kept in SaveGame.
/// </summary>
public class PlayerStats : MonoBehaviour
{
	const string LevelKey = "PlayerLevel";

	public class Objective
	{
		public PlayerStatType stat;
		public long goal;
		// The lifetime total counts, otherwise the value reached in one round.
		public bool lifetime;
	}

	public class LevelTable
	{
		// levels[0] holds the objectives of level 1.
		public List<List<Objective>> levels;
		public List<ItemUnlock> unlocks;
	}

	LevelTable mTable;

	LevelTable Table()
	{
		if (mTable == null) {
			JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
			options.Converters.Add(new JsonStringEnumConverter());
			string path = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "Levels.json");
			mTable = JsonSerializer.Deserialize<LevelTable>(File.ReadAllText(path), options);
		}
		return mTable;
	}

	static string ObjectiveKey(int index) { return "objective_" + index; }
	static string UnlockKey(ItemID item) { return "unlock_" + item; }
	static string AbilityKey(ItemID item) { return "ability_" + item; }
	static bool IsAbility(ItemID item) { return item.ToString().StartsWith("Ability_"); }

	public void InitializeStats(PlayerCurrentStats stats)
	{
		foreach (PlayerStatType type in Enum.GetValues(typeof(PlayerStatType))) {
			stats.lifetime[(int)type] = SaveGame.GetLong(type.ToString());
		}
		stats.Level = SaveGame.GetInt(LevelKey, 1);
		LoadObjectives(stats);

		stats.unlockedItems.Clear();
		foreach (ItemUnlock item in Table().unlocks) {
			if (SaveGame.GetInt(UnlockKey(item.mItemID), 0) == 1) {
				stats.unlockedItems.Add(item.mItemID);
			}
		}
		AutoUnlockItemsFromLevel(stats);
	}

	void LoadObjectives(PlayerCurrentStats stats)
	{
		List<Objective> objectives = CurrentObjectives(stats);
		stats.objectivesDone = new bool[objectives == null ? 0 : objectives.Count];
		for (int i = 0; i < stats.objectivesDone.Length; i++) {
			stats.objectivesDone[i] = SaveGame.GetInt(ObjectiveKey(i), 0) == 1;
		}
	}

	/// <summary>Null past the last level of the table.</summary>
	List<Objective> CurrentObjectives(PlayerCurrentStats stats)
	{
		List<List<Objective>> levels = Table().levels;
		return stats.Level >= 1 && stats.Level <= levels.Count ? levels[stats.Level - 1] : null;
	}

	public void ResetRound(PlayerCurrentStats stats)
	{
		Array.Clear(stats.thisRound, 0, stats.thisRound.Length);
		stats.bCollidedThisRegion = false;
	}

	public void UpdateStat(PlayerCurrentStats stats, PlayerStatType type, int delta = 1)
	{
		stats.lifetime[(int)type] += delta;
		stats.thisRound[(int)type] += delta;
		SaveGame.SetLong(type.ToString(), stats.lifetime[(int)type]);

		// A collision marks the region; clearing the region starts the next one clean.
		if (type == PlayerStatType.Collisions) {
			stats.bCollidedThisRegion = true;
		} else if (type == PlayerStatType.RegionsCleared) {
			stats.bCollidedThisRegion = false;
		}

		List<Objective> objectives = CurrentObjectives(stats);
		if (objectives == null) {
			return;
		}
		bool finishedOne = false;
		for (int i = 0; i < objectives.Count; i++) {
			Objective o = objectives[i];
			long value = o.lifetime ? stats.lifetime[(int)o.stat] : stats.thisRound[(int)o.stat];
			if (!stats.objectivesDone[i] && value >= o.goal) {
				MarkObjectiveDone(stats, i);
				finishedOne = true;
			}
		}
		if (finishedOne) {
			LevelUpIfAllDone(stats);
		}
	}

	/// <summary>
	/// true: the lifetime total; false: the value in this round.
	/// </summary>
	public long GetStat(PlayerCurrentStats stats, PlayerStatType type, bool lifetime)
	{
		return lifetime ? stats.lifetime[(int)type] : stats.thisRound[(int)type];
	}

	/// <summary>
	/// Finishes objective idx of the current level, or with -1 the first open one.
	/// </summary>
	public void ForceObjectiveFinish(PlayerCurrentStats stats, int idx = -1)
	{
		if (idx == -1) {
			idx = Array.IndexOf(stats.objectivesDone, false);
		}
		if (idx < 0 || idx >= stats.objectivesDone.Length || stats.objectivesDone[idx]) {
			return;
		}
		MarkObjectiveDone(stats, idx);
		LevelUpIfAllDone(stats);
	}

	void MarkObjectiveDone(PlayerCurrentStats stats, int idx)
	{
		stats.objectivesDone[idx] = true;
		SaveGame.SetInt(ObjectiveKey(idx), 1);
		Debug.Log("Objective " + (idx + 1) + " of level " + stats.Level + " finished.");
	}

	void LevelUpIfAllDone(PlayerCurrentStats stats)
	{
		if (Array.IndexOf(stats.objectivesDone, false) == -1) {
			ForceLevelUp(stats);
		} else {
			SaveGame.Save();
		}
	}

	/// <summary>
	/// Raises the level by one (up to one past the table's last level) and unlocks its items.
	/// </summary>
	public void ForceLevelUp(PlayerCurrentStats stats)
	{
		if (stats.Level > Table().levels.Count) {
			return;
		}
		for (int i = 0; i < stats.objectivesDone.Length; i++) {
			SaveGame.SetInt(ObjectiveKey(i), 0);
		}
		stats.Level++;
		SaveGame.SetInt(LevelKey, stats.Level);
		LoadObjectives(stats);
		AutoUnlockItemsFromLevel(stats);
		SaveGame.Save();
		Debug.Log("Player level " + stats.Level);
	}

	public void AutoUnlockItemsFromLevel(PlayerCurrentStats stats)
	{
		foreach (ItemUnlock item in Table().unlocks) {
			if (item.mLevel <= stats.Level && stats.unlockedItems.Add(item.mItemID)) {
				SaveGame.SetInt(UnlockKey(item.mItemID), 1);
				// A newly unlocked ability starts selected.
				if (IsAbility(item.mItemID)) {
					SaveGame.SetInt(AbilityKey(item.mItemID), 1);
				}
			}
		}
	}

	public bool IsItemUnlocked(PlayerCurrentStats stats, ItemID item)
	{
		return stats.unlockedItems.Contains(item);
	}

	/// <summary>
	/// An unlocked ability that the player has selected.
	/// </summary>
	public bool IsAbilityActive(PlayerCurrentStats stats, ItemID item)
	{
		return IsItemUnlocked(stats, item) && SaveGame.GetInt(AbilityKey(item), 0) == 1;
	}

	/// <summary>
	/// Null for an item outside the unlock table.
	/// </summary>
	public ItemUnlock GetItemUnlock(ItemID item)
	{
		ItemUnlock unlock = Table().unlocks.Find(u => u.mItemID == item);
		if (unlock != null && unlock.mItemTexture == null) {
			unlock.mItemTexture = new Texture2D(1, 1, TextureFormat.RGB24, false);
			unlock.mItemTexture.name = unlock.mTextureName ?? item.ToString();
		}
		return unlock;
	}

	public float GetScoreMultiplier(PlayerCurrentStats stats)
	{
		return 1f + 0.1f * (stats.Level - 1);
	}

	/// <summary>
	/// True when any ability is active.
	/// </summary>
	public bool PlayerHasAttachments(PlayerCurrentStats stats)
	{
		foreach (ItemID item in stats.unlockedItems) {
			if (IsAbility(item) && IsAbilityActive(stats, item)) {
				return true;
			}
		}
		return false;
	}
}
