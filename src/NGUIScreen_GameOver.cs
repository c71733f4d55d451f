using UnityEngine;

/// <summary>
/// The game-over screen: how the round ended and whether it set a new highscore.
/// </summary>
public class NGUIScreen_GameOver : MonoBehaviour
{
	public UILabel deathMessageLabel;
	public GameObject newHighscoreObj;

	[System.NonSerialized] public string deathMessage;
	[System.NonSerialized] public bool newHighscore;

	public void NotifyRoundFinished(string message, bool isNewHighscore)
	{
		deathMessage = message;
		newHighscore = isNewHighscore;
		deathMessageLabel.text = message;
		newHighscoreObj.SetActive(isNewHighscore);
	}
}
