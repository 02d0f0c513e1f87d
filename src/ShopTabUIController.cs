using UnityEngine;

/// <summary>
/// ショップタブUIコントローラー
/// </summary>
public class ShopTabUIController : GameUINavigationController {
	
	// ビュー
	[SerializeField]
	private ShopMenuViewController shopMenuView;
	[SerializeField]
	public PremiumCurrencyShopViewController premiumCurrencyShopView;
	[SerializeField]
	private ItemShopViewController itemShopView;
    [SerializeField]
	private InventoryListViewController inventoryListView;

	// ショップ→ガチャに移るフラグ
	private string callerName;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update() {
		// The back button is polled every frame, because this class has no event for it.
		CheckIfBackButtonIsPressed();
	}
	
	/// <summary>
	/// Init this instance.
	/// </summary>
	public void Init() {
		// rootUI must be assigned before InitializeLayout and before any PushUI.
		rootUI = shopMenuView;
		
		// 親クラスの処理
		base.InitializeLayout();
		
		// 子ビューの処理
		shopMenuView.Init();
		premiumCurrencyShopView.Init ();
		itemShopView.Init ();
        inventoryListView.Init ();

		// Init always leaves the controller hidden, without animation.
		Hide(false);
	}
	
	/// <summary>
	/// Show the specified animated and didFinishDelegate.
	/// </summary>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	/// <param name="didFinishDelegate">Did finish delegate.</param>
	public override void Show(bool animated, System.Action didFinishDelegate = null) {
		var lobbySocialBarUIController = SocialBarUIController.GetInstance();
		lobbySocialBarUIController.SetTitle("ショップ");
		
		// 親クラスの処理
		base.Show(animated, () => {
			PLLuaManager.GetInstance().RaiseEvent("OnEnterShop",new object[]{});
			// 終了コールバック
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	/// <summary>
	/// Hide the specified animated and didFinishDelegate.
	/// </summary>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	/// <param name="didFinishDelegate">Did finish delegate.</param>
	public override void Hide(bool animated, System.Action didFinishDelegate = null) {
		HideBackButton(animated);
		// The embedded web view is hidden at once, before the hide animation starts.
		itemShopView.HideItemShopWebView ();
		// 親クラスの処理
		base.Hide(animated, () => {
			// ビュー非表示
			callerName = string.Empty;
			shopMenuView.Hide();
			// The child views are hidden only after the base hide completes.
			premiumCurrencyShopView.Hide();
			itemShopView.Hide();
			inventoryListView.Hide ();
			// 終了コールバック
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	/// <summary>
	/// Sets the title.
	/// </summary>
	/// <param name="text">Text.</param>
	public override void SetTitle(string text) {
		var lobbySocialBarUIController = SocialBarUIController.GetInstance();
		lobbySocialBarUIController.SetSubTitle(text);
	}
	
	/// <summary>
	/// Shows the title.
	/// </summary>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	public override void ShowTitle(bool animated) {
		var lobbySocialBarUIController = SocialBarUIController.GetInstance();
		lobbySocialBarUIController.ShowSubTitle(animated);
	}
	
	/// <summary>
	/// Hides the title.
	/// </summary>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	public override void HideTitle(bool animated) {
		var lobbySocialBarUIController = SocialBarUIController.GetInstance();
		lobbySocialBarUIController.HideSubTitle(animated);
	}
	
	/// <summary>
	/// プレミアム通貨ショップをひらく
	/// </summary>
	public void ShowPremiumCurrencyShopView(bool animated, System.Action didFinishDelegate = null) {
		// Clearing callerName makes the back button pop normally instead of returning to the
		// gacha.
		callerName = string.Empty;
		PushUI(premiumCurrencyShopView, animated, () => {
			// If the view hid itself during the push, it is popped again. didFinishDelegate is
			// passed on, so the caller is still notified.
			if (!premiumCurrencyShopView.IsHidden()) {
				// ビューが表示された。終了コールバック
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			} else {
				// ビューが表示されなかった
				PopUI(animated, didFinishDelegate);
			}
		});
	}

	public void ShowPremiumCurrencyShopViewGacha(bool animated, System.Action didFinishDelegate = null) {
		// The "Gacha" flag makes the back button leave the shop and reopen the gacha.
		callerName = "Gacha";
		PushUI(premiumCurrencyShopView, animated, () => {
			if (!premiumCurrencyShopView.IsHidden()) {
				// ビューが表示された。終了コールバック
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			} else {
				// ビューが表示されなかった
				PopUI(animated, didFinishDelegate);
			}
		});
	}

	/// <summary>
	/// アイテムショップをひらく
	/// </summary>
	public void ShowItemShopView(bool animated, System.Action didFinishDelegate = null) {
		// An empty itemID opens the item shop with no target item.
		ShowItemShopView(string.Empty, animated, didFinishDelegate);
	}

	public void ShowItemShopView(string itemID, bool animated, System.Action didFinishDelegate = null) {
		// targetItemID is set before PushUI, so the view has it when it is shown.
		itemShopView.targetItemID = itemID;
		PushUI(itemShopView, animated, () => {
			if (!itemShopView.IsHidden()) {
				// ビューが表示された。終了コールバック
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			} else {
				// ビューが表示されなかった
				PopUI(animated, didFinishDelegate);
			}
		});
	}
    
    /// <summary>
    /// ポケット内アイテム画面を開く
    /// </summary>
    public void ShowInventoryListView(bool animated, System.Action didFinishDelegate = null) {
        PushUI(inventoryListView, animated, () => {
            if (!inventoryListView.IsHidden()) {
                // ビューが表示された。終了コールバック
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            } else {
                // ビューが表示されなかった
                PopUI(animated, didFinishDelegate);
            }
        });
    }
	
	#region コールバック
	/// <summary>
	/// バックボタンが押された時
	/// </summary>
	private void DidPressBackButton(){
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
		}
		 
		if (callerName == "Gacha") {
			// The stack is popped without animation, so the shop is already at its root when the
			// lobby switches to the gacha.
			callerName = string.Empty;
			PopToRoot (false);
			LobbyUIController.GetInstance().JumpToGacha(true, null);
		} else {
			PopUI();
		}
	}
	#endregion
}
