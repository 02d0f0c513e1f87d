/*
 * Drives the lobby screen of a Unity game. It loads each bottom tab group from Resources only when
 * first needed, switches tabs by hiding one group and showing the next, and runs a queue of
 * startup checks each time the lobby is entered. Start waits for master data, then InitLobbyUI
 * fills enteringLobbySequence with steps such as atlases, raid data, campaigns, announcements,
 * login bonus, PvP rewards and raid results. Each step calls NextEnteringLobbySequence when it is
 * done, until FinishEnteringLobbySequence opens a custom URL target, a stored initial callback or
 * the Home tab. Public JumpTo methods let other code open a given tab and sub view, and the class
 * also answers FiveRocks placement actions, shows shared dialogs and loads the battle scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using FiveRocksUnity;

/**
 * ロビー全体画面管理クラス
 */
public class LobbyUIController : GameUIController, FiveRocksActionRequestHandler
{
#region member variables
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only while it still points at this object, so
	/// GetInstance returns null once this lobby is gone and a newer instance is never cleared by an
	/// older one.
	/// </summary>
	private static LobbyUIController sharedInstance;
	/// <summary>
	/// Tab groups already instantiated, keyed by tab state. InitTabGroupByIndex fills it on demand
	/// and every tab switch reads it, so a state must be present here before OpenTab can show or
	/// hide its group.
	/// </summary>
	private Dictionary<LobbySelectionState, GameUIController> mLobbyMenus = new Dictionary<LobbySelectionState, GameUIController>();
	public LabyrinthTabUIController mLabyrinthTabGroup;
	public MonsterNewTabUIController mMonsterTabGroup;
	public GachaTabUIController mGachaTabGroup;
	public ShopTabUIController shopTabUI;
    [SerializeField]
    private EldaRixTabUIController eldaRixTabUI;
    [SerializeField]
    private RaidBossArrivalEffectController raidBossArrivalEffectPrefab;
    /// <summary>
    /// Created from the prefab the first time ShowRaidBossArrivalEffectIfNecessary needs it, then
    /// reused.
    /// </summary>
    private RaidBossArrivalEffectController raidBossArrivalEffect = null;
	public OthersTabUIController mOthersTabGroup;
	public GameObject mFogTransitionPrefab;
	[SerializeField]
	private MessageListViewController messageListView;
	[SerializeField]
	private MonsterInfoUIController monsterInfoUI;
    [SerializeField]
    private MonsterInfoUIController materialInfoUI;
	[SerializeField]
	private PopupUIController popupUI;
	[SerializeField]
	private BadgeUIController friendGachaBadgeUI;
	[SerializeField]
	private BadgeUIController friendRequestBadgeUI;
	[SerializeField]
	private LoginBonusUIController loginBonusUIPrefab;
	/// <summary>
	/// Built from its prefab the first time CheckLoginBonus needs it and reused on later lobby
	/// entries; the PvP ranking dialog, support bonus and raid result fields below follow the same
	/// create-once pattern.
	/// </summary>
	private LoginBonusUIController loginBonusUI;
	[SerializeField]
	private PvpStartupRankingRewardDialogController pvpStartupRankingRewardDialogPrefab;
	private PvpStartupRankingRewardDialogController pvpStartupRankingRewardDialog;
    [SerializeField]
    private SupportBonusUIController supportBonusUIPrefab;
    private SupportBonusUIController supportBonusUI;
	[SerializeField]
	protected UserDetailViewController userDetailView;
    [SerializeField]
    private RaidResultUIController raidResultUIPrefab;
    private RaidResultUIController raidResultUI;
	[SerializeField]
	private UITextureWithURL pvpBackgroundTexture;
	/// <summary>
	/// Current and previous tab. OpenTab moves the current value into the previous one before
	/// switching, and CancelTransition and ResumePreviousSelectionState go back to it. The current
	/// value also picks the glowing button in EnableTabButtons by its integer value.
	/// </summary>
	private LobbySelectionState mLobbySelectionState;
	private LobbySelectionState prevLobbySelectionState;
	/// <summary>
	/// Bottom tab buttons, indexed in the same order as the integer values of LobbySelectionState,
	/// because EnableTabButtons and DestroyUnusedUIs compare a button index with a cast state.
	/// </summary>
	public GameObject[] mLobbyButtons;
	[SerializeField]
	private LobbyWebViewController webView;
	private GachaAnimationController gachaAnimation;
	private AsyncOperation loadingGachaAnimationAsyncOperation;
	/// <summary>
	/// Guards StartLoadingGachaAnimation so the additive gacha scene is loaded only once at a time.
	/// </summary>
	private bool isLoadingGachaAnimation;
	/// <summary>
	/// Raid data filled by CheckRaidEvent and read by IsRaidAvailable and the raid boss arrival
	/// effect.
	/// </summary>
	private RaidEvent currentRaidEvent;
	private List<Raid> currentRaids;
	[SerializeField]
	private GameObject mLabyrinthTabGroupPrefab;
	[SerializeField]
	private GameObject mMonsterNewTabGroupPrefab;
	[SerializeField]
	private GameObject mGachaTabGroupPrefab;
	[SerializeField]
	private GameObject shopTabUIPrefab;
	[SerializeField]
	private GameObject eldaRixTabUIPrefab;
	[SerializeField]
	private GameObject mOthersTabGroupPrefab;
	[SerializeField]
	private Transform tabGroupParent;
	/// <summary>
	/// True between BeginTransition and EndTransition; while it is set, OpenTab and
	/// DidPressBackButton drop their request.
	/// </summary>
	private bool isUITransitting;
	/// <summary>
	/// Queue of startup steps consumed front first by NextEnteringLobbySequence. Each step must end
	/// by calling NextEnteringLobbySequence exactly once on every path, or the remaining steps and
	/// FinishEnteringLobbySequence never run.
	/// </summary>
	private List<System.Action> enteringLobbySequence = new List<System.Action>();
	/// <summary>
	/// Tabs opened with history recording on, oldest first. DidPressBackButton removes the last
	/// entry and reopens the one before it.
	/// </summary>
	private List<LobbySelectionState> tabHistory = new List<LobbySelectionState>();
	[HideInInspector]
	public string lastJumpedRegionID = string.Empty;
#endregion

#region Unity
	private void Awake ()
	{
		sharedInstance = this;
	}

	private void Start ()
	{
		isEnterLabyrinth = false;
		// InitLobbyUI runs once master data is complete, either at once or from the completion
		// callback of the update request.
		if (!MasterDataManager.GetInstance().IsComplete()) {
			MasterDataManager.GetInstance().StartUpdateMasterDataRequest(() => {
				InitLobbyUI();
			});
		} else {
			InitLobbyUI();
		}

		// Handlers are added here and removed in OnDestroy, so FiveRocks events never reach a
		// destroyed lobby.
		FiveRocks.OnPlacementContentReady += OnPlacementContentReady;
		FiveRocks.OnPlacementContentDismiss += OnPlacementContentDismiss;
		FiveRocks.OnPlacementContentClick += OnPlacementContentClick;
	}

    /**
     * Resourcesフォルダからロード
     **/
    private void LoadPrefabFromResources(string name, System.Action<GameObject> didFinishDelegate = null)
    {
        StartCoroutine(_LoadPrefabFromResources(name, didFinishDelegate));
    }

    /// <summary>
    /// Loads the asset asynchronously and hands it to the delegate cast as a GameObject; an asset
    /// that is missing or of another type arrives as null. The delegate runs from the coroutine
    /// after the load completes.
    /// </summary>
    private IEnumerator _LoadPrefabFromResources(string name, System.Action<GameObject> didFinishDelegate = null)
    {
        ResourceRequest request = Resources.LoadAsync(name);
        yield return request;

        GameObject prefab = request.asset as GameObject;
        if(didFinishDelegate != null)
        {
            didFinishDelegate(prefab);
        }
    }

    /// <summary>
    /// Adds one instance of the prefab under tabGroupParent. The ContainsKey check keeps a second
    /// finished load for the same state from adding a duplicate entry. Local position and scale are
    /// reset because assigning transform.parent keeps the world transform.
    /// </summary>
    private void InstantiateTabGroup(GameObject prefab, LobbySelectionState state)
    {
        if (mLobbyMenus.ContainsKey(state)) {
            return;
        }
        GameObject newObj = Instantiate(prefab) as GameObject;
        newObj.transform.parent = tabGroupParent;
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localScale = Vector3.one;
        mLobbyMenus.Add(state, newObj.GetComponent<GameUIController>());
    }

