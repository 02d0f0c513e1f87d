/*
 * Builds the premium currency shop from two remote steps and starts store purchases from its rows.
 * Show first fetches the product identifiers, then asks the store for prices. Only when prices
 * arrive does it fill the rows through SetUp and slide the panel in; either failure shows an alert
 * instead. SetUp places an optional offer banner, then one row for each item that is inside its
 * time window and known to the store. DidPressPurchaseButton tells rows from the banner by whether
 * the pressed object has a PremiumCurrencyShopListItem.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PremiumCurrencyShopViewController : GameUIScrollViewController
{
	[SerializeField]
	GameUINavigationController		navigationUI;
	[SerializeField]
	GameObject						frame;
	[SerializeField]
	GameObject						background;
	[SerializeField]
	float							frameBorderWidth		= 36;
	[SerializeField]
	float							backgroundTopMargin;
	[SerializeField]
	float							backgroundBottomMargin;
	[SerializeField]
	UIGrid							contentsGrid;
	[SerializeField]
	GameObject						listItemPrefab;
	[SerializeField]
	GameObject						offerBannerPrefab;

	public	void	Init ()
	{
		InitializeLayout();
		if (clipTopLeft != null && clipBottomRight != null)
		{
			InitializeClipArea();
			Layout();
		}
	}

	void Start ()
	{
	}

	protected override	void	Layout ()
	{
		// Height follows the cell count, banner included, with the clip height as the floor. Four
		// cells of 100 with zero margins and a border of 36 give 36+400+36 = 472. A 600 clip
		// raises this to 600, which gives a collider of 600 and a background of 528.
		float heightForGrid = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		float suggestedColliderSize = colliderTopMargin + frameBorderWidth + backgroundTopMargin +
			heightForGrid + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		suggestedColliderSize = Mathf.Max(suggestedColliderSize, scrollView.clipRange.w);
		float colliderHeight = suggestedColliderSize - colliderTopMargin - colliderBottomMargin;
		float frameHeight = colliderHeight - frameBorderWidth * 2.0f;
		frame.transform.localScale =
			new Vector3(frame.transform.localScale.x, colliderHeight, frame.transform.localScale.z);
		background.transform.localScale =
			new Vector3(background.transform.localScale.x, frameHeight, background.transform.localScale.z);
		scrollCollider.center = new Vector2(0, -suggestedColliderSize/2);
		scrollCollider.size = new Vector2(scrollCollider.size.x, suggestedColliderSize);
		
		base.Layout();
	}
	
	public override	void	Show (bool animated, Action didFinishDelegate = null)
	{
		// The object is deactivated again after either hide animation ends.
		gameObject.SetActive (true);

		navigationUI.SetTitle("賢者の石を購入");
		navigationUI.ShowTitle(animated);
		
		// The screen's own overlay replaces the network manager's indicator while both requests
		// run; the success path and the failure delegate both turn the manager's indicator back on
		// and hide the overlay.
		LoadingIndicator.Show (LoadingIndicatorType.Overlay, "通信中...", true);
		PLNetworkManager.Instance.SetIsShowLoadingIndicator(false);
		
		// On failure the panel never slides in, but didFinishDelegate still runs once the alert is
		// dismissed.
		Action<string> didFailDelegate = delegate (string error)
		{
			PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
			LoadingIndicator.Hide(true);
			QUABERENAlertView.Show(string.Empty, error, "OK", delegate ()
			{
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}, true);
		};

		PurchaseManager.UpdateProductIdentifiers (delegate (IapItemJSON[] iapItems)
		{
			PurchaseManager purchaseManager = PurchaseManager.GetInstance();
			// Both callbacks are set on the shared PurchaseManager before RequestProductPriceInfo
			// is called, so a reply that arrives at once still finds them.
			purchaseManager.callbackRequestProduct = delegate (Dictionary<string, SKProduct> productInfo)
			{
				PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
				LoadingIndicator.Hide(true);
				SetUp(iapItems, productInfo);
			
				//UIView Show
				base.Show(animated, delegate ()
				{
					PLLuaManager.GetInstance().RaiseEvent ("OnEnterPremiumCurrencyShop");
					if (didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				});
			};
			purchaseManager.callbackRequestProductFailed = didFailDelegate;
			// A false return is handled as a failure, with the same message as a failed identifier
			// fetch.
			if (!purchaseManager.RequestProductPriceInfo())
			{
				didFailDelegate("情報を取得できませんでした。");
			}
		},
		delegate ()
		{
			didFailDelegate("情報を取得できませんでした。");
		});
	}
	
	public override	void	Hide (bool animated = true, Action didFinishDelegate = null)
	{
		//Hide Imp	
		base.Hide(animated, delegate ()
		{
			// Rows are destroyed here after the slide-out; HideToOppositeSide below only
			// deactivates the object and keeps the rows.
			gameObject.SetActive(false);
			ClearContents();
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public override	void	HideToOppositeSide (bool animated, Action didFinishDelegate = null)
	{
		base.HideToOppositeSide(animated, delegate ()
		{
			gameObject.SetActive(false);
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public	void	ClearContents ()
	{
		List<GameObject> destroyingObject = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform) 
		{
			destroyingObject.Add(child.gameObject);
		}
		// Detaching before destroying sets the grid's childCount to zero right away for Layout.
		contentsGrid.transform.DetachChildren();
		foreach (GameObject item in destroyingObject)
		{
			GameObject.DestroyImmediate(item);
		}
	}

	public	void	SetUp (IapItemJSON[] iapItems, Dictionary<string, SKProduct> productInfo)
	{
		ClearContents();
		
		ResetScroll();
		UnityEngine.Debug.Log ("PremiumCurrencyVcont Setup:");
		//NoahInvitation
		if (NoahUnity.Noah.Instance.GetOfferFlag())
		{
			// The banner goes first and carries no PremiumCurrencyShopListItem, which is how
			// DidPressPurchaseButton tells it apart from item rows.
			GameObject offerBannerCell = UnityEngine.Object.Instantiate(offerBannerPrefab) as GameObject;
			offerBannerCell.transform.parent = contentsGrid.transform;
			offerBannerCell.transform.localScale = offerBannerPrefab.transform.localScale;
			offerBannerCell.transform.localPosition = offerBannerPrefab.transform.localPosition;
			GameUIButton button = offerBannerCell.GetComponent<GameUIButton>();
			if (button != null)
			{
				button.SetCallback(this.gameObject, "DidPressPurchaseButton");
			}
		}

		PurchaseManager purchaseManager = PurchaseManager.GetInstance();
		foreach (IapItemJSON iapItem in iapItems)
		{
			// An empty start or end counts as now, which leaves that side of the window open. An
			// item that starts tomorrow or ended yesterday is skipped.
			DateTime now = System.DateTime.Now;
			DateTime start_time = string.IsNullOrEmpty(iapItem.start_time) ? now:ApplicationManager.GetInstance().GetLocalDateTime(iapItem.start_time);
			DateTime end_time = string.IsNullOrEmpty(iapItem.end_time) ? now:ApplicationManager.GetInstance().GetLocalDateTime(iapItem.end_time);

			UnityEngine.Debug.Log ("purchaseDev PremiumCurrencyVcont Setup StartTime: " + iapItem.start_time);
			UnityEngine.Debug.Log ("purchaseDev PremiumCurrencyVcont Setup ItemID: " + iapItem.id);
			if (start_time > now || end_time < now)
			{
				continue;
			}

			// Items the store returned no product for get no row; their ID is logged with the
			// known identifiers joined by ", ", e.g. "a, b".
			if (productInfo.ContainsKey(iapItem.id))
			{
				GameObject newCell = UnityEngine.Object.Instantiate(listItemPrefab) as GameObject;
				newCell.transform.parent = contentsGrid.transform;
				newCell.transform.localScale = listItemPrefab.transform.localScale;
				newCell.transform.localPosition = listItemPrefab.transform.localPosition;
				UnityEngine.Debug.Log ("purchaseDev PremiumCurrencyVcont Setup localScale: " + newCell.transform.localScale + " localPosition: " + newCell.transform.localPosition);
				PremiumCurrencyShopListItem listItem = newCell.GetComponent<PremiumCurrencyShopListItem>();
				listItem.SetUp(iapItem, productInfo[iapItem.id]);

				// Base and bonus quantities come from PurchaseManager; a bonus below 1 leaves the
				// discount label empty.
				int baseQuantity = purchaseManager.GetBaseQuantityForProduct(iapItem.id);
				int additionalQuantity = purchaseManager.GetAdditionalQuantityForProduct(iapItem.id);
				listItem.SetAdditionalQuantity(baseQuantity, additionalQuantity);

				UnityEngine.Debug.Log ("purchaseDev PremiumCurrencyVcon button before");
				GameUIButton button = newCell.GetComponent<GameUIButton>();
				if (button != null)
				{
					button.SetCallback(this.gameObject, "DidPressPurchaseButton");
				}
			}
			else
			{
				string identifierInfo = string.Empty;
				foreach (string identifier in productInfo.Keys)
				{
					if (!string.IsNullOrEmpty(identifierInfo))
					{
						identifierInfo += ", ";
					}
					identifierInfo += identifier;
				}
				UnityEngine.Debug.Log (iapItem.id + " not found in " + identifierInfo);
				UnityEngine.Debug.Log ("purchaseDev PremiumCurrencyVcont Setup productInfo.ContainsKey(iapItem.id): " + iapItem.id + " not found in " + identifierInfo);
			}
		}
		
		contentsGrid.repositionNow = true;
		Layout();
	}
	
	void	DidPressPurchaseButton (GameObject sender)
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		PremiumCurrencyShopListItem listItem = sender.GetComponent<PremiumCurrencyShopListItem>();
		if (listItem != null)
		{
			IapItemJSON iapItem = listItem.iapItem;
			SKProduct skProduct = listItem.skProduct;
			Action purchaseDelegate = delegate()
			{
				// The analytics event is sent before the purchase sequence begins, whatever the
				// sequence's outcome.
				FiveRocksUnity.FiveRocks.TrackEvent("アセット", "獲得・賢者の石", "ショップで購入", skProduct.productIdentifier);
				PurchaseManager.GetInstance().PurchaseSequence(iapItem.id, FinishPurchaseSequence);
			};

			// When AppInfo.isIapPurchase is set, the purchase starts at once; otherwise the player
			// first confirms the localized price and title.
			if (AppInfo.isIapPurchase)
			{
				purchaseDelegate();
			}
			else
			{
				QUABERENAlertView.Show("賢者の石を購入", string.Format("{0} で {1} を購入しますか？", skProduct.localizedPriceString, skProduct.localizedTitle), "購入", delegate ()
				{
					if (AudioManager.GetInstance())
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}

					purchaseDelegate();
				}, "キャンセル", delegate ()
				{
					// キャンセル
					if (AudioManager.GetInstance())
					{
						AudioManager.GetInstance().PlaySE("MenuCancel");
					}
				});
			}
		}
		else
		{
			// Noahコード 
			 NoahUnity.Noah.Instance.Offer(ProfileManager.GetInstance().currentProfile.profileID, NoahUnity.Noah.Orientation.Portrait);
		}
	}

	void	FinishPurchaseSequence ()
	{
		// Runs when a purchase sequence ends: it refreshes the social bar's labels and logs the
		// profile's premium currency balance.
		if (SocialBarUIController.GetInstance() != null)
		{
			SocialBarUIController.GetInstance().UpdateLabels(false);
		}
		UnityEngine.Debug.Log ("FinishPurchaseSequence UpdateLabels stone:" + ProfileManager.GetInstance().currentProfile.premiumCurrency);
	}

	void	DidPressLinkButton()
	{
		// Opens the support page through the platform's URL handler.
		Application.OpenURL("http://support.example/mobile/transaction.html");
	}
}
