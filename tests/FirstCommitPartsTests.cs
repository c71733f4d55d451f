/*
 * xUnit tests for pad profile lookup, the scene's rendering tools and objects removed on recycle.
 * The ControllerProfiles tests are pure lookups, except the last one, which resets the engine and
 * binds keys through cInput. The scene tests either reset the engine and build their own objects
 * or start the game through TestScene. They then advance it with EngineHost.Frame or with typed
 * commands. Results are read back from scene objects, render settings, the last blit material or
 * the command output.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ControllerProfilesTests
{
	[Fact]
	public void PadNamePicksTheProfileWithMostKeywords()
	{
		// The test's claim is that each full name shares more keywords with its expected profile
		// than with the other one.
		Assert.Equal("360wired", ControllerProfiles.GetProfileIDForJoystick("XBOX 360 Wired Controller"));
		Assert.Equal("360wireless", ControllerProfiles.GetProfileIDForJoystick("microsoft wireless 360 controller"));
		// One keyword each: the earlier profile wins the tie.
		Assert.Equal("360wired", ControllerProfiles.GetProfileIDForJoystick("Generic 360 Pad"));
		// A name that matches no keyword gives a null profile and, from the ID lookup, the None
		// constant rather than null.
		Assert.Null(ControllerProfiles.GetProfileForJoystick("Logitech Dual Action"));
		Assert.Equal(ControllerProfiles.None, ControllerProfiles.GetProfileIDForJoystick("Logitech Dual Action"));

		ControllerProfile wired = ControllerProfiles.GetProfileByID("360wired");
		// The default mapping is keyed by input name, and its values are button names in the same
		// form that GetUIImageForProfile takes.
		Assert.Equal("JoystickButton16", ControllerProfiles.GetDefaultMappingForProfile(wired)["Action"]);
	}

	[Fact]
	public void UIImagesAreWrappedOnlyForAProfile()
	{
		ControllerProfile wired = ControllerProfiles.GetProfileByID("360wired");
		// With a profile, a button or axis direction becomes an image name wrapped in the
		// [c][FFFFFF]…[-][/c] tags.
		Assert.Equal("[c][FFFFFF]360_a[-][/c]", ControllerProfiles.GetUIImageForProfile(wired, "JoystickButton16"));
		Assert.Equal("[c][FFFFFF]360_stick_r-[-][/c]", ControllerProfiles.GetUIImageForProfile(wired, "Joy Axis 4-"));
		// Here the name comes back unchanged but is still wrapped in the same tags.
		Assert.Equal("[c][FFFFFF]Joy Axis 9+[-][/c]", ControllerProfiles.GetUIImageForProfile(wired, "Joy Axis 9+", false));
		// Without a profile, the name is returned as it is, with no tags at all.
		Assert.Equal("JoystickButton16", ControllerProfiles.GetUIImageForProfile(null, "JoystickButton16"));
	}

	[Fact]
	public void IdAndNameListsAlignWithNoneFirst()
	{
		string[] ids = ControllerProfiles.GetAllProfileIDs();
		string[] names = ControllerProfiles.GetAllProfileHumanReadableNames();
		Assert.Equal(ids.Length, names.Length);
		// Index 0 of both lists is the None entry; from index 1 on, the two arrays pair up by
		// position.
		Assert.Equal(ControllerProfiles.None, ids[0]);
		Assert.Equal(ControllerProfiles.None, names[0]);
		for (int i = 1; i < ids.Length; i++)
		{
			Assert.Equal(names[i], ControllerProfiles.GetProfileByID(ids[i]).HumanReadableName);
		}
	}

	[Fact]
	public void OnlyGenericJoystickButtonsStayBindable()
	{
		TestScene.ResetEngine();
		// After this call, the pad-specific code is expected to end up unbound, while the code for
		// any pad keeps working.
		ControllerProfiles.RestrictToGenericJoystickButtons();
		cInput.SetKey("TestPadOne", KeyCode.Joystick1Button3);
		cInput.SetKey("TestAnyPad", KeyCode.JoystickButton3);
		// Both keys are held before the frame runs, so GetButton reads their held state in that
		// frame.
		EngineHost.KeyDown(KeyCode.Joystick1Button3);
		EngineHost.KeyDown(KeyCode.JoystickButton3);
		EngineHost.Frame();
		Assert.False(cInput.GetButton("TestPadOne"));
		Assert.True(cInput.GetButton("TestAnyPad"));
	}
}

public class SceneToolsTests
{
	// The scene's rendering test buttons, clicked as the program does.
	[Fact]
	public void PerformanceTesterButtonsToggleFogAndAddBuildings()
	{
		GameState gs = TestScene.Start();
		TestScene.Type(gs, "click Toggle Fog");
		Assert.True(RenderSettings.fog);
		TestScene.Type(gs, "click Add 100 Buildings");
		int count = 0;
		// Each building found is destroyed at once, so the next Find returns a different clone;
		// the loop ends when none remain, which gives the count.
		for (GameObject b; (b = GameObject.Find("Building(Clone)")) != null; count++)
		{
			Vector3 p = b.transform.position;
			// Every building must stand on the ground, inside the square from 0 to 3000 on x and
			// z.
			Assert.True(p.x >= 0 && p.x < 3000 && p.z >= 0 && p.z < 3000 && p.y == 0);
			Object.DestroyImmediate(b);
		}
		Assert.Equal(100, count);
	}

	[Fact]
	public void ColorOverlayDrawsWithItsColor()
	{
		TestScene.ResetEngine();
		GameObject cam = new GameObject("Camera");
		cam.AddComponent<Camera>();
		ColorOverlay overlay = cam.AddComponent<ColorOverlay>();
		overlay.shader = Shader.Find("Hidden/ColorOverlay");
		overlay.color = Color.red;
		// One frame renders the camera, so the overlay's blit material then carries its colour as
		// _Color.
		EngineHost.Frame();
		Assert.Equal(Color.red, Graphics.lastBlitMaterial.GetColor("_Color"));
	}

	// The ship's copy says so when leaving the round destroys it.
	[Fact]
	public void NotifyOnDestroyLogsNameAndParent()
	{
		GameState gs = TestScene.Start();
		TestScene.Play(gs);
		// Going back to the menu destroys the ship's clone; it sits at the root, so the parent
		// part of the line is empty before the newline.
		Assert.Contains("Object destroyed: PlayerShip(Clone) parent: " + System.Environment.NewLine, TestScene.Type(gs, "menu"));
	}
}

public class SpawnedObjectsTests
{
	[Fact]
	public void DestroyOnRecycleDestroysItsObjectAtOnce()
	{
		TestScene.ResetEngine();
		GameObject obj = new GameObject("Debris");
		DestroyOnRecycle script = obj.AddComponent<DestroyOnRecycle>();
		Assert.True(script.IsDynamic());
		script.RecycledIntoPool();
		// The engine's == reports a destroyed object as null, so this passes only if the destroy
		// has already happened.
		Assert.True(obj == null);
	}
}
