/*
 * Drives the in-game pause window. Opening it blocks gameplay input, places the mission list and
 * window according to the list's height, and loads the volume sliders and ON/OFF labels from the
 * current profile. The control handlers write straight into that profile and set isModified.
 * Closing then saves the profile and submits the volume and notification settings through
 * UserSettingManager before the real hide runs. One mbPressedButton flag guards the retire, bingo
 * and close buttons against repeated taps. Retiring hides the menu but leaves input blocked for a
 * confirmation alert.
 */
using System;
using UnityEngine;

public class PauseMenuUIController : MonoBehaviour
{
	[SerializeField]
	private float animationDuration = 0.3f;

	[SerializeField]
	private GameObject overlay;

	[SerializeField]
	private GameObject window;

	[SerializeField]
	private GameObject windowBackground;
	
	[SerializeField]
	private PauseMenuMissionListViewController missionListView;

	[SerializeField]
	private float missionListViewMargin;

	[SerializeField]
	private UISlider bgmVolumeSlider;

	[SerializeField]
	private UISlider seVolumeSlider;

	[SerializeField]
	private UISysFontLabel skillCutinButtonLabel;

	[SerializeField]
	private UISysFontLabel storyReplayButtonLabel;

	private QUABERENAction showingAnimation;

	private bool isHidden = true; // NOTE: Flag for avoid the situation when slider value change method is called on awake method.

	/// <summary>
	/// Set by every settings handler; while true, Hide saves and submits settings before actually
	/// hiding, and ApplyChanges clears it.
	/// </summary>
	private bool isModified;

	// Retire.
	[SerializeField]
	private GameObject retireButtonGroup;

	/// <summary>
	/// Set while the retire confirmation is up so DidHide leaves gameplay input disabled for the
	/// alert.
	/// </summary>
	private bool isShowRetireAlert;

	// Bingo Info.
	[SerializeField]
	private GameObject prefabBingoResult;
	private GameObject objBingoResult;
	private BingoCardViewController csBingoResult;
	[SerializeField]
	private GameObject bingoInfoButtonGroup;
	/// <summary>
	/// Shared guard for the retire, bingo and close buttons. Only Show, CloseBingoInfo or a missing
	/// bingo view clear it, so after one press the others are ignored.
	/// </summary>
	private bool mbPressedButton;

	private void Start()
	{
		isModified = false;
		// isModified is false here, so this takes the plain hide path: the menu starts inactive
		// and DidHide re-enables gameplay input if the controller exists.
		Hide(false);
	}

