/*
 * Checks the solar light and sunset rules and how the music generator switches and fades its two
 * audio sources as the round changes. `Start` and `Play` fill the shared fields, `Box` places
 * solid buildings or trigger pickups, and `Fly` keeps the ship's lane clear so a test can fly for
 * a long time without crashing. xUnit creates a new instance for each test, so these fields never
 * carry over between tests.
 */
using System;
using UnityEngine;
using Xunit;

public class SunAndMusicTests
{
	GameState gs;
	Player p;
	MusicGenerator mg;
	AudioSource music, music2;

	void Start(bool keepSave = false)
	{
		gs = TestScene.Start(keepSave);
		mg = gs.mMusicGenerator;
		// The first source plays the looping track and the second plays one-shots, such as the
		// post-stage sound.
		AudioSource[] sources = mg.GetComponents<AudioSource>();
		music = sources[0];
		music2 = sources[1];
	}

	void Play()
	{
		Start();
		p = TestScene.Play(gs);
	}

	static GameObject Box(Vector3 pos, Vector3 size, bool building)
	{
		GameObject obj = new GameObject("Box");
		obj.transform.position = pos;
		BoxCollider box = obj.AddComponent<BoxCollider>();
		box.size = size;
		// A building gets a solid collider on the buildings layer and tag, which the ship collides
		// with and the light checks see. Any other box is a trigger, which pickups use.
		box.isTrigger = !building;
		if (building)
		{
			obj.layer = GameState.LAYER_BUILDINGS;
			obj.tag = WorldSpawnManager.TAG_BUILDINGS;
		}
		return obj;
	}

	/// <summary>Puts a pickup in the ship's path and flies through it.</summary>
	void Grab(Powerup.PowerupType type)
	{
		// The pickup trigger is 6×20×20 and sits 30 units ahead of the ship, which reaches it
		// within 20 frames.
		Box(p.transform.position + new Vector3(30f, 0f, 0f), new Vector3(6f, 20f, 20f), false).AddComponent<Powerup>().type = type;
		EngineHost.Frames(20);
	}

	/// <summary>
	/// Flies straight until the condition holds, taking the buildings out of the ship's lane and
	/// the boosts out of the world.
	/// </summary>
	bool Fly(Func<bool> until, int frames)
	{
		return TestScene.RunUntil(() =>
		{
			RaycastHit hit;
			// A sphere of radius 4 is cast 400 units along +x on the buildings layer only. Each
			// hit is destroyed at once, so the next cast finds the next building, and the loop
			// ends when the lane is clear.
			while (Physics.SphereCast(new Ray(p.transform.position, Vector3.right), 4f, out hit, 400f, 1 << GameState.LAYER_BUILDINGS))
				UnityEngine.Object.DestroyImmediate(hit.collider.gameObject);
			foreach (Powerup u in Powerup.sAllPowerups.ToArray())
				if (u.type == Powerup.PowerupType.PT_Boost)
					u.gameObject.SetActive(false);
			return until();
		}, frames);
	}

