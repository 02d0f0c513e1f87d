/*
 * Drives the arena screen in the lobby. It is a navigation controller whose root is a top view,
 * with an opponent-select view and a ranking view pushed on top. Show fills the header from the
 * current profile's rank, daily ranking, win-loss and streak data. It then either presents the top
 * view and starts the background load, or restores the title of whichever pushed view is still
 * visible. The background texture is fetched lazily from the lobby controller and faded in and out
 * through one shared tween handle. Play presses check the entry-ticket count and either push the
 * opponent view or offer a purchase.
 */
using System;
using UnityEngine;

public class PvpViewController : GameUINavigationController
{
	private const float barBaseX = 100f;

	/// <summary>
	/// Invoked by DidPressPvpOpponentButton with no null check, so it must be assigned before the
	/// opponent view's button can be pressed.
	/// </summary>
	public Action didPressOpponentButtonDelegate;

	[SerializeField]
	private GameUINavigationController navigationUI;

	[SerializeField]
	private UISprite headerBGSprite;

	[SerializeField]
	private UISysFontLabel shougouLabel;

	[SerializeField]
	private CommonIcon shougouIcon;

	[SerializeField]
	private GameUIDigitIndicatorController nextExpLabel;

	[SerializeField]
	private GameObject barSpr;

	[SerializeField]
	private UISysFontLabel rankingLabel;

	[SerializeField]
	private UISysFontLabel rankingClassLabel;

	[SerializeField]
	private UISysFontLabel winLoseCountLabel;

	[SerializeField]
	private GameObject consecutiveWinBonusContainer;

	[SerializeField]
	private GameObject consecutiveWinBonusText;

	[SerializeField]
	private UISysFontLabel consecutiveWinCountLabel;

	[SerializeField]
	private UISysFontLabel consecutiveWinAttackBonusLabel;

	[SerializeField]
	private UISysFontLabel consecutiveWinHealthBonusLabel;

	[SerializeField]
	private PvpTopViewController pvpTopView;

	[SerializeField]
	private PvpOpponentViewController pvpOpponentView;

	[SerializeField]
	private PvpRankingViewController pvpRankingView;

	/// <summary>
	/// Not serialized; fetched from the lobby controller on first use by SetUpBackground,
	/// ShowBackground or HideBackground.
	/// </summary>
	private UITextureWithURL backgroundTexture;

	[SerializeField]
	private string backgroundTextureName;

	/// <summary>
	/// One handle shared by show and hide, so that starting either fade stops any fade still
	/// running.
	/// </summary>
	private QUABERENAction showingBackGroundAnimation;

	[SerializeField]
	private float showingBackGroundAnimationDuration = 0.3f;

	/// <summary>
	/// Minimum vertical gap, in local units, that CanShowNewsListView requires between
	/// topViewBottom and bottomInset.
	/// </summary>
	[SerializeField]
	private float newsListViewHeight = 160f;

	[SerializeField]
	private GameObject topViewBottom;

	[SerializeField]
	private GameObject bottomInset;

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Initializes each sub view before routing its button delegates back to this controller's
	/// handlers.
	/// </summary>
	public void Init()
	{
		pvpTopView.Init();
		pvpTopView.didPressPvpPlayButtonDelegate = DidPressPvpPlayButton;
		pvpTopView.didPressRankingButtonDelegate = DidPressRankingButton;
		pvpOpponentView.Init();
		pvpOpponentView.didPressOpponentButtonDelegate = DidPressPvpOpponentButton;
		pvpRankingView.Init();
	}

