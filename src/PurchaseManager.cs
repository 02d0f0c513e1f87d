using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using LitJson;

/// <summary>
/// Premium currency purchases through the store plug-in. The product identifiers come from the
/// server's /shop/iap/list, their titles and prices from the store, and a paid purchase is
/// verified with the server (/shop/iab/purchase) before the store transaction is finished.
/// </summary>
public class PurchaseManager
{
	static PurchaseManager instance = null;

	public static PurchaseManager GetInstance()
	{
		if(instance == null)
		{
			instance = new PurchaseManager();
		}
		return instance;
	}

	static string[] mProductIdentifiers = new string[0];

	Dictionary<string, SKProduct> mProducts = new Dictionary<string, SKProduct>();

	public Action<Dictionary<string, SKProduct>> callbackRequestProduct;
	public Action<string> callbackRequestProductFailed;
	public Action callbackBought;
	public Action callbackCancelled;
	public Action callbackFailed;

	/// <summary>
	/// Reads the purchasable items from the server and keeps their identifiers for
	/// RequestProductPriceInfo.
	/// </summary>
	public static void UpdateProductIdentifiers(Action<IapItemJSON[]> success, Action failed)
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowShopIapList();
		request.Send((response) => {
			IapsJSON iapsJSON = JsonMapper.ToObject<IapsJSON>(response.result);
			IapItemJSON[] iapItems = iapsJSON.iaps != null ? iapsJSON.iaps : new IapItemJSON[0];
			List<string> identifiers = new List<string>();
			foreach(IapItemJSON iapItem in iapItems)
			{
				identifiers.Add(iapItem.id);
			}
			mProductIdentifiers = identifiers.ToArray();
			if(success != null)
			{
				success(iapItems);
			}
		}, (response) => {
			Debug.Log("PurchaseManager UpdateProductIdentifiers failed: " + response.error);
			if(failed != null)
			{
				failed();
			}
		});
	}

	/// <summary>
	/// Asks the store for the title and price of each known identifier. The answer goes to
	/// callbackRequestProduct or callbackRequestProductFailed. Returns false when there is nothing
	/// to ask for.
	/// </summary>
	public bool RequestProductPriceInfo()
	{
		if(mProductIdentifiers.Length == 0)
		{
			return false;
		}
		Store.RequestProducts(mProductIdentifiers, (products) => {
			mProducts.Clear();
			foreach(SKProduct product in products)
			{
				mProducts[product.productIdentifier] = product;
			}
			if(callbackRequestProduct != null)
			{
				callbackRequestProduct(new Dictionary<string, SKProduct>(mProducts));
			}
		}, (error) => {
			if(callbackRequestProductFailed != null)
			{
				callbackRequestProductFailed(error);
			}
		});
		return true;
	}

	/// <summary>
	/// Returns the identifier of a purchase that was paid but not yet verified by the server, or
	/// null.
	/// </summary>
	public static string CheckPendingPurchase()
	{
		StorePurchase[] pendingPurchases = Store.GetPendingPurchases();
		if(pendingPurchases.Length == 0)
		{
			return null;
		}
		return pendingPurchases[0].productIdentifier;
	}

	/// <summary>
	/// The quantity is the number that ends the identifier, for example 10 for "...stone10".
	/// </summary>
	public int GetBaseQuantityForProduct(string productIdentifier)
	{
		Match match = Regex.Match(productIdentifier, "[0-9]+$");
		return match.Success ? int.Parse(match.Value) : 0;
	}

	/// <summary>
	/// Neither the server's item list nor the store names a bonus quantity, so there is none.
	/// </summary>
	public int GetAdditionalQuantityForProduct(string productIdentifier)
	{
		return 0;
	}

	/// <summary>
	/// Buys one product and calls didFinishDelegate when the purchase has ended, whether it was
	/// bought, cancelled or failed. A failure is shown in an alert.
	/// </summary>
	public void PurchaseSequence(string productIdentifier, Action didFinishDelegate)
	{
		callbackBought = () => {
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		};
		callbackCancelled = () => {
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		};
		callbackFailed = () => {
			QUABERENAlertView.Show(string.Empty, "購入できませんでした。", "OK", () => {
				if(AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		};
		RequestPurchasingProduct(productIdentifier);
	}

	/// <summary>
	/// Starts the store purchase. The outcome goes to callbackBought, callbackCancelled or
	/// callbackFailed.
	/// </summary>
	public void RequestPurchasingProduct(string productIdentifier)
	{
		Store.Purchase(productIdentifier, (purchase) => {
			VerifyPurchase(purchase);
		}, () => {
			if(callbackCancelled != null)
			{
				callbackCancelled();
			}
		}, (error) => {
			Debug.Log("PurchaseManager RequestPurchasingProduct failed: " + error);
			if(callbackFailed != null)
			{
				callbackFailed();
			}
		});
	}

	/// <summary>
	/// The store transaction is finished only after the server has accepted the purchase, so a
	/// purchase whose verification fails stays pending.
	/// </summary>
	void VerifyPurchase(StorePurchase purchase)
	{
		float unitPrice = mProducts.ContainsKey(purchase.productIdentifier) ? mProducts[purchase.productIdentifier].price : 0;
		int baseQuantity = GetBaseQuantityForProduct(purchase.productIdentifier);
		NetworkRequest request = PLNetworkManager.Instance.ShopIapBilling(unitPrice, baseQuantity, purchase.purchaseData, purchase.signature);
		request.Send((response) => {
			Store.FinishPurchase(purchase);
			ProfileManager.GetInstance().UpdateProfile(() => {
				if(callbackBought != null)
				{
					callbackBought();
				}
			});
		}, (response) => {
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:058", response.error, () => {
				VerifyPurchase(purchase);
			}, () => {
				if(callbackFailed != null)
				{
					callbackFailed();
				}
			});
		});
	}
}
