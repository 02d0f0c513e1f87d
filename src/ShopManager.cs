/*
 * Sends shop item purchase requests and supplies the shop web view URL through a lazily created
 * single instance. On success, the optional "content" object is parsed, the profile is refreshed,
 * and only then does the success callback receive the content. On failure, a network error alert
 * lets the user resend the same purchase or cancel.
 */
using UnityEngine;
using System;
using LitJson;

public class ShopManager
{
	public ShopManager () {}
	
	// Singleton instance of this class
	static ShopManager instance = null;

	public static ShopManager GetInstance ()
	{
		if(instance == null)
		{
			instance = new ShopManager();
		}
		
		return instance;
	}

	public static string GetShopWebViewURL()
	{
		return NetworkRequest.GenerateUrl("/shop/item/view", "html", false);
	}

	public void
	PurchaseShopItemRequest(string shopID, int count, Action<ContentJSON> success, Action cancel)
	{
		NetworkRequest request = PLNetworkManager.Instance.ShopItemPurchase(shopID, count);
		request.Send((response) => {
			ContentJSON content = null;
			JsonData responseData = JsonMapper.ToObject(response.result);
			// A missing content key leaves content null, and that null is still passed to success
			// once the profile update finishes.
			if(responseData["content"] != null)
			{
				content = JsonMapper.ToObject<ContentJSON>(responseData["content"].ToJson());
			}
			else
			{
				Debug.Log("ShopManager PurchaseShopItemRequest contentJSON is null. response url:" + response.url + " shopID:" + shopID);
			}
			
			ProfileManager.GetInstance().UpdateProfile(()=> {
				success(content);
			});
		}, (response) => {
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:053", response.error, () => {
				// The retry resends with identical arguments, so the same success and cancel
				// callbacks apply to the new attempt.
				this.RetryPurchaseShopItemRequest(shopID, count, success, cancel);
			}, () => {
				if(cancel != null)
				{
					cancel();
				}
			});
		});
	}

	public void
	RetryPurchaseShopItemRequest(string shopID, int count, Action<ContentJSON> success, Action cancel)
	{
		this.PurchaseShopItemRequest(shopID, count, success, cancel);
	}
}
