/*
 * Tweens the colour or alpha of one object, or of every colour-bearing object under it, through
 * QUABERENTweenColor. OnPlay may set the start colours, then begins one tweener per object and
 * keeps each tweener beside its end colour. It also claims each tweener in a static owner map
 * shared by every colour action, then waits out the duration on the runner. EndTweens is reached
 * after the wait or from Stop. It disables only the tweeners this action still owns, and on normal
 * completion it sets them to their end colours.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens the colour, or only the alpha, of a GameObject (or of it and all its children) with
/// QUABERENTweenColor, and finishes after the duration with the end colour set.
/// </summary>
public class QUABERENActionNGUITweenColor : QUABERENAction
{
	// The action that last started each tweener: a tweener that another action has taken over is
	// left alone.
	private static Dictionary<UITweener, QUABERENAction> tweenerOwners = new Dictionary<UITweener, QUABERENAction>();

	private GameObject mTarget;
	private float mDuration;
	private UITweener.Method mMethod;
	private bool mbRecursive;
	private bool mbAlphaOnly;
	/// <summary>
	/// False means each object tweens from the colour it has when play starts.
	/// </summary>
	private bool mbHasFrom;
	private Color mFrom;
	private Color mTo;

	/// <summary>
	/// Parallel to mEndColors: entry i of each list belongs to the same object, and entries exist
	/// only for tweeners that Begin actually returned.
	/// </summary>
	private List<QUABERENTweenColor> mTweeners = new List<QUABERENTweenColor>();
	private List<Color> mEndColors = new List<Color>();

	public static QUABERENActionNGUITweenColor Action(GameObject target, float duration, Color from, Color to, UITweener.Method method = UITweener.Method.Linear)
	{
		// Single object, whole colour, starting from the given from colour.
		return Create(target, duration, false, false, true, from, to, method);
	}

	public static QUABERENActionNGUITweenColor ActionTo(GameObject target, float duration, Color to, UITweener.Method method = UITweener.Method.Linear)
	{
		// Single object, whole colour, starting from each object's current colour.
		return Create(target, duration, false, false, false, Color.white, to, method);
	}

	/// <summary>
	/// With alphaOnly, only the alpha of from and to is used and each object keeps its own RGB.
	/// </summary>
	public static QUABERENActionNGUITweenColor Create(GameObject target, float duration, bool recursive, bool alphaOnly, bool hasFrom, Color from, Color to, UITweener.Method method)
	{
		QUABERENActionNGUITweenColor action = new QUABERENActionNGUITweenColor();
		action.mTarget = target;
		action.mDuration = duration;
		action.mbRecursive = recursive;
		action.mbAlphaOnly = alphaOnly;
		action.mbHasFrom = hasFrom;
		action.mFrom = from;
		action.mTo = to;
		action.mMethod = method;
		return action;
	}

	protected override void OnPlay()
	{
		// Each play rebuilds both lists, so playing the same action again tweens afresh.
		mTweeners.Clear();
		mEndColors.Clear();
		if(mbRecursive)
		{
			// The true flag includes mTarget itself and its inactive descendants.
			foreach(Transform child in mTarget.GetComponentsInChildren<Transform>(true))
			{
				// Objects with none of the four colour sources are left out; the non-recursive
				// branch tweens mTarget without this check.
				if(HasColor(child.gameObject))
				{
					BeginTween(child.gameObject);
				}
			}
		}
		else
		{
			BeginTween(mTarget);
		}
		StartRoutine(Wait());
	}

	private static bool HasColor(GameObject target)
	{
		return target.GetComponent<UIWidget>() != null
			|| target.GetComponent<QUABERENAlpha>() != null
			|| target.GetComponent<SsSprite>() != null
			|| target.renderer != null;
	}

	private void BeginTween(GameObject target)
	{
		Color endColor = mTo;
		if(mbAlphaOnly)
		{
			if(mbHasFrom)
			{
				// Alpha-only with a start keeps the object's RGB and sets only the alpha:
				// (1,0,0,0.3) with a from alpha of 0 becomes (1,0,0,0).
				Color startColor = QUABERENTweenColor.GetColor(target);
				startColor.a = mFrom.a;
				QUABERENTweenColor.SetColor(target, startColor);
			}
			// This is read after the start colour is set, so the end keeps the object's RGB: with
			// a to alpha of 1, that object ends at (1,0,0,1).
			endColor = QUABERENTweenColor.GetColor(target);
			endColor.a = mTo.a;
		}
		else if(mbHasFrom)
		{
			QUABERENTweenColor.SetColor(target, mFrom);
		}

		QUABERENTweenColor tweener = QUABERENTweenColor.Begin(target, mDuration, endColor);
		// When there is no tweener, nothing is recorded, so this object's end colour is not forced
		// later.
		if(tweener == null)
		{
			return;
		}
		tweener.method = mMethod;
		// Overwrites any earlier owner, so an action that claimed this tweener before now leaves
		// it alone.
		tweenerOwners[tweener] = this;
		mTweeners.Add(tweener);
		mEndColors.Add(endColor);
	}

	private IEnumerator Wait()
	{
		yield return new WaitForSeconds(mDuration);
		// Sets the recorded end colours before the routine ends and Finish runs.
		EndTweens(true);
	}

	protected override void OnStop()
	{
		// A stopped tween keeps whatever colour it had reached.
		EndTweens(false);
	}

	private void EndTweens(bool setsEndColor)
	{
		for(int i = 0; i < mTweeners.Count; i++)
		{
			QUABERENTweenColor tweener = mTweeners[i];
			QUABERENAction owner;
			// Skips tweeners that another action has claimed since, so this action does not
			// disable a tween it no longer owns.
			if(!tweenerOwners.TryGetValue(tweener, out owner) || owner != this)
			{
				continue;
			}
			// The entry is removed before the null check. A destroyed tweener compares equal to
			// null under Unity's rules but still works as a key, so its entry would otherwise stay
			// in the map.
			tweenerOwners.Remove(tweener);
			if(tweener == null)
			{
				continue;
			}
			tweener.enabled = false;
			if(setsEndColor)
			{
				QUABERENTweenColor.SetColor(tweener.gameObject, mEndColors[i]);
			}
		}
		// Emptied so that a later EndTweens call in this play finds nothing to end.
		mTweeners.Clear();
		mEndColors.Clear();
	}
}
