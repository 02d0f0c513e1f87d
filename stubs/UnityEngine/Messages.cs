// Part of the Unity stand-in: finds and calls a MonoBehaviour's methods by name (any access level, own or inherited), as Unity's messages do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> sCache = new Dictionary<(Type, string), MethodInfo[]>();

		internal static MethodInfo[] Find(Type type, string name)
		{
			MethodInfo[] methods;
			var key = (type, name);
			if (sCache.TryGetValue(key, out methods)) return methods;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (m.Name != name || m.IsGenericMethodDefinition || m.IsAbstract) continue;
					if (m.GetParameters().Length > 1) continue;
					// An override found lower down hides the base declaration.
					if (list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition() && SameParameters(x, m))) continue;
					list.Add(m);
				}
			}
			methods = list.ToArray();
			sCache[key] = methods;
			return methods;
		}

		static bool SameParameters(MethodInfo a, MethodInfo b)
		{
			ParameterInfo[] pa = a.GetParameters(), pb = b.GetParameters();
			if (pa.Length != pb.Length) return false;
			for (int i = 0; i < pa.Length; i++) if (pa[i].ParameterType != pb[i].ParameterType) return false;
			return true;
		}

		internal static bool Has(MonoBehaviour mb, string name)
		{
			return Find(mb.GetType(), name).Length > 0;
		}

		static MethodInfo Pick(MethodInfo[] methods, object value, bool hasValue)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in methods) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) {
					if (none == null) none = m;
				} else if (one == null) {
					Type pt = ps[0].ParameterType;
					if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value)) one = m;
				}
			}
			if (hasValue) return one ?? none;
			return none ?? one;
		}

		// Calls the method; returns false when the behaviour has no such method. Exceptions are logged.
		internal static bool TryInvoke(MonoBehaviour mb, string name, object value, out object result)
		{
			result = null;
			MethodInfo m = Pick(Find(mb.GetType(), name), value, value != null);
			if (m == null) return false;
			object[] args;
			if (m.GetParameters().Length == 0) {
				args = null;
			} else {
				Type pt = m.GetParameters()[0].ParameterType;
				args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			try {
				result = m.Invoke(mb, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e, mb);
			} catch (Exception e) {
				Debug.LogException(e, mb);
			}
			return true;
		}

		// Calls a Unity message with no argument (or one); an IEnumerator result runs as a coroutine.
		internal static bool Call(MonoBehaviour mb, string name)
		{
			return Send(mb, name, null);
		}

		internal static bool Send(MonoBehaviour mb, string name, object value)
		{
			object result;
			if (!TryInvoke(mb, name, value, out result)) return false;
			IEnumerator routine = result as IEnumerator;
			if (routine != null) Engine.StartCoroutine(mb, routine, null);
			return true;
		}
	}
}
