/*
 * Detail panel for one raid and a chosen bot. Initialize fills the boss fields, shows the
 * participant count, passes histories to the participant list and starts a half-second countdown
 * to close. Fades run as iTween value tweens over fadeWidgets and skip null entries.
 * SuggestToRestoreBP offers, in this order: recovery items from the inventory, one
 * premium-currency recovery, or a jump to the shop. After a recovery it refreshes the social bar
 * and every BPCountController, then offers to join.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaidDetailCellController : MonoBehaviour {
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
	/// Full-health bar width, captured in Awake.
	/// </summary>
	private float defaultHPBarScale;

	public UIGrid grid;
	public GameObject friendListCell;

	public Bot bot;

	public RaidParticipantListController participantList;

	public UIWidget[] fadeWidgets;

	private void Awake() {
		defaultHPBarScale = hpBar.transform.localScale.x;
	}

	public void FadeInUIContents(float duration) {
		foreach (UIWidget widget in fadeWidgets) {
			// Null slots are skipped here and in the alpha update, so the array may hold empty
			// entries.
			if (widget == null) { continue; }
			iTween.ValueTo(gameObject,
			               iTween.Hash("from", 0.0f,
			            	"to", 1.0f,
			               "time", duration,
			               "onupdate", "UpdateFadeWidgetsAlpha"));
		}
	}

	public IEnumerator FadeOutUIContents(float duration, Action action) {
		foreach (UIWidget widget in fadeWidgets) {
			if (widget == null) { continue; }
			iTween.ValueTo(gameObject,
			               iTween.Hash("from", 1.0f,
			            	"to", 0.0f,
			               "time", duration,
			               "onupdate", "UpdateFadeWidgetsAlpha"));
		}
		// A fixed 0.1 s wait, independent of duration, before action runs.
		yield return new WaitForSeconds(0.1f);
		if(action != null)
			action();
	}

	private void UpdateFadeWidgetsAlpha(float val) {
		foreach (UIWidget widget in fadeWidgets) {
			if (widget == null) { continue; }
			widget.alpha = val;
			widget.transform.localPosition += Vector3.zero;
		}
	}



	public void Initialize(Raid raid, Bot bot) {
		gameObject.SetActive (true);
		this.raid = raid;
		this.bot = bot;
		try {
			bossName.Text = raid.name;
			detectorName.Text = String.Format (detectorNameField, raid.finder.user.user.nickname);
			TimeSpan span = DateTime.Now.Subtract (raid.close_time);
			// Only hours, minutes and seconds are kept; days and fractions are dropped.
			TimeSpan s = new TimeSpan (span.Hours, span.Minutes, span.Seconds);
			remainTime.text = s.ToString ();
			bossLevel.text = raid.boss.level.ToString ();
			bossHP.text = raid.boss.life.ToString () + " / " + raid.boss.max_life.ToString ();
			float hpRatio = ((float) raid.boss.life / (float) raid.boss.max_life);
			hpBar.transform.localScale = new Vector3 (defaultHPBarScale * hpRatio, hpBar.transform.localScale.y, hpBar.transform.localScale.z);
			monsterIcon.atlas = MonsterManager.GetThumbnailAtlasForMonsterID (raid.boss.master_id);
			monsterIcon.spriteName = raid.boss.master_id + "t";
			// With no histories the count shows "0", and the list still receives the null value.
			if (raid.histories != null) {
				joinFriendCount.Text = raid.histories.Length.ToString ();
				participantList.Initialize (raid.histories);
			} else {
				joinFriendCount.Text = "0";
				participantList.Initialize (raid.histories);
			}
		}
		catch (Exception e) {
			Debug.LogException(e);
		}
		StartCoroutine(StartCountDown());
	}

	private IEnumerator StartCountDown() {
		while (true) {
			// Counts down toward close_time with no exit; it stops only when the object is
			// disabled or destroyed.
			TimeSpan span = raid.close_time.Subtract(DateTime.Now);
			TimeSpan s = new TimeSpan(span.Hours, span.Minutes, span.Seconds);
			remainTime.text = s.ToString();
			yield return new WaitForSeconds(0.5f);
		}
	}

	#region on press

	private void OnPressBackButton() {
		StartCoroutine(FadeOutUIContents(0.2f, () => {
		}));
	}

	private void OnPressCancelButton() {
		StartCoroutine(FadeOutUIContents(0.2f, () => {
		}));
	}

	private void OnPressJoinButton() {
	}

	private void SuggestToRestoreBP() {
		Profile profile = ProfileManager.GetInstance().currentProfile;
		// Captured before any recovery so the social bar can animate from the old value to the new
		// one.
		int currentStamina = ProfileManager.GetInstance().CalculateCurrentStaminaPoint();

		// Items chosen for spending, with one "name×count" display string per item.
		List<InventoryJSON> consumingInventories = new List<InventoryJSON>();
		List<string> consumingInventoryNames = new List<string>();
		int recoverPoint = 0;
		bool isEnoughStamina = false;

		// Walks the inventories in order, spending one unit at a time and adding its restoration
		// value. It stops as soon as stamina plus the recovered points reaches 1.
		foreach (InventoryJSON inventory in profile.inventories) {
			if (isEnoughStamina) { break; }
			if (InventoryManager.bpRestoration.ContainsKey(inventory.master_id)) {
				InventoryJSON consumingInventory = new InventoryJSON();
				consumingInventory.master_id = inventory.master_id;
				consumingInventory.count = 0;
				for(int i = 0; i < inventory.count; i++ ) {
					// Example: stamina 0 and an item worth 1 gives 0 + 1 ≥ 1 after one unit, so
					// count is 1 and the scan ends.
					recoverPoint += InventoryManager.bpRestoration[consumingInventory.master_id];
					consumingInventory.count++;
					if (profile.stamina + recoverPoint >= 1) {
						isEnoughStamina = true;
						break;
					}
				}
				// Only items with at least one unit taken are listed. An item missing from master
				// data is still spent but left out of the message.
				if (consumingInventory.count >= 1) {
					consumingInventories.Add(consumingInventory);
					InventoryMasterJSON inventoryMaster =  InventoryManager.GetInstance().GetInventoryMasterWithID(consumingInventory.master_id);
					if (inventoryMaster != null) {
						consumingInventoryNames.Add(string.Format("{0}×{1}", inventoryMaster.name, consumingInventory.count));
					}
				}
			}
		}
		// Enough from items: a confirm dialog lists the entries joined by commas, and confirming
		// sends UseInventoriesRequest.
		if (isEnoughStamina) {
			ABGAlertView.Show ("TPが足りません。", String.Format("*{0}*\nを使って回復しますか？", String.Join(", ", consumingInventoryNames.ToArray()) ), "回復する", () => {
				if (AudioManager.GetInstance()) { AudioManager.GetInstance().PlaySE ("MenuConfirm"); }
				InventoryManager.GetInstance().UseInventoriesRequest(consumingInventories.ToArray(), ()=>{
					// On success: refresh the labels, animate stamina from old to new, reset the
					// sprites of every BPCountController, then show a second dialog that calls
					// OnPressJoinButton.
					SocialBarUIController.GetInstance().UpdateLabels(false);
						SocialBarUIController.GetInstance().AnimateStamina(currentStamina, ProfileManager.GetInstance().CalculateCurrentStaminaPoint(), 0.5f, true);
					foreach (BPCountController bpCountController in GameObject.FindObjectsOfType<BPCountController>()) {
						bpCountController.InitCount();
					}
					ABGAlertView.Show(string.Empty, "TPを回復しました。\nラビリンスに出発します。", "出発する", () => {
						OnPressJoinButton();
					}, true);
				}, () => {
				});
			}, "キャンセル", () => {
				if (AudioManager.GetInstance()) { AudioManager.GetInstance().PlaySE ("MenuCancel"); }
			}, true);
		} else {
			// Items are not enough: with at least one premium currency, RecoverBPRequest is
			// offered instead.
			if (profile.premiumCurrency >= 1) {
				ABGAlertView.Show ("TPが足りません。", "\n*賢者の石 1個*で回復しますか？", "回復する", () => {
					if (AudioManager.GetInstance()) { AudioManager.GetInstance().PlaySE ("MenuConfirm"); }
					ProfileManager.GetInstance().RecoverBPRequest(()=>{
						SocialBarUIController.GetInstance().UpdateLabels(false);
						SocialBarUIController.GetInstance().AnimateStamina(currentStamina, ProfileManager.GetInstance().CalculateCurrentStaminaPoint(), 0.5f, true);
						foreach (BPCountController bpCountController in GameObject.FindObjectsOfType<BPCountController>()) {
							bpCountController.InitCount();
						}
						ABGAlertView.Show(string.Empty, "TPを回復しました。\nラビリンスに出発します。", "出発する", () => {
							OnPressJoinButton();
						}, true);
					}, () => {
					});
				}, "キャンセル", () => {
					if (AudioManager.GetInstance()) { AudioManager.GetInstance().PlaySE ("MenuCancel"); }
				}, true);
			} else {
				// With neither, the dialog offers a jump to the premium currency shop.
				ABGAlertView.Show (string.Empty, "TPが足りません。\n*賢者の石*を購入しますか？", "購入", () => {
					if (AudioManager.GetInstance()) { AudioManager.GetInstance().PlaySE ("MenuConfirm"); }
					LobbyUIController.GetInstance().JumpToPremiumCurrencyShop();
				}, "キャンセル", () => {
					if (AudioManager.GetInstance()) { AudioManager.GetInstance().PlaySE ("MenuCancel"); }
				}, true);
			}
		}
	}
	#endregion
}
