/*
 * Tweens an object's local scale with an NGUI TweenScale. OnPlay may set the start scale, then
 * begins the tweener from the current scale and claims it in a static owner map shared by every
 * scale action. After the duration, EndTween disables the tweener and sets the end scale; Stop
 * disables it without setting the scale. A tweener claimed by a later action is left to that
 * action.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens the local scale of a GameObject with TweenScale, and finishes after the duration with the
/// end scale set.
/// </summary>
public class QUABERENActionNGUITweenScale : QUABERENAction
{
	// The action that last started each tweener: a tweener that another action has taken over is
	// left alone.
	private static Dictionary<UITweener, QUABERENAction> tweenerOwners = new Dictionary<UITweener, QUABERENAction>();

	private GameObject mTarget;
	private float mDuration;
	private UITweener.Method mMethod;
	private bool mbHasFrom;
	private Vector3 mFrom;
	private Vector3 mTo;
	private TweenScale mTweener;

	public static QUABERENActionNGUITweenScale Action(GameObject target, float duration, Vector3 from, Vector3 to, UITweener.Method method = UITweener.Method.Linear)
	{
		// Built on ActionTo, then marked to start from the given from scale.
		QUABERENActionNGUITweenScale action = ActionTo(target, duration, to, method);
		action.mbHasFrom = true;
		action.mFrom = from;
		return action;
	}

	public static QUABERENActionNGUITweenScale ActionTo(GameObject target, float duration, Vector3 to, UITweener.Method method = UITweener.Method.Linear)
	{
		QUABERENActionNGUITweenScale action = new QUABERENActionNGUITweenScale();
		action.mTarget = target;
		action.mDuration = duration;
		action.mTo = to;
		action.mMethod = method;
		return action;
	}

	protected override void OnPlay()
	{
		if(mbHasFrom)
		{
			// Set before the tweener reads the current scale just below.
			mTarget.transform.localScale = mFrom;
		}
		mTweener = UITweener.Begin<TweenScale>(mTarget, mDuration);
		// Read after any start scale is applied, so ActionTo starts from wherever the object
		// already is.
		mTweener.from = mTarget.transform.localScale;
		mTweener.to = mTo;
		mTweener.method = mMethod;
		// Overwrites any earlier owner of this tweener.
		tweenerOwners[mTweener] = this;
		StartRoutine(Wait());
	}

	private IEnumerator Wait()
	{
		yield return new WaitForSeconds(mDuration);
		EndTween(true);
	}

	protected override void OnStop()
	{
		EndTween(false);
	}

	private void EndTween(bool setsEndScale)
	{
		QUABERENAction owner;
		// The object cast skips Unity's null overload, so a destroyed tweener still has its map
		// entry removed; the Unity check below then keeps the destroyed component from being
		// touched.
		if((object)mTweener != null && tweenerOwners.TryGetValue(mTweener, out owner) && owner == this)
		{
			tweenerOwners.Remove(mTweener);
			if(mTweener != null)
			{
				mTweener.enabled = false;
				if(setsEndScale)
				{
					mTweener.transform.localScale = mTo;
				}
			}
		}
		// Cleared so that a second call in this play does nothing.
		mTweener = null;
	}
}
