using UnityEngine;

/// <summary>
/// The options screen: the music and effects volume sliders and the anonymous-statistics toggle.
/// Each change is applied at once and saved.
/// </summary>
public class NGUIScreen_Options : MonoBehaviour
{
	// The music volume slider, in percent.
	public void OnMusicVolume(int percent)
	{
		GameState gs = GameState.Instance();
		gs.mOptions.mMusicVolume = percent / 100f;
		gs.mMusicGenerator.SetMusicVolume(gs.mOptions.mMusicVolume);
		gs.SerializeOptions(true);
	}

	// The effects volume slider, in percent.
	public void OnSfxVolume(int percent)
	{
		GameState gs = GameState.Instance();
		gs.mOptions.mSfXVolume = percent / 100f;
		gs.mMusicGenerator.SetSfxVolume(gs.mOptions.mSfXVolume);
		gs.SerializeOptions(true);
	}

	public void OnSendStats(bool on)
	{
		SaveGame.SetInt("send_stats", on ? 1 : 0);
		SaveGame.Save(false);
		GameState.Instance().SettingsSaved();
	}
}
