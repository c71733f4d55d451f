using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using UnityEngine;

/// <summary>
/// The player's progress as PlayerStats keeps it: level, stats, objectives and unlocks.
/// </summary>
public class PlayerCurrentStats
{
	public int Level = 1;
	public bool bCollidedThisRegion = false;
	// -1 is the default decal, any other value an ItemID.
	public int leftDecal = -1;
	public int rightDecal = -1;

	public long[] lifetime = new long[Enum.GetValues(typeof(PlayerStatType)).Length];
	public long[] thisRound = new long[Enum.GetValues(typeof(PlayerStatType)).Length];
	// One flag per objective of the current level.
	public bool[] objectivesDone = new bool[0];
	public HashSet<ItemID> unlockedItems = new HashSet<ItemID>();
}

/// <summary>
/// An item of the unlock table in Levels.json; mItemTexture is its placeholder picture.
/// </summary>
public class ItemUnlock
{
	public ItemID mItemID;
	public int mLevel;
	public string mTextureName;
	[JsonIgnore]
	public Texture mItemTexture;
}

public class FloatingScoreData
{
	public string displayText;
	public long score;
	public bool isLocalUser;
	public bool daily;
	public Action onPass;
}

public class GameOptions
{
	public float mMusicVolume = 1f;
	public float mSfXVolume = 1f;
}
