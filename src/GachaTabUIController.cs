/*
 * Drives the gacha tab. Show opens a web view whose URL carries the user, screen scale and a
 * timestamp, plus either tutorial mode or a target gacha. The page requests draws through
 * OnSummonButton, which sends the draw request, updates the profile and counters, logs analytics
 * events, and starts the draw animation in a coroutine. When the animation finishes, a tutorial
 * player is sent home; otherwise the web view reopens if resumesGachaWebViewAfterResult is set.
 * isForTutorial is recomputed each time the web view is shown and is read later by the animation
 * and failure paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GachaTabUIController : GameUINavigationController
{
	#region external objects
	public GameObject mGachaAnimation;
	#endregion

	#region parameters
	[SerializeField]
	private GachaWebViewController gachaWebView;

	public bool isForTutorial = false;
	/// <summary>
	/// Stored by OnSummonButton and read when the animation finishes. False leaves the web view
	/// hidden after the result.
	/// </summary>
	private bool resumesGachaWebViewAfterResult;
	/// <summary>
	/// Added as a URL fragment when the web view opens outside the tutorial. Hide clears it, so it
	/// affects only the next opening.
	/// </summary>
	public String targetGachaID;
	#endregion

	//与えられたサーバーレスポンスからガチャ演出を生成し、渡す
	private static System.Action setUpGachaResultScreen;

	// for tutorial
	private static System.Action setUpGachaResultsForTutorialScreen;

	/////////////////////////////////////////////////////////////////////////////////
	//動作
	/////////////////////////////////////////////////////////////////////////////////
	// Use this for initialization
	void Start()
	{
	}

	void OnEnable()
	{
		// Requests content for this placement every time the object becomes enabled.
		FiveRocksUnity.FiveRocks.RequestPlacementContent("enter@gacha");
	}

	void OnDestroy()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	public override void Show( bool animated, System.Action didFinishDelegate = null )
	{
		SocialBarUIController.GetInstance().SetTitle( "ガチャ" );
		SocialBarUIController.GetInstance().HideSubTitle(animated);

		base.Show( animated,
			()=>{
				// If the capacity alert is shown, the transition ends here. Neither the web view
				// nor didFinishDelegate runs.
				if(LobbyUIController.GetInstance().ShowCapacityAlertIfNecessary(true))
				{
					LobbyUIController.GetInstance().EndTransition();
					return;
				}

				//ユーザー詳細画面を閉じる
				LobbyUIController.GetInstance().HideUserDetailView();

				// Replaces the web view's failure callback with this class's handler on every
				// Show.
				gachaWebView.callbackFailLoad = GachaWebViewDidFail;
				ShowGachaWebView();

				//ガチャ画面に遷移
				PLLuaManager.GetInstance().RaiseEvent( "OnEnterGacha" );

				if( didFinishDelegate != null )
				{
					didFinishDelegate();
				}
			} );
	}

	public override void Hide( bool animated, System.Action didFinishDelegate = null )
	{
		// Cleared so the next Show opens the default page rather than the last target.
		targetGachaID = string.Empty;
		HideGachaWebView();

		base.Hide( animated,
				()=>
				{
					// The gacha animation is destroyed only after the tab has finished hiding.
					LobbyUIController.GetInstance().DestroyGachaAnimation();

					if( didFinishDelegate != null )
					{
						didFinishDelegate();
					}
			} );
	}

	public void Reset()
	{
	}

	public void OnSingleGachaPress()
	{
	}

	public void OnMultipleGachaPress()
	{
	}

	public void ShowGachaWebView()
	{
		// チュートリアル中かどうか
		isForTutorial = !PLLuaManager.GetInstance().GetBoolValue( "Flag.isGachaTutorialEnded", false );

		string url = GachaManager.GetGachaWebViewURL( isForTutorial );

		// Uses '?' if the URL has no query yet, else '&'. For example, "…/gacha" becomes
		// "…/gacha?user_id=…", while "…/gacha?a=1" becomes "…/gacha?a=1&user_id=…".
		url += url.IndexOf("?") < 0 ? "?" : "&";
		url += string.Format("user_id={0}", ProfileManager.GetInstance().currentProfile.profileID);
		url += "&screen_scale="+ScreenUtility.ScreenScale();
		// Appends a bare value with no name, formatted to the minute, so URLs built in different
		// minutes differ.
		url += "&"+DateTime.Now.ToString("yyyyMMddHHmm");

		// チュートリアルの場合は別のURLを開く
		if( isForTutorial )
		{
			// Tutorial takes precedence: its fragment is used and targetGachaID is ignored.
			url += "&mode=tutorial#tutorial";
		}
		else if( !string.IsNullOrEmpty( targetGachaID ) )
		{
			url += "#"+targetGachaID;
		}

		gachaWebView.ShowWithURL( url );
	}

	public void HideGachaWebView()
	{
		gachaWebView.Hide();
	}

	public void OnSummonButton( string gachaID, int count, string currencyKey = "", bool resumesGachaWebViewAfterResult = true )
	{
		Debug.Log("OnSummonButton gachaID:"+gachaID+" count:"+count);

		// Kept on the field because GachaAnimationDidFinish, which runs much later, reads it.
		this.resumesGachaWebViewAfterResult = resumesGachaWebViewAfterResult;

		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// When the API root equals this fixed address, no request is sent. The result screen
		// starts with null content and default values.
		if( ServerInfo.APIServerRoot != "http://dev-admin.example/" )
		{
			GachaManager.GetInstance().DrawGachaRequest( delegate(ContentJSON content, GachaResultType gachaResultType)
			{
				PLLuaManager.GetInstance().RaiseEvent( "OnFinishGachaRequest" );

				// ソーシャルバーのラベルを更新する。
				SocialBarUIController.GetInstance().UpdateLabels();

				// フレンド申請ガチャボタンを設定する。
				LobbyUIController.GetInstance().UpdateFriendGachaCount();
			
				// The profile is updated before the result screen and the logging loops, because
				// those loops look up each received UID in the profile.
				ProfileManager.GetInstance().currentProfile.UpdateReceivedMonstersAndMaterials(content);

				//レスポンスJSON、ガチャ結果演出を設定
				GachaType gachaType = ( gachaResultType == GachaResultType.RARE ) ? GachaType.Rare : GachaType.Normal;
				SetUpGachaResultsScreen(content, gachaType, currencyKey, gachaID);


				///調整イベントでの計測追加、モンスター・素材などを獲得したのログを追加
				//獲得側ログ
		        string eventCategoryName = "アセット";     
				// Any count above 1 takes the multi-draw label. A count of 1 takes the single-draw
				// label.
				string subActionName     = ( count > 1 ) ? gachaID + "〜１０連ガチャ" : gachaID + "〜ガチャ";
				
				// One spending event is sent per request, with count as the amount. It applies
				// when the gacha id contains "premium" or the currency key is "stone".
				if( (gachaID.Contains("premium")) || ( currencyKey == "stone" ) ){
					//プレミアムガチャ or 賢者の石使用ガチャ
					FiveRocksUnity.FiveRocks.TrackEvent( eventCategoryName, "使用・賢者の石", subActionName, string.Empty, "Amount", count );
				}
				
				// One event per received monster, material and inventory item, each labelled with
				// its id and its master-data name.
				foreach(string monsterUID in content.monsters)
				{
				    MonsterData monsterData =  ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID( monsterUID );
				    FiveRocksUnity.FiveRocks.TrackEvent( eventCategoryName, "モンスターを獲得", subActionName, monsterData.mID + ":" + MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID).mName );
				}

				foreach(string materialUID in content.materials)
				{
				    MaterialData materialData =  ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID( materialUID );
				    FiveRocksUnity.FiveRocks.TrackEvent( eventCategoryName, "進化素材を獲得", subActionName, materialData.mID + ":" + MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID).mName );
				}

				foreach(InventoryJSON inventory in content.inventories)
				{
				    InventoryMasterJSON inventoryMaster =  InventoryManager.GetInstance().GetInventoryMasterWithID( inventory.master_id );
				    FiveRocksUnity.FiveRocks.TrackEvent( eventCategoryName, "インベントリーを獲得", subActionName, inventory.master_id + ":" + inventoryMaster.name );
				}
				

			},
			null, gachaID, count );
		}else
		{
			//レスポンスJSON、ガチャ結果演出を設定
			SetUpGachaResultsScreen( null, GachaType.Normal, string.Empty, string.Empty);
		}
	}

	//与えられたサーバーレスポンスからガチャ演出を生成し、渡す
	public void SetUpGachaResultsScreen( ContentJSON receivedContent, GachaType gachaType = GachaType.Normal, string currencyKey = "", string gachaID = "" )
	{
		// Runs as a coroutine so that waiting for the animation asset can span frames.
		StartCoroutine( StartGachaAnimation( receivedContent, gachaType, currencyKey, gachaID) );
	}

	/********************************************/
	/*  ガチャ終了画面を表示                    */
	/********************************************/
	public void ShowResults()
	{
	}

	public void OnGachaPress()
	{
	}

	private IEnumerator StartGachaAnimation( ContentJSON receivedContent, GachaType gachaType, string currencyKey = "", string gachaID = "" )
	{
		// Buttons stay blocked and the loading overlay stays up until the animation is ready. If
		// it is already loaded, the wait loop is skipped.
		GameUIButton.BlockAllButtons();
		LoadingIndicator.Show( LoadingIndicatorType.Overlay, "ロード中...", true );

		if( LobbyUIController.GetInstance().GetGachaAnimation() == null )
		{
			LobbyUIController.GetInstance().StartLoadingGachaAnimation();

			// Polls once per frame and passes the load progress to the indicator.
			while( LobbyUIController.GetInstance().IsLoadingGachaAnimation() )
			{
				LoadingIndicator.SetProgress( LobbyUIController.GetInstance().GetLoadingGachaAnimationProgress() );
				yield return 0;
			}
		}

		LoadingIndicator.Hide( true, 0.0f, false );

		GachaAnimationController gachaAnimation = LobbyUIController.GetInstance().GetGachaAnimation();
		gachaAnimation.gameObject.SetActive( true );
		gachaAnimation.didFinishDelegate = delegate {
			GachaAnimationDidFinish();
		};

		GameUIButton.UnblockAllButtons();
		

		// "stone" maps to "SAGE_STONE" and "friend_point" stays as it is. Any other key, including
		// an empty one, passes through unchanged.
		string currencyIconName = currencyKey == "stone" ? "SAGE_STONE" :
									currencyKey == "friend_point" ? "friend_point" : currencyKey;
		gachaAnimation.Initialize(receivedContent, gachaType, currencyIconName, gachaID ); //10連を渡す

		// Reads the value last set by ShowGachaWebView.
		if( isForTutorial )
		{
			// ダイアログを消す
			DialogController.GetInstance().HideDialog( true );
		}
	}

	public bool IsWebViewVisible()
	{
		return gachaWebView.IsVisible();
	}

	public bool IsWebViewLoading()
	{
		return gachaWebView.IsLoading;
	}

	//ガチャ演出が先天し、当選結果を見て、すべてタップしてウィンドウを抜けた時に呼ばれる
	private void GachaAnimationDidFinish()
	{
		// Preferences are saved first, on both the tutorial and normal paths.
		PreferencesManager.GetInstance().SavePreferences();

		// チュートリアル
		if( isForTutorial )
		{
			//ガチャから遷移
			LobbyUIController.GetInstance().JumpToHome( false, ()=>{
				PLLuaManager.GetInstance().RaiseEvent( "OnFinishGachaForTutorial" );
			} );
		}
		else
		{
			// When the capacity alert appears, the web view stays hidden even if resuming was
			// requested.
			if( LobbyUIController.GetInstance().ShowCapacityAlertIfNecessary(true) )
			{
				return;
			}

			if( resumesGachaWebViewAfterResult )
			{
				ShowGachaWebView();
			}
		}
	}

	//ガチャが読み込めなかったとき
	private void GachaWebViewDidFail( WebViewEventContext context )
	{
		// Hidden first on both branches.
		HideGachaWebView();

		// チュートリアル
		if( isForTutorial )
		{
			PLLuaManager.GetInstance().RaiseEvent( "OnFailedToLoadGacha" );
			LobbyUIController.GetInstance().JumpToHome( true );
		}else
		{
			// Retry reloads the same web view and keeps the tab. Cancel leaves for home.
			QUABERENAlertView.Show( string.Empty, "錬成ガチャを読み込めませんでした。\n電波状況の良い場所で再度お試しください。", "リトライ", 
				()=>{
					if( AudioManager.GetInstance() != null ){
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					gachaWebView.Reload();
				}, 
				"キャンセル",
				()=>{
					if( AudioManager.GetInstance() != null ){
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}

					LobbyUIController.GetInstance().JumpToHome( true );
				},

				AUTO_COLOR_RETRY: true,
				PARTITION_COUNT: 1);
		}
	}
}
