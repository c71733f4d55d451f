/// <summary>
/// Shows each hint once per save, as the player message.
/// </summary>
public static class HintManager
{
	public static void TryHint(HintType hint)
	{
		string key = "hint_" + hint;
		Player player = GameState.Instance().mPlayer;
		if (player == null || SaveGame.GetInt(key, 0) == 1) {
			return;
		}
		string text = hint == HintType.Steer ? "Steer left and right to stay out of the shadows" : "Press the Action key to jump";
		player.SetPlayerMessage(text, 4f, 5);
		SaveGame.SetInt(key, 1);
	}
}
