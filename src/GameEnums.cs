/// <summary>
/// Named values shared by the game's classes: game states, camera and touch modes, store items,
/// saved statistics, leaderboard kinds and filters, movement curves and hints. Some names become
/// text: Program prints the current state in brackets, and HintManager builds save keys from hint
/// names.
/// </summary>
public enum CurrentGameState
{
	/// <summary>
	/// NGUIManager.NotifyStateChange shows the launch screen only in this state, and also reopens
	/// returnToMenuActiveScreen if one is set.
	/// </summary>
	GS_LaunchScreen,
	GS_MainMenu,
	GS_Playing,
	GS_GameOver,
	/// <summary>
	/// In this state the "menu" command leaves the editor through EndEditMode; in any other it goes
	/// to the launch screen.
	/// </summary>
	GS_EditMode,
}

public enum CameraMode
{
	Default,
	FirstPerson,
}

public enum IOSTouchMode
{
	/// <summary>
	/// The "touchmode" command toggles the mode and prints its name.
	/// </summary>
	TouchArea,
	ForceTouch,
}

public enum AppleTVControlsToggle
{
	TiltToSteer,
}

public enum ItemID
{
	Undefined,
	Feature_ApocalypseMode,
	Feature_LabyrinthMode,
	Feature_Multiplier,
	Pickup_Jump,
	Pickup_Shield,
	Ability_JumpMaster,
	Ability_JumpMaster2,
	Ability_ShieldMaster,
	Ability_ShieldMaster2,
	Ability_TurningJets,
	Ability_Battery,
	Ability_Battery2,
	StartingMultiplier1,
	StartingMultiplier2,
	StartingMultiplier3,
	StartingMultiplier4,
	StartingMultiplier5,
}

public enum ItemOwnershipState
{
	/// <summary>
	/// DRMFreePlatform reports this for every item.
	/// </summary>
	NotOwned,
	Owned,
}

// The names are save keys: do not rename.
public enum PlayerStatType
{
	RoundsPlayed,
	MultiplierReached,
	SecondsPlayed,
	RegionsCleared,
	RegionsCleared_TurnLeft,
	RegionsCleared_TurnRight,
	RegionsCleared_Apocalypse,
	Regions_NoTris,
	CoinsCollected,
	CoinsCollected_Region,
	CoinsCollected_InAir,
	SpeedBoosts_Collected,
	SpeedBoostsCollected_Region,
	SpeedBoostsCollected_InAir,
	Score,
	Score_Region,
	Score_NoAttachments,
	BarrelRolls,
	BarrelRolls_Region,
	CloudsTouched,
	DistanceTraveled,
	DistanceTraveled_InAir,
	Collisions,
	WarpsUsed,
	ShieldsUsed,
	UserPortalsUsed,
	DoubleJumps,
	JumpPowerupsUsed,
	SunsetsReached,
}

public enum LeaderboardType
{
	/// <summary>
	/// DRMFreePlatform.GetRank and DownloadScores ignore the type: rank 0, or failure.
	/// </summary>
	AllTime,
	Daily,
}

public enum LeaderboardFilter
{
	Friends,
}

public enum WorldBrowseMode
{
	LevelEditor,
}

public enum DialogType
{
	NO_BUTTONS,
}

public enum ERTS_QUALITY
{
	Low,
}

public enum OffsetSpace
{
	Local,
	Global,
}

public enum MoveObjectType
{
	Linear,
	Accelerate,
	Interpolate_Smooth,
	Interpolate_EaseIn,
	Ineterpolate_EaseInSteep,
}

public enum HintType
{
	/// <summary>
	/// Each hint's save key is "hint_" plus its name, so renaming one shows it again; any hint but
	/// Steer gets the jump text.
	/// </summary>
	Steer,
	Jump,
}