	/// <summary>
	/// Fills the header from the current profile. A profile without pvp data shows rank 0, zero
	/// points and no wins or losses.
	/// </summary>
	private void SetUp()
	{
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		PvpJSON pvp = currentProfile.pvp;
		int rank = ((pvp == null) ? 0 : pvp.rank);
		int nextRank = rank + 1;
		// The rankpoint values of the current and next rank tables bound the band that the
		// progress bar measures.
		PvpRankTableJSON rankTable = PvpManager.GetInstance().GetRankTable(rank);
		PvpRankTableJSON nextRankTable = PvpManager.GetInstance().GetRankTable(nextRank);
		int rankPoint = ((pvp != null) ? pvp.rankpoint : 0);
		int rankBandStart = ((rankTable != null) ? rankTable.rankpoint : 0);
		int nextRankPoint = ((nextRankTable != null) ? nextRankTable.rankpoint : 0);
		shougouLabel.Text = ((rankTable == null) ? string.Empty : rankTable.name);
		// Zero-pads the rank to four digits, so rank 7 gives PR0007.png.
		string spriteName = "PR" + $"{rank:D4}" + ".png";
		shougouIcon.SetIcon(spriteName);
		// Bar fill is the share of the current band already earned. With band start 100, next
		// threshold 300 and 250 points, the width is 200, the progress is 150, the ratio is 0.75
		// and the x scale is 75. With no next rank table the threshold is 0, the width is not
		// positive and the bar is drawn full.
		int bandWidth = nextRankPoint - rankBandStart;
		int pointsIntoBand = rankPoint - rankBandStart;
		float barRatio = ((bandWidth > 0) ? ((float)pointsIntoBand / (float)bandWidth) : 1f);
		barSpr.transform.localScale = new Vector3(100f * barRatio, barSpr.transform.localScale.y, barSpr.transform.localScale.z);
		// Clamped at zero, so points at or past the threshold (or a missing next rank) show 0
		// remaining instead of a negative number.
		int pointsToNextRank = Mathf.Max(nextRankPoint - rankPoint, 0);
		nextExpLabel.SetValue(pointsToNextRank);
		int dailyRank = 0;
		string dailyRankClassName = string.Empty;
		int wins = 0;
		int losses = 0;
		if (currentProfile.pvp != null)
		{
			PvpDailyRankingJSON dailyranking = currentProfile.pvp.dailyranking;
			if (dailyranking != null)
			{
				dailyRank = dailyranking.rank_tmp;
				dailyRankClassName = dailyranking.rank_tmp_name;
			}
			// Wins come from status index 2 and losses from index 4. The length checks fall back
			// to 0 when the array is shorter.
			wins = ((currentProfile.pvp.status.Length >= 3) ? currentProfile.pvp.status[2] : 0);
			losses = ((currentProfile.pvp.status.Length >= 5) ? currentProfile.pvp.status[4] : 0);
		}
		// A daily rank below 1 counts as unranked and is shown as a dash.
		rankingLabel.Text = ((dailyRank >= 1) ? dailyRank.ToString() : "-");
		rankingClassLabel.Text = dailyRankClassName;
		winLoseCountLabel.Text = $"{wins}勝{losses}敗";
		// A streak of two or more shows the bonus panel, with one percentage used for both the
		// attack and health labels. Otherwise the alternative text object is shown in its place.
		if (AppInfo.consecutiveWin >= 2)
		{
			int consecutiveWinBonusPercent = AppInfo.GetConsecutiveWinBonusPercent(AppInfo.consecutiveWin);
			consecutiveWinBonusContainer.SetActive(value: true);
			consecutiveWinBonusText.SetActive(value: false);
			consecutiveWinCountLabel.Text = $"{AppInfo.consecutiveWin}連勝中！";
			consecutiveWinAttackBonusLabel.Text = $"{consecutiveWinBonusPercent}%";
			consecutiveWinHealthBonusLabel.Text = $"{consecutiveWinBonusPercent}%";
		}
		else
		{
			consecutiveWinBonusContainer.SetActive(value: false);
			consecutiveWinBonusText.SetActive(value: true);
		}
	}

