/*
 * Runs its parts in order on the same runner. The completion of each part, wrapped by
 * WhilePlaying, starts the next, and stepping past the last part finishes the sequence. An empty
 * sequence finishes as soon as it plays.
 */
using System.Collections.Generic;

/// <summary>
/// Plays its actions one after another and finishes after the last one.
/// </summary>
public class QUABERENActionSequential : QUABERENAction
{
	private List<QUABERENAction> mActions = new List<QUABERENAction>();
	/// <summary>
	/// -1 means not started; PlayNextAction increments before indexing, so the first part is index
	/// 0.
	/// </summary>
	private int mCurrentIndex = -1;

	public static QUABERENActionSequential Action(params QUABERENAction[] actions)
	{
		QUABERENActionSequential sequential = new QUABERENActionSequential();
		sequential.AddAction(actions);
		return sequential;
	}

	/// <summary>
	/// Null entries are left out.
	/// </summary>
	public void AddAction(params QUABERENAction[] actions)
	{
		foreach(QUABERENAction action in actions)
		{
			if(action != null)
			{
				mActions.Add(action);
			}
		}
	}

	protected override void OnPlay()
	{
		mCurrentIndex = -1;
		PlayNextAction();
	}

	private void PlayNextAction()
	{
		mCurrentIndex++;
		if(mCurrentIndex >= mActions.Count)
		{
			Finish();
			return;
		}
		// A completion left over from a stopped or replaced play is dropped by WhilePlaying, so it
		// cannot advance this play.
		mActions[mCurrentIndex].Run(mRunner, WhilePlaying(PlayNextAction));
	}

	protected override void OnStop()
	{
		// Only the part in flight is stopped; once the last part has finished, the index equals
		// Count and nothing is stopped.
		if(mCurrentIndex >= 0 && mCurrentIndex < mActions.Count)
		{
			mActions[mCurrentIndex].Stop();
		}
	}
}
