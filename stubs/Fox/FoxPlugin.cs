// Stand-in for the F.O.X ad-tracking plug-in: logs each conversion, session, event and user call.
using UnityEngine;

public static class FoxPlugin
{
	public static void sendConversion(string url)
	{
		Debug.Log("FoxPlugin: sendConversion " + url);
	}

	public static void sendLtv(int cvId, string adId)
	{
		Debug.Log("FoxPlugin: sendLtv " + cvId + " " + adId);
	}

	public static void addParameter(string key, string value)
	{
		Debug.Log("FoxPlugin: addParameter " + key + "=" + value);
	}

	public static void sendStartSession()
	{
		Debug.Log("FoxPlugin: sendStartSession");
	}

	public static void sendEndSession()
	{
		Debug.Log("FoxPlugin: sendEndSession");
	}

	public static void sendEvent(string eventName, string action, string label, int value)
	{
		Debug.Log("FoxPlugin: sendEvent " + eventName + ", " + action + ", " + label + ", " + value);
	}

	public static void sendEventPurchase(string eventName, string action, string label, string orderId, string sku,
		string itemName, double price, int quantity, string currency)
	{
		Debug.Log("FoxPlugin: sendEventPurchase " + eventName + ", " + action + ", " + label + ", " + orderId + ", " + sku + ", "
			+ itemName + ", " + price + ", " + quantity + ", " + currency);
	}

	public static void sendUserInfo(string userId, string attribute1, string attribute2, string attribute3, string attribute4, string attribute5)
	{
		Debug.Log("FoxPlugin: sendUserInfo " + userId + ", " + attribute1 + ", " + attribute2 + ", " + attribute3 + ", " + attribute4 + ", " + attribute5);
	}
}
