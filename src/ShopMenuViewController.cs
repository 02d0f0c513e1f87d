/*
 * Runs the shop's top menu screen inside a navigation controller. Init sets the scroll clip and
 * sizes the frame, background and scroll collider to the grid's rows. The buttons open the
 * currency shop, the item shop or the inventory list by casting navigationUI to
 * ShopTabUIController and pushing a view. The two box-expansion buttons share one flow: first
 * check that the player holds at least one premium currency unit, then check the purchased
 * capacity against the menu maximum, then confirm. Only after confirmation is a purchase request
 * sent, and a reward dialog appears when the returned content shows the expansion.
 */
using UnityEngine;

/// <summary>
/// ショップメニューViewコントローラー
/// </summary>
public class ShopMenuViewController : GameUIScrollViewController {
	/// <summary>
	/// Must be a ShopTabUIController at runtime; every button handler casts it, and the cast throws
	/// otherwise.
	/// </summary>
	[SerializeField]
	private GameUINavigationController navigationUI;

	[SerializeField]
	private float frameBorderWidth = 36;
	[SerializeField]
	private GameObject frame;
	[SerializeField]
	private GameObject background;
	[SerializeField]
	private float backgroundTopMargin;
	[SerializeField]
	private float backgroundBottomMargin;

	[SerializeField]
	private UIGrid contentsGrid;

	// 拡張するモンスターボックスの商品ID
	private string expandMonsterBoxShopID = "monster_box_5";

	// 拡張する素材ボックスの商品ID
	private string expandMaterialBoxShopID = "material_box_5";

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start() {
	
	}

	/// <summary>
	/// Raises the enable event.
	/// </summary>
	private void OnEnable() {
		// Requests placement content each time the view becomes enabled, not just once.
		FiveRocksUnity.FiveRocks.RequestPlacementContent ("enter@shop");
	}

	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy() {
	}

	/// <summary>
	/// Init this instance.
	/// </summary>
	public void Init() {
		// The clip area is set up first because Layout reads scrollView.clipRange.w.
		InitializeClipArea();
		Layout();
	}

	/// <summary>
	/// Layout this instance.
	/// </summary>
	/// <description>
	/// ScrollViewの内容に応じて、レイアウトを調整する
	/// </description>
	protected override void Layout() {
		// Scroll height is built bottom-up from its parts, then frame and background are derived
		// back from it.
		float contentHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;

		// Example: margins of 10 and 10, borders of 36 and 36, background margins of 20 and 20 and
		// content of 300 give 432.
		float scrollViewHeight = colliderTopMargin + frameBorderWidth + backgroundTopMargin + contentHeight + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		// Never shorter than the visible clip height; with a clip of 600, the 432 becomes 600, the
		// frame 580 and the background 508.
		scrollViewHeight = Mathf.Max(scrollViewHeight, scrollView.clipRange.w);

		float frameHeight = scrollViewHeight - colliderTopMargin - colliderBottomMargin;
		float backgroundHeight = frameHeight - frameBorderWidth * 2;

		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);

		scrollCollider.center = new Vector2(0.0f, -(scrollViewHeight / 2));
		scrollCollider.size = new Vector2(scrollCollider.size.x, scrollViewHeight);

