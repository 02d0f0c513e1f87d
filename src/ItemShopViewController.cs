/*
 * Hosts the item shop as a web page inside a scrolling panel and turns purchases chosen on that
 * page into shop requests. Init registers PurchaseShopItem as the web view's purchase callback.
 * Show opens the page only after the panel's slide-in ends, and Hide clears targetItemID and
 * closes the page. A failed page load offers a retry or leaves the screen, and a finished purchase
 * rebuilds the URL and loads the page again.
 */
using UnityEngine;
using System;

public class ItemShopViewController : GameUIScrollViewController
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
	ShopWebViewController			itemShopWebView;
	
	public	string					targetItemID;
	
	public	void	Init ()
	{
		InitializeLayout();
		itemShopWebView.SetCallback(PurchaseShopItem);
		InitializeClipArea();
		Layout();
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	public override void	Show (bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("アイテムを購入");
		navigationUI.ShowTitle(animated);

		ResetScroll();
		
		//UIView Show
		base.Show(animated, delegate ()
		{
			// The load-failure handler is attached just before the page opens, so a failed first
			// load reaches ItemShopWebViewDidFail.
			itemShopWebView.callbackFailLoad = ItemShopWebViewDidFail;
			ShowItemShopWebView();

			PLLuaManager.GetInstance().RaiseEvent ("OnEnterItemShop");
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}
	
	public override void	Hide (bool animated = true, Action didFinishDelegate = null)
	{
		// Clearing targetItemID means the next Show opens the page without jumping to an item
		// anchor.
		targetItemID = string.Empty;
		itemShopWebView.Hide();

		base.Hide(animated, didFinishDelegate);
	}
	
	protected override	void	Layout ()
	{
		// Same sizing as the inventory list: the height follows the grid's row count, with the
		// clip height as the floor.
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

	void	ShowItemShopWebView ()
	{
		string urlString = ShopManager.GetShopWebViewURL();
		// The base URL is joined with '?' when it has no query yet and with '&' otherwise. Then
		// user_id, screen_scale and a local time stamp to the minute follow, and a non-empty
		// targetItemID becomes the fragment, e.g. ending in "#sword01".
		urlString += (urlString.IndexOf("?") < 0) ? "?" : "&";
		urlString += string.Format("user_id={0}", ProfileManager.GetInstance().currentProfile.profileID);
		urlString += "&screen_scale=" + ScreenUtility.ScreenScale();
		// The stamp is a bare value with no key, so the URL changes from one minute to the next.
		urlString += "&" + System.DateTime.Now.ToString("yyyyMMddHHmm");
		if (!string.IsNullOrEmpty(targetItemID))
		{
			urlString += "#" + targetItemID;
		}
		itemShopWebView.ShowWithURL(urlString);
	}
	
	public	void	HideItemShopWebView ()
	{
		itemShopWebView.Hide();
	}
	
	void	PurchaseShopItem (string shopID, int count, string messageConfirm, string messageDone)
	{
		ShopManager.GetInstance().PurchaseShopItemRequest (shopID, count, delegate(ContentJSON content)
		{
			if (SocialBarUIController.GetInstance() != null)
			{
				SocialBarUIController.GetInstance().UpdateLabels(false);
			}

			FiveRocksUnity.FiveRocks.TrackEvent("アセット", "使用・賢者の石", "アイテム購入", shopID, "Amount", count);

			// Closing the alert builds the URL again and reloads the shop page.
			QUABERENAlertView.Show(string.Empty, "購入しました。", "OK", delegate()
			{
				ShowItemShopWebView();
			}, true);
		},
		delegate ()
		{
		});
	}
	
	void	ItemShopWebViewDidFail (WebViewEventContext context)
	{
		// The page is hidden while the alert asks whether to retry; Retry reloads the same page,
		// and Cancel pops this screen off the navigation stack.
		HideItemShopWebView();
		
		QUABERENAlertView.Show (string.Empty,
		                   "アイテムの一覧を読み込めませんでした。\n電波状況の良い場所で再度お試しください。",
		                   "リトライ", delegate ()
		{
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
			itemShopWebView.Reload();
		},
		"キャンセル", delegate()
		{
			// キャンセル
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
			navigationUI.PopUI(true);
		});
	}
}
