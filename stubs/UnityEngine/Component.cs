// Stand-in for Unity's Component: something attached to a GameObject; forwards lookups and messages to it.
using System;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }

		public Transform transform { get { return mGameObject != null ? mGameObject.transform : null; } }

		internal override string GetObjectName() { return mGameObject != null ? mGameObject.name : base.GetObjectName(); }

		internal override void SetObjectName(string value)
		{
			if (mGameObject != null) mGameObject.name = value;
			else base.SetObjectName(value);
		}

		internal override bool IsObjectAlive { get { return !mDestroyed && (mGameObject == null || !mGameObject.mDestroyed); } }

		// Called on the copy made by Instantiate, before its fields are remapped.
		internal virtual void OnCloned()
		{
		}

		/// <summary>
		/// Each of these lookups and messages calls the same method on mGameObject; on a component
		/// with no GameObject set, any of them throws NullReferenceException, while transform gives
		/// null and the name falls back to the base Object.
		/// </summary>
		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
		public Component GetComponent(string type) { return mGameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
		public Component[] GetComponents(Type type) { return mGameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return mGameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type) { return mGameObject.GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return mGameObject.GetComponentsInChildren(type, includeInactive); }

		public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }
	}
}
