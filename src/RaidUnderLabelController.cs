/*
 * Drives the raid title strip and its end-time countdown. Awake records the open position and a
 * closed position 40 units higher, then closes at once. Open and close either jump to the target
 * or, for close, tween there with an overshoot. Initialize stores the end time and starts a
 * coroutine by name that rewrites the remaining-time label every half second.
 */
using System;
using System.Collections;
using UnityEngine;

public class RaidUnderLabelController : MonoBehaviour
{
	public UISysFontLabel raidTitle;

	public UISysFontLabel remainTime;

	private DateTime raidEndTime;

	private Vector3 openLocalPosition;

	private Vector3 closeLocalPosition;

	public float animationDuraiton = 0.3f;

	private void Awake()
	{
		this.openLocalPosition = base.transform.localPosition;
		// The closed position is 40 units up in the parent's space.
		this.closeLocalPosition = base.transform.localPosition + Vector3.up * 40f;
		this.CloseRaidTitle(false);
	}

	public void Initialize(DateTime raidEndTime)
	{
		this.raidEndTime = raidEndTime;
		// Starting the coroutine by name means it can also be stopped by that name.
		base.StartCoroutine("StartCountDownSequence");
	}

	public void SetRaidTitle(string raidTitle)
	{
		this.raidTitle.Text = raidTitle;
	}

	public void OpenRaidTitle(bool animation)
	{
		// Existing tweens are removed immediately so that a running close cannot snap the strip
		// back after an open.
		while (base.GetComponent<iTween>())
		{
			UnityEngine.Object.DestroyImmediate(base.GetComponent<iTween>());
		}
		if (animation)
		{
		}
		else
		{
			this.DidOpenRaidTitle();
		}
	}

	private void DidOpenRaidTitle()
	{
		base.transform.localPosition = this.openLocalPosition;
	}

	public void CloseRaidTitle(bool animation)
	{
		while (base.GetComponent<iTween>())
		{
			UnityEngine.Object.DestroyImmediate(base.GetComponent<iTween>());
		}
		if (animation)
		{
			// easeOutBack overshoots a little before settling, and the completion callback snaps
			// to the exact closed position.
			iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
			{
				"islocal",
				true,
				"position",
				this.closeLocalPosition,
				"time",
				this.animationDuraiton,
				"easetype",
				iTween.EaseType.easeOutBack,
				"oncomplete",
				"DidCloseRaidTitle"
			}));
		}
		else
		{
			this.DidCloseRaidTitle();
		}
	}

	private void DidCloseRaidTitle()
	{
		base.transform.localPosition = this.closeLocalPosition;
	}

	private IEnumerator StartCountDownSequence()
	{
		for (;;)
		{
			TimeSpan remindTime = this.raidEndTime.Subtract(DateTime.Now);
			// Cuts the span to whole seconds, truncating toward zero: 59.7 s left becomes 59 s,
			// which shows as 0 minutes.
			remindTime = new TimeSpan(0, 0, (int)remindTime.TotalSeconds);
			// Example: 2 d 3 h shows days, 5 h 10 m shows hours, 45 m shows minutes. After the end
			// time, Days and Hours are negative, so minutes is shown and clamped to 0.
			if (remindTime.Days >= 1)
			{
				this.remainTime.Text = string.Format("終了まであと {0} 日", remindTime.Days);
			}
			else if (remindTime.Hours >= 1)
			{
				this.remainTime.Text = string.Format("終了まであと {0} 時間", remindTime.Hours);
			}
			else
			{
				this.remainTime.Text = string.Format("終了まであと {0} 分", Mathf.Max((float)remindTime.Minutes, 0f));
			}
			yield return new WaitForSeconds(0.5f);
		}
	}
}
