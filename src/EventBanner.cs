/*
 * Shows one event banner: SetImage fades a downloaded picture in, SetCloseTime fills a countdown
 * label from a close-time string, and a press goes to didPressDelegate when one is set.
 */
using UnityEngine;
using System;

public class EventBanner : MonoBehaviour
{
	public System.Action didPressDelegate;

	[SerializeField]
	private UITextureWithURL texture;
	[SerializeField]
	private GameObject remainingTimeIndicator;
	[SerializeField]
	private UISysFontLabel remainingTimeLabel;
	
	private ABGAction showingAnimation;

	private void Start()
	{
	}
	
	private void Update()
	{
	}

	public void SetImage(string url){
		// Stopping the running fade keeps an earlier load's animation from acting on the new
		// image.
		if (showingAnimation != null){
			showingAnimation.Stop();
		}

		// The texture stays nearly transparent until the download callback starts a 0.3-second
		// fade to full alpha.
		GameUIUtility.SetAlpha(texture.gameObject, 0.001f);
		texture.BeginLoadingImage(url, delegate {
			float duration = 0.3f;
			showingAnimation = ABGActionNGUITweenColorAlphaRecursive.ActionTo(texture.gameObject, duration, 1.0f)
				.Play(this.gameObject, delegate {
			});
		});
	}

	public void SetCloseTime(string closeTimeString){
		if (remainingTimeIndicator == null ||
			remainingTimeLabel == null){
			return;
		}

		if (!string.IsNullOrEmpty(closeTimeString)){
			remainingTimeIndicator.SetActive(true);
			TimeSpan remainingTime = ApplicationManager.GetInstance().
				GetLocalDateTime(closeTimeString).Subtract(System.DateTime.Now);
			// Days use TotalDays rounded by the 0 format, so 1.6 days shows 2; 3 h 45 min shows 3
			// and 45; under an hour a close time already past is clamped to 0 minutes.
			if (remainingTime.TotalDays >= 1){
				remainingTimeLabel.Text = string.Format("あと {0:0}日", remainingTime.TotalDays);
			} else if (remainingTime.TotalHours >= 1){
				remainingTimeLabel.Text = string.Format("あと {0:0}時間{1:0}分", remainingTime.Hours, remainingTime.Minutes);
			} else {
				remainingTimeLabel.Text = string.Format("あと {0:0}分", Mathf.Max((float)remainingTime.TotalMinutes, 0));
			}
		} else {
			remainingTimeIndicator.SetActive(false);
		}
	}

	///////////////////////////////////////////////////////////
	// Handlers

	private void DidPressButton(){
		if (didPressDelegate != null){
			didPressDelegate();
		}
	}
}
