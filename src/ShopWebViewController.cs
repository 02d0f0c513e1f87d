/*
 * Hosts the shop web page and turns link presses into actions. ohttp and ohttps links open in the
 * external browser with the leading o removed. A pocketlabyrinth link whose path starts with
 * shop/close hides the view. One starting with shop/item/purchase hides it and passes the shop_id
 * and optional confirm and done messages to the callback set through SetCallback.
 */
using System;
using UnityEngine;
using System.Text.RegularExpressions;

public class ShopWebViewController : WebViewController {
	/// <summary>
	/// Receives the shop ID, the item count, the confirm message and the done message; it may stay
	/// null, and purchases are then ignored.
	/// </summary>
	private Action<string, int, string, string> callback = null;

	private void Awake() {
		Init();

		// Handlers are wired in Awake so they are already set before any load happens.
		callbackFinishLoad = DidFinish;
		callbackFailLoad = DidFail;
		callbackPressURL = DidReceiveMessage;
	}

	private void Start() {
	}

	public void SetCallback(Action<string, int, string, string> cb) {
		callback = cb;
	}

	private void DidFinish() {
		Debug.Log("Finished to load.");
	}

	private void DidFail(WebViewEventContext context) {
		Debug.Log("Failed to load.");

		// A failed load hides the view; nothing is retried.
		Hide();
	}
	
	private void DidReceiveMessage(WebViewEventContext context) {
		Debug.Log("DidReceiveMessage context=" + context);

		URLComponents urlComponents = HttpUtility.ParseURL(context.message);
		// Every branch below indexes segments, so a parse without them ends here.
		if (urlComponents == null || urlComponents.segments == null) {
			return;
		}
		
		if (urlComponents.scheme == "ohttp" || urlComponents.scheme == "ohttps") {
			Application.OpenURL(Regex.Replace(context.message, "^ohttp", "http"));
			
		} else if (urlComponents.scheme == "pocketlabyrinth") {
			if (urlComponents.segments.Count < 2) {
				return;
			}
			
			if (urlComponents.segments[0] != "shop") {
				return;
			}
			
			if (urlComponents.segments[1] == "close") {
				HideLater();
				
			} else if (urlComponents.segments[1] == "item") {
				if (urlComponents.segments.Count > 2 && urlComponents.segments[2] == "purchase") {
					HideLater();
					// Without shop_id the view still hides, but no purchase is reported.
					if (urlComponents.queryStringComponents.ContainsKey("shop_id")) {
						string shopID = urlComponents.queryStringComponents["shop_id"];
						// The count is fixed at 1; the link cannot change it.
						int itemCount = 1;
						// A missing message parameter becomes an empty string rather than null.
						string messageConfirm = urlComponents.queryStringComponents.ContainsKey("message_confirm") ? urlComponents.queryStringComponents["message_confirm"] : string.Empty;
						string messageDone = urlComponents.queryStringComponents.ContainsKey("message_done") ? urlComponents.queryStringComponents["message_done"] : string.Empty;
						
						Debug.Log(String.Format("shop_id={0}, count={1}", shopID, itemCount));
						if (callback != null) {
							callback(shopID, itemCount, messageConfirm, messageDone);
						}
					}
				}
			}
		}
	}
}
