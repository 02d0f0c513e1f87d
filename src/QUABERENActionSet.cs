using System.Collections.Generic;

/// <summary>
/// Plays its actions together and finishes when all of them have finished.
/// </summary>
public class QUABERENActionSet : QUABERENAction
{
	private List<QUABERENAction> mActions = new List<QUABERENAction>();
	private int mRunningCount;

	public static QUABERENActionSet Action(params QUABERENAction[] actions)
	{
		QUABERENActionSet set = new QUABERENActionSet();
		set.AddAction(actions);
		return set;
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
		QUABERENAction[] actions = mActions.ToArray();
		mRunningCount = actions.Length;
		if(mRunningCount == 0)
		{
			Finish();
			return;
		}

		int count = playCount;
		System.Action didFinishAction = WhilePlaying(delegate() {
			mRunningCount--;
			if(mRunningCount == 0)
			{
				Finish();
			}
		});
		foreach(QUABERENAction action in actions)
		{
			// A part that finishes at once may run code that stops this set.
			if(count != playCount)
			{
				return;
			}
			action.Run(mRunner, didFinishAction);
		}
	}

	protected override void OnStop()
	{
		foreach(QUABERENAction action in mActions)
		{
			action.Stop();
		}
	}
}
