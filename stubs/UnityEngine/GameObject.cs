// Stand-in for Unity's GameObject: a named node holding components, with activation, lookup and SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mDontDestroyOnLoad;
		internal bool mDestroying;
		// A prefab given by Resources.Load: outside the scene, it gets no messages and is not found.
		internal bool mIsAsset;
		Transform mTransform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool register)
		{
			this.name = name;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			if (register) Engine.RegisterTree(this);
		}

		public GameObject gameObject { get { return this; } }

		public Transform transform { get { return mTransform; } }

		/// <summary>
		/// Any int is kept as the layer here; Unity accepts only 0 to 31 and logs an error for
		/// anything else.
		/// </summary>
		public int layer { get; set; }

		public bool isStatic { get; set; }

		// ---- activation ----

		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t != null; t = t.mParent) {
					if (!t.gameObject.mActiveSelf) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			bool before = activeInHierarchy;
			mActiveSelf = value;
			if (mDestroyed) return;
			Engine.ActiveChanged(this, before);
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return mTransform;
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (r.mType != null && GetComponent(r.mType) == null) AddComponent(r.mType);
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.mGameObject = this;
			mComponents.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public Component AddComponent(string className)
		{
			Type t = Engine.FindType(className);
			if (t == null) {
				Debug.LogError("AddComponent: class '" + className + "' not found");
				return null;
			}
			return AddComponent(t);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in mComponents) {
				if (c is T found && !c.mDestroyed) return found;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents) {
				if (type.IsInstanceOfType(c) && !c.mDestroyed) return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in mComponents) {
				if (!c.mDestroyed && c.GetType().Name == type) return c;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			foreach (Component c in mComponents) {
				if (c is T found && !c.mDestroyed) result.Add(found);
			}
			return result.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			foreach (Component c in mComponents) {
				if (type.IsInstanceOfType(c) && !c.mDestroyed) result.Add(c);
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			if (!activeInHierarchy) return null;
			return FindInChildren(this, type);
		}

		static Component FindInChildren(GameObject go, Type type)
		{
			if (!go.mActiveSelf) return null;
			Component c = go.GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in go.mTransform.mChildren) {
				c = FindInChildren(child.gameObject, type);
				if (c != null) return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			CollectInChildren(this, includeInactive, result);
			return result.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> all = new List<Component>();
			CollectInChildren(this, includeInactive, all);
			return all.FindAll(c => type.IsInstanceOfType(c)).ToArray();
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.mComponents) {
				if (c is T found && !c.mDestroyed) result.Add(found);
			}
			foreach (Transform child in go.mTransform.mChildren) {
				if (!includeInactive && !child.gameObject.mActiveSelf) continue;
				CollectInChildren(child.gameObject, includeInactive, result);
			}
		}

		// ---- lookup ----

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/")) {
				bool fromRoot = name.StartsWith("/");
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject go in Engine.AllGameObjects()) {
					if (go.mTransform.mParent != null && fromRoot) continue;
					if (go.name != rootName || !go.activeInHierarchy) continue;
					if (slash < 0) return go;
					Transform t = go.mTransform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.AllGameObjects()) {
				if (go.name == name && go.activeInHierarchy) return go;
			}
			return null;
		}

		// ---- messages ----

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in mComponents.ToArray()) {
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.mDestroyed) continue;
				if (Messages.Send(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError("SendMessage " + methodName + " has no receiver!", this);
			}
		}
	}
}
