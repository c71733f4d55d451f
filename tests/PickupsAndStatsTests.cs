/*
 * xUnit tests that fly the ship through test-placed pickups and buildings, then check score,
 * multiplier, HUD, stats, saves and unlocks. Play starts a round and adds a Sweeper, which each
 * frame hides the world's own pickups and clouds, so only objects named "Thing" matter. Put and
 * Pickup place boxes ahead of the ship on +x, and Building moves the farthest spawned block into
 * its path. Most tests first call Flying, which gives the ship 120 frames of flight. StartAtLevel
 * reaches a level by typing the LOVE code on the options screen. Every test ends by checking that
 * no exception escaped the engine loop.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PickupsAndStatsTests
{
	/// <summary>
	/// The name "Thing" is what Sweeper spares; the box sits `ahead` units further along x, at the
	/// ship's height and z.
	/// </summary>
	static GameObject Put(Player p, float ahead, Vector3 size)
	{
		GameObject obj = new GameObject("Thing");
		obj.transform.position = p.transform.position + new Vector3(ahead, 0f, 0f);
		obj.AddComponent<BoxCollider>().size = size;
		return obj;
	}

	static Powerup Pickup(Player p, Powerup.PowerupType type, float ahead = 20f)
	{
		// The 6×10×6 box is a trigger, so the ship passes through it while the Powerup still gets
		// its touch.
		GameObject obj = Put(p, ahead, new Vector3(6f, 10f, 6f));
		obj.GetComponent<BoxCollider>().isTrigger = true;
		Powerup pickup = obj.AddComponent<Powerup>();
		pickup.type = type;
		return pickup;
	}

	/// <summary>Places pickups 20 units apart ahead of the ship and flies through them.</summary>
	static void Fly(Player p, Powerup.PowerupType type, int count)
	{
		// Pickups go at 20, 40, … units ahead; for example, count 4 places them at 20, 40, 60 and
		// 80 and then runs 40 frames.
		for (int i = 0; i < count; i++)
			Pickup(p, type, 20f * (i + 1));
		EngineHost.Frames(10 * count);
	}

	/// <summary>Types L O V E the given number of times.</summary>
	static void Love(int times)
	{
		// Each pass taps four keys with two frames after each, so one pass takes 8 frames.
		for (int i = 0; i < times; i++)
			foreach (KeyCode k in new[] { KeyCode.L, KeyCode.O, KeyCode.V, KeyCode.E })
				Tap(k);
	}

	static void Tap(KeyCode k)
	{
		// The two frames let the press and its release each be seen before the next key.
		EngineHost.TapKey(k);
		EngineHost.Frames(2);
	}

	/// <summary>Keeps the world's own pickups and clouds away, so the ship meets only a test's objects.</summary>
	class Sweeper : MonoBehaviour
	{
		void Update()
		{
			// This runs every frame, so pickups spawned later are hidden too; it loops over a copy
			// of the list.
			foreach (Powerup pickup in Powerup.sAllPowerups.ToArray())
				if (pickup.name != "Thing")
					pickup.gameObject.SetActive(false);
			foreach (GameObject cloud in GameState.Instance().spawnManager.FindSpawned("Cloud"))
				cloud.SetActive(false);
		}
	}

	static Player Play(GameState gs)
	{
		Player p = TestScene.Play(gs);
		// Sweeper is added after the round starts and stays in the scene for the rest of the test.
		new GameObject("Sweeper").AddComponent<Sweeper>();
		return p;
	}

	static Player Flying(GameState gs)
	{
		Player p = Play(gs);
		EngineHost.Frames(120);
		return p;
	}

	[Fact]
	public void FiveTrisRaiseTheMultiplier()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		Fly(p, Powerup.PowerupType.PT_Coin, 4);
		// Four coins give 100 extra points each, so 400 points and 4 combo pips, with the
		// multiplier still at 1.
		Assert.Equal(400, p.ExtraPoints());
		Assert.Equal(4, NGUIManager.Instance().gameHUD.triComboPips);
		Assert.Equal(1, p.Multiplier());
		// The fifth coin still scores at x1 (500) and raises the multiplier to 2, which clears the
		// pips. The sixth scores 200 at x2, so the total is 700 and one pip shows.
		Fly(p, Powerup.PowerupType.PT_Coin, 2);
		Assert.Equal(2, p.Multiplier());
		Assert.Equal(700, p.ExtraPoints());
		Assert.Equal(1, NGUIManager.Instance().gameHUD.triComboPips);
		Assert.Equal("Multiplier_Levelup", NGUIManager.lastCodeEvent);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void BoostSpeedsUpAndWidensTheView()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		float speed = p.mDesiredVelocity.x;
		Fly(p, Powerup.PowerupType.PT_Boost, 1);
		EngineHost.Frames(50);
		// After 50 frames, the boosted desired x speed must exceed 1.3 times the speed before the
		// boost, and the view must be wider than 65.
		Assert.True(p.mDesiredVelocity.x > speed * 1.3f);
		Assert.True(Camera.main.fieldOfView > 65f);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void JumpPickupThenActionJumps()
	{
		GameState gs = StartAtLevel(2);
		Player p = Flying(gs);
		// This pickup is placed 40 units ahead, behind the one Fly puts at 20, so the ship reaches
		// it while its one jump slot is already full.
		Powerup second = Pickup(p, Powerup.PowerupType.PT_Jump, 40f);
		Fly(p, Powerup.PowerupType.PT_Jump, 1);
		Assert.Equal(1, p.NumJumpPowerups);
		// One jump is the most without an ability: the second pickup stays.
		Assert.True(second.gameObject.activeSelf);
		float y = p.transform.position.y;
		Tap(KeyCode.Space);
		EngineHost.Frames(40);
		// Space spends the jump; 40 frames later, the ship must be more than 15 units above where
		// it was.
		Assert.True(p.transform.position.y > y + 15f);
		// Its slot free again, the ship takes the second pickup.
		Assert.False(second.gameObject.activeSelf);
		Assert.Equal(1, gs.mStatsLogic.GetStat(gs.mStats, PlayerStatType.JumpPowerupsUsed, false));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void ShieldSavesOneCrash()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		Fly(p, Powerup.PowerupType.PT_Shield, 1);
		GameObject wall = Building(p, 30f);
		// The shield count drops to 0 when the building is hit, and that must happen within 60
		// frames.
		Assert.True(TestScene.RunUntil(() => p.NumShieldPowerups == 0, 60));
		EngineHost.Frames(400);
		Assert.False(p.Dead());
		Assert.True(p.transform.position.y > 25f);
		// Survival means that, 400 frames later, the ship is alive, above 25 and at least 50 units
		// past the wall's x.
		Assert.True(p.transform.position.x > wall.transform.position.x + 50f);
		Assert.Equal(1, gs.mStatsLogic.GetStat(gs.mStats, PlayerStatType.ShieldsUsed, false));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void PainSlowsAndCutsTheMultiplier()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		Fly(p, Powerup.PowerupType.PT_Coin, 5);
		Assert.Equal(2, p.Multiplier());
		Pickup(p, Powerup.PowerupType.PT_Pain);
		// The pain pickup uses the default 20-unit offset; within 20 frames the multiplier must
		// fall from 2 to 1.
		Assert.True(TestScene.RunUntil(() => p.Multiplier() == 1, 20));
		Assert.True(p.mDesiredVelocity.x < 60f);
		Assert.Equal(1, gs.mStatsLogic.GetStat(gs.mStats, PlayerStatType.Collisions, false));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void RegionWarpMovesToTheNextRegion()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		Assert.Equal(0, p.Stage());
		Fly(p, Powerup.PowerupType.PT_RegionWarp, 1);
		Assert.True(TestScene.RunUntil(() => p.Stage() == 1, 300));
		// After the warp, the ship must be past x 1500 and still alive.
		Assert.True(p.transform.position.x > 1500f);
		Assert.False(p.Dead());
		Assert.Null(EngineHost.lastException);
	}

	/// <summary>A spawned building moved into the ship's path, ahead by the given distance.</summary>
	static GameObject Building(Player p, float ahead, float z = 0f)
	{
		List<GameObject> blocks = GameState.Instance().spawnManager.FindSpawned("Block");
		// The sort is descending by x, so blocks[0] is the spawned block farthest along the flight
		// path.
		blocks.Sort((a, b) => b.transform.position.x.CompareTo(a.transform.position.x));
		GameObject block = blocks[0];
		// The block's x ends 10 units beyond `ahead`; for example, ahead 20 puts it 30 units past
		// the ship, at height 12.5, offset by z.
		block.transform.position = new Vector3(p.transform.position.x + ahead + 10f, 12.5f, p.transform.position.z + z);
		return block;
	}

	[Fact]
	public void GlanceBouncesCountsAndLowersTheMultiplierLater()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		Fly(p, Powerup.PowerupType.PT_Coin, 5);
		// With ahead -10 and the +10 in Building, the block is level with the ship on x but 14
		// units toward -z. Its x scale of 20 turns it into a long wall along the ship's path.
		Building(p, -10f, -14f).transform.localScale = new Vector3(20f, 1f, 1f);
		EngineHost.KeyDown(KeyCode.RightArrow);
		float vz = 0f;
		Assert.True(TestScene.RunUntil(() => {
			bool hit = gs.mStatsLogic.GetStat(gs.mStats, PlayerStatType.Collisions, false) == 1;
			// vz keeps the z velocity from the last frame before the collision counted, so the
			// bounce can be compared with it.
			vz = hit ? vz : p.mDesiredVelocity.z;
			return hit;
		}, 120));
		EngineHost.KeyUp(KeyCode.RightArrow);
		// Steering right is toward -z; the wall sends a part of it back.
		Assert.True(vz < -20f && p.mDesiredVelocity.z > vz * 0.7f);
		Assert.Equal(2, p.Multiplier());
		EngineHost.Frames(7);
		// The glance leaves the multiplier at 2 at first; it drops to 1 seven frames later.
		Assert.Equal(1, p.Multiplier());
		Assert.False(p.Dead());
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void CrashEndsTheRoundAndSavesHighscores()
	{
		GameState gs = TestScene.Start();
		NGUIScreen_GameOver over = NGUIManager.Instance().screen_GameOver;
		long best = Crash(gs, 120);
		// The game-over screen writes the picture of the crash for the feed.
		Assert.Equal(new byte[] { 137, 80, 78, 71 }, System.IO.File.ReadAllBytes(GameState.ENDGAME_SCREENSHOT_PATH)[..4]);
		Assert.Contains("Method of death", over.deathMessageLabel.text);
		Assert.Contains("Block", over.deathMessageLabel.text);
		Assert.True(over.newHighscoreObj.activeSelf);
		// The saved all-time highscore is exactly the score returned by this first crash.
		Assert.Equal(best, SaveGame.GetLong("BasicHighscore"));

		Crash(gs, 60);
		// The second round crashes after only 60 frames; with a lower score, it must not show the
		// new-highscore marker.
		Assert.False(over.newHighscoreObj.activeSelf);
		// Both saved bests are read back after a new start with saved data.
		gs = TestScene.Start(true);
		long daily, allTime;
		Assert.True(SaveGame.GetLocalScoresForLevel("Basic", out daily, out allTime));
		Assert.Equal(best, allTime);
		Assert.Equal(best, daily);

		// Saved on an earlier day: the daily highscore starts again, the all-time one stays.
		SaveGame.SetLong("last_date_code", 1);
		// The changed day code is written to the save before the restart, so the restart reads it.
		SaveGame.Save();
		gs = TestScene.Start(true);
		Assert.True(SaveGame.GetLocalScoresForLevel("Basic", out daily, out allTime));
		Assert.Equal(0, daily);
		long low = Crash(gs, 60);
		// The lower score becomes the day's best, while the all-time best from the first round
		// stays.
		Assert.Equal(low, SaveGame.GetLong("BasicDailyHighscore"));
		Assert.Equal(best, SaveGame.GetLong("BasicHighscore"));
		Assert.Null(EngineHost.lastException);
	}

	/// <summary>Plays a round into a building after the given frames; the round's score.</summary>
	static long Crash(GameState gs, int frames)
	{
		Player p = Play(gs);
		EngineHost.Frames(frames);
		Building(p, 20f);
		// Waits up to 600 frames for the game-over screen; the returned value is the round's score
		// at that point.
		Assert.True(TestScene.RunUntil(() => NGUIManager.Instance().screen_GameOver.gameObject.activeSelf, 600));
		return p.Score();
	}

	[Fact]
	public void CloudCountsOncePerTouchWindow()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		// A 10-unit trigger cube with a Cloud component is placed 20 units ahead, like a pickup.
		GameObject cloud = Put(p, 20f, new Vector3(10f, 10f, 10f));
		cloud.GetComponent<BoxCollider>().isTrigger = true;
		cloud.AddComponent<Cloud>();
		// Touches at 0.1 s, 1.1 s (inside the 3 s window) and 3.6 s.
		int[] waits = { 60, 150, 60 }, counts = { 1, 1, 2 };
		for (int i = 0; i < 3; i++)
		{
			// Before each wait, the cloud is moved back in front of the ship so that the ship
			// flies into it again.
			cloud.transform.position = p.transform.position + new Vector3(20f, 0f, 0f);
			EngineHost.Frames(waits[i]);
			// The second touch falls inside the window and adds nothing; only the third raises the
			// count to 2.
			Assert.Equal(counts[i], gs.mStatsLogic.GetStat(gs.mStats, PlayerStatType.CloudsTouched, false));
		}
		Assert.Null(EngineHost.lastException);
	}

	static long Stat(PlayerStatType type)
	{
		GameState gs = GameState.Instance();
		// Unlike the calls inside the tests, this passes true as the last argument and reads from
		// whatever GameState is current.
		return gs.mStatsLogic.GetStat(gs.mStats, type, true);
	}

	[Fact]
	public void StatsGrowInARoundAndSurviveANewStart()
	{
		GameState gs = TestScene.Start();
		Player p = Flying(gs);
		Fly(p, Powerup.PowerupType.PT_Coin, 1);
		Fly(p, Powerup.PowerupType.PT_Pain, 1);
		EngineHost.Frames(60);
		Building(p, 20f);
		// The crash must bring game over within 60 frames.
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_GameOver, 60));
		long distance = Stat(PlayerStatType.DistanceTraveled);
		Assert.True(distance > 200);
		TestScene.Start(true);
		Assert.Equal(distance, Stat(PlayerStatType.DistanceTraveled));
		// One round played even after the new start, so these values survive it.
		Assert.Equal(1, Stat(PlayerStatType.RoundsPlayed));
		Assert.Equal(1, Stat(PlayerStatType.CoinsCollected));
		// The pain object and the crash.
		Assert.Equal(2, Stat(PlayerStatType.Collisions));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void FinishingObjectivesRaisesTheLevelAndUnlocks()
	{
		GameState gs = TestScene.Start();
		Crash(gs, 60);
		// Two short rounds first, so the round flown next is the third played.
		Crash(gs, 60);
		// Level 1: 10 tris and 2000 units in a round, 3 rounds played.
		Player p = Flying(gs);
		Fly(p, Powerup.PowerupType.PT_Coin, 10);
		Assert.Equal(1, gs.mStats.Level);
		Assert.False(gs.mStatsLogic.IsItemUnlocked(gs.mStats, ItemID.Pickup_Jump));
		// Ten tris are already collected, so the level rises once the round's distance reaches the
		// objective, within 900 frames.
		Assert.True(TestScene.RunUntil(() => gs.mStats.Level == 2, 900));
		Assert.True(gs.mStatsLogic.IsItemUnlocked(gs.mStats, ItemID.Pickup_Jump));
		Assert.Equal(1, p.MaxJumps());
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void LoveCodeLevelsUpOnOptionsAndFinishesAnObjectiveInPlay()
	{
		GameState gs = TestScene.Start();
		AudioSource sound = Camera.main.GetComponent<AudioSource>();
		// On the launch screen, the code changes nothing; it takes effect only on the options
		// screen.
		Love(1);
		Assert.Equal(1, gs.mStats.Level);
		TestScene.Type(gs, "options");
		// The X breaks the sequence, so the level must stay at 1.
		foreach (KeyCode k in new[] { KeyCode.L, KeyCode.O, KeyCode.X, KeyCode.V, KeyCode.E })
			Tap(k);
		Assert.Equal(1, gs.mStats.Level);
		Love(1);
		Assert.Equal(2, gs.mStats.Level);
		Assert.True(gs.mStatsLogic.IsItemUnlocked(gs.mStats, ItemID.Pickup_Jump));
		// The level-up plays the player prefab's tri-levelup sound on the main camera's source.
		Assert.Same(gs.mPlayerPrefab[0].mTriLevelupSound, sound.lastOneShot);

		Flying(gs);
		Love(1);
		// During a round, the code finishes the first objective instead of raising the level.
		Assert.Equal(new[] { true, false, false }, gs.mStats.objectivesDone);
		Assert.Equal(2, gs.mStats.Level);
		Assert.Null(EngineHost.lastException);
	}

	/// <summary>A level through the code on the options screen; 2 unlocks jumps, 3 shields, 7 StartingMultiplier2, JumpMaster, ShieldMaster.</summary>
	static GameState StartAtLevel(int level)
	{
		GameState gs = TestScene.Start();
		TestScene.Type(gs, "options");
		Love(level - 1);
		// Each typed pass raises the level by one, so level 7 needs six passes.
		Assert.Equal(level, gs.mStats.Level);
		return gs;
	}

	[Fact]
	public void OnlyUnlockedPickupsSpawn()
	{
		GameState gs = StartAtLevel(2);
		TestScene.Play(gs);
		Assert.NotEmpty(gs.spawnManager.FindSpawned("Jump"));
		// Level 2 unlocks jumps but not shields, so only jump pickups appear among the spawned
		// objects.
		Assert.Empty(gs.spawnManager.FindSpawned("Shield"));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void OnlyListedSelectableUnlockedWorldsArePlayed()
	{
		GameState gs = TestScene.Start();
		Assert.Contains("cannot play", TestScene.Type(gs, "play Apocalypse"));
		Assert.Contains("cannot play", TestScene.Type(gs, "play SharedEvents"));
		// A refused play request leaves the game on the launch screen.
		Assert.Equal(CurrentGameState.GS_LaunchScreen, gs.mCurrentState);
		gs = StartAtLevel(6);
		Assert.Contains("[GS_Playing]", TestScene.Type(gs, "play Apocalypse"));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void StartMultiplierComesFromUnlocks()
	{
		GameState gs = StartAtLevel(7);
		// At level 7, a round starts with the multiplier at 3.
		Assert.Equal(3, TestScene.Play(gs).Multiplier());
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void AbilitiesRaiseJumpAndShieldLimits()
	{
		GameState gs = StartAtLevel(7);
		Player p = Flying(gs);
		Powerup jump = Pickup(p, Powerup.PowerupType.PT_Jump, 60f);
		Powerup shield = Pickup(p, Powerup.PowerupType.PT_Shield, 100f);
		// The jump pickups go at 20 and 40 and the shield pickups after them; the extra ones
		// placed at 60 and 100 beforehand must stay.
		Fly(p, Powerup.PowerupType.PT_Jump, 2);
		Fly(p, Powerup.PowerupType.PT_Shield, 2);
		Assert.Equal(2, p.NumJumpPowerups);
		Assert.Equal(2, p.NumShieldPowerups);
		Assert.True(jump.gameObject.activeSelf && shield.gameObject.activeSelf);
		// With the abilities unlocked, both limits are 2, and the HUD shows both maximums.
		Assert.Equal(new[] { 2, 2 }, NGUIManager.Instance().gameHUD.pickupMax);
		Assert.Null(EngineHost.lastException);
	}
}
