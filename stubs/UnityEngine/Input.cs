// Stand-in for the Unity engine (UnityEngine): Input (keys, mouse, touches, joystick names and axes), fed by EngineHost.
using System.Collections.Generic;

namespace UnityEngine {
	public struct Touch {
		public Vector2 position { get; set; }
		public float pressure { get; set; }
		public float maximumPossiblePressure { get; set; }
	}

	public static class Input {
		static readonly HashSet<KeyCode> sHeld = new HashSet<KeyCode>(), sDown = new HashSet<KeyCode>(), sUp = new HashSet<KeyCode>();
		static readonly List<KeyCode> sPendingDown = new List<KeyCode>(), sPendingUp = new List<KeyCode>(), sTapped = new List<KeyCode>(), sReleaseNext = new List<KeyCode>();
		static string[] sJoysticks = new string[0];
		static readonly Dictionary<string, float> sAxes = new Dictionary<string, float>();
		static Touch[] sTouches = new Touch[0];
		static Vector3 sMouse;
		static bool sMouseHeld, sMousePending, sMousePrev;

		public static bool GetKey(KeyCode key) { return sHeld.Contains(key) || (key == KeyCode.Mouse0 && sMouseHeld); }
		public static bool GetKeyDown(KeyCode key) { return sDown.Contains(key) || (key == KeyCode.Mouse0 && sMouseHeld && !sMousePrev); }
		public static bool GetKeyUp(KeyCode key) { return sUp.Contains(key) || (key == KeyCode.Mouse0 && !sMouseHeld && sMousePrev); }
		public static bool anyKeyDown { get { return sDown.Count > 0 || (sMouseHeld && !sMousePrev); } }
		public static string[] GetJoystickNames() { return (string[])sJoysticks.Clone(); }
		/// <summary>
		/// An axis that was never set gives 0 here, unlike Unity, which throws an ArgumentException
		/// for an axis not set up in the input manager.
		/// </summary>
		public static float GetAxisRaw(string axisName) { float v; return sAxes.TryGetValue(axisName, out v) ? v : 0f; }
		public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
		public static Vector3 mousePosition { get { return sMouse; } }
		public static bool GetMouseButton(int button) { return button == 0 ? sMouseHeld : GetKey(KeyCode.Mouse0 + button); }

		// ---- host side ----
		internal static void QueueDown(KeyCode k) { sPendingDown.Add(k); }
		internal static void QueueUp(KeyCode k) { sPendingUp.Add(k); }
		internal static void QueueTap(KeyCode k) { sPendingDown.Add(k); sTapped.Add(k); }
		internal static void SetJoysticks(string[] names) { sJoysticks = names ?? new string[0]; }
		internal static void SetAxis(string axisName, float value) { sAxes[axisName] = value; }
		internal static void SetTouches(Touch[] touches) { sTouches = touches ?? new Touch[0]; }
		internal static void SetMouse(Vector3 position, bool left) { sMouse = position; sMousePending = left; }

		internal static void NextFrame() {
			sDown.Clear();
			sUp.Clear();
			foreach (KeyCode k in sReleaseNext) if (sHeld.Remove(k)) sUp.Add(k);
			sReleaseNext.Clear();
			foreach (KeyCode k in sPendingUp) if (sHeld.Remove(k)) sUp.Add(k);
			foreach (KeyCode k in sPendingDown) if (sHeld.Add(k)) sDown.Add(k);
			sReleaseNext.AddRange(sTapped);
			sPendingUp.Clear();
			sPendingDown.Clear();
			sTapped.Clear();
			sMousePrev = sMouseHeld;
			sMouseHeld = sMousePending;
		}

		internal static void Reset() {
			sHeld.Clear(); sDown.Clear(); sUp.Clear();
			sPendingDown.Clear(); sPendingUp.Clear(); sTapped.Clear(); sReleaseNext.Clear();
			sJoysticks = new string[0];
			sAxes.Clear();
			sTouches = new Touch[0];
			sMouse = Vector3.zero;
			sMouseHeld = sMousePending = sMousePrev = false;
		}
	}
}
