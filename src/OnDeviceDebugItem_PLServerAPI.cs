/*
 * Draws an IMGUI debug panel for server testing. It shows the current login state and offers
 * buttons to log in with a typed token, load a debug user from a template, refresh master data,
 * clear stored preferences, run a test purchase and add a monster. Each button sends a request
 * through PLNetworkManager, either inside a coroutine that waits for the response or with a
 * callback, and any login object in a response is loaded into ProfileManager. The label texts, the
 * template ID and the typed token are static, so they outlive this component. Purchase callbacks
 * are set on the PurchaseManager singleton and cleared again in OnDestroy.
 */
using System;
using System.Collections;
using LitJson;
using UnityEngine;


/// <summary>
/// Server API on device debug item.
/// </summary>
public class OnDeviceDebugItem_PLServerAPI : OnDeviceDebugItem
{
	/// <summary>
	/// ClearAPICache only checks whether this array is set; it never reads the entries.
	/// </summary>
	[SerializeField] private string[] clearAPINames;

	/// <summary>
	/// Display texts for the status labels, refreshed by ChangeStatus.
	/// </summary>
	private static string strLoginToken = string.Empty;
	private static string strLoginUserID = string.Empty;
	/// <summary>
	/// Template ID typed into the debug user field; being static, the last entry is kept when the
	/// panel is rebuilt.
	/// </summary>
	private static string strTemplateID = "unittest";

	/// <summary>
	/// One scroll position is shared by the template list and the monster list, so scrolling either
	/// one moves both.
	/// </summary>
	private Vector2 scrollview;
	private int selectedScrollview;
	/// <summary>
	/// Monster archetype keys, built on the first draw and not rebuilt afterwards.
	/// </summary>
	private string[] items;

    /// <summary>
    /// Null until the first draw, which sends the template list request exactly once.
    /// </summary>
    private string[] userTemplateIDs;
    private int selectedScrollviewUserTemplate;

	private static string loginToken = string.Empty;


	/// <summary>
	/// Chooses between three label states: debug token on, no access token, or logged in, in which
	/// case the token and the profile ID are shown.
	/// </summary>
	private void ChangeStatus()
	{
		if(PLNetworkManager.Instance.useDebugAccessToken)
		{
			strLoginToken = "using debug token.";
			strLoginUserID = String.Empty;
		}
		else
		{
            if (PLNetworkManager.Instance.accessToken == null)
            {
                strLoginToken = "Not logged in.";
                strLoginUserID = String.Empty;
            }
            else
            {
                strLoginToken = PLNetworkManager.Instance.accessToken;
                strLoginUserID = ProfileManager.GetInstance().currentProfile.profileID;
            }
		}
	}

	public void Start()
	{
		ChangeStatus();
	}
    