		// The base layout runs after the collider is resized.
		base.Layout();
	}

	/// <summary>
	/// Show the specified animated and didFinishDelegate.
	/// </summary>
	/// <param name="animated">If set to <c>true</c> animated.</param>
	/// <param name="didFinishDelegate">Did finish delegate.</param>
	public override void Show(bool animated, System.Action didFinishDelegate = null) {
		// タイトル表示非表示
		navigationUI.HideTitle (animated);
		
		// スクロール位置リセット
		ResetScroll();
		
		// The entry event is raised only if the navigation controller is still visible when the
		// show animation ends.
		base.Show(animated, () => {
			if (!navigationUI.IsHidden ()) {
				PLLuaManager.GetInstance().RaiseEvent("OnEnterShop",new object[]{});
			}
			 
			// 終了コールバック
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	/// <summary>
	/// プレミアム通貨ショップをひらく
	/// </summary>
	private void DidPressPremiumCurrencyShopButton() {
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}

		// Pushing onto the tab controller keeps this menu as the root, so the back button returns
		// here.
		ShopTabUIController shopTabUIController = (ShopTabUIController)navigationUI;
		shopTabUIController.ShowPremiumCurrencyShopView (true);
	}

	/// <summary>
	/// アイテムショップをひらく
	/// </summary>
	private void DidPressItemShopButton() {
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}

		ShopTabUIController shopTabUIController = (ShopTabUIController)navigationUI;
		shopTabUIController.ShowItemShopView (true);
	}

	/// <summary>
	/// モンスター持てる数をふやすボタンを押した時
	/// </summary>
	private void DidPressExpandMonsterBoxButton() {
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}

		// The profile is read at press time; the capacity and currency shown in the alerts come
		// from this snapshot.
		var profile = ProfileManager.GetInstance().currentProfile;

		// 石の所持数が足りない時の処理
		if(profile.premiumCurrency < 1){
			// With no currency, the player may jump to the premium currency shop; otherwise
			// nothing else happens.
			QUABERENAlertView.Show(string.Empty 
			                  , "*賢者の石*が足りません。\n*賢者の石*を購入しますか？" 
			                  , "購入" 
			                  , QUABERENAlertViewButtonColor.Default 
			                  , () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
				}
				// プレミアム通貨ショップに移る
				ShopTabUIController shopTabUIController = (ShopTabUIController)navigationUI;
				shopTabUIController.ShowPremiumCurrencyShopView (true);

			}, "キャンセル" 
			                  , QUABERENAlertViewButtonColor.Default 
			                  , () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
				}
			} 
			                  , true);

			return;
		}

		// ボックス拡張不可能な時
		int monsterBoxCapacity = profile.monsterBoxCapacity - PlayerRankManager.GetInstance().GetMonsterBoxExpansionForRank(profile.rank);
		int maxCapacity = ApplicationManager.GetInstance().GetMaxMonsterBoxCapacityByMenu();
		// The message depends on whether a later rank could still grant more capacity.
		if( monsterBoxCapacity >= maxCapacity ){

			string title = string.Empty;
			string message = string.Empty;

			if(profile.rank < PlayerRankManager.GetInstance().maxMonsterBoxExpansionRank){
				message = "*賢者の石*ではモンスターの所持上限を\nこれ以上ふやせません。\n\nランクアップでふやせます。";
			}else{
				message = "モンスターの所持上限は\nこれ以上ふやせません。";
			}

			QUABERENAlertView.Show( title,
			                  message,
			                  "OK",
			                  () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
				}

			},
			                  true
			                  );
			return;
		}


		// モンスターボックス拡張の確認のアラートを表示
		PLLuaManager.GetInstance().RaiseEvent("OnExpandMonsterBoxShop",new object[]{});

		// Each purchase adds 5 for 1 currency unit. With max 150 and purchased capacity 100, the
		// alert reports (150 - 100) / 5 = 10 remaining, and the displayed capacity goes from 120
		// to 125.
		int addNum = 5;
		string messageTitle = string.Empty;
		string messageContent = string.Format("*賢者の石 {0}個* でモンスターの\n所持上限を *{1}体* ふやせます。\n\n現在最大 *{2}体* → *{3}体*\n\nあと *{4}回* ふやせます。"
		                                      ,1,addNum,profile.monsterBoxCapacity , profile.monsterBoxCapacity + addNum, (maxCapacity - monsterBoxCapacity)/addNum
		                                      );

		// The purchase is sent only from the confirm button; cancel just plays a sound.
		QUABERENAlertView.Show( messageTitle
		                  , messageContent
		                  , "所持上限をふやす"
		                  , () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
				}
				// 購入処理
				PurchaseMonsterBox();
			},
			  "キャンセル"
			                  , () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
				}
			}
			                  , true
			                  );
	}
	
	/// <summary>
	/// モンスターボックス拡張を賢者の石で購入
	/// </summary>
	private void PurchaseMonsterBox(){

		// 商品購入
		ShopManager.GetInstance().PurchaseShopItemRequest(expandMonsterBoxShopID,1,
		                                                  (ContentJSON content) => {
			// 購入が成功した場合
			if(content != null){

				// ボックス拡張が反映されている場合
				if(content.monsterbox > 0) {
					
					// A null content or a zero monsterbox shows nothing; otherwise the new total
					// is read from the profile when the callback runs. The failure callback is
					// empty.
					Profile playerData = ProfileManager.GetInstance().currentProfile;
					string caption = string.Empty;
					string text = string.Format("モンスターの所持上限が *{0}体* になりました！", playerData.monsterBoxCapacity);

					// The type is set before showing so the dialog uses the normal layout.
					RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
					RewardDialogController.ShowWithContent(content, false, caption, text, true);

					// 固定ステータスバーのパラメータを更新
					if (SocialBarUIController.GetInstance() != null) {
						SocialBarUIController.GetInstance().UpdateLabels(false);
					}

					// アセット解析
					FiveRocksUnity.FiveRocks.TrackEvent("アセット", "使用・賢者の石", "モンスターBOX拡張");
				}

			}

		},// 商品の購入処理が終わったときの処理
		                                                  () => {

		});// 商品の購入処理
	}

	/// <summary>
	/// 素材ボックス拡張ボタンを押した時
	/// </summary>
	private void DidPressExpandMaterialBoxButton() {
		// Mirrors the monster box flow step for step, using the material capacity, rank bonus,
		// menu maximum and shop ID.
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}

		var profile = ProfileManager.GetInstance().currentProfile;

		// 石の所持数が足りない時の処理
		if(profile.premiumCurrency < 1){
			QUABERENAlertView.Show(string.Empty 
			                  , "*賢者の石*が足りません。\n*賢者の石*を購入しますか？" 
			                  , "購入" 
			                  , QUABERENAlertViewButtonColor.Default 
			                  , () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
				}
				// プレミアム通貨ショップに移る
				ShopTabUIController shopTabUIController = (ShopTabUIController)navigationUI;
				shopTabUIController.ShowPremiumCurrencyShopView (true);
				
			}, "キャンセル" 
			                  , QUABERENAlertViewButtonColor.Default 
			                  , () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
				}
			} 
			                  , true);
			
			return;
		}

		// ボックス拡張不可能な時
		int materialBoxCapacity = profile.materialBoxCapacity - PlayerRankManager.GetInstance().GetMaterialBoxExpansionForRank(profile.rank);
		int maxCapacity = ApplicationManager.GetInstance().GetMaxMaterialBoxCapacityByMenu();
		if( materialBoxCapacity >= maxCapacity ){

			string title = string.Empty;
			string message = string.Empty;
			
			if(profile.rank < PlayerRankManager.GetInstance().maxMaterialBoxExpansionRank){
				message = "*賢者の石*では進化素材の所持上限を\nこれ以上ふやせません。\n\nランクアップでふやせます。";
			}else{
				message = "進化素材の所持上限は\nこれ以上ふやせません。";
			}
			
			QUABERENAlertView.Show( title,
			                  message,
			                  "OK",
					  () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
				}

			},
			                  true
			                  );
			return;
		}


		// 素材ボックス拡張の確認のアラートを表示
		PLLuaManager.GetInstance().RaiseEvent("OnExpandMaterialBoxShop",new object[]{});
		
		int addNum = 5;
		string messageTitle = string.Empty;
		// The remaining count uses integer division; a leftover smaller than 5 is dropped.
		string messageContent = string.Format("*賢者の石 {0}個* で進化素材の\n所持上限を *{1}個* ふやせます。\n\n現在最大 *{2}個* → *{3}個*\n\nあと *{4}回* ふやせます。"
		                                      ,1,addNum,profile.materialBoxCapacity , profile.materialBoxCapacity + addNum, (maxCapacity - materialBoxCapacity)/addNum
		                                      );
		
		QUABERENAlertView.Show( messageTitle
		                  , messageContent
		                  , "所持上限をふやす"
		                  , () => {
				// 購入処理
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
				}

				// Called from the confirm button only, after its sound.
				PurchaseMaterialBox();
			},
			  "キャンセル"
			                  , () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
				}
			},
			                  true
			                  );
	}
	
	/// <summary>
	/// 素材ボックス拡張を賢者の石で購入
	/// </summary>
	private void PurchaseMaterialBox(){
		
		// 商品購入
		ShopManager.GetInstance().PurchaseShopItemRequest(expandMaterialBoxShopID,1,
		                                                  (ContentJSON content) => {
			// 購入が成功した場合
			if(content != null){
				
				// ボックス拡張が反映されている場合
				if(content.materialbox > 0) {
					
					// Shown only when the returned content reports materialbox above zero.
					Profile playerData = ProfileManager.GetInstance().currentProfile;
					string caption = string.Empty;
					string text = string.Format("進化素材の所持上限が *{0}個* になりました！", playerData.materialBoxCapacity);

					RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
					RewardDialogController.ShowWithContent(content, false, caption, text, true);

					// 固定ステータスバーのパラメータを更新
					if (SocialBarUIController.GetInstance() != null) {
						SocialBarUIController.GetInstance().UpdateLabels(false);
					}

					// アセット解析
					FiveRocksUnity.FiveRocks.TrackEvent("アセット", "使用・賢者の石", "進化素材BOX拡張");
				}
				
			}
			
		},// 商品の購入処理が終わったときの処理
		                                                  () => {
			
		});// 商品の購入処理
	}

	/// <summary>
	/// ポケット内アイテムボタンを押した時
	/// </summary>
	private void DidPressInventoryButton() {
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
		}

		// Pushed like the other sub-views, so the back button pops back to this menu.
		ShopTabUIController shopTabUIController = (ShopTabUIController)navigationUI;
		shopTabUIController.ShowInventoryListView (true);
	}

}
