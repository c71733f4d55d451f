/*
 * xUnit tests for portal detours, edit mode, VR, touch and pad steering, the version check,
 * highscore messages, the leaderboard screen and the development keys. Each starts the game with
 * TestScene.Start and drives it with EngineHost key taps and frame counts or with typed commands,
 * whose output is checked as text. Tests using the single-letter keys first switch on a debug
 * build. The version test runs a real HttpListener on a free loopback port and sends every WWW
 * request there through UNITY_WWW_HOSTS.
 */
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
		// The second U comes two frames after the first, so both presses register; the ship must
		// reach stage 2 within 30 frames.
		EngineHost.TapKey(KeyCode.U);
		EngineHost.Frames(2);
		EngineHost.TapKey(KeyCode.U);
		Assert.True(TestScene.RunUntil(() => p.Stage() == 2, 30));
		EngineHost.Frames(60);
		EngineHost.TapKey(KeyCode.P);
		// P starts the portal, and the round's stats must record entering it within 300 frames.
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
		// The world shown is one of the local portal worlds, and the message names it.
		Assert.Contains(gs.mLocalPortalWorlds, (w) => w.name == ui.userWorldName);
		EngineHost.Frames(240);
		Assert.True(gs.mPlayer.hudObj.portalIndicatorObj.activeSelf);
		CurrentRoundStats stats = gs.roundStats;
		long score = stats.score;
		Assert.True(score > 0);

		EngineHost.TapKey(KeyCode.U);
		// All three conditions are needed, since the master world must be playing and loaded
		// before its state is checked.
		Assert.True(TestScene.RunUntil(() => !gs.inPortalWorld && gs.mCurrentState == CurrentGameState.GS_Playing && gs.worldDef != null, 300));
		EngineHost.Frames(30);
		Assert.Equal("Daily World", gs.worldDef.worldName);
		Assert.Equal(3, gs.mPlayer.Stage());
		Assert.Equal(4f, gs.GetGameVar("region"));
		// The same round stats object is carried through the detour, and its score only grows.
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
		// Restarting after game over in a portal world goes back to the master world at stage 0.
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
		// One frame runs before the editor is looked for again.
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
		// A file that cannot be found keeps the game on the launch screen; a file that exists
		// enters edit mode with that file's world.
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
		TestScene.Type(gs, "vr on");
		Assert.True(GameState.IsVRMode());
		Assert.False(uiCam.enabled);
		Assert.True(gs.VRUICamera.activeSelf);
		Assert.True(gs.vrRearViewBlock.activeSelf);
		// Entering a mode with VR on fades through the VR camera's overlay, in black, until play
		// begins.
		gs.EnterGameMode(gs.FindGameModeByFilename("Basic"), null, null);
		EngineHost.Frame();
		Assert.True(gs.VRUICamera.GetComponent<ColorOverlay>().enabled);
		Assert.Equal(Color.black, Graphics.lastBlitMaterial.GetColor("_Color"));
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_Playing, 60));
		Assert.False(gs.VRUICamera.GetComponent<ColorOverlay>().enabled);
		EngineHost.Frames(2);
		// Two frames after play starts, the rear-view block follows the main camera to within 5
		// units.
		Assert.True((Camera.main.transform.position - gs.vrRearViewBlock.transform.position).magnitude < 5f);
		gs.TryStartVR();
		TestScene.Type(gs, "vr off");
		Assert.False(GameState.IsVRMode());
		Assert.True(uiCam.enabled);
		Assert.False(gs.VRUICamera.activeSelf);
		Assert.False(gs.vrRearViewBlock.activeSelf);
		EngineHost.Frames(10);
		Assert.Null(EngineHost.lastException);
	}

	// As the Android player (its start argument): a touch at the right edge, then the touch-mode
	// button and a touch at the left edge.
	[Fact]
	public void TouchSteeringAndTheTouchModeToggle()
	{
		GameState gs = TestScene.Start();
		// The platform is switched after Start, so only the round is played as on Android.
		EngineHost.SetPlatform(RuntimePlatform.Android);
		Player p = TestScene.Play(gs);
		EngineHost.Frames(60);
		// Types a touch command, then measures the ship's z change over 60 frames.
		Func<string, float> drift = (touch) => { TestScene.Type(gs, touch); float z = p.transform.position.z; EngineHost.Frames(60); return p.transform.position.z - z; };
		float right = drift("touch 1920 0");
		// A bare "touch" ends the touch before the mode is switched.
		TestScene.Type(gs, "touch");
		Assert.Contains("touch mode ForceTouch", TestScene.Type(gs, "touchmode"));
		// The new touch mode is saved as its enum value, and -1 would mean it was never saved.
		Assert.Equal((int)IOSTouchMode.ForceTouch, SaveGame.GetInt("IOSTouchMode", -1));
		float left = drift("touch 0 0");
		// A touch at the right edge drifts toward -z and one at the left edge toward +z; each must
		// move more than one unit.
		Assert.True(right < -1f);
		Assert.True(left > 1f);
		Assert.Null(EngineHost.lastException);
	}

	// A pad plugged in: its stick steers as its profile maps it, until it is unplugged.
	[Fact]
	public void PluggedPadStickSteersUntilUnplugged()
	{
		GameState gs = TestScene.Start();
		Player p = TestScene.Play(gs);
		EngineHost.Frames(200);
		// Measures the ship's z change over 20 frames.
		Func<float> drift = () => { float z = p.transform.position.z; EngineHost.Frames(20); return p.transform.position.z - z; };
		Assert.Contains("profile: 360wired", TestScene.Type(gs, "pad XBOX 360 Wired Controller"));
		TestScene.Type(gs, "stick -0.5");
		// A stick at -0.5 steers left, toward +z, and the round records the left turn.
		Assert.True(drift() > 2f);
		Assert.True(p.roundStats.bCurrentRegionTurnedLeft);
		Assert.Contains("profile: None", TestScene.Type(gs, "pad"));
		TestScene.Type(gs, "frames 60");
		// After unplugging and 60 frames, the drift must be 0 when rounded to one decimal place.
		Assert.Equal(0f, drift(), 1);
		Assert.Null(EngineHost.lastException);
	}

	// The version address points at a local port: the launch screen's own check is answered with
	// a newer version; then the same, an unreadable answer and nothing listening.
	[Fact]
	public void VersionCheckNewerSameUnreadableAndFailed()
	{
		System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		// Port 0 lets the system pick a free port; the probe is stopped so that HttpListener can
		// bind the same port.
		probe.Stop();
		Environment.SetEnvironmentVariable("UNITY_WWW_HOSTS", "*=127.0.0.1:" + port);
		HttpListener server = new HttpListener();
		server.Prefixes.Add("http://127.0.0.1:" + port + "/");
		server.Start();
		// Each call answers exactly one incoming request on a pool thread, so it must be made
		// before the request it is meant for.
		Action<string> answer = (text) => Task.Run(() => {
			HttpListenerContext c = server.GetContext();
			byte[] body = Encoding.UTF8.GetBytes(text);
			c.Response.OutputStream.Write(body, 0, body.Length);
			c.Response.Close();
		});
		answer("1.6");
		GameState gs = TestScene.Start();
		// The sleep inside the check gives the background request time to finish; up to 5000
		// checks are allowed.
		Assert.True(TestScene.RunUntil(() => { Thread.Sleep(1); return gs.bFinishedVersionCheck; }, 5000));
		Assert.Contains("a new version is available", TestScene.Type(gs, "frames 1"));
		Func<string, bool> check = (text) => {
			if (text != null) {
				answer(text);
			}
			gs.bNewVersionAvailable = false;
			gs.bFinishedVersionCheck = false;
			// Clearing both flags and restarting the coroutine repeats the launch-screen check
			// against the next answer.
			gs.StartCoroutine(gs.CheckForGameUpdate());
			Assert.True(TestScene.RunUntil(() => { Thread.Sleep(1); return gs.bFinishedVersionCheck; }, 5000));
			return gs.bNewVersionAvailable;
		};
		try {
			Assert.False(check(GameState.VersionString));
			// An answer equal to the running version, or one that cannot be read as a version,
			// reports no newer version.
			Assert.False(check("soon"));
		} finally {
			// The server is closed even if an assertion fails, which also leaves nothing listening
			// for the last check.
			server.Close();
		}
		// With no answer queued and no server, the request fails, yet the check still finishes and
		// reports no update.
		Assert.False(check(null));
		Assert.DoesNotContain("new version", TestScene.Type(gs, "frames 1"));
	}

	// The personal best shows in the sky once when the round passes it; the HUD shows the FPS readout.
	[Fact]
	public void PassingThePersonalBestShowsItOnceAndTheFPSReadout()
	{
		GameState gs = TestScene.Start();
		SaveGame.SetLong("BasicHighscore", 60);
		Player p = TestScene.Play(gs);
		// Waits up to 900 frames for the round's score to reach the stored best of 60.
		Assert.True(TestScene.RunUntil(() => p.Score() >= 60, 900));
		EngineHost.Frame();
		Assert.EndsWith(": 60", GameObject.Find("SkyMessage(Clone)").GetComponent<TextMesh>().text);
		Assert.Contains("message: New all-time highscore! fps 60", TestScene.Type(gs, "frames 60"));
		// The message and FPS readout come from one 60-frame run, and no in-world scores remain
		// after it.
		Assert.Empty(NGUIManager.Instance().gameHUD.inWorldScores);

		// A world with no leaderboard has no highscores to pass.
		TestScene.Play(gs, "Credits");
		Assert.Empty(NGUIManager.Instance().gameHUD.inWorldScores);
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void LeaderboardShowsTheEmptyBoard()
	{
		GameState gs = TestScene.Start();
		Assert.Contains("leaderboard Basic: no scores", TestScene.Type(gs, "leaderboard Basic"));
		Assert.False(NGUIManager.Instance().screen_Leaderboards.loading);
		Assert.False(NGUIManager.Instance().screen_Launch.gameObject.activeSelf);
		// Going back to the menu hides the leaderboard and shows the launch screen again.
		Assert.DoesNotContain("leaderboard", TestScene.Type(gs, "menu"));
		Assert.True(NGUIManager.Instance().screen_Launch.gameObject.activeSelf);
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
		// After R, the probe key reads as the default 0, so the whole save was cleared.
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
		// C multiplies the score by at least 10.
		Assert.True(rs.score >= score * 10);
		int level = gs.mStats.Level;
		tap(KeyCode.L);
		Assert.Equal(level + 1, gs.mStats.Level);
		// O is checked through the log, which must mention that something finished.
		Assert.Contains("finished", TestScene.CaptureLog(() => tap(KeyCode.O)));
		tap(KeyCode.W);
		// W must reach stage 2 with no shield or portal event still running before the event test
		// is set.
		Assert.True(TestScene.RunUntil(() => p.Stage() == 2 && !p.InShieldOrPortalEvent, 300));
		p.gameEventTest = "GameStart";
		Transform cloud = gs.spawnManager.FindSpawned("Cloud")[^1].transform;
		float z = cloud.position.z;
		tap(KeyCode.T);
		EngineHost.Frames(30);
		// With the test event "GameStart" set, T must move the last spawned cloud toward +z within
		// 30 frames.
		Assert.True(cloud.position.z > z);
		tap(KeyCode.D);
		// D ends the round with game over within 120 frames.
		Assert.True(TestScene.RunUntil(() => gs.mCurrentState == CurrentGameState.GS_GameOver, 120));
		Assert.Null(EngineHost.lastException);
	}
}
