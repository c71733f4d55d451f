// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): AsyncOperation and a SceneManager with no scenes.
namespace UnityEngine {
	public class AsyncOperation : YieldInstruction {
		internal bool mDone;
		public bool isDone { get { return mDone; } }
	}
}

namespace UnityEngine.SceneManagement {
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public static class SceneManager {
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return new AsyncOperation { mDone = true }; }
		public static bool UnloadScene(string sceneName) { return true; }
	}
}
