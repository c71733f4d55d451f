// Stand-in for the Unity engine (UnityEngine): Object (identity, null semantics, Destroy, Instantiate, FindObjectOfType).
using System;

namespace UnityEngine {
	public class Object {
		static int sNextId;
		internal int mInstanceId = ++sNextId;
		internal bool mDestroyed;
		internal string mName = "";

		public virtual string name { get { return mName; } set { mName = value; } }

		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }
		public static bool operator ==(Object a, Object b) {
			bool aNull = !a, bNull = !b;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object other) {
			if (other == null) return !this;
			Object o = other as Object;
			return !ReferenceEquals(o, null) && this == o;
		}
		public override int GetHashCode() { return mInstanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal Object CloneShallow() {
			Object copy = (Object)MemberwiseClone();
			copy.mInstanceId = ++sNextId;
			copy.mName = mName + "(Clone)";
			return copy;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (obj) Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Engine.Clone(original, position, rotation); }

		public static Object FindObjectOfType(Type type) {
			foreach (GameObject go in Engine.objects) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.mComponents)
					if (type.IsInstanceOfType(c)) return c;
			}
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
	}
}