	/// <summary>
	/// Picks the texture by the scripted stadium element. An empty value or None loads plain
	/// backgroundTextureName; any other value V adds the suffix _V to the name.
	/// </summary>
	public void SetUpBackground()
	{
		string textureSuffix = string.Empty;
		string stringValue = PLLuaManager.GetInstance().GetStringValue("PvP.stadiumBuffElement");
		if (!string.IsNullOrEmpty(stringValue) && stringValue != "None")
		{
			textureSuffix = "_" + stringValue;
		}
		string beginLoadingPath = FileUtility.ResourceURL("Textures", backgroundTextureName, textureSuffix, "jpg");
		Action beginLoadingHandler = delegate
		{
			ShowBackground(animated: true);
		};
		if (backgroundTexture == null)
		{
			backgroundTexture = LobbyUIController.GetInstance().GetPvpBackgroundTexture();
		}
		backgroundTexture.gameObject.SetActive(value: true);
		// If the object is still inactive in the hierarchy after being activated, loading is not
		// started here. Instead the URL and finish handler are stored and beginLoadingOnAwake is
		// set. In both paths the handler fades the background in.
		if (backgroundTexture.gameObject.activeInHierarchy)
		{
			backgroundTexture.beginLoadingOnAwake = false;
			backgroundTexture.BeginLoadingImage(beginLoadingPath, beginLoadingHandler);
		}
		else
		{
			backgroundTexture.beginLoadingOnAwake = true;
			backgroundTexture.imageURL = beginLoadingPath;
			backgroundTexture.didFinishLoadingImageDelegate = beginLoadingHandler;
		}
	}

	/// <summary>
	/// Stops any running fade first so two tweens never drive the alpha at once. It then fades to
	/// full opacity over showingBackGroundAnimationDuration, or sets full opacity immediately when
	/// not animated.
	/// </summary>
	public void ShowBackground(bool animated)
	{
		if (showingBackGroundAnimation != null)
		{
			showingBackGroundAnimation.Stop();
		}
		if (backgroundTexture == null)
		{
			backgroundTexture = LobbyUIController.GetInstance().GetPvpBackgroundTexture();
		}
		backgroundTexture.gameObject.SetActive(value: true);
		if (animated)
		{
			showingBackGroundAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(backgroundTexture.gameObject, showingBackGroundAnimationDuration, 1f).Play(delegate
			{
			});
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(backgroundTexture.gameObject, 1f);
		}
	}

	/// <summary>
	/// Fades to alpha 0.001 and only then deactivates the object. When animated, deactivation
	/// happens in the tween's completion callback; otherwise it happens right away.
	/// </summary>
	public void HideBackground(bool animated)
	{
		if (showingBackGroundAnimation != null)
		{
			showingBackGroundAnimation.Stop();
		}
		if (backgroundTexture == null)
		{
			backgroundTexture = LobbyUIController.GetInstance().GetPvpBackgroundTexture();
		}
		if (animated)
		{
			showingBackGroundAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(backgroundTexture.gameObject, showingBackGroundAnimationDuration, 0.001f).Play(delegate
			{
				backgroundTexture.gameObject.SetActive(value: false);
			});
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(backgroundTexture.gameObject, 0.001f);
			backgroundTexture.gameObject.SetActive(value: false);
		}
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		// SetUp runs first so the header is current whichever branch follows.
		SetUp();
		PvpDataMngr.GetInstance().SetPvp(true);
		// Both pushed views hidden means the stack is at the top view. After a 0.2 s delay when
		// animated, the tab selection is reset and the top view shown, and this screen's own show
		// is chained inside those callbacks.
		if (pvpOpponentView.IsHidden() && pvpRankingView.IsHidden())
		{
			float delay = ((!animated) ? 0f : 0.2f);
			// navigationUI must be a LabyrinthTabUIController here, or the cast inside this
			// callback throws.
			QUABERENActionDelay.Action(delay).Play(delegate
			{
				((LabyrinthTabUIController)navigationUI).ResetSelection();
				pvpTopView.Show(animated: false, delegate
				{
					base.gameObject.SetActive(value: true);
					SocialBarUIController.GetInstance().SetTitle("闘技場");
					HideTitle(animated);
					QUABERENActionDelay.Action(0f).Play(delegate
					{
						PLLuaManager.GetInstance().RaiseEvent("OnEnterPvPView");
						// If the top view is hidden after the script event, the background and
						// base show are skipped and only the caller's callback runs.
						if (!pvpTopView.IsHidden())
						{
							SetUpBackground();
							base.Show(animated, didFinishDelegate);
						}
						else if (didFinishDelegate != null)
						{
							didFinishDelegate();
						}
					});
				});
			});
		}
		else
		{
			base.gameObject.SetActive(value: true);
			// Otherwise a pushed view is still on screen, so its title is restored. The opponent
			// view is checked first and wins if both are visible.
			if (!pvpOpponentView.IsHidden())
			{
				SetTitle("対戦相手選択");
				ShowTitle(animated);
			}
			else if (!pvpRankingView.IsHidden())
			{
				SocialBarUIController.GetInstance().SetTitle("トップ100");
				SetTitle(pvpRankingView.GetSubtitle());
				ShowTitle(animated);
			}
			base.Show(animated, didFinishDelegate);
		}
	}