    /// <summary>
    /// Makes sure the tab group for state exists, then runs didFinishDelegate. A group already in
    /// mLobbyMenus calls it at once; otherwise the prefab is loaded from Resources first, so the
    /// delegate runs on a later frame and callers must do all tab work inside it. A state the
    /// switch does not list, such as Unknown, never calls the delegate.
    /// </summary>
    private void InitTabGroupByIndex(LobbySelectionState state, System.Action didFinishDelegate = null)
    {
        if (mLobbyMenus.ContainsKey(state)) {
            if(didFinishDelegate != null)
            {
                didFinishDelegate();
            }
            return;
        }

        switch (state) {
            case LobbySelectionState.Home:
                LoadPrefabFromResources("LabyrinthTabGroup", (prefab) => {
                    mLabyrinthTabGroupPrefab = prefab;
                    InstantiateTabGroup(mLabyrinthTabGroupPrefab, state);
                    mLabyrinthTabGroup = mLobbyMenus[state] as LabyrinthTabUIController;
                    mLabyrinthTabGroup.Init ();
                    if(didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
                break;
            case LobbySelectionState.Monster:
                LoadPrefabFromResources("MonsterNewTabUIGroup", (prefab) => {
                    mMonsterNewTabGroupPrefab = prefab;
                    InstantiateTabGroup(mMonsterNewTabGroupPrefab, state);
                    mMonsterTabGroup = mLobbyMenus[state] as MonsterNewTabUIController;
                    mMonsterTabGroup.Init ();
                    if(didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
                break;
            case LobbySelectionState.Gacha:
                LoadPrefabFromResources("GachaTabGroup", (prefab) => {
                    mGachaTabGroupPrefab = prefab;
                    InstantiateTabGroup(mGachaTabGroupPrefab, state);
                    mGachaTabGroup = mLobbyMenus[state] as GachaTabUIController;
                    // The gacha group is hidden without animation instead of receiving Init like
                    // the other groups.
                    mGachaTabGroup.Hide(false, null);
                    if(didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
                break;
			case LobbySelectionState.Shop:
				LoadPrefabFromResources("ShopTabGroup", (prefab) => {
					shopTabUIPrefab = prefab;
					InstantiateTabGroup(shopTabUIPrefab, state);
					shopTabUI = mLobbyMenus[state] as ShopTabUIController;
					shopTabUI.Init ();
					if(didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				});
            break;
            case LobbySelectionState.EldaRix:
                LoadPrefabFromResources("EldaRixTabUI", (prefab) => {
                    eldaRixTabUIPrefab = prefab;
                    InstantiateTabGroup(eldaRixTabUIPrefab, state);
                    eldaRixTabUI = mLobbyMenus[state] as EldaRixTabUIController;
                    eldaRixTabUI.Init ();
                    if(didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
                break;
            case LobbySelectionState.Others:
                LoadPrefabFromResources("OthersTabGroup", (prefab) => {
                    mOthersTabGroupPrefab = prefab;
                    InstantiateTabGroup(mOthersTabGroupPrefab, state);
                    mOthersTabGroup = mLobbyMenus[state] as OthersTabUIController;
                    mOthersTabGroup.Init ();
                    if(didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
                break;
        }
    }

	private void InitLobbyUI ()
	{
		isEnterLabyrinth = false;
		LoadingIndicator.GetInstance().SetBehaviorForIdling();
		//ロード済みマスタデータリストが作成されているか確認する。（起動間隔が短かかった場合のデータ乖離対策）
		SkillManager.GetInstance ();
		MonsterManager.GetInstance ();
		//ミッションリセット。外部ブラウザでバトルした時の対策。
		LabyrinthMissionManager.Reset ();
		
		// Unknown means the first OpenTab has no previous group to hide and goes straight to
		// TransitUITo. Tab buttons stay disabled until the first transition ends.
		mLobbySelectionState = LobbySelectionState.Unknown;
		EnableTabButtons (false);
		webView.Hide();
		
		UpdateUI ();
		
		// The current BGM fades over 0.7 seconds and the home track starts 0.5 seconds later.
		AudioManager.GetInstance ().FadeOutBGM (0.7f);
		QUABERENActionDelay.Action (0.5f).Play(() => {
			AudioManager.GetInstance ().PlayBGM ("BGM_Home");
		});
		
		PLLuaManager.GetInstance ().ChangeLobby ();

		// On a day change the player is sent back to the title and no entry steps are queued.
		if(ForceReloginIfNecessary())
		{
			return;
		}

		// Steps are queued only after continent data arrives. Order matters: atlases come first,
		// then CheckRaidEvent, whose cached raid data CheckRaidResult reads through
		// IsRaidAvailable. The tutorial flags decide which later checks run, and announcements are
		// skipped in the editor. On failure the player sees an alert and returns to the title
		// screen.
		GetContinents(() => {
			enteringLobbySequence.Add(CreateAdditionalThumbnailAtlases);
			enteringLobbySequence.Add(() => {
				CheckRaidEvent(NextEnteringLobbySequence);
			});
			if (PLLuaManager.GetInstance().GetBoolValue("Flag.isFirstMonsterEvolutionTutorialEnded", false) == true) {
				enteringLobbySequence.Add(CheckCampaign);
			}
			if (PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded", false) == true) {
				if (!Application.isEditor) {
					enteringLobbySequence.Add(CheckAnnouncements);
				}
				enteringLobbySequence.Add(CheckLoginBonus);
				enteringLobbySequence.Add(CheckPvpDailyRanking);
				enteringLobbySequence.Add(ShowBotRewardRequest);
				enteringLobbySequence.Add(CheckRaidResult);
			}
			
			StartEnteringLobbySequence ();
		}, () => {
			QUABERENAlertView.Show("通信エラー", "データを取得できませんでした。\n" + "タイトル画面に戻ります。", "OK", () => {
				if (AudioManager.GetInstance () != null) {
					AudioManager.GetInstance ().PlaySE ("MenuConfirm");
				}
				LoadingIndicator.GetInstance().SetBehaviorForTitleToLobby();
				Application.LoadLevel("TitleScreen");
			});
		});
	}

	void OnApplicationPause(bool pause)
	{
		if (pause) {
		} else {
			// When the app comes back to the foreground, a URL scheme received while in the
			// background is acted on right away.
			HandleCustomURLScheme();
		}
	}

	/// <summary>
	/// Acts on the pending CustomURLScheme. Every jump type counts as handled, deletes the scheme
	/// so it does not run again, and returns true, which tells FinishEnteringLobbySequence to skip
	/// opening Home. A jump whose required parameter is missing is still deleted, with no jump
	/// made. Campaign codes are processed only after the first monster evolution tutorial and
	/// return false without deleting the scheme.
	/// </summary>
	private bool HandleCustomURLScheme()
	{
		bool didHandle = false;
		if (CustomURLScheme.type == CustomURLScheme.Type.Campaign) {
			if (PLLuaManager.GetInstance().GetBoolValue("Flag.isFirstMonsterEvolutionTutorialEnded", false) == true) {
				CampaignHandler handler = GetComponent<CampaignHandler>();
				if (handler != null) {
					handler.PrepareToCheckCampaign();
					handler.CheckCampaign(() => {
						UpdateUI();
						QUABERENAlertView.Show(string.Empty, "キャンペーンコードを使用しました。", "OK", () => {
							if (AudioManager.GetInstance () != null) {
								AudioManager.GetInstance ().PlaySE ("MenuConfirm");
							}
						});
					}, () => {
						// Do Nothing
					});
				}
			}
			return false;
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpGacha) {
			didHandle = true;
			if (CustomURLScheme.parameters != null && CustomURLScheme.parameters.ContainsKey("gacha_id")) {
				JumpToGacha(CustomURLScheme.parameters["gacha_id"], true);
			} else {
				JumpToGacha(true);
			}
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpShop) {
			didHandle = true;
			JumpToShopMenu(true);
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpSpot) {
			didHandle = true;
			if (CustomURLScheme.parameters != null && CustomURLScheme.parameters.ContainsKey("spot_id")) {
				JumpToContinentViewForSpot(CustomURLScheme.parameters["spot_id"], true);
			}
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpRegion) {
			didHandle = true;
			if (CustomURLScheme.parameters != null && CustomURLScheme.parameters.ContainsKey("region_id")) {
				JumpToSpotDetailViewForRegion(CustomURLScheme.parameters["region_id"], true);
			}
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpEvent) {
			didHandle = true;
			if (CustomURLScheme.parameters != null) {
				if (CustomURLScheme.parameters.ContainsKey("region_id")) {
					JumpToEventDetailViewForRegion(CustomURLScheme.parameters["region_id"], true);
				} else if (CustomURLScheme.parameters.ContainsKey("continent_id")) {
					JumpToTraversalEventViewForContinent(CustomURLScheme.parameters["continent_id"], true);
				}
			}
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpNews) {
			didHandle = true;
			JumpToHome(true);
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpMessage) {
			didHandle = true;
			JumpToMessageBox(true);
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpFriends) {
			didHandle = true;
			JumpToFriendMenu(true);
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpBingo) {
			didHandle = true;
			JumpToBingo(true);
		} else if (CustomURLScheme.type == CustomURLScheme.Type.JumpPvP) {
			didHandle = true;
			JumpToPvpView(true);
		} else if (CustomURLScheme.type == CustomURLScheme.Type.ShowEvent) {
			didHandle = true;
			if (CustomURLScheme.parameters != null && CustomURLScheme.parameters.ContainsKey("region_id")) {
				string regionID = CustomURLScheme.parameters["region_id"];
				// Only ShowEventDetailView is called on the Home tab group; no OpenTab call is
				// made here.
				InitTabGroupByIndex(LobbySelectionState.Home, () => {
					mLabyrinthTabGroup.ShowEventDetailView(regionID);
				});
			}
		} else if (CustomURLScheme.type == CustomURLScheme.Type.OpenURL) {
			didHandle = true;
			// A leading "ohttp" is rewritten to "http" before the system browser opens the URL, so
			// an "ohttps" prefix becomes "https"; other URLs pass unchanged.
			Application.OpenURL(System.Text.RegularExpressions.Regex.Replace(CustomURLScheme.url, "^ohttp", "http"));
		} else if (CustomURLScheme.type == CustomURLScheme.Type.OpenURLInWebView) {
			didHandle = true;
			ShowWebViewWithURL(CustomURLScheme.url);
		}
		if (didHandle) {
			CustomURLScheme.Delete();
		}
		return didHandle;
	}

	/// <summary>
	/// Only the url is replaced. Whether anything happens depends on the CustomURLScheme.type
	/// already set, for example OpenURL or OpenURLInWebView.
	/// </summary>
	public void OpenURL(string url)
	{
		CustomURLScheme.url = url;
		HandleCustomURLScheme();
	}

	private void StartEnteringLobbySequence()
	{
		NextEnteringLobbySequence();
	}

	/// <summary>
	/// Takes the first queued step and runs it. Null entries are skipped by recursing, and an empty
	/// queue ends the sequence. The step is removed before it runs, so a step that calls back at
	/// once sees only the steps after it.
	/// </summary>
	private void NextEnteringLobbySequence()
	{
		if (enteringLobbySequence.Count < 1) {
			FinishEnteringLobbySequence();
			return;
		}
		System.Action nextStep = enteringLobbySequence[0];
		enteringLobbySequence.RemoveAt(0);
		if (nextStep != null) {
			nextStep();
		} else {
			NextEnteringLobbySequence();
		}
	}

	/// <summary>
	/// Picks what the lobby shows once every entry step is done, in priority order: a handled
	/// custom URL scheme, then a stored initialCallback, which is cleared after one use, and
	/// otherwise the Home tab at its root. In each branch didShowDelegate raises the "OnEnterLobby"
	/// Lua event after the view is up. For the initial callback it is passed as the last argument,
	/// so that method must take a trailing System.Action and call it.
	/// </summary>
	private void FinishEnteringLobbySequence()
	{
		System.Action didShowDelegate = () => {
			PLLuaManager.GetInstance().RaiseEvent("OnEnterLobby", new object[]{});
		};

		if (HandleCustomURLScheme()) {
			didShowDelegate();
			return;
		}

		if (initialCallback != null) {
			// Example: after SetInitialCallback("JumpToPvpView", false) the arguments become
			// [false, didShowDelegate], which CallMethod matches to JumpToPvpView(bool,
			// System.Action).
			List<object> arguments = new List<object>(initialCallbackArguments);
			arguments.Add(didShowDelegate);
			CallMethod(initialCallback, arguments.ToArray());
			initialCallback = null;
		} else {
			InitTabGroupByIndex (LobbySelectionState.Home, () => {
				mLabyrinthTabGroup.PopToRoot (false);
				ShowHomeTab(true, () => {
					// The effect method receives the delegate; it is called here directly only
					// when that method returns false.
					if (!mLabyrinthTabGroup.mRegionViewGroup.PlayClearContinentEffectIfNecessary(didShowDelegate)) {
						didShowDelegate();
					}
				});
			});
		}
	}

	/// <summary>
	/// Shows an overlay while extra thumbnail atlases are built, then hides it and continues the
	/// sequence.
	/// </summary>
	private void CreateAdditionalThumbnailAtlases()
	{
		LoadingIndicator.Show(LoadingIndicatorType.Overlay, "ロード中...", true, null, 1.0f);
		AtlasManager.CreateAdditionalThumbnailAtlases(() => {
			LoadingIndicator.Hide(true, 0.1f);
			NextEnteringLobbySequence();
		});
	}

	/// <summary>
	/// CheckCampaign returning true means the handler has taken over and will call one of the two
	/// delegates; both refresh the social bar labels and continue. With no handler, or a false
	/// result, the sequence continues at once.
	/// </summary>
	private void CheckCampaign()
	{
		System.Action nextStep = () => {
			SocialBarUIController.GetInstance().UpdateLabels(false);
			NextEnteringLobbySequence();
		};
		CampaignHandler handler = GetComponent<CampaignHandler>();
		if (handler != null && handler.CheckCampaign(nextStep, nextStep)) {
			return;
		}
		NextEnteringLobbySequence();
	}

	/// <summary>
	/// Shows at most one new announcement per lobby entry. Seen URLs are kept as a JSON array in
	/// PlayerPrefs and pruned to the URLs of current announcements. The first current URL not yet
	/// seen is added, saved and shown in the web view, whose close continues the sequence. Example:
	/// seen [A, X] and current [A, B, C] store [A, B] and show B; C appears on the next entry. A
	/// failed request simply continues.
	/// </summary>
	private void CheckAnnouncements()
	{
		AnnouncementManager announcementManager = AnnouncementManager.GetInstance();
		announcementManager.UpdateAnnouncementListRequest(() => {
			Announcement[] announcements = announcementManager.GetAnnouncementList(DateTime.Now);
			List<string> requireURLs = new List<string>();
			foreach (Announcement announcement in announcements) {
				requireURLs.Add(announcement.url);
			}
			string announcementURLDefaultsKey = "SeenAnnouncementURLs";
			List<string> seenURLs;
			if (PlayerPrefs.HasKey(announcementURLDefaultsKey)) {
				seenURLs = new List<string>(JsonMapper.ToObject<string[]>(PlayerPrefs.GetString(announcementURLDefaultsKey)));
			} else {
				seenURLs = new List<string>();
			}
			// The loop runs backwards so RemoveAt never shifts an item that has not been checked
			// yet.
			for (int i = seenURLs.Count - 1; i >= 0; --i) {
				if (requireURLs.Contains(seenURLs[i]) != true) {
					seenURLs.RemoveAt(i);
				}
			}
			foreach (string requireURL in requireURLs) {
				if (seenURLs.Contains(requireURL) != true) {
					seenURLs.Add(requireURL);
					PlayerPrefs.SetString(announcementURLDefaultsKey, JsonMapper.ToJson(seenURLs.ToArray()));
					PlayerPrefs.Save();
					ShowWebViewWithURL(requireURL, () => {
						NextEnteringLobbySequence();
					});
					return;
				}
			}
			PlayerPrefs.SetString(announcementURLDefaultsKey, JsonMapper.ToJson(seenURLs.ToArray()));
			PlayerPrefs.Save();
			NextEnteringLobbySequence();
		}, () => {
			NextEnteringLobbySequence();
		});
	}

	/// <summary>
	/// Two requests run in turn: the login bonus card for the UI, then the claim itself. While the
	/// overlay is up, the network manager's own indicator is off. Every path, success or either
	/// failure, hides the overlay and turns that indicator back on before continuing.
	/// </summary>
	private void CheckLoginBonus()
	{
		Profile profile = ProfileManager.GetInstance ().currentProfile;
		PLNetworkManager.Instance.SetIsShowLoadingIndicator(false);
		LoadingIndicator.Show(LoadingIndicatorType.Overlay, "通信中...", true, null, 1.0f);
		LoginBonusManager loginBonusManager = LoginBonusManager.GetInstance ();
		loginBonusManager.UpdateLoginBonusCardRequest((loginBonusCard, nextLoginBonusCard) => {
			if (loginBonusUI == null) {
				loginBonusUI = Instantiate(loginBonusUIPrefab) as LoginBonusUIController;
				loginBonusUI.transform.parent = GameUIUtility.FindComponentInParents<UIAnchor>(gameObject).transform;
				loginBonusUI.transform.localScale = Vector3.one;
				loginBonusUI.transform.localPosition = loginBonusUIPrefab.transform.localPosition;
			}
			loginBonusUI.Hide(false);
			loginBonusUI.SetLoginBonusCard(loginBonusCard);
			
			loginBonusManager.ReceiveLoginBonusRequest((loginBonus, isExpired) => {
				LoadingIndicator.Hide(true, 0.1f);
				PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
				// Only a claimed, unexpired bonus opens the UI; closing it continues the sequence.
				// Closing its reward dialog raises "OnReceiveLoginBonus" with the day, the
				// received and next content names, and the total and continuous login counts.
				if (!isExpired && loginBonus != null) {
					ProfileManager.GetInstance ().currentProfile.UpdateReceivedMonstersAndMaterials (loginBonus.content);
					loginBonusUI.SetReceivedLoginBonusID(loginBonus.id);
					loginBonusUI.didCloseDelegate = () => {
						NextEnteringLobbySequence();
					};
					loginBonusUI.didCloseRewardDialogDelegate = () => {
						int day = loginBonusUI.GetReceivedLoginBonusDay();
						string contentName = QUABERENLuaManager.CSharpToLuaStringConverter(Content.GetContentName(loginBonusUI.GetReceivedLoginBonusContent()));
						string nextContentName = QUABERENLuaManager.CSharpToLuaStringConverter(Content.GetContentName(loginBonusUI.GetNextLoginBonusContent()));
						PLLuaManager.GetInstance().RaiseEvent("OnReceiveLoginBonus", new object[]{day, contentName, nextContentName, profile.totalLoginCount, profile.continuousLoginCount});
					};
					loginBonusUI.Show();
				} else {
					NextEnteringLobbySequence();
				}
			}, () => {
				LoadingIndicator.Hide(true, 0.1f);
				PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
				NextEnteringLobbySequence();
			});
		}, () => {
			LoadingIndicator.Hide(true, 0.1f);
			PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
			NextEnteringLobbySequence();
		});
	}

	/// <summary>
	/// Rewards are sorted newest totaled_at first, so rewards[0] is the latest ranking and is
	/// stored as pvpLastRanked. The dialog opens after 0.5 seconds. On close, if no initial
	/// callback is pending, the lobby is set to finish on the PvP view. No rewards or a failed
	/// request continue at once.
	/// </summary>
	private void CheckPvpDailyRanking()
	{
		PvpManager.GetInstance().GetDailyRankingRewards(rewards => {
			ProfileManager.GetInstance ().UpdateProfile(() => {
				if (rewards != null && rewards.Count >= 1) {
					rewards.Sort((_1, _2) => {
						return -DateTime.Compare(ApplicationManager.GetInstance().GetLocalDateTime(_1.totaled_at), ApplicationManager.GetInstance().GetLocalDateTime(_2.totaled_at));
					});
					if (pvpStartupRankingRewardDialog == null) {
						pvpStartupRankingRewardDialog = Instantiate(pvpStartupRankingRewardDialogPrefab) as PvpStartupRankingRewardDialogController;
						pvpStartupRankingRewardDialog.transform.parent = GameUIUtility.FindComponentInParents<UIAnchor>(gameObject).transform;
						pvpStartupRankingRewardDialog.transform.localScale = Vector3.one;
						pvpStartupRankingRewardDialog.transform.localPosition = pvpStartupRankingRewardDialogPrefab.transform.localPosition;
					}
					pvpStartupRankingRewardDialog.Hide(false);

					ProfileManager.GetInstance().currentProfile.preferences.lastReceivedPvpDailyReward = null;
					ProfileManager.GetInstance().currentProfile.preferences.pvpLastRanked = rewards[0].totaled_at;
					PlayerPrefs.Save();

					QUABERENActionDelay.Action(0.5f).Play(() => {
						pvpStartupRankingRewardDialog.SetUp(rewards);
						pvpStartupRankingRewardDialog.didCloseDelegate = () => {
							SocialBarUIController.GetInstance().UpdateLabels(false);
							if (string.IsNullOrEmpty(initialCallback)) {
								SetInitialCallback("JumpToPvpView", false);
							}
							NextEnteringLobbySequence();
						};
						pvpStartupRankingRewardDialog.Show();
					});
				} else {
					NextEnteringLobbySequence();
				}
			});
		}, () => {
			NextEnteringLobbySequence();
		});
	}

	/// <summary>
	/// Shows the support bonus dialog when the bot reward request returns any rewards. Its close
	/// refreshes the friend gacha badge and continues. The close delegate is set only when the
	/// dialog is first created.
	/// </summary>
	private void ShowBotRewardRequest()
	{
        BotManager.GetInstance().UpdateRewardRequest((rewards, botRewardExp) => {
			if (rewards != null && rewards.Length > 0) {
                if(supportBonusUI == null) {
                    supportBonusUI = Instantiate(supportBonusUIPrefab) as SupportBonusUIController;
                    supportBonusUI.transform.parent = GameUIUtility.FindComponentInParents<UIAnchor>(gameObject).transform;
                    supportBonusUI.transform.localScale = Vector3.one;
                    supportBonusUI.transform.localPosition = loginBonusUIPrefab.transform.localPosition;
                    supportBonusUI.didCloseDelegate = () => {
                        UpdateFriendGachaCount();
                        NextEnteringLobbySequence();
                    };
                }
                supportBonusUI.Hide(false);
                supportBonusUI.SetUp(rewards, botRewardExp);
                supportBonusUI.Show();
            } else {
				NextEnteringLobbySequence();
			}
		}, () => {
			NextEnteringLobbySequence();
		});
	}

    /// <summary>
    /// Skipped when raids are unavailable. Otherwise each raid result that is neither received nor
    /// under_holding is shown one after another, and the sequence resumes after the last one.
    /// </summary>
    private void CheckRaidResult()
    {
        if(!IsRaidAvailable()) {
            NextEnteringLobbySequence();
            return;
        }

        RaidManager.GetInstance().GetRaidResultList((raidResults) => {
            if(raidResults != null && raidResults.Length >= 1) {
                // The iterator is stepped by hand. Each yielded action shows one result and
                // receives iteration as its close callback, which advances to the next. When the
                // loop in _CheckRaidResult ends, MoveNext runs the code after it, which calls
                // NextEnteringLobbySequence, and then returns false. Example: results A
                // (received), B and C (neither received nor holding) show B, then C, then
                // continue.
                IEnumerator<System.Action<System.Action>> enumerator = _CheckRaidResult(raidResults, NextEnteringLobbySequence).GetEnumerator();
                System.Action iteration = null;
                iteration = () => {
                    if(!enumerator.MoveNext()) {
                        return;
                    }
                    enumerator.Current(iteration);
                };
                iteration();
            } else {
                NextEnteringLobbySequence();
            }
        }, () => {
            NextEnteringLobbySequence();
        });
    }

    /// <summary>
    /// A lazy sequence: nothing runs until MoveNext. didFinishDelegate runs only when enumeration
    /// passes the end, even when no result qualifies.
    /// </summary>
    private IEnumerable<System.Action<System.Action>> _CheckRaidResult(RaidResultJSON[] raidResults, System.Action didFinishDelegate = null)
    {
        foreach(var raidResult in raidResults) {
            if(!raidResult.received && !raidResult.under_holding) {
                yield return (callback) => {
                    ShowRaidResultUI(raidResult.raid_id, callback);
                };
            }
        }
        if(didFinishDelegate != null) {
            didFinishDelegate();
        }
    }

    /// <summary>
    /// Claims the raid result, refreshes the profile, and adds the attend, clear, killed and mvp
    /// reward lists to the local profile. It then shows the result UI, whose close calls
    /// didFinishDelegate. A null result or a failed claim calls didFinishDelegate without showing
    /// anything.
    /// </summary>
    public void ShowRaidResultUI(string raidID, System.Action didFinishDelegate = null)
    {
        RaidManager.GetInstance().ReceiveRaidResult(raidID, (receivedRaidResult) => {
            ProfileManager.GetInstance().UpdateProfile(() => {

                if(receivedRaidResult == null) {
                    if(didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                    return;
                }

                Profile currentProfile = ProfileManager.GetInstance().currentProfile;
                if(receivedRaidResult.rewards != null)
                {
                    currentProfile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.attend);
                    currentProfile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.clear);
                    currentProfile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.killed);
                    currentProfile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.mvp);
                }

                if(raidResultUI == null) {
                    raidResultUI = Instantiate(raidResultUIPrefab) as RaidResultUIController;
                    raidResultUI.transform.parent = gameObject.transform.parent;
                    raidResultUI.transform.localScale = raidResultUIPrefab.transform.localScale;
                    raidResultUI.transform.localPosition = raidResultUIPrefab.transform.localPosition;
                    raidResultUI.Init();
                }
                raidResultUI.SetUp(receivedRaidResult);
                raidResultUI.didCloseDelegate = didFinishDelegate;
                raidResultUI.Show();
            });
        }, () => {
            if(didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

	/// <summary>
	/// Builds a new dialog from Resources on every call. Each of the three buttons destroys it; the
	/// first and second buttons then call their delegates, and cancel calls nothing.
	/// </summary>
	public void ShowChooseRestorationView(string title, string message, System.Action didPressRestoreByUsingInventoriesButtonDelegate, System.Action didPressRestoreByUsingPhilosophersStonesButtonDelegate)
	{
		LoadPrefabFromResources("ChooseRestorationView", (prefab) => {
			GameObject obj = Instantiate(prefab) as GameObject;
			ConfirmViewController confirmView = obj.GetComponent<ConfirmViewController>();
			confirmView.transform.parent = gameObject.transform.parent;
			confirmView.transform.localScale = prefab.transform.localScale;
			confirmView.transform.localPosition = prefab.transform.localPosition;
			confirmView.Hide(false);
			confirmView.didPressFirstButtonDelegate = () => {
				Destroy(confirmView.gameObject);
				didPressRestoreByUsingInventoriesButtonDelegate();
			};
			confirmView.didPressSecondButtonDelegate = () => {
				Destroy(confirmView.gameObject);
				didPressRestoreByUsingPhilosophersStonesButtonDelegate();
			};
			confirmView.didPressCancelButtonDelegate = () => {
				Destroy(confirmView.gameObject);
			};
			confirmView.title = title;
			confirmView.message = message;
			confirmView.Show();
		});
	}

	public void ShowConfirmToDrawGachaView(string backgroundTextureURL, string title, string message, string inventoryID, string inventoryUnit, int cost, int count, System.Action didPressDrawOneTimeButtonDelegate, System.Action didPressDrawMultipleTimesButtonDelegate)
	{
		LoadPrefabFromResources("ConfirmToDrawGachaView", (prefab) => {
			GameObject obj = Instantiate(prefab) as GameObject;
			ConfirmToDrawGachaViewController confirmView = obj.GetComponent<ConfirmToDrawGachaViewController>();
			confirmView.transform.parent = gameObject.transform.parent;
			confirmView.transform.localScale = prefab.transform.localScale;
			confirmView.transform.localPosition = prefab.transform.localPosition;
			confirmView.Hide(false);
			// The first button maps to the multiple-draw delegate and the second to the single
			// draw.
			confirmView.didPressFirstButtonDelegate = () => {
				Destroy(confirmView.gameObject);
				didPressDrawMultipleTimesButtonDelegate();
			};
			confirmView.didPressSecondButtonDelegate = () => {
				Destroy(confirmView.gameObject);
				didPressDrawOneTimeButtonDelegate();
			};
			confirmView.didPressCancelButtonDelegate = () => {
				Destroy(confirmView.gameObject);
			};
			string inventoryName = InventoryManager.GetInstance().GetInventoryName(inventoryID);
			int inventoryCount = ProfileManager.GetInstance().currentProfile.GetInventoryCount(inventoryID);
			confirmView.backgroundTextureURL = backgroundTextureURL;
			confirmView.title = title;
			confirmView.message = message;
			confirmView.inventoryCountLabelText = string.Format("{0}{1}", inventoryCount, inventoryUnit);
			confirmView.drawOneTimeButtonText = string.Format("{0}回ガチャる", 1);
			confirmView.drawOneTimeButtonCostText = string.Format("{0}×{1}{2}", inventoryName, cost, inventoryUnit);
			// Example with cost 5, count 10 and 30 items held: the single draw costs 5 and is
			// enabled, while the multiple button reads 10 draws for 50 and is disabled because 30
			// < 50. With count 1 the multiple button still reads 2 draws at twice the cost, but it
			// is disabled because count < 2.
			confirmView.secondButtonEnabled = count >= 1 && inventoryCount >= cost;
			confirmView.drawMultipleTimesButtonText = string.Format("{0}回ガチャる", Mathf.Max(count, 2));
			confirmView.drawMultipleTimesButtonCostText = string.Format("{0}×{1}{2}", inventoryName, cost * Mathf.Max(count, 2), inventoryUnit);
			confirmView.firstButtonEnabled = count >= 2 && inventoryCount >= cost * count;
			confirmView.Show();
		});
	}
#endregion

#region member methods
	/// <summary>
	/// The lobby counts as entered only while the Lua state is "Lobby"; the tab click handlers
	/// ignore clicks before that.
	/// </summary>
	public bool HasEnteredLobby()
	{
		return PLLuaManager.GetInstance().currentState == "Lobby";
	}

	public static LobbyUIController GetInstance ()
	{
		return sharedInstance;
	}

	protected virtual void OnDestroy ()
	{
		if (sharedInstance == this) {
			sharedInstance = null;
		}
		FiveRocks.OnPlacementContentReady -= OnPlacementContentReady;
		FiveRocks.OnPlacementContentDismiss -= OnPlacementContentDismiss;
		FiveRocks.OnPlacementContentClick -= OnPlacementContentClick;
	}

	// ホームタブをクリックした
	void OnHomeTabClick (GameObject sender = null)
	{
		if (!this.HasEnteredLobby ())
			return;

		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		// sender is null when the call comes from code such as DidPressBackButton, and then the
		// switch is not added to tabHistory. A Home group that is already visible pops to its root
		// with animation instead of being reopened.
		InitTabGroupByIndex (LobbySelectionState.Home, () => {
			System.Action completionHandler = () => {
				mLabyrinthTabGroup.mRegionViewGroup.PlayClearContinentEffectIfNecessary();
			};
			if (mLabyrinthTabGroup.IsHidden()) {
				mLabyrinthTabGroup.PopToRoot (false);
				ShowHomeTab(didFinishDelegate: completionHandler, recordsTabHistory: (sender != null));
			} else {
				mLabyrinthTabGroup.PopToRoot (animated: true, didFinishDelegate: completionHandler);
			}
		});
	}

	// ホームタブを表示
	private void ShowHomeTab (bool animated = true, System.Action didFinishDelegate = null, bool recordsTabHistory = true)
	{
		OpenTab (LobbySelectionState.Home, animated, () => {
			if (didFinishDelegate != null) {
				didFinishDelegate ();
			}
		}, recordsTabHistory);
	}

	//モンスタータブをクリックした
	void OnMonsterTabClick (GameObject sender = null)
	{
		if (!this.HasEnteredLobby ())
			return;
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		//init check
		InitTabGroupByIndex (LobbySelectionState.Monster, () => {
				if (mMonsterTabGroup.IsHidden ()) {
					mMonsterTabGroup.PopToRoot (false);
					ShowMonsterTab(recordsTabHistory: (sender != null));
				} else {
					mMonsterTabGroup.PopToRoot (true);
				}
		});
	}

	// モンスタータブを表示
	private void ShowMonsterTab (bool animated = true, System.Action didFinishDelegate = null, bool recordsTabHistory = true)
	{
		OpenTab (LobbySelectionState.Monster, animated, didFinishDelegate, recordsTabHistory);
	}

	//ガチャタブをクリックした
	void OnGachaTabClick (GameObject sender = null)
	{
		if (!this.HasEnteredLobby ())
			return;
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		//init check
		InitTabGroupByIndex (LobbySelectionState.Gacha, () => {
				// Clicking the visible gacha tab clears targetGachaID and reloads its web view
				// instead of reopening the tab.
				if (mGachaTabGroup.IsHidden ()) {
					mGachaTabGroup.targetGachaID = string.Empty;
					ShowGachaTab(recordsTabHistory: (sender != null));
				} else {
					//再クリックの場合はWebViewを再読込させる。
					mGachaTabGroup.targetGachaID = string.Empty;
					mGachaTabGroup.ShowGachaWebView();
				}
		});
	}
	
	// ガチャタブを表示
	private void ShowGachaTab (bool animated = true, System.Action didFinishDelegate = null, bool recordsTabHistory = true)
	{
		OpenTab (LobbySelectionState.Gacha, animated, didFinishDelegate, recordsTabHistory);
	}
	
	// ショップタブをクリックした
	public void OnShopTabClick (GameObject sender = null)
	{
		if (!this.HasEnteredLobby ())
			return;
		
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		InitTabGroupByIndex (LobbySelectionState.Shop, () => {
				if (shopTabUI.IsHidden ()) {
					shopTabUI.PopToRoot (false);
					ShowShopTab(recordsTabHistory: (sender != null));
				} else {
					shopTabUI.PopToRoot(true);
				}
		});
	}
	
	// ショップタブを表示
	private void ShowShopTab (bool animated = true, System.Action didFinishDelegate = null, bool recordsTabHistory = true)
	{
		OpenTab (LobbySelectionState.Shop, animated, didFinishDelegate, recordsTabHistory);
	}

    /// <summary>
    /// Unlike the other click handlers, this one does no InitTabGroupByIndex or PopToRoot itself;
    /// OpenTab loads the group when needed. Clicking the current tab only ends the transition and
    /// records history.
    /// </summary>
    private void OnEldaRixTabClick (GameObject sender = null)
    {
        if (!this.HasEnteredLobby ())
        {
            return;
        }

        if (AudioManager.GetInstance () != null) {
            AudioManager.GetInstance ().PlaySE ("MenuConfirm");
        }

        ShowEldaRixTab(true, null, (sender != null));
    }

    private void ShowEldaRixTab(bool animated = true, System.Action didFinishDelegate = null, bool recordsTabHistory = true)
    {
        OpenTab (LobbySelectionState.EldaRix, animated, didFinishDelegate, recordsTabHistory);
    }
	
	// その他タブをクリックした
	void OnOthersTabClick (GameObject sender = null)
	{
		if (!this.HasEnteredLobby ())
			return;
		
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		InitTabGroupByIndex (LobbySelectionState.Others, () => {
				if (mOthersTabGroup.IsHidden ()) {
					mOthersTabGroup.PopToRoot (false);
					ShowOthersTab(recordsTabHistory: (sender != null));
				} else {
					mOthersTabGroup.PopToRoot(true);
				}
		});
	}
	
	// その他タブを表示
	private void ShowOthersTab (bool animated = true, System.Action didFinishDelegate = null, bool recordsTabHistory = true)
	{
		OpenTab (LobbySelectionState.Others, animated, didFinishDelegate, recordsTabHistory);
	}
	
	/// <summary>
	/// Switches to the given tab once its group is loaded. A call made during a transition is
	/// dropped: buttons are re-enabled and didFinishDelegate never runs. For a different tab the
	/// previous group is hidden first if it is visible, then the new one is shown. For the current
	/// tab only completionHandler runs. History is recorded and buttons are re-enabled after the
	/// show finishes.
	/// </summary>
	private void OpenTab (LobbySelectionState inLobbySelectionState, bool animated = true, System.Action didFinishDelegate = null, bool recordsTabHistory = true)
	{
		if (isUITransitting) {
			EnableTabButtons (true);
			return;
		}
		
		//init check
		InitTabGroupByIndex(inLobbySelectionState, () => {
			System.Action completionHandler = () => {
				EndTransition();
				
				if (recordsTabHistory) {
					tabHistory.Add(inLobbySelectionState);
				}
				
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			};
			
			if (inLobbySelectionState != mLobbySelectionState) {
				// UIタブ切り替え
				prevLobbySelectionState = mLobbySelectionState;
				mLobbySelectionState = inLobbySelectionState;
				
				BeginTransition();
				
				// Unknown has no entry in mLobbyMenus, so it must be checked before the dictionary
				// lookup.
				if (prevLobbySelectionState != LobbySelectionState.Unknown && !mLobbyMenus[prevLobbySelectionState].IsHidden()) {
					TransitUI(mLobbyMenus[prevLobbySelectionState], mLobbyMenus[mLobbySelectionState], animated, completionHandler);
				} else {
					TransitUITo (mLobbyMenus[mLobbySelectionState], animated, completionHandler);
				}
				
			} else {
				completionHandler();
			}
		});
	}
	
	// 現在のタブのひとつ前のタブを表示
	public void ResumePreviousSelectionState ()
	{
		// Calls OpenTab with its defaults, so the switch animates and is recorded in history.
		OpenTab (prevLobbySelectionState);
	}

	// タブ切り替えアニメ開始
	public void BeginTransition ()
	{
		isUITransitting = true;
		EnableTabButtons (false);
	}

	// タブ切り替えアニメ終了
	public void EndTransition ()
	{
		isUITransitting = false;
		EnableTabButtons (true);
	}

	/// <summary>
	/// Rolls mLobbySelectionState back to the previous tab and re-enables the buttons; any hide or
	/// show already started is not undone.
	/// </summary>
	public void CancelTransition ()
	{
		mLobbySelectionState = prevLobbySelectionState;
		EndTransition ();
	}

	// 指定したタブを表示する
	private void TransitUITo (GameUIController toUI, bool animated, System.Action didFinishDelegate = null)
	{
		// Opening the Home group while its world map is visible also shows the social bar sub
		// menu.
		if (toUI == mLabyrinthTabGroup && !mLabyrinthTabGroup.IsWorldMapHidden()) {
			SocialBarUIController.GetInstance().ShowSubMenu(animated);
		}
		
		toUI.Show (animated, didFinishDelegate);
	}
	
	private void TransitUI (GameUIController fromUI, GameUIController toUI, bool animated, System.Action didFinishDelegate = null)
	{
		//現在のタブ画面を表示
		if (!fromUI.IsHidden()) {
			fromUI.Hide (animated, () => {
				TransitUITo (toUI, animated, didFinishDelegate);
			});
		} else {
			TransitUITo (toUI, animated, didFinishDelegate);
		}
	}
	
	// ボトムボタンの切り替え
	private void EnableTabButtons (bool isEnabled)
	{
		// A button's collider is on only when tabs are enabled overall and the button itself is
		// enabled (see UpdateUI). The glow goes to the button whose index equals the integer value
		// of the current state.
		for (int i = 0; i < mLobbyButtons.Length; i++) {
			LobbyTabButton lobbyTabButton = mLobbyButtons [i].GetComponent<LobbyTabButton> ();
			lobbyTabButton.gameObject.collider.enabled = isEnabled && lobbyTabButton.IsEnabled();
				
			if (i == (int)mLobbySelectionState) {
				// 選択させたいボタンのGlowを光らせる
				lobbyTabButton.isActive = true;
			} else {
				// 選択させたくないボタンのGlowを光らせない
				lobbyTabButton.isActive = false;
			}
		}
	}

	/// <summary>
	/// Clears the cached raid data, then asks for the current raid event. An event whose close_time
	/// has not passed starts a region request, which stores the event and its raids only when the
	/// region has at least one raid.
	/// </summary>
	public void CheckRaidEvent(System.Action didFinishDelegate = null)
	{
		currentRaidEvent = null;
		currentRaids = null;

		RaidManager.GetInstance().ShowRaidEventRequest((regionEvent) => {
			if(regionEvent == null) {
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
				return;
			}

			if(regionEvent.close_time >= DateTime.Now) {
				RegionManager.GetInstance().ShowRegionRequest(regionEvent.region_id, (regionJSON) => {
					if(regionJSON.raids.Length > 0) {
						currentRaidEvent = regionEvent;
						List<Raid> raidList = new List<Raid>();
						foreach(var raidJSON in regionJSON.raids) {
							raidList.Add(new Raid(raidJSON));
						}
						currentRaids = raidList;
					}
				});
			}

			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		} , () => {
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	public RaidEvent GetCurrentRaidEvent()
	{
		return currentRaidEvent;
	}

	public List<Raid> GetCurrentRaids()
	{
		return currentRaids;
	}

	/// <summary>
	/// True only when all of these hold: a login bonus date is stored, the Lua function
	/// IsRaidAvailable returns true, raid data is cached, now lies in the event window (open_time
	/// inclusive, close_time exclusive), and at least one raid is open by the same rule. Example: a
	/// raid whose close_time is exactly now counts as closed.
	/// </summary>
	public bool IsRaidAvailable()
	{
		if(string.IsNullOrEmpty(PlayerPrefs.GetString("update_login_bonus_date"))) {
			return false;
		}

		object[] retVal = PLLuaManager.GetInstance().CallFunction("IsRaidAvailable");
		if(retVal == null || retVal.Length < 1 || !(bool)retVal[0]) {
			return false;
		}

		if(currentRaidEvent == null || currentRaids == null) {
			return false;
		}

		DateTime currentDate = DateTime.Now;
		if(!(currentRaidEvent.open_time <= currentDate && currentRaidEvent.close_time > currentDate)) {
			return false;
		}

		if(currentRaids.Count <= 0) {
			return false;
		}

		int count = 0;
		foreach(var raid in currentRaids) {
			if(raid.open_time <= currentDate && raid.close_time > currentDate) {
				count += 1;
			}
		}

		if(count <= 0) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Raid IDs are stored as one comma-joined PlayerPrefs string; an empty value splits into a
	/// single empty string.
	/// </summary>
	public string[] GetLastRaidIDs()
	{
		string lastIDs = PlayerPrefs.GetString("LastRaidIDs", string.Empty);
		return lastIDs.Split(',');
	}

	public void SetLastRaidIDs(string[] raidIDs)
	{
		string lastIDs = string.Join(",", raidIDs);
		PlayerPrefs.SetString("LastRaidIDs", lastIDs);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Shows the arrival effect for the first current raid whose id was not stored last time, then
	/// stores every current id, unless the prefab's isDebug is set, in which case the effect
	/// repeats. Example: stored [r1] and current [r1, r2, r3] show r2 and store [r1, r2, r3]. A
	/// boss found by the current player uses the Normal effect; a boss found by someone else uses
	/// Rescue with that finder's nickname.
	/// </summary>
	public void ShowRaidBossArrivalEffectIfNecessary()
	{
		if(!IsRaidAvailable()) {
			return;
		}

		List<string> lastIDs = new List<string>(GetLastRaidIDs());
		List<string> newIDs = new List<string>();
		Raid newRaid = null;
		foreach(var raid in currentRaids) {
			if(newRaid == null && !lastIDs.Contains(raid.id)) {
				newRaid = raid;
			}
			newIDs.Add(raid.id);
		}
		if(!raidBossArrivalEffectPrefab.isDebug) {
			SetLastRaidIDs(newIDs.ToArray());
		}
		if(newRaid == null) {
			return;
		}

		if(raidBossArrivalEffect == null) {
			raidBossArrivalEffect = Instantiate(raidBossArrivalEffectPrefab) as RaidBossArrivalEffectController;
            raidBossArrivalEffect.transform.parent = gameObject.transform.parent;
            raidBossArrivalEffect.transform.localScale = raidBossArrivalEffectPrefab.transform.localScale;
            raidBossArrivalEffect.transform.localPosition = raidBossArrivalEffectPrefab.transform.localPosition;
            raidBossArrivalEffect.Init();
		}
		bool isOwnedBoss = newRaid.finder.user.user.id == ProfileManager.GetInstance().currentProfile.profileID;
		if(isOwnedBoss) {
			raidBossArrivalEffect.SetUp(RaidBossArrivalEffectType.Normal, newRaid.boss.master_id, newRaid.boss.level);
		} else {
			string nickname = string.Format("{0} さんより", newRaid.finder.user.user.nickname);
			raidBossArrivalEffect.SetUp(RaidBossArrivalEffectType.Rescue, newRaid.boss.master_id, newRaid.boss.level, nickname);
		}
		// When the animation ends, the "OnShowRaidEvent" Lua event receives whether the current
		// player found the boss.
		raidBossArrivalEffect.didFinishAnimationDelegate = () => {
			PLLuaManager.GetInstance().RaiseEvent("OnShowRaidEvent", new object[]{isOwnedBoss});
		};
		raidBossArrivalEffect.Show();
	}

	public void HideRaidBossArrivalEffect()
	{
		if(raidBossArrivalEffect != null) {
			raidBossArrivalEffect.Hide();
		}
	}

	public bool IsEventAvailable()
	{
		if(string.IsNullOrEmpty(PlayerPrefs.GetString("update_login_bonus_date"))) {
			return false;
		}

		return true;
	}

	public bool IsBingoAvailable()
	{
		if(string.IsNullOrEmpty(PlayerPrefs.GetString("update_login_bonus_date"))) {
			return false;
		}

		object[] retVal = PLLuaManager.GetInstance().CallFunction("IsBingoAvailable");
		if(retVal == null || retVal.Length < 1 || !(bool)retVal[0]) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Refreshes the response cache, loads the traversal event continents, then the continent list,
	/// and checks the cache again before calling didSucceedDelegate. Either list failure calls
	/// didFailDelegate; a cache failure instead loads the title screen (see
	/// CheckRefreshResponseCache).
	/// </summary>
	public void GetContinents(System.Action didSucceedDelegate = null, System.Action didFailDelegate = null)
	{
		CheckRefreshResponseCache(() => {
			ContinentManager continentManager = ContinentManager.GetInstance();
			continentManager.GetTraversalEventContinentList((continentIDs) => {
				continentManager.GetContinentListRequest((continents) => {
					CheckRefreshResponseCache(didSucceedDelegate);
				}, () => {
					if(didFailDelegate != null) {
						didFailDelegate();
					}
				});
			}, () => {
				if(didFailDelegate != null) {
					didFailDelegate();
				}
			});
		});
	}

	/// <summary>
	/// Places the fog under the TopAnchor object at z -100, plays it once up to frame 130, and
	/// calls didFinishDelegate when the animation ends.
	/// </summary>
	public void ShowTransitionFog(SsSprite.AnimationCallback didFinishDelegate = null)
	{
		GameObject obj = Instantiate(mFogTransitionPrefab) as GameObject;
		obj.transform.parent = GameObject.Find("TopAnchor").transform;
		obj.transform.localScale = new Vector3(1, 1, 1);
		obj.transform.localPosition = new Vector3(0, 0, -100);
		obj.GetComponent<SsSprite>().PlayCount = 1;
		obj.GetComponent<SsSprite>().EndFrame = 130;
		obj.GetComponent<SsSprite>().AnimationFinished = didFinishDelegate;
	}

	/// <summary>
	/// Static, so a method name set before a scene load is still there when the next lobby finishes
	/// entering; FinishEnteringLobbySequence runs it once and clears it.
	/// </summary>
	private static string initialCallback;
	private static object[] initialCallbackArguments;
	public static void SetInitialCallback(string methodName, params object[] arguments)
	{
		initialCallback = methodName;
		initialCallbackArguments = arguments;
	}

	/// <summary>
	/// Finds a public method whose parameter types exactly equal the runtime types of the
	/// arguments, so optional parameters must be passed explicitly. When nothing matches, only a
	/// warning is logged.
	/// </summary>
	public void CallMethod(string methodName, params object[] arguments)
	{
		System.Type[] types = new System.Type[arguments.Length];
		for (int i = 0; i < arguments.Length; ++i) {
			types[i] = arguments[i].GetType();
		}
		MethodInfo methodInfo = GetType().GetMethod(methodName, types);;
		if (methodInfo != null) {
			methodInfo.Invoke(this, arguments);
		} else {
			Debug.LogWarning(string.Format("Method {0} not found", methodName));
		}
	}

	/// <summary>
	/// A hidden Home group is reset without animation and shown by a tab switch; a visible one pops
	/// back to its root with animation. Either way didFinishDelegate runs through the continent
	/// clear effect, or directly when that effect method returns false.
	/// </summary>
	public void JumpToHome(bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex (LobbySelectionState.Home, () => {
			System.Action completionHandler = () => {
				if (!mLabyrinthTabGroup.mRegionViewGroup.PlayClearContinentEffectIfNecessary(didFinishDelegate)) {
					if(didFinishDelegate != null) {
						didFinishDelegate();
					}
				}
			};
			if (mLabyrinthTabGroup.IsHidden()) {
				mLabyrinthTabGroup.PopToRoot (false);
				ShowHomeTab (true, completionHandler);
			} else {
				mLabyrinthTabGroup.PopToRoot (true, completionHandler);
			}
		});
	}

	public void JumpToGacha(bool animated, System.Action didFinishDelegate = null)
	{
		JumpToGacha(string.Empty, animated, didFinishDelegate);
	}

	/// <summary>
	/// An empty gachaID, which the overload without it passes, opens the gacha tab with no target.
	/// </summary>
	public void JumpToGacha(string gachaID, bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex (LobbySelectionState.Gacha, () => {
			mGachaTabGroup.targetGachaID = gachaID;
			ShowGachaTab(animated, didFinishDelegate);
		});
	}

	/// <summary>
	/// Opens the continent that contains the spot, or the world map when no continent matches and
	/// the map is hidden. It then shows the Home tab and hands didFinishDelegate to the spot clear
	/// effect.
	/// </summary>
	public void JumpToContinentViewForSpot(string spotID, bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			mLabyrinthTabGroup.PopToRoot(false);
			ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesSpot(spotID);
			if (continent != null) {
				mLabyrinthTabGroup.ShowContinentView(continent.id, false);
			} else if (mLabyrinthTabGroup.IsWorldMapHidden()) {
				mLabyrinthTabGroup.ShowWorldMap(false);
			}
			ShowHomeTab(animated, () => {
				if(!mLabyrinthTabGroup.mRegionViewGroup.PlayClearSpotEffectIfNecessary(didFinishDelegate)) {
					if(didFinishDelegate != null) {
						didFinishDelegate();
					}
				}
			});
		});
	}

	/// <summary>
	/// Traversal event continents go to their own view. Otherwise the continent view opens only for
	/// a found continent that is neither an event continent nor locked; every other case falls back
	/// to the world map.
	/// </summary>
	public void JumpToContinentViewForRegion(string regionID, bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			mLabyrinthTabGroup.PopToRoot(false);
			ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesRegion(regionID);
			if (continent != null && ContinentManager.GetInstance().IsContinentForTraversalEvent(continent.id))
			{
				JumpToTraversalEventViewForContinent(continent.id, animated, didFinishDelegate);
			}
			else
			{
				if (continent != null && !ContinentManager.GetInstance().IsContinentForEvent(continent.id) && !ContinentManager.GetInstance().IsLockedContinent(continent.id)) {
					mLabyrinthTabGroup.ShowContinentView(continent.id, false);
				} else if (mLabyrinthTabGroup.IsWorldMapHidden()) {
					mLabyrinthTabGroup.ShowWorldMap(false);
				}
				ShowHomeTab(animated, () => {
					if(!mLabyrinthTabGroup.mRegionViewGroup.PlayClearSpotEffectIfNecessary(didFinishDelegate)) {
						if(didFinishDelegate != null) {
							didFinishDelegate();
						}
					}
				});
			}
		});
	}

	/// <summary>
	/// Resolves the spot and continent from the region; when the spot has no continent_id, the
	/// continent is looked up by spot id. An event spot goes to the event detail view. A spot on a
	/// traversal event continent opens that view and the spot detail before Home is shown. Any
	/// other spot opens its continent view and spot detail. Inner views open without animation so
	/// only the tab switch animates.
	/// </summary>
	public void JumpToSpotDetailViewForRegion(string regionID, bool animated, System.Action didFinishDelegate = null)
	{
		lastJumpedRegionID = regionID;
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			mLabyrinthTabGroup.PopToRoot(false);
			SpotJSON spot = ContinentManager.GetInstance().FindSpotIncludesRegion(regionID);
			string spotID = spot != null ? spot.id : null;
			string continentID = spot != null ? spot.continent_id : null;
			if(string.IsNullOrEmpty(continentID)) {
				ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesSpot(spotID);
				if(continent != null) {
					continentID = continent.id;
				}
			}
			if(ContinentManager.GetInstance().IsSpotForEvent(spotID)) {
				JumpToEventDetailViewForRegion(regionID, animated, didFinishDelegate);
			} else if(ContinentManager.GetInstance().IsContinentForTraversalEvent(continentID)) {
				// The group is activated so the traversal view can be built while the tab is still
				// hidden. If the view stays hidden, Home is shown without the spot detail.
				mLabyrinthTabGroup.gameObject.SetActive(true);
				mLabyrinthTabGroup.ShowTraversalEventView(continentID, false, () => {
					if(!mLabyrinthTabGroup.traversalEventView.IsHidden()) {
						mLabyrinthTabGroup.ShowSpotDetailView(spotID, false, () => {
							ShowHomeTab(animated, () => {
								mLabyrinthTabGroup.traversalEventView.DidShow(false, didFinishDelegate);
							});
						});
					} else {
						ShowHomeTab(animated, didFinishDelegate);
					}
				});
			} else {
				mLabyrinthTabGroup.ShowContinentView(continentID, false, () => {
					mLabyrinthTabGroup.ShowSpotDetailView(spotID, false, () => {
						ShowHomeTab(animated, didFinishDelegate);
					});
				});
			}
		});
	}

	public void JumpToEventDetailViewForRegion(string regionID, bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			mLabyrinthTabGroup.PopToRoot(false);
			mLabyrinthTabGroup.ShowEventListView(false, () => {
				mLabyrinthTabGroup.ShowEventDetailView(regionID, false, () => {
					ShowHomeTab(animated, didFinishDelegate);
				});
			});
		});
	}

	public void JumpToRaidListViewForRegion(string regionID, bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			mLabyrinthTabGroup.PopToRoot(false);
			mLabyrinthTabGroup.ShowRaidListView(regionID, animated);
			ShowHomeTab(animated, didFinishDelegate);
		});
	}

	/// <summary>
	/// When the Home group is visible, the traversal view opens in place with the given animation.
	/// Otherwise it is built without animation on the activated group, and the Home tab switch
	/// carries the animation. DidShow runs only when the view actually became visible.
	/// </summary>
	public void JumpToTraversalEventViewForContinent(string continentID, bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			mLabyrinthTabGroup.PopToRoot(false);
			if (!mLabyrinthTabGroup.IsHidden())
			{
				mLabyrinthTabGroup.ShowTraversalEventView(continentID, animated, () => {
					if(!mLabyrinthTabGroup.traversalEventView.IsHidden()) {
						mLabyrinthTabGroup.traversalEventView.DidShow(true, didFinishDelegate);
					} else if (didFinishDelegate != null) {
						didFinishDelegate();
					}
				});
			}
			else
			{
				mLabyrinthTabGroup.gameObject.SetActive(true);
				mLabyrinthTabGroup.ShowTraversalEventView(continentID, false, () => {
					if(!mLabyrinthTabGroup.traversalEventView.IsHidden()) {
						ShowHomeTab(animated, () => {
							mLabyrinthTabGroup.traversalEventView.DidShow(true, didFinishDelegate);
						});
					} else {
						ShowHomeTab(animated, didFinishDelegate);
					}
				});
			}
		});
	}

	public void JumpToMonsterMenu(bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Monster, () => {
			mMonsterTabGroup.PopToRoot(false);
			ShowMonsterTab(animated, didFinishDelegate);
		});
	}

	public void JumpToShopMenu(bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex (LobbySelectionState.Shop, () => {
			shopTabUI.PopToRoot(false);
			ShowShopTab(animated, didFinishDelegate);
		});
	}

	/// <summary>
	/// Shop sub views open without animation on the reset shop group before the tab switch, so only
	/// the tab itself animates.
	/// </summary>
	public void JumpToPremiumCurrencyShop(bool animated = true, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex (LobbySelectionState.Shop, () => {
			shopTabUI.PopToRoot(false);
			shopTabUI.ShowPremiumCurrencyShopView(false);
			ShowShopTab(animated, didFinishDelegate);
		});
	}
	
	public void JumpToPremiumCurrencyShopGacha(bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex (LobbySelectionState.Shop, () => {
			shopTabUI.PopToRoot(false);
			shopTabUI.ShowPremiumCurrencyShopViewGacha(false);
			ShowShopTab(animated, didFinishDelegate);
		});
	}

	public void JumpToItemShop(bool animated, System.Action didFinishDelegate = null)
	{
		JumpToItemShop(string.Empty, animated, didFinishDelegate);
	}

	public void JumpToItemShop(string itemID, bool animated = true, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex (LobbySelectionState.Shop, () => {
			shopTabUI.PopToRoot(false);
			shopTabUI.ShowItemShopView(itemID, false, null);
			ShowShopTab(animated, didFinishDelegate);
		});
	}

	public void JumpToFriendMenu(bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex (LobbySelectionState.Others, () => {
			mOthersTabGroup.PopToRoot (false);
			mOthersTabGroup.ShowFriendMenuView(false);
			ShowOthersTab(animated, didFinishDelegate);
		});
	}

	public void JumpToMessageBox(bool animated, System.Action didFinishDelegate = null)
	{
		ShowMessageListView(animated, didFinishDelegate);
	}

	/// <summary>
	/// The bingo view, like the PvP view below, opens on top of the Home root: after Home is shown
	/// when hidden, or after a pop without animation when it is already visible.
	/// </summary>
	public void JumpToBingo(bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			System.Action doJumpToBingo = () => {
				mLabyrinthTabGroup.ShowBingoInfoView(animated, didFinishDelegate);
			};
			if(mLabyrinthTabGroup.IsHidden()) {
				mLabyrinthTabGroup.PopToRoot(false);
				ShowHomeTab(animated, doJumpToBingo);
			} else {
				mLabyrinthTabGroup.PopToRoot(false, doJumpToBingo);
			}
		});
	}

	public void JumpToPvpView(bool animated, System.Action didFinishDelegate = null)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			System.Action doJumpToPvp = () => {
				mLabyrinthTabGroup.ShowPvpView(animated, didFinishDelegate);
			};
			if(mLabyrinthTabGroup.IsHidden()) {
				mLabyrinthTabGroup.PopToRoot(false);
				ShowHomeTab(animated, doJumpToPvp);
			} else {
				mLabyrinthTabGroup.PopToRoot(false, doJumpToPvp);
			}
		});
	}

	public void ShowMessageListView(bool animated, System.Action didFinishDelegate = null)
	{
		messageListView.Show(animated, didFinishDelegate);
	}

	public bool IsMessageListViewHidden()
	{
		return messageListView.IsHidden();
	}

	/// <summary>
	/// Monster cards go to the monster info UI and material cards to the material info UI, which
	/// ignores the display flags. A card that is neither shows nothing and never calls
	/// didCloseDelegate.
	/// </summary>
	public void ShowMonsterCardInfo(MonsterCard card, bool showsNextLevelInfo = true, bool hidesSummaryIfUnknown = true, bool hidesDetailIfUnknown = true, bool withFavoriteButton = false, bool withEvolvedMonsterButton = false, System.Action didCloseDelegate = null, System.Action<bool> didPressFavoriteButtonDelegate = null)
	{
		if(card.IsMonster())
		{
			MonsterData monster = card.GetMonsterData();
			monsterInfoUI.didCloseDelegate = didCloseDelegate;
			monsterInfoUI.didPressFavoriteButtonDelegate = didPressFavoriteButtonDelegate;
			monsterInfoUI.Show(monster, null, showsNextLevelInfo, hidesSummaryIfUnknown, hidesDetailIfUnknown, withFavoriteButton, withEvolvedMonsterButton);
		}
		else if(card.IsMaterial()) 
		{
			MaterialData material = card.GetMaterialData();
			materialInfoUI.didCloseDelegate = didCloseDelegate;
			materialInfoUI.didPressFavoriteButtonDelegate = didPressFavoriteButtonDelegate;
			materialInfoUI.Show(material);
		}
	}

	/// <summary>
	/// The evolved monster button is enabled only when the new monster's archetype has a next
	/// evolution id; the favorite button is turned off here.
	/// </summary>
	public void ShowMonsterResultInfo(MonsterData baseMonsterData, MonsterData newMonsterData, System.Action didCloseDelegate = null, System.Action<bool> didPressFavoriteButtonDelegate = null)
	{
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
		monsterInfoUI.EnableFavoriteButton(false);
		monsterInfoUI.EnableEvolvedMonsterButton(!string.IsNullOrEmpty(monsterArchetype.mNextEvolutionID));
		monsterInfoUI.didCloseDelegate = didCloseDelegate;
		monsterInfoUI.didPressFavoriteButtonDelegate = didPressFavoriteButtonDelegate;
		monsterInfoUI.Show(baseMonsterData, newMonsterData);
	}

	public bool IsContinentCleared(string continentID)
	{
		ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
		if(continent != null && continent.cleared) {
			return true;
		}
		return false;
	}

	public void ShowClearedContinentEffect(string continentID)
	{
		InitTabGroupByIndex(LobbySelectionState.Home, () => {
			mLabyrinthTabGroup.mRegionViewGroup.ShowClearedContinentEffect(continentID);
		});
	}

	/// <summary>
	/// Appends a screen scale and a time stamp precise to the minute, joined with "?" or "&amp;" as
	/// the URL needs. Example: "news/top" with a scale of 2 becomes "news/top?screen_scale=2&amp;"
	/// followed by a yyyyMMddHHmm stamp. Requests made in different minutes therefore get different
	/// URLs.
	/// </summary>
	public void ShowWebViewWithURL(string url, System.Action didCloseDelegate = null)
	{
		url += url.IndexOf("?") < 0 ? "?" : "&";
		url += "screen_scale=" + ScreenUtility.ScreenScale();
		url += "&" + DateTime.Now.ToString("yyyyMMddHHmm"); // 分単位まで

		webView.ShowWithURL(url, didCloseDelegate);
	}

	//SpriteにWebViewを組み込んでるとチュートリアル中Spriteが描画されなくなる。
	private List<WebViewController> hiddenWebViews = new List<WebViewController>();
	/// <summary>
	/// Hides only the web views under MainRoot that are visible and remembers them;
	/// ResumeHiddenWebViews reloads exactly those and forgets them. A second call to HideWebViews
	/// replaces the remembered set.
	/// </summary>
	public void HideWebViews()
	{
		hiddenWebViews.Clear();
		
		GameObject root = GameObject.Find("MainRoot");
		foreach(WebViewController view in root.GetComponentsInChildren<WebViewController>()) {
			if(view.IsVisible()) {
				hiddenWebViews.Add(view);
				view.SetVisibility(false);
			}
		}
	}
	
	public void ResumeHiddenWebViews()
	{
		foreach(WebViewController view in hiddenWebViews) {
			view.Reload();
		}
		hiddenWebViews.Clear();
	}
	
	/// <summary>
	/// Returns null both before any load and after the animation object has been destroyed.
	/// </summary>
	public GachaAnimationController GetGachaAnimation()
	{
		if(gachaAnimation == null || gachaAnimation.gameObject == null) {
			return null;
		}
		return gachaAnimation;
	}
	
	public void StartLoadingGachaAnimation()
	{
		if(!isLoadingGachaAnimation) {
			isLoadingGachaAnimation = true;
			StartCoroutine(LoadGachaAnimation());
		}
	}

	/// <summary>
	/// Loads the "GachaAnimation" scene additively at low priority, finds its root object by that
	/// name, keeps its controller, and deactivates it until it is used. The flag and the operation
	/// are reset when the load is done.
	/// </summary>
	private IEnumerator LoadGachaAnimation()
	{
		loadingGachaAnimationAsyncOperation = Application.LoadLevelAdditiveAsync("GachaAnimation");
		loadingGachaAnimationAsyncOperation.priority = 0;
		yield return loadingGachaAnimationAsyncOperation;
		GameObject obj = GameObject.Find("GachaAnimation");
		gachaAnimation = obj.GetComponent<GachaAnimationController>();
		obj.SetActive(false);
		loadingGachaAnimationAsyncOperation = null;
		isLoadingGachaAnimation = false;
	}
	
	public bool IsLoadingGachaAnimation()
	{
		return isLoadingGachaAnimation;
	}

	/// <summary>
	/// Progress of the additive load, or 0 when no load is running.
	/// </summary>
	public float GetLoadingGachaAnimationProgress()
	{
		if(loadingGachaAnimationAsyncOperation != null) {
			return loadingGachaAnimationAsyncOperation.progress;
		}
		return 0;
	}
	
	public void DestroyGachaAnimation()
	{
		if(gachaAnimation != null) {
			Destroy(gachaAnimation.gameObject);
		}
	}

	/// <summary>
	/// Destroys every loaded tab group except the current one, walking the indices of mLobbyButtons
	/// as LobbySelectionState values.
	/// </summary>
	public void DestroyUnusedUIs()
	{
		for(int i = 0; i < mLobbyButtons.Length; ++i) {
			if (i != (int)mLobbySelectionState && mLobbyMenus.ContainsKey((LobbySelectionState)i)) {
				DestroyImmediate(mLobbyMenus[(LobbySelectionState)i].gameObject);
			}
		}
	}

	/// <summary>
	/// Set by EnterLabyrinth and cleared by Start and InitLobbyUI; while it is set, FiveRocks
	/// placement content is not shown.
	/// </summary>
	private bool isEnterLabyrinth = false;

	/// <summary>
	/// PvP uses the PvP loading indicator and the PvP scene; other battles use the progress
	/// indicator and the normal battle scene. Loading starts from the callback the indicator runs
	/// once it is shown.
	/// </summary>
	public void EnterLabyrinth()
	{
		isEnterLabyrinth = true;
		LoadingIndicator.GetInstance().SetBehaviorBetweenLobbyAndGame();
		if (PvpDataMngr.GetInstance().IsPvp()) {
			LoadingIndicator.Show(LoadingIndicatorType.Pvp, "ロード中...", true, () => {
				StartCoroutine(LoadLabyrinth("PvpLabyrinth"));
			}, 0);
		} else {
			LoadingIndicator.Show(LoadingIndicatorType.SimpleWithProgress, "ロード中...", true, () => {
				StartCoroutine(LoadLabyrinth("InGameLabyrinth"));
			}, 0);
		}
	}

	/// <summary>
	/// UIRoot and MainRoot are marked to survive LoadLevelAsync so they stay during the scene
	/// change, and are destroyed once the new scene has loaded.
	/// </summary>
	private IEnumerator LoadLabyrinth(string sceneName)
	{
		UIRoot uiRoot = GameUIUtility.FindComponentInParents<UIRoot>(gameObject);
		if(uiRoot != null) {
			DontDestroyOnLoad(uiRoot.gameObject);
		}
		GameObject mainRoot = GameObject.Find("MainRoot");
		if(mainRoot != null) {
			DontDestroyOnLoad(mainRoot);
		}
		
		var percent = 1f;

		// When unpacking, each asset reports index / count × 0.5, so asset 3 of 10 shows 0.15.
		// percent becomes 2, so scene loading adds half its progress on top of 0.5: a load
		// progress of 0.6 shows 0.8. Without unpacking, percent stays 1. The flag is reset to 0
		// afterwards, so unpacking runs once.
		if (PlayerPrefs.HasKey("UnpackResources") && PlayerPrefs.GetInt("UnpackResources") == 1) {
			LoadingIndicator.GetInstance().SetBehaviorBetweenLobbyAndGame();
			percent = 2f;  // インゲームの進捗の半分で見積もる
			// アセットを展開する
			AssetManager assetManager = AssetManager.GetInstance();
			for (var assetIndex = 0; assetIndex < assetManager.mAssetList.Count; assetIndex++) {
				AssetJSON asset = assetManager.mAssetList[assetIndex];
				string fileName = System.IO.Path.GetFileName(asset.url);
				UnityEngine.Debug.Log ("Unpacking file " + fileName);
				StreamAssetDownloader.GetInstance().UnpackResources(fileName, asset.directory);
				LoadingIndicator.SetProgress((float)assetIndex / assetManager.mAssetList.Count  * 0.5f);
				yield return new WaitForSeconds(0.2f);
			}
			PlayerPrefs.SetInt("UnpackResources", 0);
		}
		
			// Luaバトル初期化
		LoadingIndicator.SetProgress(0.1f);
		yield return new WaitForSeconds(0.03f);
			
			// The Battle Lua module is loaded before the scene starts loading.
			PLLuaManager.GetInstance().luaContext.DoString("require \"Battle\"");
			
		LoadingIndicator.GetInstance().SetBehaviorBetweenLobbyAndGame();
			AsyncOperation asyncOperation = Application.LoadLevelAsync(sceneName);
			asyncOperation.priority = 0;
			while(!asyncOperation.isDone) {
				LoadingIndicator.SetProgress(0.5f + asyncOperation.progress / percent);
				yield return new WaitForSeconds(0.1f);
			}
		
		if(uiRoot != null) {
			DestroyImmediate(uiRoot.gameObject);
		}
		if(mainRoot != null) {
			DestroyImmediate(mainRoot);
		}
		
		// The PvP indicator is force-hidden 10 seconds later; other modes hide the indicator at
		// once.
		if (PvpDataMngr.GetInstance().IsPvp()) {
			QUABERENActionDelay.Action(10).Play(() => {
				LoadingIndicator.GetInstance().ForceToHidePvpIndicator();
			});
		} else {
			LoadingIndicator.Hide(false);
		}
	}

	public void ShowPopup(string title, string message, float delay = 0, float showingDuration = -1, System.Action didCloseDelegate = null)
	{
		popupUI.Show(title, message, true, delay, showingDuration, didCloseDelegate);
	}

	public int FindAvailableMonsterCard(string type = null)
	{
		return mMonsterTabGroup.FindAvailableMonsterCard(type);
	}

	public int GetCurrentTraversalEventRoundCount()
	{
		return mLabyrinthTabGroup.traversalEventView.GetCurrentTraversalEventRoundCount();
	}
	
	public int SetCurrentTraversalEventRoundCount(int argRound)
	{
		return mLabyrinthTabGroup.traversalEventView.SetCurrentTraversalEventRoundCount(argRound);
	}
	
	public bool GetRoundCountDebugFlug()
	{
		return mLabyrinthTabGroup.traversalEventView.GetRoundCountDebugFlug();
	}
	
	public bool SetRoundCountDebugFlug(bool argFlug)
	{
		return mLabyrinthTabGroup.traversalEventView.SetRoundCountDebugFlug(argFlug);
	}

	/// <summary>
	/// The third and fourth tab buttons are enabled when either tutorial flag is set; the badges
	/// and social bar labels are refreshed as well.
	/// </summary>
	public void UpdateUI ()
	{
		// ショップ、手紙は利用可能かどうか
		bool isPresentStoneForGachaTutorialEnded = PLLuaManager.GetInstance().GetBoolValue("Flag.isPresentStoneForGachaTutorialEnded", false);
		bool isGachaTutorialEnded = PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded", false);
		bool isOtherMenuAvailable = isPresentStoneForGachaTutorialEnded || isGachaTutorialEnded;
		mLobbyButtons[2].GetComponent<LobbyTabButton>().SetIsEnabled(isOtherMenuAvailable);
		mLobbyButtons[3].GetComponent<LobbyTabButton>().SetIsEnabled(isOtherMenuAvailable);

		UpdateFriendGachaCount();
		UpdateFriendRequests();
		
		SocialBarUIController.GetInstance().UpdateLabels(false);
	}
	
	/// <summary>
	/// The badge shows how many whole friend gacha draws the points cover: 250 points at 100 per
	/// draw shows 2. A currency count below 1 shows 0.
	/// </summary>
	public void UpdateFriendGachaCount()
	{
		int currencyCount = ApplicationManager.GetInstance().GetFriendGachaCurrencyCount();
		if(currencyCount >= 1) {
			friendGachaBadgeUI.SetValue(Mathf.FloorToInt(Mathf.Floor((float)(ProfileManager.GetInstance().currentProfile.friendPoints / currencyCount))));
		} else {
			friendGachaBadgeUI.SetValue(0);
		}
	}
	
	/// <summary>
	/// A fresh request turns off the network loading indicator and turns it back on after success
	/// or failure. With useCache, the stored pending count is shown at once.
	/// </summary>
	public void UpdateFriendRequests(bool useCache = false)
	{
		FriendManager friendManager = FriendManager.GetInstance();
		if (!useCache) {
			PLNetworkManager.Instance.SetIsShowLoadingIndicator(false);
			friendManager.UpdatePendingIdsRequest(() => {
				PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
				friendRequestBadgeUI.SetValue(friendManager.GetPendingCount());
			}, () => {
				PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
			});
		} else {
			friendRequestBadgeUI.SetValue(friendManager.GetPendingCount());
		}
	}

	/// <summary>
	/// Checks the list of already received present ids first. If presentID is in it, the call
	/// counts as a success with null content and no second claim is made. Otherwise the present is
	/// claimed, its content is added to the profile, and the content is passed on. Both success
	/// paths raise "OnSucceededToReceivePresent"; both failure paths raise
	/// "OnFailedToReceivePresent".
	/// </summary>
	public void ReceivePresent(string presentID, System.Action<ContentJSON> didSucceedDelegate = null, System.Action didFailDelegate = null)
	{
		PresentManager.GetInstance().ShowPresentIdsRequest((receivedPresentIDs) => {
			foreach (string receivedPresentID in receivedPresentIDs) {
				if (receivedPresentID == presentID) {
					PLLuaManager.GetInstance().RaiseEvent("OnSucceededToReceivePresent", new object[]{presentID});
					if(didSucceedDelegate != null) {
						didSucceedDelegate(null);
					}
					return;
				}
			}
			
			PresentManager.GetInstance().ReceivePresentRequest(presentID, (content, presentType) => {
				ProfileManager.GetInstance ().currentProfile.UpdateReceivedMonstersAndMaterials (content);
				PLLuaManager.GetInstance().RaiseEvent("OnSucceededToReceivePresent", new object[]{presentID});
				if(didSucceedDelegate != null) {
					didSucceedDelegate(content);
				}
			}, () => {
				PLLuaManager.GetInstance().RaiseEvent("OnFailedToReceivePresent", new object[]{presentID});
				if(didFailDelegate != null) {
					didFailDelegate();
				}
			});
		}, () => {
			PLLuaManager.GetInstance().RaiseEvent("OnFailedToReceivePresent", new object[]{presentID});
			if(didFailDelegate != null) {
				didFailDelegate();
			}
		});
	}
	
	public void ShowUserDetailView(UserDetailViewType type, object userData, System.Action didFinishActionDelegate = null, System.Action didCloseDelegate = null)
	{
		userDetailView.didFinishActionDelegate = didFinishActionDelegate;
		userDetailView.didCloseDelegate = didCloseDelegate;
		userDetailView.SetUserData(userData);
		userDetailView.ShowWithDetail(type);
	}
	
	/// <summary>
	/// Hides the view only when its object is active.
	/// </summary>
	public void HideUserDetailView()
	{
		if(userDetailView.gameObject.activeSelf) {
			userDetailView.Hide(false);
		}
	}

	/// <summary>
	/// Returns true and shows the alert when a box is at or over capacity. Example: 105 monsters
	/// with capacity 100 and 50 of 60 materials give surpluses of 5 and -10, so the message reports
	/// 5 monsters over. With ignoresEqual, a box that is exactly full (surplus 0) while no box is
	/// over shows nothing and returns false. ignoresMaterials leaves materials out of both the
	/// message and the decision.
	/// </summary>
	public bool ShowCapacityAlertIfNecessary(
		bool ignoresMaterials = false, // 進化素材は一時的なものなので、ignoresMaterials:trueでダイアログ表示しない
		bool ignoresEqual = false,
		System.Action didPressFuseOrSellButton = null,
		System.Action didPressExpandButton = null)
	{
		object[] retVal = PLLuaManager.GetInstance().CallFunction("getFullStatePath"); // 変数が使用できる状態かどうか
		// When the Lua state path does not contain ".App.Lobby", nothing is shown and false is
		// returned.
		if (retVal.Length >= 1 && retVal[0].ToString().IndexOf(".App.Lobby") < 0) {
			return false; // ロビー以外では、アイテム貰っても container に入らないので処理しない
		}

		Profile profile = ProfileManager.GetInstance().currentProfile;
		int monsterSurplus = profile.monsterBox.Count - profile.monsterBoxCapacity;
		int materialSurplus = profile.materials.Count - profile.materialBoxCapacity;
		string title = string.Empty;
		string message = string.Empty;
		if (monsterSurplus >= 0 && !ignoresMaterials && materialSurplus >= 0) {
			if (monsterSurplus > 0) {
				message += string.Format("モンスターが **{0}体** オーバーしています。", monsterSurplus);
			} else {
				message += "モンスターが所持上限に達しています。";
			}
			if (materialSurplus > 0) {
				message += !string.IsNullOrEmpty(message) ? "\n" : string.Empty;
				message += string.Format("進化素材が **{0}個** オーバーしています。", materialSurplus);
			} else {
				message += "進化素材が所持上限に達しています。";
			}
			message += !string.IsNullOrEmpty(message) ? "\n\n" : string.Empty;
		} else if (monsterSurplus >= 0) {
			if (monsterSurplus > 0) {
				message += string.Format("モンスターが所持上限を\n**{0}体** オーバーしています。", monsterSurplus);
			} else {
				message += "モンスターが所持上限に達しています。";
			}
			message += !string.IsNullOrEmpty(message) ? "\n\n" : string.Empty;
		} else if (!ignoresMaterials && materialSurplus >= 0) {
			if (materialSurplus > 0) {
				message += string.Format("進化素材が所持上限を\n**{0}個** オーバーしています。", materialSurplus);
			} else {
				message += "進化素材が所持上限に達しています。";
			}
			message += !string.IsNullOrEmpty(message) ? "\n\n" : string.Empty;
		}
		message += "所持上限をふやすか、\n合成・売却をしてください。";
		if ((monsterSurplus >= 0 || (!ignoresMaterials && materialSurplus >= 0)) &&
			(!ignoresEqual || monsterSurplus > 0 || (!ignoresMaterials && materialSurplus > 0))) {
			// Each button plays the confirm sound and calls its delegate. Without one, fuse or
			// sell falls back to the monster tab and expand falls back to the shop tab.
			QUABERENAlertView.Show(title, message, "合成・売却する", QUABERENAlertViewButtonColor.Default, () => {
				// 合成売却
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance ().PlaySE ("MenuConfirm");
				}
				if (didPressFuseOrSellButton != null) {
					didPressFuseOrSellButton();
				} else {
					JumpToMonsterMenu(true);
				}
			}, "所持上限をふやす", QUABERENAlertViewButtonColor.Default, () => {
				// 所持上限
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance ().PlaySE ("MenuConfirm");
				}
				if (didPressExpandButton != null) {
					didPressExpandButton();
				} else {
					JumpToShopMenu(true);
				}
			}, true, -1);
			return true;
		} else {
			return false;
		}
	}

	public UITextureWithURL GetPvpBackgroundTexture()
	{
		return pvpBackgroundTexture;
	}
#endregion

#region FiveRocks
	/// <summary>
	/// Placement content is shown only when no dialog is open and no battle is loading.
	/// </summary>
	private void OnPlacementContentReady(string placement)
	{
		if (DialogController.GetInstance().IsDialogHidden() && !isEnterLabyrinth) {
			FiveRocks.ShowPlacementContent(placement);
		} else {
			// do nothing.
		}
	}

	/// <summary>
	/// Click and dismiss action requests are dispatched to this object, which handles the purchase
	/// and reward requests below.
	/// </summary>
	private void OnPlacementContentClick(string placement, FiveRocksActionRequest actionRequest)
	{
		if (actionRequest != null) {
			actionRequest.DispatchTo(this);
		}
	}

	private IEnumerator ReloadPlacementContent(string placement)
	{
		yield return new WaitForSeconds(1);
		if (FiveRocks.HasPlacementContent(placement)) {
			FiveRocks.RequestPlacementContent(placement);
		} else {
			// do nothing.
		}
	}

	private void OnPlacementContentDismiss(string placement, FiveRocksActionRequest actionRequest)
	{
		if (actionRequest != null) {
			actionRequest.DispatchTo(this);
		}
	}
#endregion

#region FiveRocksActionRequestHandler
	/// <summary>
	/// Shows an overlay with the network indicator off, refreshes product ids, then requests price
	/// info; the result callbacks are set before that request starts. Every failure, including a
	/// missing productId, goes through didFailDelegate, which restores both indicators and shows
	/// the error. A found product restores them and asks for confirmation before PurchaseSequence
	/// runs.
	/// </summary>
	public void OnPurchaseRequest(string campaignId, string productId)
	{
		PurchaseManager purchaseManager = PurchaseManager.GetInstance();
		LoadingIndicator.Show(LoadingIndicatorType.Overlay, "通信中...", true, null, 1.0f);
		PLNetworkManager.Instance.SetIsShowLoadingIndicator(false);
		System.Action<string> didFailDelegate = (error) => {
			PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
			LoadingIndicator.Hide(true, 0.1f);
			QUABERENAlertView.Show(string.Empty, error, "OK", () => {
				if (AudioManager.GetInstance () != null) {
					AudioManager.GetInstance ().PlaySE ("MenuConfirm");
				}
			});
		};
		PurchaseManager.UpdateProductIdentifiers((iapItems) => {
			purchaseManager.callbackRequestProduct = (productInfoList) => {
				if (productInfoList == null || !productInfoList.ContainsKey(productId)) {
					didFailDelegate("情報を取得できませんでした。");
					return;
				}
				
				PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
				LoadingIndicator.Hide(true, 0.1f);
				SKProduct productInfo = productInfoList[productId];
				
				QUABERENAlertView.Show("賢者の石を購入", string.Format("{0} で {1} を購入しますか？", productInfo.localizedPriceString, productInfo.localizedTitle),
				                  "購入", () => {
					if (AudioManager.GetInstance ()) {
						AudioManager.GetInstance ().PlaySE ("MenuConfirm");
					}
					PurchaseManager.GetInstance ().PurchaseSequence (productId, () => {
						if (SocialBarUIController.GetInstance () != null) {
							SocialBarUIController.GetInstance ().UpdateLabels (false);
						}
					});
				}, "キャンセル", () => {
					if (AudioManager.GetInstance ()) {
						AudioManager.GetInstance ().PlaySE ("MenuCancel");
					}
				}, true, 1);
			};
			purchaseManager.callbackRequestProductFailed = didFailDelegate;
			if (!purchaseManager.RequestProductPriceInfo()) {
				didFailDelegate("情報を取得できませんでした。");
			}
		}, () => {
			didFailDelegate("情報を取得できませんでした。");
		});
	}

	/// <summary>
	/// The reward name is used as a present id. Null content, which ReceivePresent passes for a
	/// present that was already received, shows no dialog.
	/// </summary>
	public void OnRewardRequest(string id, string name, int quantity, string token)
	{
		ReceivePresent(name, (content) => {
			if(content == null) {
				return;
			}
			
			RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
			RewardDialogController.ShowWithContent(content, didCloseDelegate: () => {  // ボーナス達成報酬ダイアログの閉じるボタン（×）が押された
				SocialBarUIController.GetInstance().UpdateLabels(false);
			});
		}, () => {
			// Do Nothing
		});
	}
#endregion

	/// <summary>
	/// Returns false only while the gacha tab exists, is active, and its web view is both visible
	/// and loading.
	/// </summary>
	public bool IsAbleToShowFriendDetailView()
	{
		if(mGachaTabGroup == null) {
			return true;
		}
		
		if(!mGachaTabGroup.gameObject.activeSelf) {
			return true;
		}
		
		if(!(mGachaTabGroup.IsWebViewVisible() && mGachaTabGroup.IsWebViewLoading())) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Compares today's date with the date part of the stored "LastLoginDate"; a different day
	/// sends the player back to the title.
	/// </summary>
	public bool ForceReloginIfNecessary() {
		DateTime currentDate = DateTime.Today;
		DateTime lastDate = currentDate;
		DateTime.TryParse(PlayerPrefs.GetString("LastLoginDate"), out lastDate);
		lastDate -= lastDate.TimeOfDay;
		if(lastDate != currentDate) {
			ForceRelogin("日付けが変わりました。\nタイトル画面に戻ります。");
			return true;
		}
		return false;
	}

	public void ForceRelogin(string message)
	{
		QUABERENAlertView.Show(string.Empty, message, "OK", () => {
			if (AudioManager.GetInstance () != null) {
				AudioManager.GetInstance ().PlaySE ("MenuConfirm");
			}
			Application.LoadLevel("TitleScreen");
		});
	}

	/// <summary>
	/// On failure the delegate is not called and the title screen loads.
	/// </summary>
	public void CheckRefreshResponseCache(System.Action didFinishDelegate = null)
	{
		PLNetworkManager.Instance.CheckRefreshResponseCache(() => {  // 成功
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		}, () => {  // 失敗
			Application.LoadLevel("TitleScreen");
		});
	}

	/// <summary>
	/// Also blocked while the lobby web view, the message list, the user detail view or any alert
	/// is showing.
	/// </summary>
	public bool CanPressBackButton()
	{
		// ゲーム開始チュートリアル演出中は戻るボタンを押せない
		if(!(PLLuaManager.GetInstance() != null && PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded", false))) {
			return false;
		}
		
		return !webView.IsVisible() && messageListView.IsHidden() && userDetailView.IsHidden() && QUABERENAlertView.GetCountOfAlertViews() <= 0;
	}
	
	/// <summary>
	/// Example: history [Home, Monster, Shop] drops Shop and calls OnMonsterTabClick with no
	/// sender, so history becomes [Home, Monster] with no new entry. With fewer than two entries,
	/// the player is asked whether to return to the title instead.
	/// </summary>
	public void DidPressBackButton()
	{
		// 遷移中は押せない
		if(isUITransitting) {
			EnableTabButtons(true);
			return;
		}
		
		if (tabHistory.Count >= 2) {
			tabHistory.RemoveAt(tabHistory.Count - 1);
			switch (tabHistory[tabHistory.Count - 1]) {
			case LobbySelectionState.Home:
				OnHomeTabClick();
				break;
			case LobbySelectionState.Monster:
				OnMonsterTabClick();
				break;
			case LobbySelectionState.Gacha:
				OnGachaTabClick();
				break;
			case LobbySelectionState.Shop:
				OnShopTabClick();
				break;
            case LobbySelectionState.EldaRix:
                OnEldaRixTabClick();
                break;
			case LobbySelectionState.Others:
				OnOthersTabClick();
				break;
			}
		} else {
			QUABERENAlertView.Show(string.Empty, "タイトル画面に戻ります。\nよろしいですか？", "キャンセル", () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance ().PlaySE ("MenuCancel");
				}
			}, "戻る", () => {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance ().PlaySE ("MenuConfirm");
				}
				Application.LoadLevel("TitleScreen");
			});
		}
	}
}
