// Stand-in for the Unity engine (UnityEngine): Component and Behaviour.

namespace UnityEngine {
	public class Component : Object {
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { mGameObject.BroadcastMessage(methodName, options); }
	}

	public class Behaviour : Component {
		internal bool mEnabled = true;
		public bool enabled {
			get { return mEnabled; }
			set {
				if (mEnabled == value) return;
				mEnabled = value;
				if (this is MonoBehaviour mb && !mDestroyed && !ReferenceEquals(mGameObject, null)) Engine.RefreshBehaviour(mb);
			}
		}
	}
}