	/// <summary>
	/// The background fades out alongside the base hide. Once that finishes, the stack is popped to
	/// root and every sub view is hidden without animation, so the next Show takes the top-view
	/// branch.
	/// </summary>
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		PvpDataMngr.GetInstance().SetPvp(false);
		HideBackground(animated);
		base.Hide(animated, delegate
		{
			PopToRoot(animated: false);
			pvpTopView.Hide(animated: false);
			pvpOpponentView.Hide(animated: false);
			pvpRankingView.Hide(animated: false);
			base.gameObject.SetActive(value: false);
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	/// <summary>
	/// Unlike Hide, this leaves the pushed stack and background as they are and only deactivates
	/// the object after the base animation.
	/// </summary>
	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		base.HideToOppositeSide(animated, delegate
		{
			base.gameObject.SetActive(value: false);
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	/// <summary>
	/// If the pushed view is hidden when the push completes, it is popped again and the caller's
	/// callback runs after that pop instead.
	/// </summary>
	public void ShowPvpOpponentView(bool animated, Action didFinishDelegate = null)
	{
		PushUI(pvpOpponentView, animated, delegate
		{
			if (!pvpOpponentView.IsHidden())
			{
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
			else
			{
				PopUI(animated, didFinishDelegate);
			}
		});
	}

	/// <summary>
	/// Same push-then-check flow as ShowPvpOpponentView, applied to the ranking view.
	/// </summary>
	public void ShowPvpRankingView(bool animated, Action didFinishDelegate = null)
	{
		PushUI(pvpRankingView, animated, delegate
		{
			if (!pvpRankingView.IsHidden())
			{
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
			else
			{
				PopUI(animated, didFinishDelegate);
			}
		});
	}

	/// <summary>
	/// The title overrides forward to navigationUI rather than using this controller's own title.
	/// </summary>
	public override void SetTitle(string text)
	{
		navigationUI.SetTitle(text);
	}

	public override void ShowTitle(bool animated)
	{
		navigationUI.ShowTitle(animated);
	}

	public override void HideTitle(bool animated)
	{
		navigationUI.HideTitle(animated);
	}

	public bool IsPvpOpponentViewHidden()
	{
		return pvpOpponentView.IsHidden();
	}

	public bool IsPvpRankingViewHidden()
	{
		return pvpRankingView.IsHidden();
	}

	public void DidPressPvpPlayButton()
	{
		if ((bool)AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// With a requirement of 1 and no tickets held, 0 < 1 leads to the purchase prompt; a count
		// at or above the requirement pushes the opponent view.
		if (PvpManager.GetInstance().GetEntryTicketCount() < ApplicationManager.GetInstance().GetPvpEntryTicketInventoryRequirement())
		{
			SuggestToPurchaseEntryTicket();
		}
		else
		{
			ShowPvpOpponentView(animated: true);
		}
	}

	private void SuggestToPurchaseEntryTicket()
	{
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		string pvpEntryTicketInventoryName = ApplicationManager.GetInstance().GetPvpEntryTicketInventoryName();
		int pvpEntryTicketPackagePrice = ApplicationManager.GetInstance().GetPvpEntryTicketPackagePrice();
		int pvpEntryTicketPackageCount = ApplicationManager.GetInstance().GetPvpEntryTicketPackageCount();
		// A premium balance of 1 or more offers buying the ticket package directly at its
		// configured price and count. A zero balance offers a jump to the premium currency shop
		// instead. Cancel in either dialog only plays a sound.
		if (currentProfile.premiumCurrency >= 1)
		{
			string title = $"{pvpEntryTicketInventoryName}が足りません";
			string message = $"*賢者の石 {pvpEntryTicketPackagePrice}個*で\n*{pvpEntryTicketInventoryName}×{pvpEntryTicketPackageCount}*を購入しますか？";
			QUABERENAlertView.Show(title, message, "購入する", QUABERENAlertViewButtonColor.Default, delegate
			{
				if ((bool)AudioManager.GetInstance())
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				PurchasePvpTicket();
			}, "キャンセル", QUABERENAlertViewButtonColor.Default, delegate
			{
				if ((bool)AudioManager.GetInstance())
				{
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
			}, cancelable: true);
		}
		else
		{
			string title = $"{pvpEntryTicketInventoryName}が足りません";
			string message = "*賢者の石*を購入しますか？";
			QUABERENAlertView.Show(title, message, "購入する", QUABERENAlertViewButtonColor.Default, delegate
			{
				if ((bool)AudioManager.GetInstance())
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				LobbyUIController.GetInstance().JumpToPremiumCurrencyShop(animated: true);
			}, "キャンセル", QUABERENAlertViewButtonColor.Default, delegate
			{
				if ((bool)AudioManager.GetInstance())
				{
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
			}, cancelable: true);
		}
	}

	/// <summary>
	/// Requests one ticket package. On a response with inventories, it finds the ticket entry by
	/// inventory ID to show the bought count, then refreshes the social bar and the top view's
	/// ticket count. The failure callback does nothing.
	/// </summary>
	private void PurchasePvpTicket()
	{
		ShopManager.GetInstance().PurchaseShopItemRequest(ApplicationManager.GetInstance().GetPvpEntryTicketPackageID(), 1, delegate(ContentJSON content)
		{
			if (content != null && content.inventories != null)
			{
				InventoryJSON inventoryJSON = Array.Find(content.inventories, (InventoryJSON item) => item.master_id == ApplicationManager.GetInstance().GetPvpEntryTicketInventoryID());
				string titleLabel = string.Empty;
				string messageLabel = $"*{ApplicationManager.GetInstance().GetPvpEntryTicketInventoryName()}×{inventoryJSON.count}*を購入しました。";
				RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
				RewardDialogController.ShowWithContent(content, withChest: false, titleLabel, messageLabel);
				if (SocialBarUIController.GetInstance() != null)
				{
					SocialBarUIController.GetInstance().UpdateLabels();
				}
				pvpTopView.UpdateEntryTicketCount();
				FiveRocksUnity.FiveRocks.TrackEvent("アセット", "使用・賢者の石", "闘技場参加券購入");
			}
		}, delegate
		{
		});
	}

	public void UpdateView()
	{
		pvpTopView.UpdateEntryTicketCount();
		pvpTopView.UpdateGachaTicketCount();
	}

	/// <summary>
	/// Compares local y positions. With topViewBottom at 300 and bottomInset at 100, the gap is
	/// 200, which meets the default 160.
	/// </summary>
	public bool CanShowNewsListView()
	{
		return topViewBottom.transform.localPosition.y - bottomInset.transform.localPosition.y >= newsListViewHeight;
	}

	public void UpdateHeaderBG(bool isNpc)
	{
		headerBGSprite.spriteName = (isNpc ? "MissionBG" : "PvP_MainFrame");
	}

	public void DidPressPvpOpponentButton()
	{
		didPressOpponentButtonDelegate();
	}

	public void DidPressRankingButton()
	{
		if ((UnityEngine.Object)AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		ShowPvpRankingView(animated: true);
	}
}
