// Stand-in for the Unity engine (UnityEngine): runtime services (Time, Debug, Application, PlayerPrefs, Resources, attributes, small enums).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum SystemLanguage { English = 10 }

	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	public static class Time {
		internal static double sTime, sUnscaledTime;
		static float sDelta;
		static int sFrame;
		public static float timeScale = 1f;
		public static float time { get { return (float)sTime; } }
		/// <summary>
		/// Never reset here, so it always equals time, unlike Unity, where it restarts when a scene
		/// loads.
		/// </summary>
		public static float timeSinceLevelLoad { get { return (float)sTime; } }
		public static float realtimeSinceStartup { get { return (float)sUnscaledTime; } }
		public static float deltaTime { get { return sDelta; } }
		public static int frameCount { get { return sFrame; } }
		internal static void Advance(float step) {
			sDelta = step * timeScale;
			sTime += sDelta;
			sUnscaledTime += step;
			sFrame++;
		}
		internal static void Reset() { sTime = sUnscaledTime = 0; sDelta = 0f; sFrame = 0; timeScale = 1f; }
	}

	public static class Debug {
		internal static bool sDebugBuild;
		public static bool isDebugBuild { get { return sDebugBuild; } }
		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
		public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + Text(message)); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + Text(message)); }
		public static void LogException(Exception exception) {
			string trace = exception.StackTrace ?? "";
			int nl = trace.IndexOf('\n');
			Console.Out.WriteLine("Exception: " + exception.GetType().Name + ": " + exception.Message + " " + (nl >= 0 ? trace.Substring(0, nl) : trace).Trim());
		}
	}

	public static class Application {
		internal static string sDataPath;
		internal static RuntimePlatform sPlatform = RuntimePlatform.LinuxPlayer;
		public static string persistentDataPath {
			get {
				string path = sDataPath ?? Path.Combine(Path.GetTempPath(), "unity-standin-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string dataPath { get { return AppContext.BaseDirectory.Replace('\\', '/').TrimEnd('/') + "/Game_Data"; } }
		public static RuntimePlatform platform { get { return sPlatform; } }
		/// <summary>
		/// Always false, as in a built player.
		/// </summary>
		public static bool isEditor { get { return false; } }
	}

	public static class PlayerPrefs {
		static Dictionary<string, object> sPrefs;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }

		static Dictionary<string, object> Prefs {
			get {
				if (sPrefs != null) return sPrefs;
				sPrefs = new Dictionary<string, object>();
				if (File.Exists(FilePath)) {
					foreach (string line in File.ReadAllLines(FilePath)) {
						string[] parts = line.Split('\t');
						if (parts.Length != 3) continue;
						string key = Unescape(parts[1]), value = Unescape(parts[2]);
						if (parts[0] == "i") sPrefs[key] = int.Parse(value, CultureInfo.InvariantCulture);
						else if (parts[0] == "f") sPrefs[key] = float.Parse(value, CultureInfo.InvariantCulture);
						else sPrefs[key] = value;
					}
				}
				return sPrefs;
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s) {
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}

		public static void DeleteAll() { Prefs.Clear(); }
		/// <summary>
		/// Prefs are written to a tab-separated text file only when Save is called, whereas Unity
		/// also saves them on quit and keeps them in platform storage.
		/// </summary>
		public static void Save() {
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in Prefs) {
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string value = kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString());
		}
		internal static void Reset() { sPrefs = null; }
	}

	public static class Resources {
		internal static readonly Dictionary<string, Object> sRegistered = new Dictionary<string, Object>();
		/// <summary>
		/// Only objects placed in sRegistered can be found, whereas Unity loads assets from
		/// Resources folders.
		/// </summary>
		public static Object Load(string path) { return sRegistered.TryGetValue(path, out Object o) && o ? o : null; }
		public static Object Load(string path, Type type) {
			Object o = Load(path);
			if (o == null || type.IsInstanceOfType(o)) return o;
			return o is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
	}
}
