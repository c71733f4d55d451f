using UnityEngine;

/// <summary>
/// The launch screen: the splash shown while the game loads and signs in, then the menu root
/// with its Options and Leaderboards buttons and the notice of a newer version.
/// </summary>
public class NGUIScreen_Launch : MonoBehaviour
{
	public GameObject newVersionObj;

	[System.NonSerialized] public bool splashVisible;
	[System.NonSerialized] public bool loginFinished;

	public void DoStartupInit()
	{
		splashVisible = true;
		loginFinished = false;
	}

	public void LoginFinished()
	{
		loginFinished = true;
	}

	// The menu shows for the first time: ask once whether a newer version is out.
	public void FadeOutSplashScreen()
	{
		splashVisible = false;
		GameState gs = GameState.Instance();
		gs.StartCoroutine(gs.CheckForGameUpdate());
	}

	void Update()
	{
		newVersionObj.SetActive(GameState.Instance().bNewVersionAvailable);
	}

	public void OnOptions()
	{
		gameObject.SetActive(false);
		NGUIManager.Instance().screen_Options.gameObject.SetActive(true);
	}

	// The Leaderboards button of a world.
	public void OnLeaderboards(WorldInfo world)
	{
		gameObject.SetActive(false);
		GameState.Instance().ActivateLeaderboard(world);
	}
}
