using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class PortalAndMoreTests
{
	// A development build playing Basic at region 2, then P: the portal world is loaded.
	static GameState EnterPortalAtRegion2()
	{
		GameState gs = TestScene.Start();
		EngineHost.SetDebugBuild(true);
		Player p = TestScene.Play(gs);
		EngineHost.TapKey(KeyCode.U);
		EngineHost.Frames(2);
		EngineHost.TapKey(KeyCode.U);
		Assert.True(TestScene.RunUntil(() => p.Stage() == 2, 30));
		EngineHost.Frames(60);
		EngineHost.TapKey(KeyCode.P);
		Assert.True(TestScene.RunUntil(() => gs.roundStats.enteredPortal, 300));
		return gs;
	}

	[Fact]
	public void PortalDetourReturnsToTheNextRegionWithStatsKept()
	{
		GameState gs = EnterPortalAtRegion2();
		Assert.Equal(2, gs.mPlayer.Stage());
		NGUIManager ui = NGUIManager.Instance();
		Assert.True(ui.userWorldMsgObj.activeSelf);
		Assert.Equal(gs.worldDef.worldName, ui.userWorldName);
		Assert.Contains(gs.mLocalPortalWorlds, (w) => w.name == ui.userWorldName);
		EngineHost.Frames(240);
		Assert.True(gs.mPlayer.hudObj.portalIndicatorObj.activeSelf);
		CurrentRoundStats stats = gs.roundStats;
		long score = stats.score;
		Assert.True(score > 0);

		EngineHost.TapKey(KeyCode.U);
		Assert.True(TestScene.RunUntil(() => !gs.inPortalWorld && gs.mCurrentState == CurrentGameState.GS_Playing && gs.worldDef != null, 300));
		EngineHost.Frames(30);
		Assert.Equal("Daily World", gs.worldDef.worldName);
		Assert.Equal(3, gs.mPlayer.Stage());
		Assert.Equal(4f, gs.GetGameVar("region"));
		Assert.Same(stats, gs.roundStats);
		Assert.True(stats.score >= score);
		Assert.False(gs.mPlayer.hudObj.portalIndicatorObj.activeSelf);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void GameOverInAPortalWorldRestartsTheMasterWorld()
	{
		GameState gs = EnterPortalAtRegion2();
		EngineHost.TapKey(KeyCode.D);
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_GameOver, 120));
		gs.NotifyPlayerRestart();
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_Playing, 60));
		Assert.False(gs.inPortalWorld);
		Assert.Equal("Daily World", gs.worldDef.worldName);
		Assert.Equal(0, gs.mPlayer.Stage());
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void EditModeStartsAndEndsInTheLevelEditorBrowser()
	{
		GameState gs = TestScene.Start();
		gs.NotifyPlayerEditMode();
		Assert.Equal(CurrentGameState.GS_EditMode, gs.mCurrentState);
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<WorldEditor>());
		gs.EndEditMode();
		EngineHost.Frame();
		Assert.Null(UnityEngine.Object.FindObjectOfType<WorldEditor>());
		Assert.Equal(CurrentGameState.GS_LaunchScreen, gs.mCurrentState);
		Assert.True(NGUIManager.Instance().screen_Worlds.gameObject.activeSelf);
		Assert.Equal(WorldBrowseMode.LevelEditor, NGUIManager.Instance().screen_Worlds.mode);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void AnOverrideFileIsEditedAndAMissingOneLeavesEditModeOff()
	{
		GameState gs = TestScene.Start();
		gs.overrideParms = new GameEnvironmentOverride { fileName = "missing", filePath = GameState.BUILTIN_WORLD_DIR };
		gs.NotifyPlayerEditMode();
		Assert.Equal(CurrentGameState.GS_LaunchScreen, gs.mCurrentState);
		gs.overrideParms.fileName = "Basic_optimized";
		gs.NotifyPlayerEditMode();
		Assert.Equal(CurrentGameState.GS_EditMode, gs.mCurrentState);
		Assert.Equal("Daily World", gs.editor.worldData.worldDef.worldName);
	}

	[Fact]
	public void VROnAndOff()
	{
		GameState gs = TestScene.Start();
		Camera uiCam = NGUIManager.Instance().GetComponent<Camera>();
		gs.SetVREnabled(true);
		Assert.True(GameState.IsVRMode());
		Assert.False(uiCam.enabled);
		Assert.True(gs.VRUICamera.activeSelf);
		Assert.True(gs.vrRearViewBlock.activeSelf);
		gs.EnterGameMode(gs.FindGameModeByFilename("Basic"), null, null);
		EngineHost.Frame();
		Assert.True(gs.VRUICamera.GetComponent<ColorOverlay>().enabled);
		Assert.Equal(Color.black, Graphics.lastBlitMaterial.GetColor("_Color"));
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_Playing, 60));
		Assert.False(gs.VRUICamera.GetComponent<ColorOverlay>().enabled);
		EngineHost.Frames(2);
		Assert.True((Camera.main.transform.position - gs.vrRearViewBlock.transform.position).magnitude < 5f);
		gs.TryStartVR();
		gs.SetVREnabled(false);
		Assert.False(GameState.IsVRMode());
		Assert.True(uiCam.enabled);
		Assert.False(gs.VRUICamera.activeSelf);
		Assert.False(gs.vrRearViewBlock.activeSelf);
		EngineHost.Frames(10);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void TouchSteeringAndTheTouchModeToggle()
	{
		GameState gs = TestScene.Start();
		EngineHost.SetPlatform(RuntimePlatform.Android);
		Player p = TestScene.Play(gs);
		EngineHost.Frames(60);
		Func<float> drift = () => { float z = p.transform.position.z; EngineHost.Frames(60); return p.transform.position.z - z; };
		EngineHost.SetMouse(new Vector3(Screen.width, 0, 0), true);
		float right = drift();
		EngineHost.SetMouse(Vector3.zero, false);
		gs.ToggleIOSTouchControls();
		Assert.Equal(IOSTouchMode.ForceTouch, gs.currentIOSTouchMode);
		Assert.Equal((int)IOSTouchMode.ForceTouch, SaveGame.GetInt("IOSTouchMode", -1));
		EngineHost.SetTouches(new Touch { position = new Vector2(0, 0), pressure = 1, maximumPossiblePressure = 1 });
		float left = drift();
		Assert.True(right < -1f);
		Assert.True(left > 1f);
		Assert.Null(EngineHost.lastException);
	}

	// The version address points at a local port: first with nothing listening, then answered.
	[Fact]
	public void VersionCheckNewerSameUnreadableAndFailed()
	{
		GameState gs = TestScene.Start();
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", "*=127.0.0.1:" + port);
		HttpListener server = new HttpListener();
		Func<string, bool> check = (answer) => {
			if (answer != null) {
				Task.Run(() => {
					HttpListenerContext c = server.GetContext();
					byte[] body = Encoding.UTF8.GetBytes(answer);
					c.Response.OutputStream.Write(body, 0, body.Length);
					c.Response.Close();
				});
			}
			gs.bNewVersionAvailable = false;
			gs.bFinishedVersionCheck = false;
			gs.StartCoroutine(gs.CheckForGameUpdate());
			Assert.True(TestScene.RunUntil(() => { Thread.Sleep(1); return gs.bFinishedVersionCheck; }, 5000));
			return gs.bNewVersionAvailable;
		};
		Assert.False(check(null));
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		try {
			Assert.True(check("1.6"));
			Assert.False(check(GameState.VersionString));
			Assert.False(check("soon"));
		} finally {
			server.Close();
		}
	}

	[Fact]
	public void InWorldHighscoresGiveThePersonalBest()
	{
		GameState gs = TestScene.Start();
		EngineHost.SetDebugBuild(true);
		Player p = TestScene.Play(gs);
		EngineHost.Frames(120);
		EngineHost.TapKey(KeyCode.D);
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_GameOver, 120));
		long best = gs.roundStats.score;
		Assert.True(best > 0);
		List<FloatingScoreData> scores = null;
		gs.StartCoroutine(gs.GetInWorldPlayerHighscores((s) => scores = s));
		Assert.True(TestScene.RunUntil(() => scores != null, 10));
		Assert.Single(scores);
		Assert.Equal(best, scores[0].score);
		Assert.False(scores[0].daily);

		TestScene.Play(gs, "Credits");
		scores = null;
		gs.StartCoroutine(gs.GetInWorldPlayerHighscores((s) => scores = s));
		Assert.Empty(scores);
	}

	[Fact]
	public void LeaderboardShowsTheEmptyBoard()
	{
		GameState gs = TestScene.Start();
		gs.ActivateLeaderboard(gs.FindGameModeByFilename("Basic"));
		EngineHost.Frames(5);
		NGUIScreen_Leaderboards board = NGUIManager.Instance().screen_Leaderboards;
		Assert.True(board.gameObject.activeSelf);
		Assert.Equal("Basic", board.worldInfo.localFile.name);
		Assert.Empty(board.rows);
		Assert.False(board.loading);
	}

	[Fact]
	public void FPSReadoutShowsSixtyAtTheFixedStep()
	{
		TestScene.ResetEngine();
		GameObject obj = new GameObject("FPS");
		UILabel label = obj.AddComponent<UILabel>();
		obj.AddComponent<FPS_Display>().display = label;
		EngineHost.Frames(90);
		Assert.Equal("60", label.text);
	}

	[Fact]
	public void DeathScreenshotIsWrittenAsPNG()
	{
		GameState gs = TestScene.Start();
		Player p = TestScene.Play(gs);
		p.CaptureDeathScreenshot();
		p.WriteDeathScreenshot();
		byte[] png = File.ReadAllBytes(GameState.ENDGAME_SCREENSHOT_PATH);
		Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png[..8]);
		// A discarded screenshot is not written.
		File.Delete(GameState.ENDGAME_SCREENSHOT_PATH);
		p.CaptureDeathScreenshot();
		p.DiscardDeathScreenshot();
		p.WriteDeathScreenshot();
		Assert.False(File.Exists(GameState.ENDGAME_SCREENSHOT_PATH));
		Assert.Null(EngineHost.lastException);
	}

	// R resets the save, H toggles the HUD camera; the ship's keys as Player.Update has them.
	[Fact]
	public void DevelopmentKeys()
	{
		GameState gs = TestScene.Start();
		EngineHost.SetDebugBuild(true);
		Player p = TestScene.Play(gs);
		CurrentRoundStats rs = gs.roundStats;
		Action<KeyCode> tap = (k) => { EngineHost.TapKey(k); EngineHost.Frames(2); };
		Camera hud = NGUIManager.Instance().GetComponent<Camera>();
		tap(KeyCode.H);
		Assert.False(hud.enabled);
		tap(KeyCode.H);
		Assert.True(hud.enabled);
		SaveGame.SetInt("probe", 1);
		tap(KeyCode.R);
		Assert.Equal(0, SaveGame.GetInt("probe", 0));

		tap(KeyCode.U);
		Assert.Equal(1, p.Stage());
		tap(KeyCode.G);
		Assert.Equal(1, rs.trisCollected);
		tap(KeyCode.J);
		Assert.Equal(1, rs.numJumpPowerups);
		tap(KeyCode.E);
		Assert.Equal(1, rs.numShieldPowerups);
		tap(KeyCode.S);
		Assert.Equal(1, rs.currentRegionSpeedBoostsCollected);
		long score = rs.score;
		tap(KeyCode.C);
		Assert.True(rs.score >= score * 10);
		int level = gs.mStats.Level;
		tap(KeyCode.L);
		Assert.Equal(level + 1, gs.mStats.Level);
		Assert.Contains("finished", TestScene.CaptureLog(() => tap(KeyCode.O)));
		tap(KeyCode.W);
		Assert.True(TestScene.RunUntil(() => p.Stage() == 2 && !p.InShieldOrPortalEvent, 300));
		p.gameEventTest = "GameStart";
		Transform cloud = gs.spawnManager.FindSpawned("Cloud")[^1].transform;
		float z = cloud.position.z;
		tap(KeyCode.T);
		EngineHost.Frames(30);
		Assert.True(cloud.position.z > z);
		tap(KeyCode.D);
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_GameOver, 120));
		Assert.Null(EngineHost.lastException);
	}
}
