// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, coroutines and yield instructions.
using System.Collections;
using System.Reflection;

namespace UnityEngine {
	public class MonoBehaviour : Behaviour {
		internal bool mAwoken, mStarted, mOn;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null, false); }
		public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, value, true); }
		Coroutine StartCoroutine(string methodName, object value, bool hasValue) {
			MethodInfo m = Engine.FindMethod(GetType(), methodName, hasValue ? 1 : 0);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, hasValue ? new object[] { value } : null, null);
			return Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, co => co.mMethodName == methodName); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, co => true); }

	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal string mMethodName;
		internal bool mDone;
		internal object mWait;
		internal int mWaitFrame;
		internal double mResumeAt;
		internal Coroutine mWaiter;
	}

	public sealed class WaitForSeconds : YieldInstruction {
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
