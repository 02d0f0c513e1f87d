/*
 * Adapts the lobby web view so the page can drive the game. Start wires the load and message
 * callbacks, and while the view is visible the Escape key is passed to the page's script. URLs the
 * page sends back are parsed into commands. Most commands play a sound and hide the view, and a
 * load failure offers a retry or a return to the lobby home.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class LobbyWebViewController: WebViewController {

	void Start () {
		Init();
		
		callbackFinishLoad = DidFinish;
		callbackFailLoad = DidFail;
		callbackPressURL = DidReceiveMessage;
	}
	
	void Update () {
		// What "back" does is left to the page.
		if (Input.GetKeyDown(KeyCode.Escape) && IsVisible()) {
			// A webview/didPressBackButton message from the page is what hides the view in
			// DidReceiveMessage.
			EvaluateJS("window.controller.didPressBackButton();");
		}
	}
	
	private void DidFinish() {
		Debug.Log("Finished to load.");
	}
	
	private void DidFail(WebViewEventContext context) {
		Debug.Log("Failed to load.");
		Hide();
		
		QUABERENAlertView.Show(string.Empty, "読み込めませんでした。\n電波状況の良い場所で再度お試しください。", "リトライ", delegate {
			// Sound
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}

			
			Reload();
		}, "キャンセル", delegate {
			// Sound
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuCancel");
			}

			LobbyUIController.GetInstance().JumpToHome(true);
		});
	}
	
	private void DidReceiveMessage(WebViewEventContext context) {
		URLComponents c = HttpUtility.ParseURL(context.message);
		if (c == null || c.segments == null) { return; }
		
		// ohttpならブラウザを開く
		if (c.scheme == "ohttp" || c.scheme == "ohttps") {
			Application.OpenURL(Regex.Replace(context.message, @"^ohttp", "http"));
			return;
		}
		
		// pocketlabyrinth以外のSchemaはマッチしない
		if (c.scheme != "pocketlabyrinth") { return; }
		// Both a category and an action segment are needed, and unmatched category/action pairs
		// fall through and do nothing.
		if (c.segments.Count < 2) { return; }
		
		if (c.segments[0] == "announcement") {
			if (c.segments[1] == "close") {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				HideLater();
				return;
			}
		} else if (c.segments[0] == "pvp") {
			if (c.segments[1] == "close") {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				HideLater();
				return;
			}
		} else if (c.segments[0] == "event") {
			if (c.segments[1] == "close") {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				HideLater();
				return;
			} else if (c.segments[1] == "detail") {
				if (c.queryStringComponents.ContainsKey("region_id")) {
					string regionID = c.queryStringComponents["region_id"];
					// A missing region_id skips the jump, but the view is still hidden.
					LobbyUIController.GetInstance().JumpToEventDetailViewForRegion(regionID, true);
				}
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				HideLater();
				return;
			}
		} else if (c.segments[0] == "credit") {
			if (c.segments[1] == "close") {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				HideLater();
				return;
			}
		} else if (c.segments[0] == "webview") {
			if (c.segments[1] == "didPressBackButton") {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				HideLater();
			}
			// Any webview action ends here, and only didPressBackButton hides the view.
			return;
		}
	}
}
