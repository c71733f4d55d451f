/*
 * Drives whole rounds of play through the engine one frame at a time and checks distance, score,
 * steering, region changes, restart, pause, world seeding, and the movement events that spawned
 * objects run. Each test starts a fresh scene with a pinned seed, enters the Basic mode, advances
 * frames, and then asserts on the player, the game state and the spawned world. The engine
 * advances 1/60 s per frame, so 90 frames is 1.5 s of game time. `World` turns the spawned world
 * into one string, so that two rounds can be compared directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RoundTests
{
	/// <summary>
	/// Pins `FixedSeed` before any round is played, so the world built by the next `Play` is the
	/// same on every run.
	/// </summary>
	static GameState Start(int seed)
	{
		GameState gs = TestScene.Start();
		gs.FixedSeed = seed;
		return gs;
	}

	/// <summary>What the world has spawned, by spawn name and place, in a fixed order.</summary>
	static string World(GameState gs)
	{
		// Goes over the world definition's spawnables and keeps each spawned object's name and
		// position, so a moved or missing object changes the string.
		List<string> objs = new List<string>();
		foreach (SpawnObjectInfo info in gs.worldDef.spawnables)
		{
			foreach (GameObject obj in gs.spawnManager.FindSpawned(info.name))
				objs.Add(info.name + obj.transform.position);
		}
		// Sorting makes the result independent of the order in which `FindSpawned` returns
		// objects.
		objs.Sort();
		return string.Join(";", objs);
	}

	[Fact]
	public void PlayedRoundAdvancesDistanceAndScoreFromTheFlight()
	{
		GameState gs = Start(2);
		Player p = TestScene.Play(gs);
		// The first 120 frames let the ship get up to speed before the measured stretch begins.
		EngineHost.Frames(120);
		float x = p.transform.position.x;
		double d = p.Distance();
		long score = p.Score();
		// 480 frames is 8 s, so the `flown > 500` check below needs an average speed above 62.5
		// units per second.
		EngineHost.Frames(480);
		Assert.Equal(CurrentGameState.GS_Playing, gs.mCurrentState);
		float flown = p.transform.position.x - x;
		Assert.True(flown > 500f);
		// Distance must grow by the x movement to one decimal place, so it is measured along x.
		Assert.Equal(flown, p.Distance() - d, 1);
		// The minus one allows for the fraction lost in the cast to long, and `>=` leaves room for
		// any bonus points added on top.
		Assert.True(p.Score() - score >= (long)(flown * p.mPointsPerDistance) - 1);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void SteeringMovesTheShipSidewaysAsSeenFromTheCamera()
	{
		GameState gs = Start(2);
		Player p = TestScene.Play(gs);
		EngineHost.Frames(200);
		// The left direction is taken from the camera, so the check holds whichever way the camera
		// faces.
		Vector3 left = -Camera.main.transform.right;
		Vector3 pos = p.transform.position;
		EngineHost.KeyDown(KeyCode.LeftArrow);
		EngineHost.Frames(20);
		EngineHost.KeyUp(KeyCode.LeftArrow);
		Assert.True(Vector3.Dot(p.transform.position - pos, left) > 3f);
		Assert.True(p.roundStats.bCurrentRegionTurnedLeft);
		Assert.False(p.roundStats.bCurrentRegionTurnedRight);

		pos = p.transform.position;
		EngineHost.KeyDown(KeyCode.RightArrow);
		EngineHost.Frames(40);
		EngineHost.KeyUp(KeyCode.RightArrow);
		// The right press lasts 40 frames and must end more than 3 units on the camera's right
		// side of where that press began.
		Assert.True(Vector3.Dot(p.transform.position - pos, left) < -3f);
		Assert.True(p.roundStats.bCurrentRegionTurnedRight);
		Assert.Equal(CurrentGameState.GS_Playing, gs.mCurrentState);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void CrossingARegionBoundaryRunsTheRegionStatsOnce()
	{
		GameState gs = Start(2);
		Player p = TestScene.Play(gs);
		// Both counts are read again later from this same array, so the test relies on it being
		// updated in place.
		long[] lifetime = p.Stats().lifetime;
		long cleared = lifetime[(int)PlayerStatType.RegionsCleared];
		long turnLeft = lifetime[(int)PlayerStatType.RegionsCleared_TurnLeft];
		// Waits up to 1500 frames (25 s) for the ship to enter the next region.
		Assert.True(TestScene.RunUntil(() => p.Stage() == 1, 1500));
		// The region score starts again at each region.
		Assert.True(p.roundStats.currentRegionScore < 10);
		// No collision in region 1 here: the perfect-region bonus is paid.
		Assert.True(p.ExtraPoints() >= 1000);
		Assert.Equal("PERFECT REGION!", NGUIManager.Instance().gameHUD.messageLabel.text);

		GameObject sky = null;
		// The message object is assigned inside the condition, so `sky` holds it once the wait
		// succeeds.
		Assert.True(TestScene.RunUntil(() => (sky = GameObject.Find("SkyMessage(Clone)")) != null, 180));
		Assert.Equal("Region2", sky.GetComponent<TextMesh>().text);
		// The stage is still 1 and each counter is up by exactly one, which shows that the
		// crossing was counted only once.
		Assert.Equal(1, p.Stage());
		Assert.Equal(cleared + 1, lifetime[(int)PlayerStatType.RegionsCleared]);
		Assert.Equal(turnLeft + 1, lifetime[(int)PlayerStatType.RegionsCleared_TurnLeft]);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void RestartAfterGameOverStartsAFreshRoundInTheSameWorld()
	{
		GameState gs = Start(2);
		Player p = TestScene.Play(gs);
		// The world is captured before the round so that it can be compared after the restart.
		string world = World(gs);
		EngineHost.Frames(200);
		EngineHost.KeyDown(KeyCode.LeftArrow);
		// Holding left steers the ship off course until the round ends, with up to 10 s allowed.
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_GameOver, 600));
		EngineHost.KeyUp(KeyCode.LeftArrow);
		EngineHost.Frames(120);

		gs.NotifyPlayerRestart();
		EngineHost.Frame();
		Assert.Equal(CurrentGameState.GS_Playing, gs.mCurrentState);
		// The restart reuses the same Player object, and only its stage, distance, score and
		// position are reset.
		Assert.Same(p, gs.mPlayer);
		Assert.False(p.Dead());
		Assert.Equal(0, p.Stage());
		Assert.Equal(0.0, p.Distance());
		Assert.Equal(0L, p.Score());
		Assert.True(p.transform.position.x < 50f);
		// Restarting keeps the spawned world exactly as it was.
		Assert.Equal(world, World(gs));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void PauseFreezesTimeAndTheRoundThenResumes()
	{
		GameState gs = Start(2);
		Player p = TestScene.Play(gs);
		EngineHost.Frames(200);
		GameObject pauseObj = NGUIManager.Instance().gameHUD.pauseObj;
		long seconds = p.Stats().lifetime[(int)PlayerStatType.SecondsPlayed];
		float time = Time.time;
		Vector3 pos = p.transform.position;

		gs.TogglePause();
		EngineHost.Frames(90);
		Assert.True(gs.Paused());
		Assert.True(pauseObj.activeSelf);
		// While paused, `Time.time` must not move at all, so it is compared exactly.
		Assert.Equal(time, Time.time);
		Assert.Equal(pos, p.transform.position);
		Assert.Equal(seconds, p.Stats().lifetime[(int)PlayerStatType.SecondsPlayed]);

		gs.TogglePause();
		EngineHost.Frames(90);
		Assert.False(pauseObj.activeSelf);
		// After resuming, 90 frames add 1.5 s. The ship must also gain over 100 units of x, which
		// is more than 66 units per second.
		Assert.Equal(time + 1.5f, Time.time, 2);
		Assert.True(p.transform.position.x > pos.x + 100f);
		Assert.True(p.Stats().lifetime[(int)PlayerStatType.SecondsPlayed] > seconds);

		// A system overlay pauses the round and, with no game dialog open, resumes it.
		gs.SetSystemOverlayActive(true);
		Assert.True(gs.Paused());
		gs.SetSystemOverlayActive(false);
		Assert.False(gs.Paused());
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void AWorldRepeatsForItsDateSeedOnly()
	{
		GameState gs = Start(5);
		TestScene.Play(gs);
		string world = World(gs);
		Assert.Contains("Block", world);

		// Going back to the launch screen removes the spawned world within one frame.
		gs.GotoLaunchScreen(true);
		EngineHost.Frame();
		Assert.Null(GameObject.Find("Block"));
		TestScene.Play(gs);
		Assert.Equal(world, World(gs));

		gs.GotoLaunchScreen(true);
		// `FixedSeed` is changed without starting again, so the seed is read when `Play` builds
		// the world.
		gs.FixedSeed = 6;
		TestScene.Play(gs);
		Assert.NotEqual(world, World(gs));
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void LeavingInTheFirstSecondKeepsTheCameraForTheNextRound()
	{
		GameState gs = Start(2);
		TestScene.Type(gs, "play Basic");
		// 53 frames is under one second at 60 frames per second, so the player leaves before the
		// first second of the round is over.
		TestScene.Type(gs, "frames 53");
		TestScene.Type(gs, "menu");
		TestScene.Type(gs, "frames 5");
		TestScene.Type(gs, "play Basic");
		TestScene.Type(gs, "frames 60");
		// A Unity object converts to false when it is null or destroyed, so this checks that the
		// main camera survived the early exit.
		Assert.True(Camera.main);
		Assert.Equal(CurrentGameState.GS_Playing, gs.mCurrentState);
		Assert.Null(EngineHost.lastException);
	}

	/// <summary>
	/// Builds a move that shifts only y, by `y` units, over `time` seconds.
	/// </summary>
	static MoveObjectParameters Move(float y, float time)
	{
		MoveObjectParameters move = new MoveObjectParameters();
		move.offset = new Vector3Serialized { y = y };
		move.Interpolate_Time = time;
		return move;
	}

	[Fact]
	public void AnAccelerateMoveEventStopsAtItsEndPoint()
	{
		GameState gs = Start(2);
		TestScene.Play(gs);
		// `[^1]` takes the last Block that was spawned.
		Transform block = gs.spawnManager.FindSpawned("Block")[^1].transform;
		float y = block.position.y;
		MoveObjectParameters move = Move(30f, 0f);
		move.moveType = MoveObjectType.Accelerate;
		move.Acceleration = 100f;
		move.Accelerate_MaxSpeed = 40f;
		GameEventBase.Create(new GameEventData { move = move }).Execute(block.GetComponent<SpawnObjectScriptBase>());
		EngineHost.Frames(90);
		// Exact equality after 90 frames, and again after 30 more, shows the accelerating move
		// stops at its end point instead of overshooting.
		Assert.Equal(y + 30f, block.position.y);
		EngineHost.Frames(30);
		Assert.Equal(y + 30f, block.position.y);

		// Under a parent away from the origin, the move still ends 30 above where it began.
		GameObject holder = new GameObject("Holder");
		holder.transform.position = new Vector3(0f, 0f, 500f);
		block.parent = holder.transform;
		// The end point is computed in world space after reparenting, so the check covers the
		// conversion done under a parent that sits 500 along z.
		Vector3 end = block.position + new Vector3(0f, 30f, 0f);
		GameEventBase.Create(new GameEventData { move = move }).Execute(block.GetComponent<SpawnObjectScriptBase>());
		EngineHost.Frames(90);
		Assert.True((block.position - end).magnitude < 0.01f);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void MovedObjectsFollowTheMovementRules()
	{
		GameState gs = Start(2);
		TestScene.Play(gs);
		// The world's GameStart event moves the clouds along +z.
		Transform cloud = gs.spawnManager.FindSpawned("Cloud")[0].transform;
		float cloudZ = cloud.position.z;
		EngineHost.Frames(130);
		Assert.True(cloud.position.z > cloudZ + 1f);

		List<SpawnObjectScriptBase> objs = new List<SpawnObjectScriptBase>();
		foreach (SpawnObjectInfo info in gs.worldDef.spawnables)
		{
			foreach (GameObject obj in gs.spawnManager.FindSpawned(info.name))
				objs.Add(obj.GetComponent<SpawnObjectScriptBase>());
		}
		// More than 270 objects are needed so that one frame's limit of 250 leaves some objects
		// waiting.
		Assert.True(objs.Count > 270);

		// At most 250 advance in a frame; the rest go on in the next.
		float[] ys = new float[objs.Count];
		for (int i = 0; i < objs.Count; i++)
		{
			MovementManager.StartMovement(objs[i], objs[i].gameObject, Move(1f, 0.1f));
			ys[i] = objs[i].transform.position.y;
		}
		int moved = 0;
		EngineHost.Frame();
		for (int i = 0; i < objs.Count; i++)
		{
			if (objs[i].transform.position.y != ys[i])
			{
				moved++;
				// Objects that moved are marked with NaN. NaN equals nothing, so the next check
				// passes for them and only tests the objects that were held back.
				ys[i] = float.NaN;
			}
		}
		Assert.Equal(250, moved);
		EngineHost.Frame();
		for (int i = 0; i < objs.Count; i++)
			Assert.NotEqual(ys[i], objs[i].transform.position.y);
		// The 0.1 s moves take 6 frames, so these 30 frames let every one of them finish.
		EngineHost.Frames(30);

		// Over Interpolate_Time, linearly to its target.
		Transform a = objs[0].transform;
		float y = a.position.y;
		MovementManager.StartMovement(objs[0], a.gameObject, Move(30f, 1f));
		EngineHost.Frames(30);
		// 30 frames is half of the 1 s move, so a linear move is 15 of its 30 units up. After 70
		// frames the move is past 1 s and sits at the full 30.
		Assert.Equal(y + 15f, a.position.y, 2);
		EngineHost.Frames(40);
		Assert.Equal(y + 30f, a.position.y, 3);

		// Toward a target under a parent, the move starts from where the object stands.
		Vector3 from = a.position;
		GameObject holder = new GameObject("Holder");
		holder.transform.position = from + new Vector3(0f, 0f, 100f);
		GameObject mark = new GameObject("Mark");
		mark.transform.parent = holder.transform;
		mark.transform.localPosition = Vector3.zero;
		MovementManager.StartMovement(objs[0], mark, Move(30f, 1f));
		EngineHost.Frame();
		// The mark is 100 units away along z, yet after one frame the object is within 5 units of
		// where it stood, so it did not jump to the target.
		Assert.True((a.position - from).magnitude < 5f);

		// A zero time snaps at once.
		Transform b = objs[1].transform;
		y = b.position.y;
		MovementManager.StartMovement(objs[1], b.gameObject, Move(-5f, 0f));
		// No frame runs before this check, because a move with zero time is applied inside
		// `StartMovement` itself.
		Assert.Equal(y - 5f, b.position.y);
		EngineHost.Frame();

		// A destroyed object's instance is dropped and back in the pool for the next movement.
		MovementManager.MovementInstance dropped = MovementManager.StartMovement(objs[2], objs[2].gameObject, Move(10f, 10f));
		Object.Destroy(objs[2].gameObject);
		EngineHost.Frames(2);
		// Two frames after the object is destroyed, the movement has let go of it.
		Assert.Null(dropped.movingObject);
		// The next movement gets the same instance back from the pool.
		Assert.Same(dropped, MovementManager.StartMovement(objs[3], objs[3].gameObject, Move(10f, 10f)));
		Assert.Null(EngineHost.lastException);
	}
}
