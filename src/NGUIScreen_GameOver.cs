using UnityEngine;

/// <summary>
/// The game-over screen: how the round ended and whether it set a new highscore.
/// </summary>
public class NGUIScreen_GameOver : MonoBehaviour
{
	public UILabel deathMessageLabel;
	public GameObject newHighscoreObj;

	public void NotifyRoundFinished(string message, bool isNewHighscore)
	{
		deathMessageLabel.text = message;
		newHighscoreObj.SetActive(isNewHighscore);

		// The picture of the crash, for the feed.
		Player player = GameState.Instance().mPlayer;
		player.CaptureDeathScreenshot();
		player.WriteDeathScreenshot();
	}
}
