using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs one iTween call (MoveTo, ScaleTo, ValueTo ...) on a GameObject and finishes when iTween
/// reports it complete. The arguments are iTween's: name/value pairs, or one Hashtable.
/// </summary>
public class QUABERENActioniTween : QUABERENAction
{
	private static int tweenCount;

	private GameObject mTarget;
	private string mMethodName;
	private Hashtable mArgs;
	private string mTweenName;

	public static QUABERENActioniTween Action(GameObject target, string methodName, params object[] args)
	{
		QUABERENActioniTween action = new QUABERENActioniTween();
		action.mTarget = target;
		action.mMethodName = methodName;
		if(args.Length == 1 && args[0] is Hashtable)
		{
			action.mArgs = (Hashtable)args[0];
		}
		else
		{
			action.mArgs = iTween.Hash(args);
		}
		return action;
	}

	protected override void OnPlay()
	{
		Hashtable args = new Hashtable(mArgs);
		if(args.ContainsKey("name"))
		{
			mTweenName = (string)args["name"];
		}
		else
		{
			tweenCount++;
			mTweenName = "QUABERENActioniTween" + tweenCount;
			args["name"] = mTweenName;
		}
		args["oncomplete"] = "DidCompleteAction";
		args["oncompletetarget"] = mRunner.gameObject;
		args["oncompleteparams"] = WhilePlaying(Finish);

		typeof(iTween).GetMethod(mMethodName, new Type[] { typeof(GameObject), typeof(Hashtable) }).Invoke(null, new object[] { mTarget, args });
	}

	protected override void OnStop()
	{
		if(mTarget != null)
		{
			iTween.StopByName(mTarget, mTweenName);
		}
	}
}
