/*
 * Shows a countdown to the deadline that timeLimitDelegate returns, and refreshes it each time the
 * wall-clock second changes. UpdateRemainingTimeLabel picks a format and a unit from the largest
 * non-zero part of the remaining span. Once the deadline has passed, it sends callbackMessage to
 * callbackTarget instead. SetIsEnabled either pauses the polling and shows fixed text, or resumes
 * it with an immediate refresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RemainingTimeIndicator : MonoBehaviour
{
	public Func<DateTime> timeLimitDelegate;

	[SerializeField]
	private string daysFormat = "{d} 日";
	[SerializeField]
	private string hoursFormat = "{h} 時間";
	[SerializeField]
	private string minutesFormat = "{m} 分";
	[SerializeField]
	private string defaultFormat = "{m} 分";
	[SerializeField]
	private UISysFontLabel remainingTimeLabel;
	[SerializeField]
	private UISysFontLabel remainingTimeUnitLabel;
	[SerializeField]
	private string daysUnit = "日";
	[SerializeField]
	private string hoursUnit = "時間";
	[SerializeField]
	private string minutesUnit = "分";
	[SerializeField]
	private string defaultUnit = "分";
	[SerializeField]
	private GameObject callbackTarget;
	[SerializeField]
	private string callbackMessage;

	/// <summary>
	/// Second-of-minute at the last refresh; Update compares against it so the label is rebuilt
	/// about once per second rather than every frame.
	/// </summary>
	private int prevUpdateRemainingTimeLabelSecond;

	private bool isEnabled = true;

	void Start()
	{
	}

	void Update()
	{
		if (isEnabled)
		{
			DateTime now = DateTime.Now;
			
			if (now.Second != prevUpdateRemainingTimeLabelSecond)
			{
				UpdateRemainingTimeLabel();
				prevUpdateRemainingTimeLabelSecond = now.Second;
			}
		}
	}

	public void UpdateRemainingTimeLabel()
	{
		// With no delegate the limit is DateTime.MinValue, so the difference is negative and the
		// expired branch runs.
		DateTime limit = (timeLimitDelegate != null ? timeLimitDelegate() : DateTime.MinValue);
		TimeSpan diff = limit.Subtract(DateTime.Now);

		// While expired and enabled, this branch runs again on every second change, so the
		// callback message is sent once each second.
		if (diff.TotalSeconds <= 0)
		{
			// 残り時間がない場合はコールバックを実行
			Callback();
		}
		else
		{
			// Keys offered to the format strings; the two-letter keys are zero-padded, e.g. 5
			// minutes gives "m" 5 and "mm" "05".
			var args = new Dictionary<string, object>();
			args.Add("d", diff.Days);
			args.Add("h", diff.Hours);
			args.Add("hh", string.Format("{0:00}", diff.Hours));
			args.Add("m", diff.Minutes);
			args.Add("mm", string.Format("{0:00}", diff.Minutes));
			args.Add("s", diff.Seconds);
			args.Add("ss", string.Format("{0:00}", diff.Seconds));
			
			// Example: 1 day 3 hours left uses daysFormat, 2 hours 10 minutes uses hoursFormat, 45
			// minutes uses minutesFormat, and 30 seconds falls to defaultFormat.
			if (diff.Days >= 1)
			{
				remainingTimeLabel.Text = TextFormatter.Format(daysFormat, args);
				if (remainingTimeUnitLabel != null)
				{
					remainingTimeUnitLabel.Text = daysUnit;
				}
			}
			else if (diff.Hours >= 1)
			{
				remainingTimeLabel.Text = TextFormatter.Format(hoursFormat, args);
				if (remainingTimeUnitLabel != null)
				{
					remainingTimeUnitLabel.Text = hoursUnit;
				}
			}
			else if (diff.Minutes >= 1)
			{
				remainingTimeLabel.Text = TextFormatter.Format(minutesFormat, args);
				if (remainingTimeUnitLabel != null)
				{
					remainingTimeUnitLabel.Text = minutesUnit;
				}
			}
			else
			{
				remainingTimeLabel.Text = TextFormatter.Format(defaultFormat, args);
				if (remainingTimeUnitLabel != null)
				{
					remainingTimeUnitLabel.Text = defaultUnit;
				}
			}
		}
	}

	private void Callback()
	{
		if (callbackTarget != null && !string.IsNullOrEmpty(callbackMessage))
		{
			callbackTarget.SendMessage(callbackMessage, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void SetIsEnabled(bool isEnabled, string disabledText = "", string disabledUnitText = "")
	{
		this.isEnabled = isEnabled;
		if (isEnabled)
		{
			UpdateRemainingTimeLabel();
		}
		else
		{
			remainingTimeLabel.Text = disabledText;
			if (remainingTimeUnitLabel != null)
			{
				remainingTimeUnitLabel.Text = disabledUnitText;
			}
		}
	}
}
