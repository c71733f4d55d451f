using UnityEngine;

/// <summary>
/// The launch screen: the splash shown while the game loads and signs in, then the menu root.
/// </summary>
public class NGUIScreen_Launch : MonoBehaviour
{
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

	public void FadeOutSplashScreen()
	{
		splashVisible = false;
	}
}
