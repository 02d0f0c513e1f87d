// Stand-in for Unity's Object: name, hide flags, Instantiate (copies a hierarchy), Destroy and Unity's "destroyed equals null".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSave = 4,
		NotEditable = 8,
		HideAndDontSave = 13
	}

	public partial class Object
	{
		static int sNextInstanceID;

		internal bool mDestroyed;
		internal readonly int mInstanceID = System.Threading.Interlocked.Increment(ref sNextInstanceID);
		string mName = string.Empty;

		public Object()
		{
		}

		public string name
		{
			get { return GetObjectName(); }
			set { SetObjectName(value); }
		}

		internal virtual string GetObjectName() { return mName; }
		internal virtual void SetObjectName(string value) { mName = value; }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return mInstanceID; }

		internal virtual bool IsObjectAlive { get { return !mDestroyed; } }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}

		public override int GetHashCode() { return mInstanceID; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || !o.IsObjectAlive; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return Clone(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, t => { t.position = position; t.rotation = rotation; });
		}

		static Object Clone(Object original, Action<Transform> place)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp != null) go = comp.gameObject;
			if (go == null) {
				// The copy is shallow here: a cloned Material shares its colour table with the
				// original, so SetColor on either changes both, and it keeps the original's
				// instance ID; Unity's copy is independent and gets a new ID.
				Object copy = (Object)original.MemberwiseClone();
				copy.mDestroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyHierarchy(go, null, map);
			root.name = go.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Value is Component c && !(c is Transform)) RemapFields(c, map);
			}
			if (place != null) place(root.transform);
			Engine.RegisterTree(root);
			return comp != null ? map[comp] : root;
		}

		static GameObject CopyHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, false);
			copy.mActiveSelf = source.mActiveSelf;
			copy.layer = source.layer;
			copy.isStatic = source.isStatic;
			copy.hideFlags = source.hideFlags;
			map[source] = copy;
			Transform st = source.transform, ct = copy.transform;
			map[st] = ct;
			ct.mLocalPosition = st.mLocalPosition;
			ct.mLocalRotation = st.mLocalRotation;
			ct.mLocalScale = st.mLocalScale;
			ct.mParent = parent;
			if (parent != null) parent.mChildren.Add(ct);
			foreach (Component c in source.mComponents) {
				if (c is Transform) continue;
				// Every field is copied, private and non-serialized ones too, and the original's
				// instance ID with them; Unity's Instantiate copies only serialized fields and
				// gives each copy a new ID.
				Component cc = (Component)c.MemberwiseClone();
				cc.mDestroyed = false;
				cc.mGameObject = copy;
				cc.OnCloned();
				copy.mComponents.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in st.mChildren) CopyHierarchy(child.gameObject, ct, map);
			return copy;
		}

		static readonly Dictionary<Type, FieldInfo[]> sFieldCache = new Dictionary<Type, FieldInfo[]>();

		static FieldInfo[] InstanceFields(Type type)
		{
			FieldInfo[] fields;
			if (sFieldCache.TryGetValue(type, out fields)) return fields;
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || f.FieldType.IsPrimitive || f.FieldType == typeof(string) || f.FieldType.IsEnum) continue;
					// Struct fields are skipped and other class instances stay shared, so Object
					// references inside serializable structs or classes still point into the
					// original hierarchy; Unity copies such values and remaps them.
					if (f.FieldType.IsValueType) continue;
					list.Add(f);
				}
			}
			fields = list.ToArray();
			sFieldCache[type] = fields;
			return fields;
		}

		// References to objects of the copied hierarchy point at their copies; arrays and lists get copies of their own.
		static void RemapFields(Component c, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in InstanceFields(c.GetType())) {
				object value = f.GetValue(c);
				if (value == null) continue;
				if (value is Object o) {
					Object mapped;
					if (map.TryGetValue(o, out mapped)) f.SetValue(c, mapped);
				} else if (value is Array array) {
					Array copy = (Array)array.Clone();
					if (copy.Rank == 1) {
						for (int i = 0; i < copy.Length; i++) {
							Object mapped;
							if (copy.GetValue(i) is Object e && map.TryGetValue(e, out mapped)) copy.SetValue(mapped, i);
						}
					}
					f.SetValue(c, copy);
				} else if (value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
					IList copy = (IList)Activator.CreateInstance(value.GetType(), value);
					for (int i = 0; i < copy.Count; i++) {
						Object mapped;
						if (copy[i] is Object e && map.TryGetValue(e, out mapped)) copy[i] = mapped;
					}
					f.SetValue(c, copy);
				}
			}
		}

		// ---- Destroy ----

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			Engine.DestroyNow(obj);
		}

		/// <summary>
		/// allowDestroyingAssets is ignored; Unity refuses to destroy an asset, with an error,
		/// unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

		public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target)) return;
			GameObject go = target as GameObject;
			if (go == null && target is Component c) go = c.gameObject;
			if (go != null) go.mDontDestroyOnLoad = true;
		}

		// ---- Find ----

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (GameObject go in Engine.AllGameObjects()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) {
					result.Add(go);
					continue;
				}
				foreach (Component c in go.mComponents) {
					if (type.IsInstanceOfType(c)) result.Add(c);
				}
			}
			// An array of the type asked for, as the engine's.
			Object[] typed = (Object[])Array.CreateInstance(type, result.Count);
			result.CopyTo(typed);
			return typed;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}
	}
}
