// Stand-in for the Unity engine (UnityEngine): Transform (hierarchy, local and world placement).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable {
		internal Vector3 mLocalPosition;
		internal Quaternion mLocalRotation = Quaternion.identity;
		internal Vector3 mLocalScale = Vector3.one;
		internal Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();

		bool HasParent { get { return !ReferenceEquals(mParent, null); } }

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

		public Vector3 position {
			get { return HasParent ? mParent.TransformPoint(mLocalPosition) : mLocalPosition; }
			set { mLocalPosition = HasParent ? mParent.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation {
			get { return HasParent ? mParent.rotation * mLocalRotation : mLocalRotation; }
			set { mLocalRotation = HasParent ? Quaternion.Inverse(mParent.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Multiplies the parent and local scales axis by axis and ignores every rotation; Unity's
		/// lossyScale comes from the world matrix, so it differs when a rotated child sits under a
		/// parent with uneven scale.
		/// </summary>
		public Vector3 lossyScale { get { return HasParent ? Vector3.Scale(mParent.lossyScale, mLocalScale) : mLocalScale; } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Transform parent { get { return mParent; } set { SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (ReferenceEquals(p, null) ? !HasParent : ReferenceEquals(p, mParent)) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (HasParent) mParent.mChildren.Remove(this);
			mParent = ReferenceEquals(p, null) ? null : p;
			if (HasParent) mParent.mChildren.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = HasParent ? mParent.lossyScale : Vector3.one;
				mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Engine.Refresh(mGameObject);
		}
		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.mChildren) if (c.mGameObject.mName == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public bool IsChildOf(Transform p) {
			for (Transform t = this; !ReferenceEquals(t, null); t = t.mParent) if (ReferenceEquals(t, p)) return true;
			return false;
		}
		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

		public Vector3 TransformPoint(Vector3 p) {
			Vector3 v = mLocalRotation * Vector3.Scale(mLocalScale, p) + mLocalPosition;
			return HasParent ? mParent.TransformPoint(v) : v;
		}
		public Vector3 InverseTransformPoint(Vector3 p) {
			if (HasParent) p = mParent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(mLocalRotation) * (p - mLocalPosition);
			return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public void Rotate(Vector3 axis, float angle, Space relativeTo) { ApplyRotation(Quaternion.AngleAxis(angle, axis), relativeTo); }
		void ApplyRotation(Quaternion q, Space relativeTo) {
			if (relativeTo == Space.Self) mLocalRotation = mLocalRotation * q;
			else rotation = q * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
