using System.Collections;
using UnityEngine;

/// <summary>
/// Waits the given seconds of game time; even a delay of zero finishes on a later frame.
/// </summary>
public class QUABERENActionDelay : QUABERENAction
{
	private float mDuration;

	public static QUABERENActionDelay Action(float duration)
	{
		QUABERENActionDelay action = new QUABERENActionDelay();
		action.mDuration = duration;
		return action;
	}

	protected override void OnPlay()
	{
		StartRoutine(Wait());
	}

	private IEnumerator Wait()
	{
		yield return new WaitForSeconds(mDuration);
	}
}
