using UnityEngine;

/// <summary>
/// Runs the coroutines of QUABERENActions. The shared runner lives on a hidden object that survives
/// level loads; an action played for a GameObject runs on a runner added to that object instead.
/// </summary>
public class QUABERENActionRunner : MonoBehaviour
{
	private static QUABERENActionRunner instance;

	public static QUABERENActionRunner GetInstance()
	{
		if(instance == null)
		{
			instance = new GameObject("QUABERENActionRunner").AddComponent<QUABERENActionRunner>();
			DontDestroyOnLoad(instance.gameObject);
			instance.gameObject.hideFlags = HideFlags.HideAndDontSave;
		}
		return instance;
	}

	public static QUABERENActionRunner GetRunner(GameObject target)
	{
		if(target == null)
		{
			return GetInstance();
		}
		QUABERENActionRunner runner = target.GetComponent<QUABERENActionRunner>();
		if(runner == null)
		{
			runner = target.AddComponent<QUABERENActionRunner>();
		}
		return runner;
	}

	/// <summary>
	/// Receives the completion messages (iTween's oncomplete) meant for an action.
	/// </summary>
	void DidCompleteAction(System.Action callback)
	{
		callback();
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}
}
