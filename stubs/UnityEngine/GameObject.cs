// Stand-in for the Unity engine (UnityEngine): GameObject (components, activity, tags, Find, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		Transform mTransform;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) {
			mName = name;
			mTransform = new Transform();
			Engine.objects.Add(this);
			Engine.Attach(this, mTransform, false);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy {
			get {
				for (Transform t = mTransform; !ReferenceEquals(t, null); t = t.mParent)
					if (!t.mGameObject.mActiveSelf) return false;
				return true;
			}
		}
		public void SetActive(bool value) {
			if (mActiveSelf == value || mDestroyed) return;
			mActiveSelf = value;
			Engine.Refresh(this);
		}
		public bool CompareTag(string t) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			Engine.Attach(this, c, true);
			return c;
		}

		public T GetComponent<T>() {
			foreach (Component c in mComponents) if (c is T t) return t;
			return default(T);
		}
		public Component GetComponent(Type type) {
			foreach (Component c in mComponents) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type) {
			foreach (Component c in mComponents) if (c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>() {
			List<T> list = new List<T>();
			foreach (Component c in mComponents) if (c is T t) list.Add(t);
			return list.ToArray();
		}
		/// <summary>
		/// Compares the whole name only, so a name containing '/' is not walked as a hierarchy path
		/// the way Unity does; the first active match in creation order is returned.
		/// </summary>
		public static GameObject Find(string name) {
			foreach (GameObject go in Engine.objects)
				if (go.mName == name && go.activeInHierarchy) return go;
			return null;
		}
		public void SendMessage(string methodName) { Engine.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, false); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, true, options, false); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, null, false, options, true); }
	}
}