	/// <summary>
	/// Shows the login user ID label.
	/// </summary>
	private void ShowLoginUserIDLabel()
	{
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("USER ID");
		// The returned text is dropped, so the field displays the value but any edit is undone on
		// the next frame.
		GUILayout.TextField(strLoginUserID);
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Shows the login token label.
	/// </summary>
	private void ShowLoginTokenLabel()
	{
		GUILayout.BeginHorizontal("box");
		GUILayout.Label("LOGIN TOKEN");
		GUILayout.TextField(strLoginToken);
		
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Shows the token toggle.
	/// </summary>
	private void ShowTokenToggle()
	{
		PLNetworkManager.Instance.useDebugAccessToken = GUILayout.Toggle(PLNetworkManager.Instance.useDebugAccessToken, "use debug token");
	}

	/// <summary>
	/// Shows the login with token.
	/// </summary>
	private void ShowLoginWithToken()
	{
		// The typed token is limited to 40 characters.
		loginToken = GUILayout.TextField(loginToken,40);
		if( GUILayout.Button("Login user") )
		{
			StartCoroutine(LoginUser(loginToken));
		}
		GUILayout.Space(20.0f);
	}

	/// <summary>
	/// Shows the debug user button.
	/// </summary>
	private void ShowDebugUserButton()
	{
		strTemplateID = GUILayout.TextField(strTemplateID,40);
		if( GUILayout.Button("Use debug user data") )
		{
			StartCoroutine(DebugUser(strTemplateID));
		}
		GUILayout.Space(20.0f);
	}

	/// <summary>
	/// Shows the update master button.
	/// </summary>
	private void ShowUpdateMasterButton()
	{
		if( GUILayout.Button( "Update master" ) )
		{
			StartCoroutine( UpdateMaster() );
		}
		GUILayout.Space(20.0f);
	}

	/// <summary>
	/// Shows the clear API cache button.
	/// </summary>
	private void ShowClearAPICacheButton()
	{
		if( GUILayout.Button( "Clear API cache" ) )
		{
			ClearAPICache();
		}
		GUILayout.Space(20.0f);		
	}

	private void ShowPurchasePremiumCurrency()
	{
		if( GUILayout.Button( "Purchase premium currency", GUILayout.Height(100) ) )
		{
			PurchasePremiumCurrency();
		}
		GUILayout.Space(20.0f);		
	}

    /// <summary>
    /// Shows the add monster.
    /// </summary>
    private void ShowAddMonster()
    {
        // Because the keys are copied only once, archetypes added to the table later, for example
        // by UpdateMonsterMaster, do not appear in this list.
        if (items == null)
        {
            items = new string[MonsterManager.GetInstance().mMonsterArchetypes.Keys.Count];
            MonsterManager.GetInstance().mMonsterArchetypes.Keys.CopyTo(items,0);
        }

		GUILayout.BeginHorizontal("box");
        if( GUILayout.Button( "add monster" ,GUILayout.Height(100) ) )
        {
			// The grid selection, starting at 0, is used directly as an index into items.
			AddMonster( items[selectedScrollview] );
        }
		GUILayout.Space(20.0f);


		scrollview = GUILayout.BeginScrollView( scrollview, GUILayout.Height(100) );
		selectedScrollview = GUILayout.SelectionGrid( selectedScrollview, items, 1 );
		GUILayout.EndScrollView();
		
		GUILayout.EndHorizontal();
	}

    /// <summary>
    /// Shows the template list.
    /// </summary>
    private void ShowTemplateList()
	{
        if (userTemplateIDs == null)
        {
            // Assigning an empty array before sending makes the null check fail on later frames,
            // so the request goes out once and the grid draws nothing until the response arrives.
            userTemplateIDs = new string[0];
            NetworkRequest request = PLNetworkManager.Instance.DebugUserTemplateList();
            request.Send((response) =>
            {
                JsonData jsonData = JsonMapper.ToObject(response.result);
                // Replaces the list with the response's "ids" array; the failure callback is
                // empty, so on failure the list stays empty and is not requested again.
                userTemplateIDs = JsonMapper.ToObject<string[]>(jsonData["ids"].ToJson());
            }, (response) =>
            {
            });

        }

		GUILayout.BeginHorizontal("box");
        if( GUILayout.Button( "clone user" ,GUILayout.Height(100) ) )
        {
        	// The index is checked because the list can still be empty while the request is
        	// pending.
        	if (selectedScrollviewUserTemplate >= 0 && selectedScrollviewUserTemplate < userTemplateIDs.Length)
        	{
        		StartCoroutine( DebugUser( userTemplateIDs[selectedScrollviewUserTemplate] ) );
        	}
        }
		GUILayout.Space(20.0f);
		
		scrollview = GUILayout.BeginScrollView( scrollview, GUILayout.Height(100) );
		selectedScrollviewUserTemplate = GUILayout.SelectionGrid( selectedScrollviewUserTemplate, userTemplateIDs, 1 );
		GUILayout.EndScrollView();
		
		GUILayout.EndHorizontal();
	}



	/// <summary>
	/// Guis the main.
	/// </summary>
	public override void GUIMain()
	{
		// Sections are drawn top to bottom in this call order.
		GUILayout.BeginArea(new Rect(30, 100,Screen.width*0.8f,Screen.height*0.9f));

		ShowLoginUserIDLabel();
		ShowLoginTokenLabel();
        ShowTemplateList();
		ShowLoginWithToken();
		ShowDebugUserButton();
		ShowUpdateMasterButton();
		ShowClearAPICacheButton();
		ShowPurchasePremiumCurrency();
		ShowAddMonster();

		GUILayout.EndArea();
	}


	/// <summary>
	/// Logins the user.
	/// </summary>
	private IEnumerator LoginUser(string token)
	{
		// The typed token becomes the access token before the login request is built and sent.
		PLNetworkManager.Instance.accessToken = token;
		NetworkRequest request = PLNetworkManager.Instance.LoginUser(true);
		// Waits for the request coroutine to finish before request.response is read.
		yield return StartCoroutine(request.Send(null));
		JsonData jsonData = JsonMapper.ToObject(request.response.result);
		LoginJSONContainer loginObject =
			JsonMapper.ToObject<LoginJSONContainer>(jsonData["login"].ToJson());
		// After the profile is loaded from the response's login object, ChangeStatus refreshes the
		// labels to show the token and the new profile ID.
		ProfileManager.GetInstance().Load(loginObject);
		
		ChangeStatus();
	}
	
	/// <summary>
	/// Creates the user.
	/// </summary>
	private IEnumerator CreateUser(string templateID)
	{
		NetworkRequest request = PLNetworkManager.Instance.CreateUser(null);
		yield return StartCoroutine(request.Send(null));
		JsonData jsonData = JsonMapper.ToObject(request.response.result);
		PLNetworkManager.Instance.accessToken = (string)jsonData["access_token"];
	}
	
	
	/// <summary>
	/// Debugs the user.
	/// </summary>
	private IEnumerator DebugUser(string templateID)
	{
		// Asks the server for a user built from the given template, then loads the returned login
		// object into the profile the same way LoginUser does.
		NetworkRequest request = PLNetworkManager.Instance.SetDebugUser(templateID);
		yield return StartCoroutine(request.Send(null));
		
		JsonData jsonData = JsonMapper.ToObject(request.response.result);
		LoginJSONContainer loginObject =
			JsonMapper.ToObject<LoginJSONContainer>(jsonData["login"].ToJson());
		ProfileManager.GetInstance().Load(loginObject);
	}
	
	
	/// <summary>
	/// Updates the master.
	/// </summary>
	private IEnumerator UpdateMaster()
	{
		// Each call sends its request and returns at once, so the five requests run side by side
		// and their callbacks fire whenever responses arrive; only the passive skill, material and
		// monster responses are applied, and the coroutine itself ends after one frame.
		UpdatePassiveSkillMaster();
		UpdateEnemySkillMaster();
		UpdateItemMaster();
		UpdateMaterialMaster();
		UpdateMonsterMaster();
        yield return 0;
	}

	private void UpdateActiveSkillMaster()
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowActiveSkillMaster(false);
		request.Send((response) => 
		{
            return;
		}, null);
	}

	private void UpdatePassiveSkillMaster()
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowPassiveSkillMaster(false);
		request.Send((response) => 
		{
			// The whole response body is parsed as an array and handed to
			// SkillManager.PopulatePassiveSkills.
			PassiveSkillJSONContainer[] jsons = JsonMapper.ToObject<PassiveSkillJSONContainer[]>(response.result);
			SkillManager.GetInstance().PopulatePassiveSkills(jsons);
            return;
		}, null);
	}
	private void UpdateEnemySkillMaster()
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowEnemySkillMaster(false);
		request.Send((response) => 
		{
            return;
		}, null);
	}
	private void UpdateItemMaster()
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowItemMaster(false);
		request.Send((response) => 
		{
            return;
		}, null);
	}
	private void UpdateInventoryMaster()
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowInventoryMaster(false);
		request.Send((response) => 
		{
            return;
		}, null);
	}
	private void UpdateMaterialMaster()
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowMaterialMaster(false);
		request.Send((response) => 
		{
			MaterialArchetypeJSONContainer[] jsons = JsonMapper.ToObject<MaterialArchetypeJSONContainer[]>(response.result);
			// The material and monster callbacks likewise parse the full body as an array and pass
			// it to MonsterManager.
			MonsterManager.GetInstance().PopulateMaterialTable(jsons);
            return;
		}, null);
	}
	private void UpdateMonsterMaster()
	{
		NetworkRequest request = PLNetworkManager.Instance.ShowMonsterMaster(false);
		request.Send((response) => 
		{
			MonsterArchetypeJSONContainer[] jsons = JsonMapper.ToObject<MonsterArchetypeJSONContainer[]>(response.result);
			MonsterManager.GetInstance().PopulateMonsterTable(jsons);
            return;
		}, null);
	}

	
	/// <summary>
	/// Clears the API cache.
	/// </summary>
	private void ClearAPICache()
	{
		// Nothing happens unless clearAPINames is set; when it is, every PlayerPrefs key is
		// deleted.
		if(this.clearAPINames == null) return;
        PlayerPrefs.DeleteAll();

    }

	private void PurchasePremiumCurrency()
	{
		// Does nothing when running in the editor.
		if(Application.isEditor) return;
		
		PurchaseManager purchaseManager = PurchaseManager.GetInstance();
		// Every path below hides this overlay again: product info received, product info failed,
		// RequestProductPriceInfo returning false, or the second callback of
		// UpdateProductIdentifiers.
		LoadingIndicator.Show(LoadingIndicatorType.Overlay, "通信中...", true, null, 1f);
		PurchaseManager.UpdateProductIdentifiers(items=>
		{
			// A pending purchase found here is only logged, not processed.
			string productIdentifier = PurchaseManager.CheckPendingPurchase();
			if(productIdentifier != null) {
				Debug.Log("PurchasePremiumCurrency CheckPendingPurchase productIdentifier:" + productIdentifier);
			}
			
			Debug.Log("PurchasePremiumCurrency");
			purchaseManager.callbackRequestProduct = (productInfoList) =>
			{
				foreach(SKProduct productInfo in productInfoList.Values) {
					Debug.Log("productInfo productIdentifier:" + productInfo.productIdentifier + " localizedTitle:" + productInfo.localizedTitle + " localizedPriceString:" + productInfo.localizedPriceString);
				}
				LoadingIndicator.Hide();
				
				Debug.Log("PurchasePremiumCurrency net.example.pocketlabyrinth.stone10");
				// Once prices arrive, a single fixed product identifier is requested for purchase.
				RequestPurchasingProduct("net.example.pocketlabyrinth.stone10");
			};
			purchaseManager.callbackRequestProductFailed = (error) =>
			{
                LoadingIndicator.Hide();
			};
			if( !purchaseManager.RequestProductPriceInfo() ) LoadingIndicator.Hide();
		}, ()=>
		{
			
			LoadingIndicator.Hide();
		});
	}
	
	/// <summary>
	/// Requests the purchasing product.
	/// </summary>
	private void RequestPurchasingProduct(string productIdentifier)
	{
		// The bought, cancelled and failed callbacks only log; OnDestroy clears them.
		PurchaseManager.GetInstance().callbackBought = ()=>
		{
			Debug.Log("RequestPurchasingProduct callbackBought");
		};
		PurchaseManager.GetInstance().callbackCancelled = ()=>
		{
			Debug.Log("RequestPurchasingProduct callbackCancelled");
		};
		PurchaseManager.GetInstance().callbackFailed = ()=>
		{
			Debug.Log("RequestPurchasingProduct callbackFailed");
		};
		Debug.Log("RequestPurchasingProduct productIdentifier:" + productIdentifier);
		PurchaseManager.GetInstance().RequestPurchasingProduct(productIdentifier);
	}


    /// <summary>
    /// Adds the monster.
    /// </summary>
    /// <param name="monster_id">Monster identifier.</param>
    private void AddMonster( string monster_id )
    {
        // Asks the server to add the chosen archetype; the response carries a list of updates, and
        // the one whose uri is the login/user.json endpoint under the API root and version holds
        // the refreshed login data.
        NetworkRequest request = PLNetworkManager.Instance.DebugAddMonster( monster_id );
        request.Send((response) =>
        {
            // login
            Update updateParam = Array.Find(response.updates,
                                      update => (update.uri == ServerInfo.APIServerRoot + ServerInfo.APIVersion + "/login/user.json" ));

            // That update's content is parsed, and its login object is loaded into the profile.
            JsonData jsonData = JsonMapper.ToObject(updateParam.content);

            LoginJSONContainer loginObject =
                JsonMapper.ToObject<LoginJSONContainer>(jsonData["login"].ToJson());
            ProfileManager.GetInstance().Load(loginObject);

        }, null);
           
    }

	/// <summary>
	/// Clears the delegates this item set on the singleton, so the singleton keeps none pointing
	/// into a destroyed component.
	/// </summary>
	private void OnDestroy()
	{
		PurchaseManager purchaseManager = PurchaseManager.GetInstance();
		if(purchaseManager != null) {
			purchaseManager.callbackRequestProduct = null;
			purchaseManager.callbackBought = null;
			purchaseManager.callbackCancelled = null;
			purchaseManager.callbackFailed = null;
		}
	}
}
