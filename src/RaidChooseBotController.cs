/*
 * Raid window for choosing a bot. Initialize fills the boss name, finder, level, HP text and bar,
 * and icon. It then asks BotManager to refresh the bot list and, on success, hands the raid to the
 * bot list controller. Errors while filling fields are logged, and the countdown coroutine starts
 * anyway.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class RaidChooseBotController : MonoBehaviour {
	private Raid raid;

	public UISysFontLabel bossName;
	public UISysFontLabel detectorName;
	public string detectorNameField;
	public UILabel remainTime;
	public UILabel bossLevel;
	public UILabel bossHP;
	public UISysFontLabel joinFriendCount;
	public UISprite monsterIcon;
	public UICustomSlicedSprite hpBar;
	/// <summary>
	/// HP bar width at full health, read in Awake so later scales can be a fraction of it.
	/// </summary>
	private float defaultHPBarScale;

	public RaidBotListController botListController;

	public UIWidget[] fadeWidgets;

	private void Awake() {
		defaultHPBarScale = hpBar.transform.localScale.x;
	}

	public void FadeInUIContents(float duration) {
		for (int i = 0; i < fadeWidgets.Length; i++) {
			// Starts one tween per widget, and each tween calls UpdateFadeWidgetsAlpha, which sets
			// every widget.
			iTween.ValueTo(gameObject,
			               iTween.Hash("from", 0.0f,
			            	"to", 1.0f,
			               "time", duration,
			               "onupdate", "UpdateFadeWidgetsAlpha"));
		}
	}

	public IEnumerator FadeOutUIContents(float duration, Action action) {
		int widgetIndex = 0;
		while (widgetIndex < fadeWidgets.Length) {
			iTween.ValueTo(gameObject,
			               iTween.Hash("from", 1.0f,
			            	"to", 0.0f,
			               "time", duration,
			               "onupdate", "UpdateFadeWidgetsAlpha"));
			widgetIndex++;
		}
		// Waits a fixed 0.1 s, whatever the duration, before running action.
		yield return new WaitForSeconds(0.1f);
		if(action != null)
			action();
	}

	private void UpdateFadeWidgetsAlpha(float val) {
		foreach (UIWidget widget in fadeWidgets) {
			widget.alpha = val;
			widget.transform.localPosition += Vector3.zero;
		}
	}

	public void OpenWindow() {
		iTween.ValueTo(gameObject,
		               iTween.Hash("time", 1.0f,
		            	"from", 0,
		            	"to", 1.0f,
		            	"onupdate", "WindowAnimation"));
	}

	public void CloseWindow() {

	}

	private void WindowAnimation(float val) {
	}


	public void Initialize(Raid raid) {
		gameObject.SetActive(true);
		this.raid = raid;
		OpenWindow();
		try {
			bossName.Text = raid.name;
			detectorName.Text = String.Format(detectorNameField, raid.finder.user.user.nickname);
			TimeSpan span = DateTime.Now.Subtract(raid.close_time);
			// Rebuilding from Hours, Minutes and Seconds drops days and fractions, so ToString
			// prints hh:mm:ss.
			TimeSpan s = new TimeSpan(span.Hours, span.Minutes, span.Seconds);
			remainTime.text = s.ToString();
			bossLevel.text = raid.boss.level.ToString();
			bossHP.text = raid.boss.life.ToString() + " / " + raid.boss.max_life.ToString();
			// HP of 300 out of 1200 gives 0.25, so the bar is a quarter of its full width.
			float hpRatio = ((float) raid.boss.life / (float) raid.boss.max_life);
			hpBar.transform.localScale = new Vector3( defaultHPBarScale * hpRatio, hpBar.transform.localScale.y, hpBar.transform.localScale.z);
			monsterIcon.atlas = MonsterManager.GetThumbnailAtlasForMonsterID(raid.boss.master_id);
			// The sprite name is the master ID plus "t": ID 105 gives "105t".
			monsterIcon.spriteName = raid.boss.master_id + "t";
			// The bot list fills only after the request succeeds; on cancel an error is logged.
			BotManager.GetInstance().UpdateBotListRequest(() => {
				botListController.Initialize(raid);	
			}, () => {
				Debug.LogError("UpdateBotListRequest Canceled");
			});
		} catch (Exception e) {
			Debug.LogException(e);
		}
		StartCoroutine(StartCountDown());
	}

	private IEnumerator StartCountDown() {
		while (true) {
			// Counts down toward close_time. The loop has no exit, so Unity stops it only when the
			// object is disabled or destroyed.
			TimeSpan span = raid.close_time.Subtract(DateTime.Now);
			TimeSpan s = new TimeSpan(span.Hours, span.Minutes, span.Seconds);
			remainTime.text = s.ToString();
			yield return new WaitForSeconds(0.5f);
		}
	}

	#region on press

	private void OnPressBackButton() {
	}

	private void OnPressCancelButton() {
	}
	#endregion
}
