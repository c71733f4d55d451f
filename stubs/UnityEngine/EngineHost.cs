// The host's side of the engine stand-in: what the Unity player does internally (run frames, feed devices, reset).
using System;

namespace UnityEngine {
	public static class EngineHost {
		/// <summary>
		/// Every frame advances time by exactly this step, unlike Unity, where the frame time
		/// varies.
		/// </summary>
		public static float fixedStep = 1f / 60f;
		public static Exception lastException;

		public static void Frame() { Engine.Frame(); }
		public static void Frames(int n) { for (int i = 0; i < n; i++) Engine.Frame(); }

		public static void KeyDown(KeyCode k) { Input.QueueDown(k); }
		public static void KeyUp(KeyCode k) { Input.QueueUp(k); }
		public static void TapKey(KeyCode k) { Input.QueueTap(k); }
		public static void SetJoystickNames(params string[] names) { Input.SetJoysticks(names); }
		public static void SetAxis(string axisName, float value) { Input.SetAxis(axisName, value); }
		public static void SetTouches(params Touch[] touches) { Input.SetTouches(touches); }
		public static void SetMouse(Vector3 position, bool leftButton) { Input.SetMouse(position, leftButton); }
		public static void ClickButton(string text) { GUI.Click(text); }

		public static void RegisterResource(string path, Object obj) { Resources.sRegistered[path] = obj; }
		public static void SetPersistentDataPath(string path) { Application.sDataPath = path; PlayerPrefs.Reset(); }
		public static void SetDebugBuild(bool on) { Debug.sDebugBuild = on; }
		public static void SetPlatform(RuntimePlatform p) { Application.sPlatform = p; }

		public static void Reset() {
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			GUI.Reset();
			Resources.sRegistered.Clear();
			Physics.Reset();
			RenderSettings.Reset();
			QualitySettings.Reset();
			Screen.Reset();
			Graphics.Reset();
			AudioListener.Reset();
			PlayerPrefs.Reset();
			Debug.sDebugBuild = false;
			Application.sPlatform = RuntimePlatform.LinuxPlayer;
			Random.InitState(0);
			lastException = null;
		}
	}
}
