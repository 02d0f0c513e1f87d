/*
 * Web view for the gacha page. Start wires its load callbacks, Update maps the Escape key to a
 * back action, and DidReceiveMessage turns URLs pressed in the page into game actions. Draw
 * requests are forwarded to the GachaTabUIController found among its parents.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class GachaWebViewController : WebViewController
{
	void Start()
	{
		Init();

		callbackFinishLoad = DidFinish;
		callbackFailLoad = DidFail;
		callbackPressURL = DidReceiveMessage;
	}

	void Update()
	{
		// ESCキーが押された場合：最初のガチャ後か否か
		if( Input.GetKeyDown( KeyCode.Escape ) &&
			// 最初のガチャは実行しないと進めない
			PLLuaManager.GetInstance() != null && PLLuaManager.GetInstance().GetBoolValue( "Flag.isGachaTutorialEnded", false ) &&
			// 現在ガチャ表示中
			!LobbyUIController.GetInstance().mGachaTabGroup.IsHidden() )
		{
			// Webviewが表示中：他の画面から引かれたガチャか否か
			if( IsVisible() )
			{
				// ガチャが他の画面から引かれたものだった場合、set_has_floor_in_stackを呼び出せない為
				// ガチャに最も近い基板で、独自に強制的にDidPressBackButton()を呼ぶようにする
				EvaluateJS("window.controller.didPressBackButton();");
			}
			// Webviewが表示されておらず、ガチャが下部メニューから直接引かれたものだった場合
			else
			{
			    // ガチャ表示中にBackボタンを有効にする。
				LobbyUIController.GetInstance().DidPressBackButton();
			}
		}

		
	}

	private void DidFinish()
	{
		Debug.Log("Finished to load.");
	}

	private void DidFail( WebViewEventContext context )
	{
		Debug.Log("Failed to load.");
		Hide();
	}

	private void DidReceiveMessage( WebViewEventContext context )
	{
		Debug.Log("DidReceiveMessage context="+context);
		URLComponents url = HttpUtility.ParseURL( context.message );
		// A message that does not parse, or has no segments, is ignored.
		if( url == null || url.segments == null ) return;

		if( url.scheme == "ohttp" || url.scheme == "ohttps" )
		{
			Application.OpenURL( Regex.Replace( context.message, "^ohttp", "http" ) );
			return;
		}

		// Beyond that, only this scheme, with "gacha" as the first of at least two segments, is
		// acted on.
		if( url.scheme != "pocketlabyrinth" )
		{
			return;
		}

		if( url.segments.Count < 2 )
		{
			return;
		}

		if( url.segments[0] != "gacha" )
		{
			return;
		}

		if( url.segments[1] == "close" )
		{
			HideLater();
		}
		else if( url.segments[1] == "draw" )
		{
			// Hides before checking the query, so a draw missing gacha_id or count still hides the
			// view. A count that fails to parse stays 0.
			HideLater();

			if( url.queryStringComponents.ContainsKey("gacha_id") && url.queryStringComponents.ContainsKey("count") )
			{
				string gachaID = url.queryStringComponents["gacha_id"];

				int count = 0;
				int.TryParse( url.queryStringComponents["count"], out count );

				GachaTabUIController gachaTabUIController = GameUIUtility.FindComponentInParents<GachaTabUIController>( gameObject );
				if( gachaTabUIController != null )
				{
					// currency_key is optional and defaults to empty. Resuming the web view
					// afterwards uses OnSummonButton's default of true.
					string currencyKey = ( url.queryStringComponents.ContainsKey("currency_key") ) ? url.queryStringComponents["currency_key"] : string.Empty;
					gachaTabUIController.OnSummonButton( gachaID, count, currencyKey );
				}
			}
		}
		else if( url.segments[1] == "purchasePremiumCurrency" )
		{
			LobbyUIController.GetInstance().JumpToPremiumCurrencyShopGacha( true );
		}
		else if( url.segments[1] == "didPressBackButton" )
		{
            // 後ろ基板へ進む
			LobbyUIController.GetInstance().DidPressBackButton();
		}
	}
}
