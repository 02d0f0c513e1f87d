/*
 * The window reads the price from ApplicationManager and the stone count from ProfileManager each
 * time it opens. The continue button either leads to a buy prompt, or sends a continue request. On
 * success that request stores the returned count on Player, hides this object and resumes the
 * player; on failure it reopens the window. Both paths of the buy prompt come back to the window.
 * Both button handlers do nothing while isRequesting is set.
 */
using UnityEngine;
using System;

/// <summary>
/// The game-over screen. Its window offers to continue for philosopher's stones, to buy stones
/// when there are too few, or to give up, which ends the run and shows the result.
/// </summary>
public class ContinueUIController : MonoBehaviour
{
	[SerializeField] GameObject continueWindow;
	[SerializeField] UISysFontLabel messageLabel;
	[SerializeField] UISysFontLabel premiumCurrencyLabel;

	/// <summary>
	/// True from sending a continue request until its success callback runs or the window is shown
	/// again.
	/// </summary>
	bool isRequesting;

	void Start()
	{
	}

	void Update()
	{
	}

	public void ShowContinueWindow()
	{
		int price = ApplicationManager.GetInstance().GetContinuePrice();
		messageLabel.Text = string.Format("*賢者の石{0}個*を使って\nコンティニューしますか？", price);
		premiumCurrencyLabel.Text = string.Format("所持数: {0}個", ProfileManager.GetInstance().currentProfile.premiumCurrency);
		continueWindow.SetActive(true);
		// Reopening clears the flag, because the failure callback of the continue request only
		// calls this method.
		isRequesting = false;
	}

	public void HideContinueWindow()
	{
		continueWindow.SetActive(false);
	}

	/// <summary>
	/// Ends the run as given up. A raid that can ask for rescue offers it before returning to the
	/// lobby; otherwise the labyrinth's own closing dialog follows the result.
	/// </summary>
	public void GiveUpRequest()
	{
		HideContinueWindow();
		Labyrinth labyrinth = Labyrinth.GetInstance();
		labyrinth.mDyingEffect.SetActive(false);

		if (labyrinth.IsRaid()) {
			// A raid result with canRequestRescue goes to the rescue UI and then straight to the
			// lobby, so DidFinishShowingResult is not sent on that path.
			labyrinth.ExitRaidRequest((LabyrinthResult result) => {
				InGameUIController.GetInstance().ShowResultUI(result, () => {
					if (result.canRequestRescue) {
						labyrinth.ShowRescueUI(() => {
							InGameUIController.GetInstance().ReturnToLobby();
						});
					} else {
						labyrinth.SendMessage("DidFinishShowingResult", false);
					}
				});
			}, false, ExitLabyrinthReason.GaveUp);
		} else {
			labyrinth.ExitLabyrinthRequest((LabyrinthResult result) => {
				InGameUIController.GetInstance().ShowResultUI(result, () => {
					labyrinth.SendMessage("DidFinishShowingResult", false);
				});
			}, false, ExitLabyrinthReason.GaveUp);
		}
	}

	private void DidPressContinueButton()
	{
		if (isRequesting) {
			return;
		}
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		int price = ApplicationManager.GetInstance().GetContinuePrice();
		// Too few stones, say price 3 with 2 in hand: the window closes and a prompt offers cancel
		// or the shop.
		if (ProfileManager.GetInstance().currentProfile.premiumCurrency < price) {
			HideContinueWindow();
			QUABERENAlertView.Show(string.Empty, "賢者の石が足りません。\n購入しますか？", "キャンセル", () => {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
				ShowContinueWindow();
			}, "購入する", () => {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				// ShowContinueWindow is handed to the shop view as its callback.
				InGameUIController.GetInstance().ShowPremiumCurrencyShopView(true, ShowContinueWindow);
			}, true, 0);
			return;
		}

		// Set before the request goes out, so repeated presses cannot send a second one.
		isRequesting = true;
		HideContinueWindow();
		Labyrinth.GetInstance().ContinueLabyrinthRequest((int count) => {
			isRequesting = false;
			Player.GetInstance().continueCount = count;
			gameObject.SetActive(false);
			Player.GetInstance().Continue();
		}, () => {
			ShowContinueWindow();
		});
	}

	private void DidPressGiveUpButton()
	{
		if (isRequesting) {
			return;
		}
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		HideContinueWindow();
		// Giving up asks for confirmation first; going back reopens the continue window.
		QUABERENAlertView.Show("探索をあきらめますか？", "あきらめると、獲得したカードやゴールドが失われます。", "もどる", () => {
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuCancel");
			}
			ShowContinueWindow();
		}, "あきらめる", () => {
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
			GiveUpRequest();
		}, true, 0);
	}
}
