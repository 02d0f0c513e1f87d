/*
 * Shows a login-bonus calendar dialog. SetLoginBonusCard fills the period label and one slot per
 * cell, recording cell IDs in order and mapping each ID to its slot. SetReceivedLoginBonusID names
 * the bonus granted, and the day, content and next-content getters look it up through that map. An
 * animated Show fades the dialog in, opens the received slot and shows its reward dialog; when
 * that dialog closes, it partly opens the following slot. Show and Hide share showingAnimation, so
 * each stops the other's running transition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LoginBonusUIController : GameUIController {
	
	public Action didCloseDelegate = null;
	public Action didCloseRewardDialogDelegate = null;
	
	[SerializeField] private GameObject overlay;
	[SerializeField] private GameObject content;
	[SerializeField] private GameObject[] slotPivots;
	[SerializeField] private GameObject slotPrefab;
	[SerializeField] private SysFontText periodLabel;
	[SerializeField] private GameUIButton closeButton;
	
	private List<string> loginBonusIDs = new List<string>();
	private Dictionary<string, LoginBonusSlot> slotDict = new Dictionary<string, LoginBonusSlot>();
	
	private string receivedLoginBonusID = null;
	
	private QUABERENAction showingAnimation = null;
	[SerializeField] private float animationDuration = 0.30f;

	void Start() {
	}

	void Update() {
	}
	
	public void SetLoginBonusCard(LoginBonusCard loginBonusCard) {
		// The table starts from Sunday because DayOfWeek counts Sunday as 0.
		List<string> weekTable = new List<string> {
		"(日)",
		"(月)",
		"(火)",
		"(水)",
		"(木)",
		"(金)",
		"(土)"
		};
		
		// Set period
		DateTime startDate = loginBonusCard.startDate;
		DateTime endDate = loginBonusCard.endDate;
		this.periodLabel.Text = string.Format("{0}{1}〜{2}{3}",
			startDate.ToString("M/d"),
			weekTable[(int) startDate.DayOfWeek],
			endDate.ToString("M/d"),
			weekTable[(int) endDate.DayOfWeek]
			);

		// Old IDs and map entries are cleared before the new cells are added.
		loginBonusIDs.Clear();
		slotDict.Clear();
		
		bool openPartlyNext = true;
		
		for (int i = 0; i < loginBonusCard.cells.Length; ++i) {
			// Cells beyond the number of slot pivots get no slot and no entry in either
			// collection.
			if (i >= slotPivots.Length) { break; }
			
			// Instantiate
			GameObject obj = Instantiate(slotPrefab) as GameObject;
			obj.transform.parent = slotPivots[i].transform;
			obj.transform.localScale = slotPrefab.transform.localScale;
			obj.transform.localPosition = UnityEngine.Vector3.zero;
			
			LoginBonusSlot loginBonusSlot = obj.GetComponent<LoginBonusSlot>();
			// A received cell is Opened. An unreceived cell is PartlyOpened when the previous cell was
			// received, and Unopened otherwise; the first cell is never PartlyOpened. For example,
			// received [T, T, F, F] gives Opened, Opened, PartlyOpened, Unopened.
			RewardChest.Status slotStatus = loginBonusCard.cells[i].is_get_bonus ? RewardChest.Status.Opened : (i > 0 && openPartlyNext ? RewardChest.Status.PartlyOpened : RewardChest.Status.Unopened);
			
			loginBonusSlot.SetLoginBonus(i, loginBonusCard.cells[i], slotStatus);
			openPartlyNext = loginBonusCard.cells[i].is_get_bonus;
			
			// Add to hash-map
			string lbID = loginBonusCard.cells[i].loginbonus_id;
			// The list keeps every ID in cell order, duplicates included, while the map holds the
			// first slot for each ID.
			loginBonusIDs.Add(lbID);
			
			if (!slotDict.ContainsKey(lbID)) {
				slotDict.Add(lbID, loginBonusSlot);
			}
		}
	}
	
	public void SetReceivedLoginBonusID(string receivedLoginBonusID) {
		this.receivedLoginBonusID = receivedLoginBonusID;
	}
	
	public int GetReceivedLoginBonusDay() {
		// Returns 0 when no bonus was received or its ID has no slot.
		if (!string.IsNullOrEmpty(receivedLoginBonusID) && slotDict.ContainsKey(receivedLoginBonusID)) {
			return slotDict[receivedLoginBonusID].GetDay();
		}
		
		return 0;
	}
	
	public PresentContentJSONContainer GetReceivedLoginBonusContent() {
		if (!string.IsNullOrEmpty(receivedLoginBonusID) && slotDict.ContainsKey(receivedLoginBonusID)) {
			return slotDict[receivedLoginBonusID].GetLoginBonusContent();
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the content of the slot after the first one carrying the received ID. For example,
	/// IDs [a, b, c] with b received gives c's content, while c or an unknown ID gives null.
	/// </summary>
	public PresentContentJSONContainer GetNextLoginBonusContent() {
		if (!string.IsNullOrEmpty(receivedLoginBonusID) && slotDict.ContainsKey(receivedLoginBonusID)) {
			int index = loginBonusIDs.FindIndex(delegate(string id) {
				return id == receivedLoginBonusID;
			});
	
			if (index >= 0 && index < (loginBonusIDs.Count - 1)) {
				
				string loginBonusID = loginBonusIDs[index + 1];
				if (!string.IsNullOrEmpty(loginBonusID) && slotDict.ContainsKey(loginBonusID)) {
					return slotDict[loginBonusID].GetLoginBonusContent();
				}
			}
		}
		
		return null;
	}
	
	public override void Show(bool animated = true, Action didFinishDelegate = null) {
		// Stop animation
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
		
		// Active
		gameObject.SetActive(true);

		if (animated) {
			GameUIButton.BlockAllButtons();
			// The close button stays disabled until the reward dialog finishes, so the dialog
			// can't be closed mid-sequence.
			closeButton.SetIsEnabled(false);
			
			// Initialize
			GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(content, 0.001f);
			content.transform.localScale = Vector3.one * 0.5f;
			
			// The overlay fades over the full duration. The content waits for delay, then fades in
			// and grows from half scale over duration minus delay, 0.2 seconds with the default
			// 0.30.
			float delay = 0.10f;
			float duration = animationDuration;
			
			// Show overlay and contents
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlpha.Action(overlay, duration, 0.0f, 1.0f),
				QUABERENActionSequential.Action(
					QUABERENActionDelay.Action(delay),
					QUABERENActionSet.Action(
						QUABERENActionNGUITweenColorAlphaRecursive.Action(content, duration - delay, 0.001f, 1.0f),
						QUABERENActioniTween.Action(content, "ScaleTo", "time", duration - delay, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
					)
				)
			);
			
			// After the fade, the received slot opens with a 0.5 second delay, and 0.3 seconds
			// later its reward dialog is shown. Buttons are unblocked and didFinishDelegate is
			// called only once that finishes.
			showingAnimation.Play(delegate {
				showingAnimation = null;
				ShowContent(receivedLoginBonusID, 0.5f, delegate {
					// Show reward
					QUABERENActionDelay.Action(0.30f).Play(delegate {
						ShowRewardForLoginBonusID(receivedLoginBonusID, delegate {
							this.closeButton.SetIsEnabled(true);
							GameUIButton.UnblockAllButtons();
							
							// Callback
							if (didFinishDelegate != null) { didFinishDelegate(); }
						});
					});
				});
			});
		} else {
			// The non-animated path opens no slot and shows no reward.
			GameUIUtility.SetAlphaRecursively(overlay, 1.00f);
			GameUIUtility.SetAlphaRecursively(content, 1.00f);
			content.transform.localScale = Vector3.one;
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
		// base.Show runs right away, before the animated sequence has finished.
		base.Show(animated);
	}
	
	public override void Hide(bool animated, Action didFinishDelegate = null) {
		// Stop animation
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
	
		if (animated) {
			GameUIButton.BlockAllButtons();
			// Overlay and content fade to 0.001 and shrink to half scale together, and the object
			// is deactivated when they end.
			float duration = animationDuration;
			
			// Hide overlay and contents
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(content, duration, 0.001f),
				QUABERENActioniTween.Action(content, "ScaleTo", "time", duration, "scale", Vector3.one * 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint)
			);
			showingAnimation.Play(delegate {
				showingAnimation = null;
				DidHide();
				GameUIButton.UnblockAllButtons();
				
				// Callback
				if (didFinishDelegate != null) { didFinishDelegate(); }
			});
		} else {
			DidHide();
			GameUIButton.UnblockAllButtons();
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
		
		base.Hide(animated);
	}
	
	private void DidHide() {
		gameObject.SetActive(false);
	}
	
	public void ShowContent(string loginBonusID, float delay = 0.0f, Action didFinishDelegate = null) {
		if (!string.IsNullOrEmpty(loginBonusID) && slotDict.ContainsKey(loginBonusID)) {
			// An unknown or empty ID opens nothing and calls didFinishDelegate at once, so the
			// Show sequence still continues.
			slotDict[loginBonusID].Open(true, delay, didFinishDelegate);
		} else if (didFinishDelegate != null) {
			didFinishDelegate();
		}
	}
	
	public void ShowContentPartly(string loginBonusID, float delay = 0.0f, Action didFinishDelegate = null) {
		if (!string.IsNullOrEmpty(loginBonusID) && slotDict.ContainsKey(loginBonusID)) {
			slotDict[loginBonusID].OpenPartly(true, delay, didFinishDelegate);
		}
	}
	
	private void ShowRewardForLoginBonusID(string loginBonusID, Action didFinishDelegate = null) {
		if (!string.IsNullOrEmpty(loginBonusID) && slotDict.ContainsKey(loginBonusID)) {
			PresentContentJSONContainer loginBonusContent = slotDict[loginBonusID].GetLoginBonusContent();
			if (loginBonusContent != null) {
				// Show the reward dialog of login bonus
				RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
				// The first callback refreshes the lobby and social bar counts, then finishes the
				// Show sequence. The second calls didCloseRewardDialogDelegate and partly opens
				// the next slot.
				RewardDialogController.ShowWithContent(loginBonusContent, false, null, null, true, 0.0f, delegate {
					// Reload buzz in lobby
					LobbyUIController.GetInstance().UpdateFriendGachaCount();
					
					// Update social bar
					SocialBarUIController.GetInstance().UpdateLabels(false);
					
					if (didFinishDelegate != null) {
						didFinishDelegate();
					}
				}, delegate {
					if (didCloseRewardDialogDelegate != null) {
						didCloseRewardDialogDelegate();
					}
					
					ShowNextContentPartly(loginBonusID);
				});
				return;
			}
		}
		
		// No content or no slot skips the dialog but still finishes, so Show can unblock its
		// buttons.
		if (didFinishDelegate != null) {
			didFinishDelegate();
		}
	}
	
	private void ShowNextContentPartly(string loginBonusID) {
		if (!string.IsNullOrEmpty(loginBonusID) && slotDict.ContainsKey(loginBonusID)) {
			int index = loginBonusIDs.FindIndex(delegate(string id) {
				return id == loginBonusID;
			});
			// The last slot has no next slot to open. The event is tracked either way, with the
			// list index of the ID.
			if (index >= 0 && index < (loginBonusIDs.Count - 1)) {
				// Show partly the next login-bonus
				ShowContentPartly(loginBonusIDs[(index + 1)]);
			}
			FiveRocksUnity.FiveRocks.TrackEvent("ソーシャル",
				"ログインボーナス",
				index.ToString(),
				loginBonusID);
		}
	}
	
	private void DidPressCloseButton() {
		// Sound
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}		

		// Closing passes didCloseDelegate to Hide, so it runs only after the fade-out ends.
		Hide(true, didCloseDelegate);
	}
}
