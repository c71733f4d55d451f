using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-round HUD: score, multiplier, player message, pickup counts, tri combo pips and the
/// popup of points gained, and the in-world highscores the round's score has yet to pass.
/// </summary>
public class NGUIScreen_GameHud : MonoBehaviour
{
	public UILabel messageLabel;
	public UILabel scoreLabel;
	public UILabel multiplierLabel;
	public GameObject hudMsgObj;
	public GameObject portalIndicatorObj;
	public GameObject pauseObj;

	// Index 0 is jumps, 1 is shields.
	[System.NonSerialized] public int[] pickupCount = new int[2];
	[System.NonSerialized] public int[] pickupMax = new int[2];
	[System.NonSerialized] public bool jumpButtonVisible;
	[System.NonSerialized] public string abilities = string.Empty;
	[System.NonSerialized] public int triComboPips;
	// The points of the last popup.
	[System.NonSerialized] public int lastPoints;
	[System.NonSerialized] public List<FloatingScoreData> inWorldScores = new List<FloatingScoreData>();
	CurrentRoundStats mScoresRound;

	public void ActivatePause()
	{
		pauseObj.SetActive(true);
	}

	// The on-screen jump button exists on touch platforms and shows while the ship holds a jump.
	public bool ShowJumpButton()
	{
		RuntimePlatform platform = Application.platform;
		Player player = GameState.Instance().mPlayer;
		return (platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer)
			&& player != null && player.NumJumpPowerups > 0;
	}

	public void UpdatePickupCount(int slot, int cur, int max)
	{
		pickupCount[slot] = cur;
		pickupMax[slot] = max;
	}

	public void OnUpdateJumpVisibility()
	{
		jumpButtonVisible = ShowJumpButton();
	}

	public void UpdateAbilities()
	{
		abilities = NGUIScreen_Objectives.ActiveAbilityNames();
	}

	// Pickup counts are left as Player last sent them (it does so just before); the pips follow
	// the round's combo count, which a portal detour keeps.
	public void ResetHud()
	{
		Player player = GameState.Instance().mPlayer;
		triComboPips = player != null ? player.TriComboCount() : 0;
		lastPoints = 0;
		OnUpdateJumpVisibility();

		// A portal detour goes on with the same round and its highscores.
		GameState gs = GameState.Instance();
		if (gs.roundStats != mScoresRound)
		{
			mScoresRound = gs.roundStats;
			inWorldScores.Clear();
			gs.StartCoroutine(gs.GetInWorldPlayerHighscores((scores) => inWorldScores = scores));
		}
	}

	// Each highscore shows in the sky once, when the round's score first reaches it.
	void Update()
	{
		Player player = GameState.Instance().mPlayer;
		for (int i = inWorldScores.Count - 1; i >= 0; i--)
		{
			FloatingScoreData entry = inWorldScores[i];
			if (player.Score() >= entry.score)
			{
				inWorldScores.RemoveAt(i);
				player.AddSkyMessage(entry.displayText + entry.score.ToString("n0"), 3f);
				if (entry.onPass != null)
				{
					entry.onPass();
				}
			}
		}
	}

	// The pips fill up to TRI_COMBO_COUNT_MAX; the tri after a full row starts a new one, since
	// the multiplier level-up clears the combo count.
	public void AddTriComboPip()
	{
		triComboPips = triComboPips % Player.TRI_COMBO_COUNT_MAX + 1;
	}

	public void ResetTriComboCount()
	{
		triComboPips = 0;
	}

	public void AddPoints(int points)
	{
		lastPoints = points;
	}
}
