using UnityEngine;

/// <summary>
/// The full-screen HUD layer over the game: it follows the game state and plays screen fades
/// (a colour that fades in, holds and fades out again).
/// </summary>
public class RaceTheSunHUD : MonoBehaviour
{
	[System.NonSerialized] public CurrentGameState state;
	[System.NonSerialized] public Player player;

	// The active fade; fadeId is its id (null for an anonymous fade).
	[System.NonSerialized] public bool fading;
	[System.NonSerialized] public string fadeId;
	[System.NonSerialized] public Color fadeColor;
	float mFadeStart;
	float mFadeIn;
	float mFadeHold;
	float mFadeOut;

	float mIntroFadeStart = float.MinValue;

	static RaceTheSunHUD mInstance;

	void Awake()
	{
		mInstance = this;
	}

	public static RaceTheSunHUD Instance()
	{
		return mInstance;
	}

	public void Init()
	{
		fading = false;
		fadeId = null;
		mIntroFadeStart = float.MinValue;
	}

	public void SetState(CurrentGameState newState)
	{
		state = newState;
	}

	public void SetPlayer(Player newPlayer)
	{
		player = newPlayer;
	}

	// A white flash that clears over a second when a round or the menu comes up. It is apart
	// from the screen fades, so it neither replaces nor ends one.
	public void DoIntroFade()
	{
		mIntroFadeStart = Time.time;
	}

	public void DoScreenFade(Color color, float fadeIn, float hold, float fadeOut, string id = null)
	{
		fading = true;
		fadeId = id;
		fadeColor = color;
		mFadeStart = Time.time;
		mFadeIn = fadeIn;
		mFadeHold = hold;
		mFadeOut = fadeOut;
	}

	public void CancelScreenFade(string id)
	{
		if (fading && fadeId == id)
		{
			fading = false;
			fadeId = null;
		}
	}

	void Update()
	{
		if (fading && Time.time - mFadeStart >= mFadeIn + mFadeHold + mFadeOut)
		{
			fading = false;
			fadeId = null;
		}
	}

	/// <summary>
	/// A weight that rises from 0 to 1 over fadeIn seconds, stays 1 for hold seconds and falls back
	/// to 0 over fadeOut seconds; t is the time since the start.
	/// </summary>
	public static float Envelope(float t, float fadeIn, float hold, float fadeOut)
	{
		if (t < fadeIn)
			return t / fadeIn;
		t -= fadeIn;
		if (t < hold)
			return 1f;
		t -= hold;
		if (t < fadeOut)
			return 1f - t / fadeOut;
		return 0f;
	}
}