	public void Show(bool animated)
	{
		// Reopening clears the tap guard left set by the press that closed the menu last time.
		mbPressedButton = false;

		if (GameplayUIController.GetInstance() != null) {
			GameplayUIController.GetInstance ().EnableInput (false);
		}

		if (showingAnimation != null) {
			showingAnimation.Stop ();
		}

		isHidden = false;

		gameObject.SetActive(true);

		isShowRetireAlert = false;

		missionListView.SetUp();

		float listHeight = missionListView.GetHeight();
		float cellHeight = missionListView.GetCellHeight();

		float windowBackgroundScaleYOffset = windowBackground.transform.localScale.y;

		// The window background's Y scale is used as its height, and the margin is added only when
		// the list has rows. For example, list 200, margin 20 and background 300 give 520. With a
		// cell height of 50, the top row sits at round(260 - 25) = 235 and the window at
		// round(-260 + 150) = -110.
		float combinedHeight = listHeight + (listHeight > 0 ? missionListViewMargin : 0);
		combinedHeight += windowBackgroundScaleYOffset;
		float missionListViewPositionY = Mathf.RoundToInt((combinedHeight / 2 - cellHeight / 2)); // NOTE: Position of the top item.
		missionListView.transform.localPosition = new Vector3(missionListView.transform.localPosition.x, missionListViewPositionY, missionListView.transform.localPosition.z);
		float windowPositionY = Mathf.RoundToInt(-combinedHeight / 2 + windowBackgroundScaleYOffset / 2);
		window.transform.localPosition = new Vector3(window.transform.localPosition.x, windowPositionY, window.transform.localPosition.z);

		Profile profile = ProfileManager.GetInstance().currentProfile;
		SetBGMVolume(profile.userSettings.volumeBGM);
		SetSEVolume(profile.userSettings.volumeSE);

		SetSkillCutinToggle(profile.preferences.skillCutin);

		SetStoryReplayToggle(profile.preferences.storyReplay);

		// Resets the flag after the loaded values have been pushed into the controls above, so
		// anything they raised does not count as a user edit.
		isModified = false;

		// Add bingo info button.
		InitBingoInfo();

		// Retire.
		GameObject menuButtonGroup = GameObject.Find("MenuButton");
		// The retire buttons copy the visibility of the "MenuButton" object. If none is found,
		// they keep their current state.
		if (menuButtonGroup != null)
		{
			retireButtonGroup.SetActive(menuButtonGroup.activeSelf);
		}

		// The elements start almost transparent. The sequence fades the overlay in over
		// animationDuration, then fades the window and mission list in together.
		if (animated)
		{
			GameUIUtility.SetAlpha(overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(window, 0.001f);
			GameUIUtility.SetAlphaRecursively(missionListView.gameObject, 0.001f);
			const float delay0 = 0;
			float duration = animationDuration;
			showingAnimation = QUABERENActionSequential.Action
			(
				QUABERENActionDelay.Action(0),
				QUABERENActionSet.Action
				(
					QUABERENActionDelay.Action(delay0),
					QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, duration, 1)
				),
				QUABERENActionSet.Action
				(
					QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(window, duration, 1),
					QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(missionListView.gameObject, duration, 1)
				)
			)
			.Play(() =>
			{
			});
		}
		else
		{
			GameUIUtility.SetAlpha(overlay, 1);
			GameUIUtility.SetAlphaRecursively(window, 1);
			GameUIUtility.SetAlphaRecursively(missionListView.gameObject, 1);
			window.transform.localScale = Vector3.one;
		}
	}

