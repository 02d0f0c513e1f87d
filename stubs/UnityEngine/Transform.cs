// Stand-in for Unity's Transform: position, rotation and scale in a parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World = 0,
		Self = 1
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 mLocalPosition = Vector3.zero;
		internal Quaternion mLocalRotation = Quaternion.identity;
		internal Vector3 mLocalScale = Vector3.one;
		internal Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();

		internal Transform()
		{
		}

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

		public Vector3 localEulerAngles
		{
			get { return mLocalRotation.eulerAngles; }
			set { mLocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return mParent == null ? mLocalPosition : mParent.TransformPointInternal(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPointInternal(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Inverse(mParent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); }
		}

		static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		internal Vector3 TransformPointInternal(Vector3 p)
		{
			Vector3 local = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p);
			return mParent == null ? local : mParent.TransformPointInternal(local);
		}

		internal Vector3 InverseTransformPointInternal(Vector3 p)
		{
			if (mParent != null) p = mParent.InverseTransformPointInternal(p);
			Vector3 v = Inverse(mLocalRotation) * (p - mLocalPosition);
			return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self) mLocalRotation = mLocalRotation * q;
			else rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Vector3 n = axis.normalized;
			float s = Mathf.Sin(angle * Mathf.Deg2Rad * 0.5f);
			mLocalRotation = mLocalRotation * new Quaternion(n.x * s, n.y * s, n.z * s, Mathf.Cos(angle * Mathf.Deg2Rad * 0.5f));
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return mParent; }
			set { SetParentKeepingWorld(value); }
		}

		void SetParentKeepingWorld(Transform newParent)
		{
			if (ReferenceEquals(newParent, mParent)) return;
			for (Transform t = newParent; t != null; t = t.mParent) {
				if (ReferenceEquals(t, this)) {
					Debug.LogError("Cannot make a Transform a child of itself or of its children");
					return;
				}
			}
			GameObject go = gameObject;
			bool wasActive = go.activeInHierarchy;
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			if (mParent != null) Engine.RemoveRef(mParent.mChildren, this);
			mParent = newParent;
			if (newParent != null) newParent.mChildren.Add(this);
			position = worldPos;
			rotation = worldRot;
			if (newParent == null) {
				mLocalScale = worldScale;
			} else {
				Vector3 ps = newParent.lossyScale;
				mLocalScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
			if (!go.mDestroyed) Engine.ActiveChanged(go, wasActive);
		}

		public int childCount { get { return mChildren.Count; } }

		/// <summary>
		/// An out-of-range index throws the list's ArgumentOutOfRangeException here, where Unity
		/// throws its own UnityException.
		/// </summary>
		public Transform GetChild(int index) { return mChildren[index]; }

		public void DetachChildren()
		{
			foreach (Transform child in mChildren.ToArray()) child.parent = null;
		}

		public void SetAsLastSibling()
		{
			if (mParent == null) return;
			Engine.RemoveRef(mParent.mChildren, this);
			mParent.mChildren.Add(this);
		}

		public void SetSiblingIndex(int index)
		{
			if (mParent == null) return;
			List<Transform> siblings = mParent.mChildren;
			Engine.RemoveRef(siblings, this);
			if (index < 0) index = 0;
			if (index > siblings.Count) index = siblings.Count;
			siblings.Insert(index, this);
		}

		public Transform Find(string name)
		{
			// A null name gives null in this stub, unlike Unity, which throws
			// ArgumentNullException.
			if (name == null) return null;
			Transform current = this;
			foreach (string part in name.Split('/')) {
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform child in current.mChildren) {
					if (child.name == part) {
						next = child;
						break;
					}
				}
				if (next == null) return null;
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name) { return Find(name); }

		public IEnumerator GetEnumerator() { return new Enumerator(this); }

		// Walks the children by index, as Unity's does, so the list may change while it walks.
		sealed class Enumerator : IEnumerator
		{
			readonly Transform mOuter;
			int mIndex = -1;

			public Enumerator(Transform outer) { mOuter = outer; }

			public object Current { get { return mOuter.GetChild(mIndex); } }

			public bool MoveNext()
			{
				mIndex++;
				return mIndex < mOuter.childCount;
			}

			public void Reset() { mIndex = -1; }
		}
	}
}
