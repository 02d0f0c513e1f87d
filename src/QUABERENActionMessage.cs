using UnityEngine;

/// <summary>
/// Sends a message to a GameObject and finishes at once.
/// </summary>
public class QUABERENActionMessage : QUABERENAction
{
	private GameObject mTarget;
	private string mMessage;

	public static QUABERENActionMessage Action(GameObject target, string message)
	{
		QUABERENActionMessage action = new QUABERENActionMessage();
		action.mTarget = target;
		action.mMessage = message;
		return action;
	}

	protected override void OnPlay()
	{
		mTarget.SendMessage(mMessage);
		Finish();
	}
}
