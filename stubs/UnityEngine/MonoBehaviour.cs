// Stand-in for Unity's MonoBehaviour: script component whose messages (Awake, Start, Update...) are found by name; coroutines and Invoke.
using System.Collections;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool mAwoken;
		internal bool mStarted;
		internal bool mRegistered;

		internal override void OnCloned()
		{
			mAwoken = false;
			mStarted = false;
			mRegistered = false;
		}

		internal override void OnEnabledChanged()
		{
			if (mDestroyed || !mAwoken || mGameObject == null || !mGameObject.activeInHierarchy) return;
			Messages.Call(this, mEnabled ? "OnEnable" : "OnDisable");
		}

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Engine.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			object result;
			if (!Messages.TryInvoke(this, methodName, value, out result)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
				return null;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine == null) return null;
			return Engine.StartCoroutine(this, routine, methodName);
		}

		public void StopCoroutine(string methodName)
		{
			Engine.StopCoroutines(this, methodName);
		}

		// ---- Invoke ----

		public void Invoke(string methodName, float time)
		{
			Engine.AddInvoke(this, methodName, time);
		}

		public void CancelInvoke()
		{
			Engine.CancelInvokes(this);
		}
	}
}
