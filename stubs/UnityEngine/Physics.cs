// Stand-in for the Unity engine (UnityEngine): plain physics with axis-aligned boxes (colliders, CharacterController, ray and line casts).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public struct RaycastHit {
		public float distance;
		public Collider collider;
	}

	public class ControllerColliderHit {
		public Collider collider;
		public Vector3 point, normal;
		public GameObject gameObject { get { return collider.gameObject; } }
	}

	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		/// <summary>
		/// Every collider but the two subclasses here gives a zero-size box at its position,
		/// whereas Unity's Collider.bounds is the world box of its real shape.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		internal bool Live { get { return enabled && !mDestroyed && mGameObject.activeInHierarchy; } }
	}

	public class BoxCollider : Collider {
		public Vector3 center;
		public Vector3 size = Vector3.one;
		public override Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				Vector3 abs = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
				return new Bounds(transform.position + Vector3.Scale(center, s), Vector3.Scale(size, abs));
			}
		}
	}

	public class CharacterController : Collider {
		public float height = 2f;
		public float radius = 0.5f;
		public Vector3 center;
		public bool detectCollisions = true;
		[NonSerialized] Vector3 mVelocity;
		[NonSerialized] HashSet<Collider> mTriggers = new HashSet<Collider>();
		public Vector3 velocity { get { return mVelocity; } }

		/// <summary>
		/// The controller is a box of radius*2 by height by radius*2, not a capsule as in Unity, so
		/// its corners can catch where Unity's rounded ends would pass.
		/// </summary>
		public override Bounds bounds {
			get {
				Vector3 s = transform.lossyScale;
				Vector3 abs = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
				return new Bounds(transform.position + Vector3.Scale(center, s), Vector3.Scale(new Vector3(radius * 2f, height, radius * 2f), abs));
			}
		}

		/// <summary>
		/// Returns nothing, whereas Unity's Move returns CollisionFlags, and it has no step offset
		/// or slope limit, so a ledge of any height stops it.
		/// </summary>
		public void Move(Vector3 motion) {
			Transform t = transform;
			Bounds box = bounds;
			Vector3 start = box.center;
			// Only boxes the whole sweep can reach take part; their world boxes are taken once.
			Bounds sweep = box;
			sweep.center += motion * 0.5f;
			sweep.extents += new Vector3(Math.Abs(motion.x), Math.Abs(motion.y), Math.Abs(motion.z)) * 0.5f;
			List<Collider> solids = new List<Collider>(), triggers = new List<Collider>();
			List<Bounds> solidBoxes = new List<Bounds>(), triggerBoxes = new List<Bounds>();
			if (detectCollisions) {
				foreach (Collider c in Engine.colliders) {
					if (c == this || !c.Live || c.transform.IsChildOf(t) || Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer)) continue;
					Bounds cb = c.bounds;
					if (!sweep.Intersects(cb)) continue;
					(c.isTrigger ? triggers : solids).Add(c);
					(c.isTrigger ? triggerBoxes : solidBoxes).Add(cb);
				}
			}
			Vector3 size = box.size;
			float maxStep = Math.Max(0.5f * Math.Min(size.x, Math.Min(size.y, size.z)), 0.01f);
			int steps = Math.Max(1, (int)Math.Ceiling(motion.magnitude / maxStep));
			Vector3 step = motion / steps;
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			List<Bounds> hitBoxes = new List<Bounds>();
			HashSet<Collider> touched = new HashSet<Collider>();
			for (int i = 0; i < steps; i++) {
				for (int axis = 0; axis < 3; axis++) {
					float delta = step[axis];
					if (delta == 0f) continue;
					Collider hitCollider = null;
					Bounds hitBox = default(Bounds);
					Bounds moved = box;
					moved.center = Shift(box.center, axis, delta);
					for (int n = 0; n < solids.Count; n++) {
						Bounds cb = solidBoxes[n];
						if (!Physics.Overlap(moved, cb) || Physics.Overlap(box, cb)) continue;
						float allowed = delta > 0f ? Math.Max(0f, cb.min[axis] - box.max[axis]) : Math.Min(0f, cb.max[axis] - box.min[axis]);
						if (Math.Abs(allowed) <= Math.Abs(delta)) { delta = allowed; hitCollider = solids[n]; hitBox = cb; }
					}
					// A capsule's round side slides off an edge it only clips (its centre is beside the
					// box on the other horizontal axis): it is pushed clear there and goes on.
					int side = 2 - axis;
					bool slid = false;
					if (hitCollider != null && axis != 1 && (box.center[side] > hitBox.max[side] || box.center[side] < hitBox.min[side])) {
						Bounds clear = box;
						clear.center = Shift(box.center, side, box.center[side] > hitBox.max[side] ? hitBox.max[side] - box.min[side] : hitBox.min[side] - box.max[side]);
						Bounds next = clear;
						next.center = Shift(clear.center, axis, step[axis]);
						slid = !solidBoxes.Exists(cb => Physics.Overlap(next, cb) && !Physics.Overlap(box, cb));
						if (slid) { box = clear; delta = step[axis]; }
					}
					box.center = Shift(box.center, axis, delta);
					if (hitCollider != null) {
						float sign = step[axis] > 0f ? -1f : 1f;
						Vector3 normal = Vector3.zero;
						normal[axis] = sign;
						Vector3 point = Vector3.zero;
						point[axis] = sign < 0f ? hitBox.min[axis] : hitBox.max[axis];
						hitBoxes.Add(hitBox);
						hits.Add(new ControllerColliderHit { collider = hitCollider, point = point, normal = normal });
						if (!slid) step[axis] = 0f;
					}
				}
				for (int n = 0; n < triggers.Count; n++) if (Physics.Overlap(box, triggerBoxes[n])) touched.Add(triggers[n]);
			}
			Vector3 displacement = box.center - start;
			t.position += displacement;
			mVelocity = Time.deltaTime > 0f ? displacement / Time.deltaTime : Vector3.zero;
			// The contact point lies beside where the move ended, as the callback sees the controller there.
			for (int n = 0; n < hits.Count; n++) {
				Vector3 point = hits[n].point;
				for (int k = 0; k < 3; k++) if (hits[n].normal[k] == 0f) point[k] = Mathf.Clamp(box.center[k], hitBoxes[n].min[k], hitBoxes[n].max[k]);
				hits[n].point = point;
			}
			foreach (ControllerColliderHit hit in hits) if (this) SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
			HashSet<Collider> now = new HashSet<Collider>();
			for (int n = 0; n < triggers.Count; n++) if (Physics.Overlap(box, triggerBoxes[n])) now.Add(triggers[n]);
			// Only OnTriggerEnter is sent: unlike Unity, leaving a trigger sends no OnTriggerExit
			// and staying in one sends no OnTriggerStay.
			foreach (Collider c in touched) {
				if (mTriggers.Contains(c) || !c || !this) continue;
				c.SendMessage("OnTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
				if (this && c) SendMessage("OnTriggerEnter", c, SendMessageOptions.DontRequireReceiver);
			}
			mTriggers = now;
		}

		static Vector3 Shift(Vector3 v, int axis, float d) { v[axis] += d; return v; }
	}

	public static class Physics {
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public const int AllLayers = -1;
		static readonly bool[,] sIgnore = new bool[32, 32];

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) { sIgnore[layer1, layer2] = sIgnore[layer2, layer1] = ignore; }
		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return sIgnore[layer1, layer2]; }
		internal static void Reset() { Array.Clear(sIgnore); gravity = new Vector3(0f, -9.81f, 0f); }

		internal static bool Overlap(Bounds a, Bounds b) {
			Vector3 alo = a.min, ahi = a.max, blo = b.min, bhi = b.max;
			return alo.x < bhi.x && ahi.x > blo.x && alo.y < bhi.y && ahi.y > blo.y && alo.z < bhi.z && ahi.z > blo.z;
		}

		// Nearest hit of the ray against live solid boxes on the masked layers, grown by radius; boxes holding the origin are skipped.
		static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = default(RaycastHit);
			Vector3 dir = direction.normalized;
			if (dir.sqrMagnitude == 0f) return false;
			float best = maxDistance;
			bool found = false;
			foreach (Collider c in Engine.colliders) {
				if (c.isTrigger || !c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				Bounds b = c.bounds;
				// Growing the box by radius on every axis makes SphereCast a box sweep, so near
				// edges and corners it reports hits that Unity's swept sphere would miss.
				if (radius > 0f) b.extents += Vector3.one * radius;
				if (b.Contains(origin)) continue;
				float tMin = 0f, tMax = best;
				int hitAxis = -1;
				Vector3 lo = b.min, hi = b.max;
				bool miss = false;
				for (int axis = 0; axis < 3 && !miss; axis++) {
					if (Math.Abs(dir[axis]) < 1e-12f) { miss = origin[axis] < lo[axis] || origin[axis] > hi[axis]; continue; }
					float t1 = (lo[axis] - origin[axis]) / dir[axis], t2 = (hi[axis] - origin[axis]) / dir[axis];
					if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
					if (t1 > tMin) { tMin = t1; hitAxis = axis; }
					if (t2 < tMax) tMax = t2;
					miss = tMin > tMax;
				}
				if (miss || hitAxis < 0 || tMin > best) continue;
				best = tMin;
				found = true;
				hit = new RaycastHit { distance = tMin, collider = c };
			}
			return found;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers) {
			return Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask);
		}
		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = AllLayers) {
			return Cast(ray.origin, ray.direction, 0f, out RaycastHit hit, maxDistance, layerMask);
		}
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = AllLayers) {
			return Cast(start, end - start, 0f, out RaycastHit hit, (end - start).magnitude, layerMask);
		}
		public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = AllLayers) {
			return Cast(ray.origin, ray.direction, radius, out RaycastHit hit, maxDistance, layerMask);
		}
		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers) {
			return Cast(ray.origin, ray.direction, radius, out hitInfo, maxDistance, layerMask);
		}
	}
}
