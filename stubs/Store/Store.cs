// Stand-in for the in-app purchase plug-in: answers product requests from the identifiers it is given, and takes no payment:
// a purchase fails unless a test has set testPaysNextPurchase.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Store
{
	public const float defaultPrice = 100;

	/// Set only by a test: the next purchase is paid, then the flag clears.
	public static bool testPaysNextPurchase;

	static readonly Dictionary<string, float> sPrices = new Dictionary<string, float>();
	static readonly List<StorePurchase> sPendingPurchases = new List<StorePurchase>();
	static int sOrderCount;

	public static void SetPrice(string productIdentifier, float price)
	{
		sPrices[productIdentifier] = price;
	}

	/// Answers at once with a product for each identifier. failed is for a store that cannot be reached;
	/// this one always answers.
	public static void RequestProducts(string[] productIdentifiers, Action<SKProduct[]> received, Action<string> failed)
	{
		Debug.Log("Store: RequestProducts " + string.Join(", ", productIdentifiers));
		SKProduct[] products = new SKProduct[productIdentifiers.Length];
		for (int i = 0; i < productIdentifiers.Length; i++) {
			float price;
			if (!sPrices.TryGetValue(productIdentifiers[i], out price)) {
				price = defaultPrice;
			}
			SKProduct product = new SKProduct();
			product.productIdentifier = productIdentifiers[i];
			product.localizedTitle = productIdentifiers[i];
			product.price = price;
			product.localizedPriceString = "¥" + price.ToString("#,0");
			products[i] = product;
		}
		received(products);
	}

	public static void Purchase(string productIdentifier, Action<StorePurchase> bought, Action cancelled, Action<string> failed)
	{
		Debug.Log("Store: Purchase " + productIdentifier);
		if (!testPaysNextPurchase) {
			Debug.Log("Store: not paid");
			failed("This store takes no payment.");
			return;
		}
		testPaysNextPurchase = false;
		sOrderCount++;
		StorePurchase purchase = new StorePurchase();
		purchase.productIdentifier = productIdentifier;
		purchase.orderId = "test-order-" + sOrderCount;
		purchase.purchaseData = "{\"orderId\":\"" + purchase.orderId + "\",\"productId\":\"" + productIdentifier + "\",\"purchaseState\":0}";
		purchase.signature = string.Empty;
		sPendingPurchases.Add(purchase);
		Debug.Log("Store: paid " + purchase.orderId);
		bought(purchase);
	}

	/// Purchases that were paid but not finished yet.
	public static StorePurchase[] GetPendingPurchases()
	{
		return sPendingPurchases.ToArray();
	}

	public static void FinishPurchase(StorePurchase purchase)
	{
		Debug.Log("Store: FinishPurchase " + purchase.orderId);
		sPendingPurchases.Remove(purchase);
	}
}
