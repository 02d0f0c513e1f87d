using UnityEngine;

/// <summary>
/// Activates or deactivates a GameObject and finishes at once.
/// </summary>
public class QUABERENActionActivate : QUABERENAction
{
	private GameObject mTarget;
	private bool mbActive;

	public static QUABERENActionActivate Action(GameObject target, bool active)
	{
		QUABERENActionActivate action = new QUABERENActionActivate();
		action.mTarget = target;
		action.mbActive = active;
		return action;
	}

	protected override void OnPlay()
	{
		mTarget.SetActive(mbActive);
		Finish();
	}
}
