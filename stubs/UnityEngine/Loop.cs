// Stand-in for the Unity engine (UnityEngine): the player loop (object registry, callbacks, coroutines, destroys, cloning, messages).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	internal sealed class Callbacks {
		/// <summary>
		/// Only these messages are looked up, so FixedUpdate, LateUpdate and the collision and
		/// trigger messages are never called here, unlike Unity, which calls them each frame,
		/// physics step or contact.
		/// </summary>
		public MethodInfo Awake, Start, Update, OnEnable, OnDisable, OnDestroy, OnGUI, OnRenderImage;
	}

	internal static class Engine {
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Collider> colliders = new List<Collider>();
		internal static readonly List<Camera> cameras = new List<Camera>();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		static List<Coroutine> sEndOfFrame = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> sDestroys = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<Type, Callbacks> sCallbacks = new Dictionary<Type, Callbacks>();
		static readonly Dictionary<(Type, string, int), MethodInfo> sMethods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();
		static RenderTexture sSource, sDestination;

		// ---- reflection ----
		internal static MethodInfo FindMethod(Type type, string name, int paramCount) {
			var key = (type, name, paramCount);
			if (sMethods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; found == null && t != null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == paramCount) { found = m; break; }
			sMethods[key] = found;
			return found;
		}

		internal static Callbacks CallbacksOf(Type t) {
			if (!sCallbacks.TryGetValue(t, out Callbacks cb)) {
				cb = new Callbacks {
					Awake = FindMethod(t, "Awake", 0), Start = FindMethod(t, "Start", 0), Update = FindMethod(t, "Update", 0),
					OnEnable = FindMethod(t, "OnEnable", 0), OnDisable = FindMethod(t, "OnDisable", 0),
					OnDestroy = FindMethod(t, "OnDestroy", 0), OnGUI = FindMethod(t, "OnGUI", 0), OnRenderImage = FindMethod(t, "OnRenderImage", 2)
				};
				sCallbacks[t] = cb;
			}
			return cb;
		}

		internal static object Call(MethodInfo m, object target, params object[] args) {
			if (m == null) return null;
			try {
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
			} catch (Exception e) {
				Report(e);
				return null;
			}
		}

		internal static void Report(Exception e) {
			EngineHost.lastException = e;
			Debug.LogException(e);
		}

		// ---- components and activity ----
		internal static void Attach(GameObject go, Component c, bool refresh) {
			c.mGameObject = go;
			go.mComponents.Add(c);
			if (c is MonoBehaviour mb) behaviours.Add(mb);
			else if (c is Collider col) colliders.Add(col);
			else if (c is Camera cam) cameras.Add(cam);
			if (refresh && c is MonoBehaviour b) RefreshBehaviour(b);
		}

		static void Unregister(Component c) {
			c.mDestroyed = true;
			if (c is MonoBehaviour mb) behaviours.Remove(mb);
			else if (c is Collider col) colliders.Remove(col);
			else if (c is Camera cam) cameras.Remove(cam);
		}

		internal static void Refresh(GameObject go) {
			if (go.mDestroyed) return;
			foreach (Component c in go.mComponents.ToArray())
				if (c is MonoBehaviour mb) RefreshBehaviour(mb);
			if (!go.activeInHierarchy) StopOwnedBy(go);
			foreach (Transform child in go.transform.mChildren.ToArray()) Refresh(child.mGameObject);
		}

		internal static void RefreshBehaviour(MonoBehaviour mb) {
			if (mb.mDestroyed) return;
			Callbacks cb = CallbacksOf(mb.GetType());
			bool active = mb.mGameObject.activeInHierarchy;
			if (active && !mb.mAwoken) {
				mb.mAwoken = true;
				Call(cb.Awake, mb);
				if (mb.mDestroyed) return;
				active = mb.mGameObject.activeInHierarchy;
			}
			bool on = active && mb.mEnabled;
			if (on && !mb.mOn) { mb.mOn = true; Call(cb.OnEnable, mb); }
			else if (!on && mb.mOn) { mb.mOn = false; Call(cb.OnDisable, mb); }
		}

		// ---- messages ----
		internal static void Send(GameObject go, string name, object value, bool hasValue, SendMessageOptions options, bool broadcast) {
			if (!SendTo(go, name, value, hasValue, broadcast) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		static bool SendTo(GameObject go, string name, object value, bool hasValue, bool broadcast) {
			if (go.mDestroyed || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (Component c in go.mComponents.ToArray()) {
				if (c.mDestroyed || !(c is MonoBehaviour)) continue;
				Type t = c.GetType();
				MethodInfo m = hasValue ? (FindMethod(t, name, 1) ?? FindMethod(t, name, 0)) : FindMethod(t, name, 0);
				if (m == null) continue;
				received = true;
				if (m.GetParameters().Length == 1) Call(m, c, value); else Call(m, c);
			}
			if (broadcast)
				foreach (Transform child in go.transform.mChildren.ToArray())
					received |= SendTo(child.mGameObject, name, value, hasValue, true);
			return received;
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name) {
			if (routine == null) return null;
			if (!owner || !owner.mGameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "null") + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { mOwner = owner, mRoutine = routine, mMethodName = name };
			sCoroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co) {
			bool more;
			try { more = co.mRoutine.MoveNext(); } catch (Exception e) { Report(e); more = false; }
			if (co.mDone) return;
			if (!more) { Finish(co); return; }
			object y = co.mRoutine.Current;
			co.mWait = y;
			co.mWaitFrame = Time.frameCount;
			if (y is WaitForSeconds w) co.mResumeAt = Time.sTime + w.mSeconds;
			else if (y is WaitForEndOfFrame) sEndOfFrame.Add(co);
			else if (y is Coroutine c) {
				if (c.mDone) co.mWait = null; else c.mWaiter = co;
			} else if (y is IEnumerator e) {
				Coroutine child = new Coroutine { mOwner = co.mOwner, mRoutine = e, mWaiter = co };
				co.mWait = child;
				sCoroutines.Add(child);
				Advance(child);
			}
		}

		static void Finish(Coroutine co) {
			co.mDone = true;
			sCoroutines.Remove(co);
			Coroutine waiter = co.mWaiter;
			if (waiter != null && !waiter.mDone && waiter.mWait == co && waiter.mOwner && waiter.mOwner.mGameObject.activeInHierarchy) Advance(waiter);
		}

		static void Stop(Coroutine co) {
			co.mDone = true;
			sCoroutines.Remove(co);
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match) {
			foreach (Coroutine co in sCoroutines.ToArray())
				if (ReferenceEquals(co.mOwner, owner) && match(co)) Stop(co);
		}

		static void StopOwnedBy(GameObject go) {
			if (sCoroutines.Count == 0) return;
			foreach (Coroutine co in sCoroutines.ToArray())
				if (ReferenceEquals(co.mOwner.mGameObject, go)) Stop(co);
		}

		static bool OwnerRuns(Coroutine co) {
			if (co.mOwner && co.mOwner.mGameObject.activeInHierarchy) return true;
			Stop(co);
			return false;
		}

		static void RunCoroutines() {
			int frame = Time.frameCount;
			foreach (Coroutine co in sCoroutines.ToArray()) {
				if (co.mDone || !OwnerRuns(co)) continue;
				object w = co.mWait;
				bool ready;
				if (w is WaitForSeconds) ready = frame > co.mWaitFrame && Time.sTime >= co.mResumeAt;
				else if (w is WaitForEndOfFrame) ready = false;
				else if (w is Coroutine c) ready = c.mDone;
				else if (w is AsyncOperation op) ready = op.isDone;
				else if (w is WWW www) ready = www.isDone;
				else ready = frame > co.mWaitFrame;
				if (ready) Advance(co);
			}
		}

		// ---- destroy ----
		internal static void ScheduleDestroy(Object obj, float delay) {
			sDestroys.Add(new KeyValuePair<Object, double>(obj, Time.sTime + delay));
		}

		internal static void DestroyNow(Object obj) {
			if (!obj) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c) DestroyComponent(c);
			else obj.mDestroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> all) {
			all.Add(go);
			foreach (Transform child in go.transform.mChildren) Collect(child.mGameObject, all);
		}

		static void DestroyGameObject(GameObject go) {
			List<GameObject> all = new List<GameObject>();
			Collect(go, all);
			foreach (GameObject g in all)
				foreach (Component c in g.mComponents.ToArray())
					if (c is MonoBehaviour mb && mb.mOn && !mb.mDestroyed) { mb.mOn = false; Call(CallbacksOf(mb.GetType()).OnDisable, mb); }
			foreach (GameObject g in all)
				foreach (Component c in g.mComponents.ToArray())
					if (c is MonoBehaviour mb && mb.mAwoken && !mb.mDestroyed) Call(CallbacksOf(mb.GetType()).OnDestroy, mb);
			foreach (GameObject g in all) {
				StopOwnedBy(g);
				foreach (Component c in g.mComponents) Unregister(c);
				g.mDestroyed = true;
				objects.Remove(g);
			}
			Transform t = go.transform;
			if (!ReferenceEquals(t.mParent, null)) { t.mParent.mChildren.Remove(t); t.mParent = null; }
		}

		static void DestroyComponent(Component c) {
			if (c is MonoBehaviour mb) {
				Callbacks cb = CallbacksOf(mb.GetType());
				if (mb.mOn) { mb.mOn = false; Call(cb.OnDisable, mb); }
				if (mb.mAwoken && !mb.mDestroyed) Call(cb.OnDestroy, mb);
				StopCoroutines(mb, co => true);
			}
			c.mGameObject.mComponents.Remove(c);
			Unregister(c);
		}

		static void RunDestroys() {
			if (sDestroys.Count == 0) return;
			List<Object> due = new List<Object>();
			for (int i = 0; i < sDestroys.Count; i++) {
				if (sDestroys[i].Value > Time.sTime) continue;
				due.Add(sDestroys[i].Key);
				sDestroys.RemoveAt(i--);
			}
			foreach (Object o in due) DestroyNow(o);
		}

		// ---- instantiate ----
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation) {
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is Material mat) return new Material(mat) { name = mat.name + "(Clone)" };
			GameObject src = original as GameObject;
			if (original is Component comp) src = comp.mGameObject;
			if (src == null) return original.CloneShallow();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> pairs = new List<Component>();
			GameObject copy = CloneTree(src, null, map, pairs);
			Transform t = copy.transform;
			t.mLocalPosition = position ?? src.transform.position;
			t.mLocalRotation = rotation ?? src.transform.rotation;
			for (int i = 0; i < pairs.Count; i += 2) CopyFields(pairs[i], pairs[i + 1], map);
			copy.mName = src.mName + "(Clone)";
			Refresh(copy);
			return original is GameObject ? copy : map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs) {
			GameObject go = new GameObject(src.mName) { tag = src.tag, layer = src.layer };
			go.mActiveSelf = src.mActiveSelf;
			Transform s = src.transform, t = go.transform;
			map[src] = go;
			map[s] = t;
			t.mLocalPosition = s.mLocalPosition;
			t.mLocalRotation = s.mLocalRotation;
			t.mLocalScale = s.mLocalScale;
			if (parent != null) { t.mParent = parent; parent.mChildren.Add(t); }
			foreach (Component c in src.mComponents) {
				if (c is Transform) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				Attach(go, n, false);
				map[c] = n;
				pairs.Add(c);
				pairs.Add(n);
			}
			foreach (Transform child in s.mChildren) CloneTree(child.mGameObject, t, map, pairs);
			return go;
		}

#pragma warning disable SYSLIB0050
		static FieldInfo[] FieldsOf(Type t) {
			if (!sFields.TryGetValue(t, out FieldInfo[] fields)) {
				bool user = typeof(MonoBehaviour).IsAssignableFrom(t);
				fields = Array.FindAll(t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
					f => (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly && (!user || f.IsPublic));
				sFields[t] = fields;
			}
			return fields;
		}
#pragma warning restore SYSLIB0050

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map) {
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in FieldsOf(t)) f.SetValue(dst, Remap(f.GetValue(src), map));
			if (src is Behaviour b) ((Behaviour)dst).mEnabled = b.mEnabled;
		}

		static object Remap(object v, Dictionary<Object, Object> map) {
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object c) ? c : o;
			if (v is Array a && a.Rank == 1) {
				Type et = a.GetType().GetElementType();
				if (et.IsValueType) return a.Clone();
				Array n = Array.CreateInstance(et, a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
				return n;
			}
			Type vt = v.GetType();
			if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>)) {
				IList n = (IList)Activator.CreateInstance(vt);
				foreach (object item in (IList)v) n.Add(Remap(item, map));
				return n;
			}
			// Any other reference, such as an instance of a plain serializable class, is returned
			// as is, so original and clone share one object, unlike Unity, which gives the clone
			// its own copy.
			return v;
		}

		// ---- the frame ----
		internal static void Frame() {
			Time.Advance(EngineHost.fixedStep);
			Input.NextFrame();
			foreach (MonoBehaviour mb in behaviours.ToArray()) {
				if (!mb.mOn || mb.mStarted || mb.mDestroyed) continue;
				mb.mStarted = true;
				if (Call(CallbacksOf(mb.GetType()).Start, mb) is IEnumerator routine && mb.mOn) StartCoroutine(mb, routine, "Start");
			}
			MonoBehaviour[] snapshot = behaviours.ToArray();
			foreach (MonoBehaviour mb in snapshot)
				if (mb.mOn && mb.mStarted && !mb.mDestroyed) Call(CallbacksOf(mb.GetType()).Update, mb);
			RunCoroutines();
			Render();
			GUI.BeginPass();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.mOn && !mb.mDestroyed) Call(CallbacksOf(mb.GetType()).OnGUI, mb);
			GUI.EndPass();
			List<Coroutine> endOfFrame = sEndOfFrame;
			sEndOfFrame = new List<Coroutine>();
			foreach (Coroutine co in endOfFrame)
				if (!co.mDone && co.mWait is WaitForEndOfFrame && OwnerRuns(co)) Advance(co);
			RunDestroys();
		}

		static void Render() {
			foreach (Camera cam in cameras.ToArray()) {
				if (cam.mDestroyed || !cam.mEnabled || !cam.mGameObject.activeInHierarchy) continue;
				// Nothing is drawn: the same two textures, sized to the screen on first use, go to
				// every camera's OnRenderImage in every frame, unlike Unity, which passes in the
				// image the camera rendered.
				if (sSource == null) { sSource = new RenderTexture(Screen.width, Screen.height, 24); sDestination = new RenderTexture(Screen.width, Screen.height, 24); }
				foreach (Component c in cam.mGameObject.mComponents.ToArray())
					if (c is MonoBehaviour mb && mb.mOn && !mb.mDestroyed) Call(CallbacksOf(mb.GetType()).OnRenderImage, mb, sSource, sDestination);
			}
		}

		internal static void Reset() {
			foreach (GameObject go in objects) {
				foreach (Component c in go.mComponents) c.mDestroyed = true;
				go.mDestroyed = true;
			}
			objects.Clear();
			behaviours.Clear();
			colliders.Clear();
			cameras.Clear();
			foreach (Coroutine co in sCoroutines) co.mDone = true;
			sCoroutines.Clear();
			sEndOfFrame.Clear();
			sDestroys.Clear();
			sSource = sDestination = null;
		}
	}
}