	public void Hide(bool animated)
	{
		if (isModified)
		{
			// Saving first also clears isModified, so the Hide call in the request callback takes
			// the plain hide branch instead of looping.
			ApplyChanges();

			// 取得済み設定値でユーザー設定更新.
			Profile profile = ProfileManager.GetInstance().currentProfile;
			UserSettingJSON param = new UserSettingJSON();
			param.volume_bgm = profile.userSettings.volumeBGM;
			param.volume_soundeffect = profile.userSettings.volumeSE;
			param.notification_raid_help = profile.userSettings.notificationRaidHelp;
			param.notification_stamina = profile.userSettings.notificationStamina;
			param.notification_bp = profile.userSettings.notificationBp;
			// The menu stays visible until the settings request calls back; only then does the
			// real hide run with the same animation choice.
			UserSettingManager.GetInstance().RequestEditLoginUserSettings(param, () => { Hide(animated); });
		}
		else 
		{
			if (showingAnimation != null)
			{
				showingAnimation.Stop();
			}

			isHidden = true;

			if (animated)
			{
				float duration = animationDuration;
				// Fades the overlay, window and list out together; the object is deactivated only
				// when the fade completes.
				showingAnimation = QUABERENActionSet.Action
					(
						QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f),
						QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(window, duration, 0.001f),
						QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(missionListView.gameObject, duration, 0.001f)
					)
					.Play(() =>
					{
						DidHide();
					});
			}
			else
			{
				GameUIUtility.SetAlpha(overlay, 0.001f);
				GameUIUtility.SetAlphaRecursively(window, 0.001f);
				GameUIUtility.SetAlphaRecursively(missionListView.gameObject, 0.001f);
				DidHide();
			}
		}
	}

	private void DidHide()
	{
		gameObject.SetActive(false);

		// Input stays off while the retire alert is pending; the alert's own buttons decide what
		// happens next.
		if (!isShowRetireAlert && GameplayUIController.GetInstance() != null) 
		{
			GameplayUIController.GetInstance ().EnableInput (true);		
		}
	}

	// Retire.
	private void DidPressRetireButton()
	{
		// Double Tap.
		if(mbPressedButton)
		{
			// Any earlier press of retire, bingo or close makes this a no-op until the guard is
			// cleared.
			return;
		}
		mbPressedButton = true;

		// Play SE.
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE ("MenuConfirm");
		}

		// Must be set before Hide so DidHide, whether it runs immediately or after the fade, skips
		// re-enabling input.
		isShowRetireAlert = true;
		Hide(true);

		// Retire.
		QUABERENAlertView.Show("リタイアの確認", "本当にリタイアをしてもよろしいですか?\nリタイアをすると、獲得したカードやゴールドが失われます。", "メニューに戻る", () => { 

			// Back to Pause Menu Window.
			if (GameplayUIController.GetInstance() != null)
			{
				GameplayUIController.GetInstance().EnableInput(true);
			}

			// Play SE.
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE ("MenuCancel");
			}

			// Cancelling re-enables input and asks Labyrinth to show the menu again, which goes
			// back through Show and resets the tap guard.
			Labyrinth.GetInstance ().ShowMenuWindow();

		}, "リタイアする", () => 
		{
			// Play SE.
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE ("MenuConfirm");
			}

			Labyrinth.GetInstance().mDyingEffect.SetActive(false);

			// Raid and normal runs use different exit requests, but both are marked as retired and
			// return to the lobby once the result arrives.
			if (Labyrinth.GetInstance().IsRaid())
			{
				Labyrinth.GetInstance().ExitRaidRequest((LabyrinthResult result) =>
				{
					InGameUIController.GetInstance().ReturnToLobby();
				}, false, ExitLabyrinthReason.Retired);
			}
			else
			{
				Labyrinth.GetInstance().ExitLabyrinthRequest((LabyrinthResult result) =>
				{
					InGameUIController.GetInstance().ReturnToLobby();
				}, false, ExitLabyrinthReason.Retired);
			}

		}, true);
	}

	// Bingo info.
	private void InitBingoInfo()
	{
		// The button stays hidden unless bingo data is confirmed for this opening.
		bingoInfoButtonGroup.SetActive(false);

		// Instantiate pause menu bingo result.
		if(objBingoResult == null && prefabBingoResult != null)
		{
			// Created once and kept as a child of this menu. Later openings reuse it, copying the
			// prefab's local scale and position.
			objBingoResult = Instantiate(prefabBingoResult) as GameObject;
			objBingoResult.transform.parent = this.transform;
			objBingoResult.transform.localScale = prefabBingoResult.transform.localScale;
			objBingoResult.transform.localPosition = prefabBingoResult.transform.localPosition;
			if(csBingoResult == null)
			{
				csBingoResult = objBingoResult.GetComponent<BingoCardViewController>();
			}
		}

		// Get bingo data.
		if(csBingoResult != null)
		{
			// The button is shown only from the success callback and hidden again on failure.
			csBingoResult.GetBingoDataForPause(
				() => {
					bingoInfoButtonGroup.SetActive(true);
				},
				() => {
					bingoInfoButtonGroup.SetActive(false);
				});
		}
		else
		{
			bingoInfoButtonGroup.SetActive(false);
		}
	}

	private void DidPressBingoInfo()
	{
		// Double Tap.
		if(mbPressedButton)
		{
			return;
		}
		mbPressedButton = true;

		// Play SE.
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE ("MenuConfirm");
		}

		// Show bingo info.
		if(csBingoResult != null)
		{
			// CloseBingoInfo is the callback that clears the tap guard once the bingo view closes.
			csBingoResult.InitStartFromPause(CloseBingoInfo);
		}
		else
		{
			// With no bingo view nothing opens, so the guard is released at once.
			mbPressedButton = false;
		}
	}

	private void CloseBingoInfo()
	{
		mbPressedButton = false;
	}

	private void DidPressCloseButton()
	{
		// Double Tap.
		if(mbPressedButton)
		{
			return;
		}
		mbPressedButton = true;

		// Play SE.
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE ("MenuCancel");
		}

		Hide(true);
	}

	private void ApplyChanges()
	{
		ProfileManager.GetInstance().Save();
		isModified = false;
	}

	private void SetBGMVolume(int bgmVolume)
	{
		bgmVolume = Mathf.Clamp(bgmVolume, 0, ProfileManager.maxVolume);
		// Maps a stored volume to the slider's 0 to 1 range after clamping. With a maxVolume of
		// 10, a stored 7 gives 0.7, and 12 is clamped to 10 and gives 1.
		bgmVolumeSlider.sliderValue = (float)bgmVolume / ProfileManager.maxVolume;
	}

	private void SetSEVolume(int seVolume)
	{
		seVolume = Mathf.Clamp(seVolume, 0, ProfileManager.maxVolume);
		seVolumeSlider.sliderValue = (float)seVolume / ProfileManager.maxVolume;
	}

	private void UpdateBGMVolume(int bgmVolume)
	{
		bgmVolume = Mathf.Clamp(bgmVolume, 0, ProfileManager.maxVolume);

		Profile profile = ProfileManager.GetInstance().currentProfile;
		profile.userSettings.volumeBGM = bgmVolume;
		// Applies the new value at once so the player hears it while dragging; it is persisted
		// only when the menu hides.
		profile.ApplyBGMVolume();

		// Writes the clamped, rounded value back to the slider, snapping it to whole volume steps.
		SetBGMVolume(bgmVolume);
	}

	private void UpdateSEVolume(int seVolume)
	{
		seVolume = Mathf.Clamp(seVolume, 0, ProfileManager.maxVolume);

		Profile profile = ProfileManager.GetInstance().currentProfile;
		profile.userSettings.volumeSE = seVolume;
		profile.ApplySEVolume();

		SetSEVolume(seVolume);
	}
	
	private void DidBGMVolumeSliderChange()
	{
		// Ignores slider callbacks while the menu is hidden, such as those raised before the menu
		// is first shown.
		if (isHidden)
		{
			return;
		}

		isModified = true;

		// Rounds to the nearest whole step; with a maxVolume of 10, a slider value of 0.46 becomes
		// volume 5.
		int bgmVolume = (int)GameUIUtility.Round(bgmVolumeSlider.sliderValue * ProfileManager.maxVolume);
		UpdateBGMVolume(bgmVolume);
	}

	private void DidSEVolumeSliderChange()
	{
		if (isHidden)
		{
			return;
		}

		int seVolume = (int)GameUIUtility.Round(seVolumeSlider.sliderValue * ProfileManager.maxVolume);
		// Compared before UpdateSEVolume stores the value, so the preview sound plays only when
		// the step actually changes and not on every drag event.
		if (seVolume != ProfileManager.GetInstance().currentProfile.userSettings.volumeSE && AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		isModified = true;
		UpdateSEVolume(seVolume);
	}

	private void SetSkillCutinToggle(bool toggle)
	{
		skillCutinButtonLabel.Text = toggle ? "ON" : "OFF";
	}

	private void ToggleSkillCutin()
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		// The preference is flipped on the profile directly; it is saved when the menu hides
		// because the caller sets isModified.
		profile.preferences.skillCutin = !profile.preferences.skillCutin;
		SetSkillCutinToggle(profile.preferences.skillCutin);
	}

	private void DidPressSkillCutinButton()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		isModified = true;
		ToggleSkillCutin();
	}

	private void SetStoryReplayToggle(bool toggle)
	{
		storyReplayButtonLabel.Text = toggle ? "ON" : "OFF";
	}

	private void ToggleStoryReplay()
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		profile.preferences.storyReplay = !profile.preferences.storyReplay;
		SetStoryReplayToggle(profile.preferences.storyReplay);
	}

	private void DidPressStoryReplayButton()
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		isModified = true;
		// Like the skill cut-in button, this toggles the profile value, refreshes the label and
		// marks the menu as modified.
		ToggleStoryReplay();
	}
}
