using System.Collections;
using UnityEngine;

/// <summary>
/// An animation step that runs over frames. Play starts it (again from the beginning when it is
/// already running) and calls the completion once it is done; Stop ends it without calling the
/// completion. The frames are driven by the coroutines of a QUABERENActionRunner: the shared hidden
/// one, or the one on the GameObject given to Play, so the action ends with that object. An action
/// is a Unity object, so its owner may destroy it.
/// </summary>
public class QUABERENAction : Object
{
	private System.Action mDidFinishDelegate;
	private bool mbPlaying;
	private int mPlayCount;
	protected QUABERENActionRunner mRunner;

	public QUABERENAction Play(System.Action didFinishDelegate = null)
	{
		return Play(null, didFinishDelegate);
	}

	public QUABERENAction Play(GameObject target, System.Action didFinishDelegate = null)
	{
		Run(QUABERENActionRunner.GetRunner(target), didFinishDelegate);
		return this;
	}

	public void Stop()
	{
		if(!mbPlaying)
		{
			return;
		}
		mbPlaying = false;
		mPlayCount++;
		mDidFinishDelegate = null;
		OnStop();
	}

	/// <summary>
	/// Starts the action on runner; Set and Sequential start their parts this way.
	/// </summary>
	public void Run(QUABERENActionRunner runner, System.Action didFinishDelegate)
	{
		Stop();
		mRunner = runner;
		mDidFinishDelegate = didFinishDelegate;
		mbPlaying = true;
		mPlayCount++;
		OnPlay();
	}

	protected virtual void OnPlay()
	{
		Finish();
	}

	protected virtual void OnStop()
	{
	}

	protected void Finish()
	{
		if(!mbPlaying)
		{
			return;
		}
		mbPlaying = false;
		System.Action didFinishDelegate = mDidFinishDelegate;
		mDidFinishDelegate = null;
		if(didFinishDelegate != null)
		{
			didFinishDelegate();
		}
	}

	/// <summary>
	/// The play that is running now; it changes when the action is stopped or played again.
	/// </summary>
	protected int playCount
	{
		get
		{
			return mPlayCount;
		}
	}

	/// <summary>
	/// Wraps callback so that it does nothing once this play has been stopped or replaced.
	/// </summary>
	protected System.Action WhilePlaying(System.Action callback)
	{
		int count = mPlayCount;
		return delegate() {
			if(count == mPlayCount)
			{
				callback();
			}
		};
	}

	/// <summary>
	/// Runs routine on the runner and finishes the action when it ends, unless this play has been
	/// stopped or replaced meanwhile.
	/// </summary>
	protected void StartRoutine(IEnumerator routine)
	{
		mRunner.StartCoroutine(Routine(routine, mPlayCount));
	}

	private IEnumerator Routine(IEnumerator routine, int count)
	{
		while(count == mPlayCount && routine.MoveNext())
		{
			yield return routine.Current;
		}
		if(count == mPlayCount)
		{
			Finish();
		}
	}
}