	[Fact]
	public void ShadowDrainsPowerAndLightRestoresIt()
	{
		Play();
		EngineHost.Frames(60);
		float full = p.CurrentMaxSpeed();
		// A 4000-wide slab 100 units above the ship keeps it in shadow.
		GameObject roof = Box(p.transform.position + new Vector3(0f, 100f, 0f), new Vector3(4000f, 10f, 60f), true);
		EngineHost.Frames(70);
		Assert.Equal(0f, p.CurrentLightLevel);
		Assert.True(p.SolarEnergyDepleted());
		Assert.True(p.CurrentMaxSpeed() < full);

		UnityEngine.Object.Destroy(roof);
		EngineHost.Frames(60);
		Assert.Equal(1f, p.CurrentLightLevel);
		Assert.False(p.SolarEnergyDepleted());
		Assert.Equal(full, p.CurrentMaxSpeed());
		Assert.Equal(CurrentGameState.GS_Playing, gs.mCurrentState);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void SunsetEndsTheRoundOnceAndTheSundownTrackTakesOverOnce()
	{
		Play();
		string clips = "";
		AudioClip last = null;
		// Up to 12000 frames (200 s) are allowed, and each change of clip is appended once, in
		// order.
		Assert.True(Fly(() =>
		{
			if (music.clip != last)
				clips += (last = music.clip).name + " ";
			return gs.mCurrentState == CurrentGameState.GS_GameOver;
		}, 12000));
		Assert.True(gs.sunPivot.SunIsSet());
		Assert.Equal(1, gs.mStatsLogic.GetStat(gs.mStats, PlayerStatType.SunsetsReached, false));
		Assert.Equal("The sun went down and you ran out of solar energy.", NGUIManager.Instance().screen_GameOver.deathMessageLabel.text);
		Assert.EndsWith(" Sundown GameOver ", clips);
		// "Sundown" must appear only once in the sequence of clips.
		Assert.Equal(clips.IndexOf("Sundown"), clips.LastIndexOf("Sundown"));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void SpeedBoostDelaysTheSunset()
	{
		Play();
		EngineHost.Frames(120);
		float before = gs.GetRotationPct();
		Grab(Powerup.PowerupType.PT_Boost);
		Assert.True(gs.GetRotationPct() < before);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void BoostSkyColourBlendsInAndBackOut()
	{
		Play();
		Color sky = RenderSettings.fogColor;
		Grab(Powerup.PowerupType.PT_Boost);
		EngineHost.Frames(40);
		Assert.True(RenderSettings.fogColor.b > sky.b);
		EngineHost.Frames(420);
		// After 420 more frames the fog colour is back exactly to its starting value.
		Assert.Equal(sky, RenderSettings.fogColor);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void MenuLoopPlaysAndFadesInAtLaunch()
	{
		Start();
		Assert.Equal(mg.menuLoopSound, music.clip);
		Assert.True(music.isPlaying && music.loop);
		float early = music.volume;
		EngineHost.Frames(300);
		Assert.True(early < music.volume);
		// After 5 s the fade-in settles at 0.2 times the default music volume.
		Assert.Equal(0.2f * mg.DefaultMusicVolume, music.volume, 4);
	}

	[Fact]
	public void RegionChangePlaysPostStageThenTheStageMelody()
	{
		Play();
		Assert.Equal(mg.IntroTrack, music.clip);
		Assert.True(Fly(() => music.clip == mg.allStageMelodyInfo[0].mMusicTrack, 300));
		Assert.True(Fly(() => music.clip == mg.allStageMelodyInfo[1].mMusicTrack, 1500));
		Assert.Equal(mg.PostStageTrack, music2.lastOneShot);
		Assert.True(music.isPlaying && music.loop);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void JumpDipsTheMusicWhileHigh()
	{
		Play();
		Assert.True(Fly(() => music.clip == mg.allStageMelodyInfo[1].mMusicTrack, 1500));
		float level = music.volume;
		Grab(Powerup.PowerupType.PT_Jump);
		EngineHost.TapKey(KeyCode.Space);
		EngineHost.Frames(40);
		Assert.True(p.transform.position.y > 10f);
		// While the ship is high, the music drops to 0.3 of its level and comes back once the ship
		// lands.
		Assert.Equal(0.3f * level, music.volume, 4);
		Assert.True(Fly(() => music.volume == level, 600));
		Assert.True(p.transform.position.y < 10f);
		Assert.Equal(1, p.Stage());
	}

	[Fact]
	public void CrashPlaysTheGameOverLoop()
	{
		Play();
		EngineHost.Frames(120);
		// A solid wall 60 units ahead that is 100 high cannot be flown around, so the round ends
		// within 120 frames.
		Box(p.transform.position + new Vector3(60f, 0f, 0f), new Vector3(10f, 100f, 60f), true);
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_GameOver, 120));
		Assert.Equal(gs.mAudio_GameOver, music.clip);
		Assert.True(music.isPlaying && music.loop);
		Assert.Equal(mg.DefaultMusicVolume, music.volume);
	}

	// The options screen's sliders apply at once and are saved for the next start.
	[Fact]
	public void VolumeSlidersScaleMusicAndEffectsAndAreSaved()
	{
		Start();
		Action volumes = () => {
			EngineHost.Frames(300);
			// The menu level of 0.2 is scaled by the music slider's 50%.
			Assert.Equal(0.2f * 0.5f * mg.DefaultMusicVolume, music.volume, 4);
			Assert.Equal(0.3f, AudioListener.volume, 4);
			Assert.Equal(0.3f, NGUITools.soundVolume, 4);
		};
		TestScene.Type(gs, "options");
		TestScene.Type(gs, "music 50");
		Assert.Contains("options: music 50 sfx 40", TestScene.Type(gs, "sfx 40"));
		volumes();
		// The same checks are run after a restart that keeps the save.
		Start(true);
		volumes();
	}

	[Fact]
	public void BothSourcesFadeOutFromTheirOwnLevelsOnLeavingPlay()
	{
		Play();
		Assert.True(Fly(() => music2.lastOneShot == mg.PostStageTrack, 1500));
		float level2 = music2.volume;
		gs.NotifyPlayerEditMode();
		EngineHost.Frame();
		// One frame after leaving play, `music2` is between 90% and 100% of its previous level, so
		// its fade begins from its own level.
		Assert.InRange(music2.volume, 0.9f * level2, level2);
		EngineHost.Frames(40);
		Assert.Equal(0f, music.volume);
		Assert.Equal(0f, music2.volume);
	}
}
