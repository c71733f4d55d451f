/*
 * Checks what a program start does with the save, the command-line reset, server time info and the
 * statistics and touch settings. Most tests start a scene through `TestScene`, change something,
 * and then start again with `keepSave` so the same save folder is read back. One test runs the
 * program as a child process with its temporary folder redirected, and checks the save file on
 * disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void SceneReachesLoadSequenceDoneInLaunchState()
	{
		GameState gs = null;
		// The log is captured around the whole start, so the load sequence's own output can be
		// checked.
		string log = TestScene.CaptureLog(() => gs = TestScene.Start());
		Assert.Contains("Load Sequence Done", log);
		Assert.Equal(CurrentGameState.GS_LaunchScreen, gs.mCurrentState);
		Assert.False(Platform.IsSignedIn());
		Assert.Null(EngineHost.lastException);
	}

	[Fact]
	public void LocalAllTimeScoreMarksWorldPlayedAtStart()
	{
		TestScene.Start();
		SaveGame.SetLong("BasicHighscore", 500);
		SaveGame.Save();

		// Starting again with `keepSave` reads the save written just above.
		TestScene.Start(keepSave: true);
		// No ranks in the DRM-free build: the local score stays as it is.
		Assert.Equal(500, SaveGame.GetLong("BasicHighscore"));
		// The stored high score marks Basic as played (1). Apocalypse has no score and reads its
		// default of 0.
		Assert.Equal(1, SaveGame.GetInt(WorldBrowser.GetSaveKeyForLevelName("Basic"), 0));
		Assert.Equal(0, SaveGame.GetInt(WorldBrowser.GetSaveKeyForLevelName("Apocalypse"), 0));
	}

	[Fact]
	public void ResetArgumentClearsTheSave()
	{
		// The child's persistentDataPath is <TMPDIR>/unity-standin-data.
		string tmp = Path.Combine(Path.GetTempPath(), "game-reset-" + Guid.NewGuid().ToString("N"));
		string save = Path.Combine(tmp, "unity-standin-data", "save.txt");
		Directory.CreateDirectory(Path.GetDirectoryName(save));
		// Each line is a tab-separated name, type and value. This line gives the reset an entry to
		// remove.
		File.WriteAllText(save, "opt_music_volume\tint\t40\n");

		ProcessStartInfo start = new ProcessStartInfo("dotnet", "Example.dll reset") {
			WorkingDirectory = AppContext.BaseDirectory,
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
		};
		start.Environment["TMPDIR"] = tmp;
		using (Process child = Process.Start(start)) {
			// Writing "quit" lets the child exit after loading. Output is read to the end before
			// `WaitForExit`, so a full pipe cannot block the child.
			child.StandardInput.WriteLine("quit");
			string output = child.StandardOutput.ReadToEnd();
			child.WaitForExit();
			Assert.Contains("Load Sequence Done", output);
		}
		Assert.DoesNotContain("opt_music_volume", File.ReadAllText(save));
		Directory.Delete(tmp, true);
	}

	[Fact]
	public void TimeLeftRunningOutFetchesServerInfoAgain()
	{
		GameState gs = TestScene.Start();
		CurrentServerInfo first = gs.serverInfo;
		long left = gs.GetWorldTimeLeftMS();
		EngineHost.Frames(120);
		Assert.True(gs.GetWorldTimeLeftMS() < left);
		Assert.Equal(first.dateCode, gs.GetDateSeed());

		// Simulated day rollover: the fetch happened longer ago than the time it reported left.
		gs.timeLeftFetchedTime -= left / 1000f + 60f;
		Assert.True(gs.GetWorldTimeLeftMS() < 0);
		// Allows up to 11 s (660 frames) for the new server info to arrive.
		Assert.True(TestScene.RunUntil(() => gs.serverInfo != first, 11 * 60));
		Assert.True(gs.GetWorldTimeLeftMS() > 0);
		Assert.Null(EngineHost.lastException);
	}

	// The options screen's statistics toggle, set twice each way.
	[Fact]
	public void AnalyticsToggleIsIdempotent()
	{
		GameState gs = TestScene.Start();
		Func<int> copies = () => {
			int n = 0;
			foreach (Transform t in gs.persistentObjectRoot) {
				// `&& t` skips copies that are destroyed but still listed.
				if (t.name == "GoogleAnalytics(Clone)" && t) n++;
			}
			return n;
		};
		TestScene.Type(gs, "options");
		TestScene.Type(gs, "stats on");
		// The second "stats on" still reports that stats are on, and one copy remains.
		Assert.Contains("stats on", TestScene.Type(gs, "stats on"));
		Assert.Equal(1, copies());
		Assert.True(Analytics.isEnabled);

		TestScene.Type(gs, "stats off");
		TestScene.Type(gs, "stats off");
		Assert.Equal(0, copies());
		Assert.False(Analytics.isEnabled);
		TestScene.Start(true);
		// The default is 1, so reading 0 shows the off setting was saved.
		Assert.Equal(0, SaveGame.GetInt("send_stats", 1));
	}

	[Fact]
	public void SavedStatisticsAndTouchModeComeBackAtNextStart()
	{
		GameState gs = TestScene.Start();
		TestScene.Type(gs, "options");
		TestScene.Type(gs, "stats on");
		TestScene.Type(gs, "touchmode");

		string log = TestScene.CaptureLog(() => gs = TestScene.Start(true));
		Assert.Contains("Anonymous statistics enabled.", log);
		Assert.Equal(IOSTouchMode.ForceTouch, gs.currentIOSTouchMode);
	}
}
