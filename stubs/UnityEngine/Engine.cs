// Part of the Unity stand-in: the live objects, the pending destroys, coroutines and Invokes that the frame loop runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		static readonly List<GameObject> sGameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> sPendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly List<InvokeEntry> sInvokes = new List<InvokeEntry>();
		static readonly Dictionary<string, Type> sTypeCache = new Dictionary<string, Type>();

		internal static bool sInFrame;

		sealed class InvokeEntry
		{
			public MonoBehaviour owner;
			public string method;
			public float due;
		}

		// Removes by reference: Unity's Equals makes every destroyed object equal to every other.
		internal static void RemoveRef<T>(List<T> list, T item) where T : class
		{
			int i = list.FindIndex(x => ReferenceEquals(x, item));
			if (i >= 0) list.RemoveAt(i);
		}

		internal static GameObject[] AllGameObjects()
		{
			sGameObjects.RemoveAll(g => g.mDestroyed);
			return sGameObjects.ToArray();
		}

		internal static Type FindType(string name)
		{
			Type found;
			if (sTypeCache.TryGetValue(name, out found)) return found;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
				Type[] types;
				try {
					types = a.GetTypes();
				} catch (ReflectionTypeLoadException e) {
					types = e.Types;
				}
				foreach (Type t in types) {
					if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t)) {
						found = t;
						break;
					}
				}
				if (found != null) break;
			}
			sTypeCache[name] = found;
			return found;
		}

		// ---- registration and activation ----

		static void Collect(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.mChildren) Collect(child.gameObject, list);
		}

		// Registers a new object (and its children); active behaviours get Awake then OnEnable at once.
		internal static void RegisterTree(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject go in all) {
				sGameObjects.Add(go);
				foreach (Component c in go.mComponents) {
					if (c is MonoBehaviour mb && !mb.mRegistered) {
						mb.mRegistered = true;
						sBehaviours.Add(mb);
					}
				}
			}
			if (root.activeInHierarchy) {
				foreach (GameObject go in all) {
					if (go.activeInHierarchy) Activate(go);
				}
			}
		}

		internal static void ComponentAdded(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.gameObject.mIsAsset) return;
			mb.mRegistered = true;
			sBehaviours.Add(mb);
			if (c.gameObject.activeInHierarchy && !c.gameObject.mDestroyed) AwakeAndEnable(mb);
		}

		static void AwakeAndEnable(MonoBehaviour mb)
		{
			if (mb.mDestroyed) return;
			if (!mb.mAwoken) {
				mb.mAwoken = true;
				Messages.Call(mb, "Awake");
			}
			if (mb.mEnabled && !mb.mDestroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnEnable");
		}

		static void Activate(GameObject go)
		{
			foreach (Component c in go.mComponents.ToArray()) {
				if (c is MonoBehaviour mb) AwakeAndEnable(mb);
			}
		}

		// Called after activeSelf or the parent of go changed; sends OnEnable/OnDisable down the hierarchy.
		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			if (go.mIsAsset) return;
			bool nowActive = go.activeInHierarchy;
			if (wasActive == nowActive) return;
			List<GameObject> all = new List<GameObject>();
			CollectActive(go, all, true);
			foreach (GameObject g in all) {
				if (nowActive) {
					Activate(g);
				} else {
					foreach (Component c in g.mComponents.ToArray()) {
						if (c is MonoBehaviour mb && !mb.mDestroyed) {
							StopCoroutines(mb, null);
							if (mb.mAwoken && mb.mEnabled) Messages.Call(mb, "OnDisable");
						}
					}
				}
			}
		}

		// The objects below go (itself included) whose own flags let them follow go's state.
		static void CollectActive(GameObject go, List<GameObject> list, bool isRoot)
		{
			if (!isRoot && !go.mActiveSelf) return;
			list.Add(go);
			foreach (Transform child in go.transform.mChildren.ToArray()) CollectActive(child.gameObject, list, false);
		}

		// Takes a hierarchy out of the scene and keeps it as a prefab (stored active, as prefabs are).
		internal static void MakeAsset(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject go in all) {
				go.mIsAsset = true;
				RemoveRef(sGameObjects, go);
				foreach (Component c in go.mComponents) {
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null) continue;
					StopCoroutines(mb, null);
					CancelInvokes(mb);
					RemoveRef(sBehaviours, mb);
					mb.mRegistered = false;
				}
			}
			root.mActiveSelf = true;
		}

		// ---- destroy ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			sPendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
			if (!sInFrame && delay <= 0f) {
				// Outside a frame there is no end of frame to wait for.
				FlushDestroys();
			}
		}

		internal static void FlushDestroys()
		{
			for (int i = 0; i < sPendingDestroy.Count; i++) {
				KeyValuePair<Object, float> p = sPendingDestroy[i];
				if (p.Value > Time.time) continue;
				sPendingDestroy.RemoveAt(i);
				i--;
				if (!p.Key.mDestroyed) DestroyNow(p.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.mDestroyed) return;
			GameObject go = obj as GameObject;
			if (go != null) {
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if (c != null) {
				// Destroying a Transform here destroys its whole GameObject, whereas Unity
				// refuses, logs an error and leaves the object in place.
				if (c is Transform) {
					DestroyGameObject(c.gameObject);
					return;
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.mAwoken) {
					if (mb.mEnabled && c.gameObject.activeInHierarchy) Messages.Call(mb, "OnDisable");
					Messages.Call(mb, "OnDestroy");
				}
				ForgetComponent(c);
				if (c.gameObject != null) RemoveRef(c.gameObject.mComponents, c);
				return;
			}
			obj.mDestroyed = true;
		}

		static void DestroyGameObject(GameObject root)
		{
			if (root.mDestroying) return;
			List<GameObject> all = new List<GameObject>();
			Collect(root, all);
			foreach (GameObject g in all) g.mDestroying = true;
			if (root.activeInHierarchy) {
				foreach (GameObject g in all) {
					if (!g.activeInHierarchy) continue;
					foreach (Component c in g.mComponents.ToArray()) {
						if (c is MonoBehaviour mb && mb.mAwoken && mb.mEnabled && !mb.mDestroyed) Messages.Call(mb, "OnDisable");
					}
				}
			}
			foreach (GameObject g in all) {
				foreach (Component c in g.mComponents.ToArray()) {
					if (c is MonoBehaviour mb && mb.mAwoken && !mb.mDestroyed) Messages.Call(mb, "OnDestroy");
				}
			}
			Transform t = root.transform;
			if (t.mParent != null) {
				RemoveRef(t.mParent.mChildren, t);
				t.mParent = null;
			}
			foreach (GameObject g in all) {
				foreach (Component c in g.mComponents) ForgetComponent(c);
				g.mDestroyed = true;
				RemoveRef(sGameObjects, g);
			}
		}

		static void ForgetComponent(Component c)
		{
			c.mDestroyed = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null) return;
			StopCoroutines(mb, null);
			CancelInvokes(mb);
			RemoveRef(sBehaviours, mb);
		}

		// ---- level loading ----

		internal static void DestroyAllRoots(bool keepDontDestroy)
		{
			foreach (GameObject go in AllGameObjects()) {
				if (go.mDestroyed || go.transform.mParent != null) continue;
				if (keepDontDestroy && (go.mDontDestroyOnLoad || (go.hideFlags & HideFlags.DontSave) != 0)) continue;
				DestroyGameObject(go);
			}
		}

		internal static void Clear()
		{
			// OnDestroy may create objects again (singletons); destroy those too.
			for (int i = 0; i < 5 && AllGameObjects().Length > 0; i++) DestroyAllRoots(false);
			sGameObjects.Clear();
			sBehaviours.Clear();
			sCoroutines.Clear();
			sPendingDestroy.Clear();
			sInvokes.Clear();
		}

		// ---- frame phases ----

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.mDestroyed && mb.mEnabled && mb.mAwoken && mb.gameObject.activeInHierarchy;
		}

		internal static void RunStarts()
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray()) {
				if (mb.mStarted || !Runs(mb)) continue;
				mb.mStarted = true;
				Messages.Call(mb, "Start");
			}
		}

		internal static void RunMessage(string name)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray()) {
				if (!mb.mStarted || !Runs(mb)) continue;
				Messages.Call(mb, name);
			}
		}

		internal static void SendToAll(string name, object value)
		{
			foreach (MonoBehaviour mb in sBehaviours.ToArray()) {
				if (mb.mDestroyed || !mb.mAwoken || !mb.gameObject.activeInHierarchy) continue;
				Messages.Send(mb, name, value);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
		{
			sInvokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + delay });
		}

		internal static void CancelInvokes(MonoBehaviour owner)
		{
			sInvokes.RemoveAll(e => e.owner == (object)owner);
		}

		internal static void RunInvokes()
		{
			foreach (InvokeEntry e in sInvokes.ToArray()) {
				if (e.due > Time.time) continue;
				sInvokes.Remove(e);
				if (e.owner.mDestroyed) continue;
				object ignored;
				if (!Messages.TryInvoke(e.owner, e.method, null, out ignored)) {
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.", e.owner);
				}
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.mDestroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!", owner);
				return null;
			}
			Coroutine c = new Coroutine();
			c.mOwner = owner;
			c.mRoutine = routine;
			c.mMethodName = methodName;
			sCoroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in sCoroutines.ToArray()) {
				if (c.mOwner != (object)owner || c.mDone) continue;
				if (methodName != null && c.mMethodName != methodName) continue;
				Finish(c, methodName != null);
			}
		}

		static void Finish(Coroutine c, bool resumeWaiters)
		{
			if (c.mDone) return;
			c.mDone = true;
			sCoroutines.Remove(c);
			Coroutine[] waiters = c.mWaiters.ToArray();
			c.mWaiters.Clear();
			if (!resumeWaiters) return;
			foreach (Coroutine w in waiters) {
				if (w.mDone || w.mWait != c) continue;
				w.mWait = null;
				if (w.mOwner.mDestroyed || !w.mOwner.gameObject.activeInHierarchy) continue;
				Step(w);
			}
		}

		// Runs the coroutine to its next yield and records what it waits for.
		static void Step(Coroutine c)
		{
			if (c.mDone) return;
			bool more;
			try {
				more = c.mRoutine.MoveNext();
			} catch (Exception e) {
				Debug.LogException(e, c.mOwner);
				more = false;
			}
			if (c.mDone) return;
			if (!more) {
				Finish(c, true);
				return;
			}
			object y = c.mRoutine.Current;
			c.mWait = y;
			c.mWaitFrame = Time.frameCount;
			IEnumerator nested = y as IEnumerator;
			if (nested != null) {
				Coroutine child = StartCoroutine(c.mOwner, nested, null);
				y = child;
				c.mWait = child;
			}
			Coroutine other = y as Coroutine;
			if (other != null) {
				// One that has already finished lets this one go on next frame.
				if (other.mDone) c.mWait = null;
				else other.mWaiters.Add(c);
				return;
			}
			WaitForSeconds wfs = y as WaitForSeconds;
			if (wfs != null) c.mWaitUntil = Time.time + wfs.mSeconds;
		}

		static bool Ready(Coroutine c)
		{
			object w = c.mWait;
			if (w is Coroutine || w is WaitForEndOfFrame) return false;
			if (Time.frameCount <= c.mWaitFrame) return false;
			if (w is WaitForSeconds) return Time.time >= c.mWaitUntil;
			if (w is WWW www) return www.isDone;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}

		static bool OwnerRuns(Coroutine c)
		{
			MonoBehaviour mb = c.mOwner;
			if (mb.mDestroyed || !mb.gameObject.activeInHierarchy) {
				Finish(c, false);
				return false;
			}
			return true;
		}

		internal static void RunCoroutines()
		{
			foreach (Coroutine c in sCoroutines.ToArray()) {
				if (c.mDone || !Ready(c) || !OwnerRuns(c)) continue;
				Step(c);
			}
		}

		internal static void RunEndOfFrame()
		{
			foreach (Coroutine c in sCoroutines.ToArray()) {
				if (c.mDone || !(c.mWait is WaitForEndOfFrame) || !OwnerRuns(c)) continue;
				Step(c);
			}
		}
	}
}
