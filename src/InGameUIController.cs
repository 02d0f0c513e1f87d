/*
 * Drives the in-game HUD and its overlays: gold, received-card counters, the player and enemy
 * status panels, the combo counter, monster and material info panels, popups, the shop, the rescue
 * request, name entry and the result screens. Most calls are forwarded to serialized child
 * controllers, and several overlays are created lazily from prefabs. One instance is reachable
 * through a static reference, which Awake sets and OnDestroy clears. Returning to the lobby is
 * staged: ReturnToLobby plays the fog and records the callback, Update polls until the fog stops,
 * CallBackToLobby checks the network cache, and the LoadLobby coroutine keeps this object alive
 * across the scene load, plays the fog back and then destroys the object.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using System.IO;

public class InGameUIController : MonoBehaviour
{
    /// <summary>
    /// Static handle returned by GetInstance. It holds only the most recent instance to run Awake,
    /// and it becomes null once that instance is destroyed, so callers must check for null after a
    /// scene change.
    /// </summary>
    protected static InGameUIController sharedInstance;
    /// <summary>
    /// Full-screen transition animation. ReturnToLobby plays it in reverse to cover the game, and
    /// LoadLobby plays it forward over the loaded lobby. CheckReturnToLobby waits for its reverse
    /// play to finish before leaving the scene.
    /// </summary>
    [SerializeField]
    private SsSprite transitionFog;
    [SerializeField]
    private GameObject inGameUIContent;
    [SerializeField]
    private GameObject playerStatus;
    [SerializeField]
    private UILabel goldLabel;
    [SerializeField]
    private GameUIDigitIndicatorController goldIndicator;
    [SerializeField]
    private UILabel receivedMonstersCountLabel;
    [SerializeField]
    private UILabel receivedMaterialsCountLabel;
    [SerializeField]
    private ReceivedCardIndicator receivedCardIndicator;

    [SerializeField]
    private GameObject enemyStatus;
    /// <summary>
    /// Holds the status-panel swap sequence while it runs. ShowPlayerStatus and ShowEnemyStatus
    /// stop it before starting their own swap, so two swaps never run against the same panels at
    /// once.
    /// </summary>
    private ABGAction showingStatusAnimation;

    [SerializeField]
    private MonsterInfoUIController monsterInfoUI;
    [SerializeField]
    private MonsterInfoUIController materialInfoUI;
    [SerializeField]
    private MonsterDetailPopupUIController monsterDetailPopupUI;

    [SerializeField]
    private BossUIController bossUI;
    public RaidBossEntryController raidBossEntryUI;
    [SerializeField]
    private GameObject bossUITransition;

    [SerializeField]
    protected PopupUIController popupUI;

    [SerializeField]
    private ComboCountIndicator comboCountIndicator;
    private NameEntryFieldController nameEntryFieldController;
    private OpeningSelectMonsterUIController selectMonsterUI;

    [SerializeField]
    private LockedTreasureChestUIController lockedTreasureChestUI;

    /// <summary>
    /// Created on first request by GetRaidRescueRequestUI and reused after that.
    /// </summary>
    RaidRescueRequestUIController raidRescurRequestController;
    [SerializeField]
    RaidRescueRequestUIController raidRescurRequestControllerPrefab;
    private InGameShopUIController inGameShopUI;

    [SerializeField]
    private InGameShopUIController inGameShopUIPrefab;
    [SerializeField]
    private NameEntryFieldController nameEntryUI;
    [SerializeField]
    private OpeningSelectMonsterUIController selectMonsterPrefab;
    [SerializeField]
    private GameObject resultUIPrefab;
    private ResultUIController resultUI;
    [SerializeField]
    private RaidResultUIController raidResultUIPrefab;
    private RaidResultUIController raidResultUI;

    /// <summary>
    /// Set once the data needed to leave is ready. In the tutorial region that happens only after
    /// the asset update finishes. Update consumes the flag exactly once through CheckReturnToLobby.
    /// </summary>
    public bool mbBackToLobby;
    /// <summary>
    /// True from the start of ReturnToLobby until LoadLobby has finished loading the Lobby scene.
    /// This class only writes it; it is public so other code can read it.
    /// </summary>
    public bool mbMovingBackToLobby;
    /// <summary>
    /// Callback name that LoadLobby hands to the lobby. It is forwarded only when non-empty, so the
    /// null passed by the parameterless ReturnToLobby means no initial callback.
    /// </summary>
    private string lobbyCallBack = String.Empty;
    /// <summary>
    /// Arguments that go with lobbyCallBack. They are stored together with it and passed on
    /// unchanged.
    /// </summary>
    private object[] lobbyCallbackArguments;



    void Start()
    {
        // Runs after Awake, so the loading indicator is switched to its idle behaviour once the
        // scene's objects exist.
        LoadingIndicator.GetInstance().SetBehaviorForIdling();
    }

    void Awake()
    {
        // Awake runs before any Start, so other components can reach this controller from their
        // own Start.
        sharedInstance = this;
    }

    public static InGameUIController GetInstance()
    {
        return sharedInstance;
    }

    void OnDestroy()
    {
        // Clears the static reference so GetInstance returns null rather than a destroyed object.
        // LoadLobby ends by destroying this object, which lands here.
        sharedInstance = null;
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            //背景に行った時の処置　今のところなし
        }
        else
        {
            // On resume only: a pending campaign URL scheme is handled once and then deleted, so a
            // later resume does not apply it again.
            if (CustomURLScheme.type == CustomURLScheme.Type.Campaign)
            {
                CheckCampaign();
                CustomURLScheme.Delete();
            }
        }

    }
    private void CheckCampaign()
    {
        // The check happens only if a CampaignHandler sits on this same GameObject; otherwise the
        // campaign scheme is ignored, although OnApplicationPause still deletes it.
        var campaignHandler = gameObject.GetComponent<CampaignHandler>();
        if (campaignHandler != null)
        {
            campaignHandler.PrepareToCheckCampaign();
            // The first delegate confirms success with an alert and a confirm sound once the
            // player closes it. The second delegate does nothing, so a failed check gives no
            // feedback here.
            campaignHandler.CheckCampaign(delegate ()
            {
                ABGAlertView.Show(string.Empty, "キャンペーンコードを使用しました。", "OK", delegate ()
                {
                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("MenuConfirm", 1, 1, 0, 0);
                    }
                });
            }, delegate ()
            {
            });

        }
    }

    public GameObject GetPivot()
    {
        return inGameUIContent;
    }

    public void SetGold(int newGold, bool animated = false)
    {
        if (animated)
        {
            // Small totals get a proportionally small first argument to StartProgress. For
            // example, newGold 40 gives 0.01 × 40 = 0.4, while any value of 100 or more keeps 1.0.
            float maxStep = 1.0f;
            if (newGold < 100)
            {
                maxStep = 0.01f * newGold;
            }
            goldIndicator.StartProgress(maxStep, newGold);
        }
        else
        {
            // The non-animated path sets the value directly, with no progress.
            goldIndicator.SetValue(newGold);
        }
    }

    public void SetReceivedMonstersCount(int newCount)
    {
        // Shown with a multiplication sign prefix, so 5 displays as "×5".
        receivedMonstersCountLabel.text = string.Format("×{0}", newCount);
    }

    public void SetReceivedMaterialsCount(int newCount)
    {
        receivedMaterialsCountLabel.text = string.Format("×{0}", newCount);
    }

    public void AddReceivedCard(GameObject srcObj, bool animated)
    {
        // Card taken from a scene object. The texture-name overload below passes a null object and
        // no animation instead.
        receivedCardIndicator.AddCard(srcObj, animated, string.Empty);
    }

    public void ResetCards()
    {
        receivedCardIndicator.ResetCards();
    }

    public void AddReceivedCard(string inTextureName)
    {
        receivedCardIndicator.AddCard(null, false, inTextureName);
    }

    public void ShowSkillWindow(
        string text,
        float duration = 2.0f,
        System.Action inCloseDelegate = null,
        bool forcesToShow = false)
    {
        // A skill window is a bottom popup with an empty title and no delay, shown for two seconds
        // by default.
        ShowPopup(string.Empty, text, 0.0f, duration, inCloseDelegate, forcesToShow);
    }

    public void ReturnToLobby()
    {
        // Uses the overload with a null callback and an empty argument array, so the lobby opens
        // with no initial callback.
        ReturnToLobby(null);
    }

    public void ReturnToLobby(string callback, params object[] callbackArguments)
    {
        // Sets the moving flag before anything else so readers see it for the whole transition.
        // The log is cleared because the game scene is being left.
        mbMovingBackToLobby = true;
        LoadingIndicator.GetInstance().SetBehaviorBetweenLobbyAndGame();

        InGameLogManager.GetInstance().Clear();

        transitionFog.gameObject.SetActive(true);
        // Clears any finish handler left from an earlier play, so the reverse play that covers the
        // game triggers nothing. CheckReturnToLobby watches IsPlaying instead.
        transitionFog.AnimationFinished = null;
        transitionFog.PlayDirection = SsAnimePlayDirection.Reverse;
        transitionFog.Play();

        // In the tutorial region, assets are updated before leaving, with a progress bar. The
        // return flag and callback are stored only in the completion callback, so Update cannot
        // leave the scene until the download has finished.
        if (Labyrinth.GetInstance().mJSONLabyrinthData != null && Labyrinth.GetInstance().mJSONLabyrinthData.region_id == "tutorial")
        {
            LoadingIndicator.Show(LoadingIndicatorType.SimpleWithProgress, "ダウンロード中...", true, null, 0f);
            LoadingIndicator.SetProgress(0.0f);
            AssetManager.GetInstance().StartUpdateAssetsRequest((progress) =>
            {
                // Progress is clamped to 0–1 before display. For example, 0.4567 shows as "45.7%".
                progress = Mathf.Clamp01(progress);
                LoadingIndicator.SetProgress(progress);
                LoadingIndicator.SetLabelText(string.Format("ダウンロード中...{0:0.0}%\n", progress * 100));
            }, () =>
            {
                mbBackToLobby = true;
                lobbyCallBack = callback;
                lobbyCallbackArguments = callbackArguments;
            });
        }
        else
        {
            // Outside the tutorial the return is armed at once, but CheckReturnToLobby still waits
            // for the fog to stop playing.
            mbBackToLobby = true;
            lobbyCallBack = callback;
            lobbyCallbackArguments = callbackArguments;
        }

        // Music fades while the fog covers the screen.
        AudioManager.GetInstance().FadeOutBGM(3);
    }

    public void CallBackToLobby(string callback, params object[] callbackArguments)
    {
        // Takes two callbacks. The first shows the loading indicator and, once it has appeared,
        // starts LoadLobby on this component. The second hides the indicator and loads the
        // TitleScreen scene instead of the lobby.
        PLNetworkManager.Instance.CheckRefreshResponseCache(() =>
        {
            Debug.Log("ReturnToLobby no refresh");
            LoadingIndicator.Show(LoadingIndicatorType.SimpleWithProgress, "ロード中...", true, () =>
            {
                StartCoroutine(LoadLobby(callback, callbackArguments));
            }, 1f);
        }, () =>
        {
            LoadingIndicator.Hide(false, 0.1f, false);
            Application.LoadLevel("TitleScreen");
        });

    }

    void Update()
    {
        // Polled every frame because the return depends on two separate conditions: the armed flag
        // and the end of the fog animation.
        CheckReturnToLobby();
    }

    protected void CheckReturnToLobby()
    {
        if (mbBackToLobby && !transitionFog.IsPlaying())
        {
            // Reset before the call so the next frames do not start the lobby load a second time.
            mbBackToLobby = false;

            CallBackToLobby(lobbyCallBack, lobbyCallbackArguments);
        }
    }

    IEnumerator LoadLobby(string callback, params object[] callbackArguments)
    {
        LoadingIndicator.SetProgress(0.0f);

        // Two-second pause after the loading indicator appears, before any scene work begins.
        yield return new WaitForSeconds(2);


        // Keeps this object, and so this coroutine, alive through the Lobby load. Without it the
        // coroutine would stop when the game scene unloads, and the fog could not be played over
        // the lobby.
        DontDestroyOnLoad(gameObject);

        // 必要なくなったアセットを解放しておく
        if (bossUI != null)
        {
            // Boss UI objects are destroyed here because the surviving object would otherwise
            // carry them into the lobby.
            Destroy(bossUI.gameObject);
        }
        if (bossUITransition != null)
        {
            Destroy(bossUITransition);
        }


        if (!string.IsNullOrEmpty(callback))
        {
            // The lobby callback is registered before the scene loads so the lobby can pick it up
            // when it starts.
            LobbyUIController.SetInitialCallback(callback, callbackArguments);
        }
        float percent = 1;
        // When the UnpackResources preference is 1, every listed asset is unpacked first, and the
        // flag is reset to 0 afterwards so this happens only once per request.
        if (PlayerPrefs.HasKey("UnpackResources") && PlayerPrefs.GetInt("UnpackResources") == 1)
        {
            LoadingIndicator.GetInstance().SetBehaviorBetweenLobbyAndGame();
            // With unpacking, the bar is split in halves. With 10 assets, i = 4 shows 4 / 10 / 2 =
            // 0.2, and the scene load then adds its progress divided by 2 on top of 0.5. Without
            // unpacking, percent stays 1 and the load progress is added to 0.5 undivided.
            percent = 2;
            var assetManager = AssetManager.GetInstance();
            for (int i = 0; i < assetManager.mAssetList.Count; ++i)
            {
                var asset = assetManager.mAssetList[i];
                string fileName = Path.GetFileName(asset.url);
                Debug.Log("Unpacking file " + fileName);

                StreamAssetDownloader.GetInstance().UnpackResources(fileName, asset.directory);

                LoadingIndicator.SetProgress((float)i / assetManager.mAssetList.Count / 2f);
                // A short pause between files lets the progress bar redraw.
                yield return new WaitForSeconds(0.2f);
            }

            PlayerPrefs.SetInt("UnpackResources", 0);
        }

        AsyncOperation asyncLoad = Application.LoadLevelAsync("Lobby");
        // A lower background-loading priority for the async scene load.
        asyncLoad.priority = 0;
        // Polled every 0.1 seconds until the Lobby scene finishes loading.
        while (!asyncLoad.isDone)
        {
            LoadingIndicator.SetProgress(0.5f + asyncLoad.progress / percent);
            yield return new WaitForSeconds(0.1f);
        }
        mbMovingBackToLobby = false;
        LoadingIndicator.Hide(false, 0f, false);
        LoadingIndicator.GetInstance().showTips = false;
        // The in-game content is hidden and the fog is played forward so the lobby is revealed.
        inGameUIContent.SetActive(false);
        transitionFog.gameObject.SetActive(true);
        transitionFog.PlayDirection = SsAnimePlayDirection.Forward;
        transitionFog.Play();
        transitionFog.AnimationFinished =
            (sender) =>
            {
                // The final step of the handoff. This destroys the object that was kept alive,
                // which also clears sharedInstance in OnDestroy, and then frees unused assets and
                // memory.
                DestroyImmediate(gameObject);
                Resources.UnloadUnusedAssets();
                GC.Collect();
            }
        ;
    }

    public void ShowPlayerStatus(bool animated)
    {
        // Any running swap is stopped first, so a quick second call does not fight the one already
        // running.
        if (showingStatusAnimation != null)
        {
            showingStatusAnimation.Stop();
            showingStatusAnimation = null;
        }

        if (animated)
        {
            // The player panel starts flat on Y, so it can grow back after the enemy panel has
            // shrunk. Each half of the swap takes 0.15 seconds, 0.3 seconds in total.
            playerStatus.transform.localScale = new Vector3(1, 0, 1);
            showingStatusAnimation = ABGActionSequential.Action(
                ABGActioniTween.Action(enemyStatus, "ScaleTo", "time", 0.15f, "y", 0.0f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
                ABGActionMethod.Action(() =>
                    {
                        // The swap of active panels happens between the two tweens, at the moment
                        // both are flat.
                        enemyStatus.SetActive(false);
                        playerStatus.SetActive(true);
                    }
                ),
                ABGActioniTween.Action(playerStatus, "ScaleTo", "time", 0.15f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
            ).Play(() =>
            {
                // Clears the field when the swap ends on its own, so a later call does not stop a
                // finished sequence.
                showingStatusAnimation = null;
            });
        }
        else
        {
            enemyStatus.SetActive(false);
            playerStatus.SetActive(true);
            // Restores full scale, because a swap that was stopped part-way could leave the panel
            // flattened.
            playerStatus.transform.localScale = Vector3.one;
        }
    }

    public void ShowEnemyStatus(bool animated)
    {
        if (showingStatusAnimation != null)
        {
            showingStatusAnimation.Stop();
            showingStatusAnimation = null;
        }

        if (animated)
        {
            // Mirror of ShowPlayerStatus: the enemy panel starts flat on Y and grows after the
            // player panel shrinks.
            enemyStatus.transform.localScale = new Vector3(1, 0, 1);
            showingStatusAnimation = ABGActionSequential.Action(
                ABGActioniTween.Action(playerStatus, "ScaleTo", "time", 0.15f, "y", 0.0f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
                ABGActionMethod.Action(() =>
                    {
                        playerStatus.SetActive(false);
                        enemyStatus.SetActive(true);
                    }
                ),
                ABGActioniTween.Action(enemyStatus, "ScaleTo", "time", 0.15f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
            ).Play(() =>
            {
                showingStatusAnimation = null;
            });
        }
        else
        {
            playerStatus.SetActive(false);
            enemyStatus.SetActive(true);
            // Full scale again, for the same reason as in ShowPlayerStatus.
            enemyStatus.transform.localScale = Vector3.one;
        }
    }

    public void ShowMonsterCardInfo(MonsterCard card,
        bool showsNextLevelInfo = true, bool hidesSummaryIfUnknown = true, bool hidesDetailIfUnknown = true,
        bool withFavoriteButton = false, bool withEvolvedMonsterButton = false)
    {
        // A monster opens the monster panel with its Monster component and the given options. A
        // material opens the material panel with its data only. A card that is neither shows
        // nothing.
        if (card.IsMonster())
        {
            MonsterData md = card.GetMonsterData();
            monsterInfoUI.Show(md, card.GetComponent<Monster>(), showsNextLevelInfo,
                hidesSummaryIfUnknown, hidesDetailIfUnknown, withFavoriteButton, withEvolvedMonsterButton);
        }
        else if (card.IsMaterial())
        {
            MaterialData md = card.GetMaterialData();
            materialInfoUI.Show(md);
        }
    }

    public void ShowMonsterInfoByID(string id)
    {
        // Builds fresh data from the id alone. It passes no Monster component and turns off every
        // option, including next-level info and the hide-if-unknown flags.
        var monsterData = new MonsterData(id);
        monsterInfoUI.Show(monsterData, null, false, false, false, false, false);
    }

    /// <summary>
    /// モンスター画面から派生させたPopupUIを呼び出す
    /// </summary>
    public void ShowMonsterDetailPopupUI(MonsterCard card)
    {
        if (card.IsMonster())
        {
            Monster monster = card.GetComponent<Monster>();
            // Only monster cards open the detail popup; material cards are ignored.
            monsterDetailPopupUI.Show(monster.mMonsterData, monster);
        }
    }

    /// <summary>
    /// モンスター画面から派生させたPopupUIを閉じる
    /// </summary>
    public void HideMonsterDetailPopupUI()
    {
        monsterDetailPopupUI.Hide(true);
    }

    public bool IsMonsterDetailPopupUIShown()
    {
        // Reports the popup's own active flag, not whether its parents are active.
        return monsterDetailPopupUI.gameObject.activeSelf;
    }

    public bool ContainsPopupWithMessage(string inMessage)
    {
        return popupUI.ContainsPopupWithMessage(inMessage);
    }

    public virtual void ShowPopup(
        string title,
        string message,
        float delay = 0.0f,
        float showingDuration = -1.0f,
        System.Action didCloseDelegate = null,
        bool forcesToShow = false,
        bool autoHide = true)
    {
        // The default popup is animated and placed at the bottom. The other arguments pass through
        // to popupUI unchanged.
        ShowPopupAt(PopupUIWindowPosition.Bottom, title, message, true, delay, showingDuration, didCloseDelegate, forcesToShow, autoHide);
    }

    public void ShowPopupAt(
        PopupUIWindowPosition windowPosition,
        string title,
        string message,
        bool animated,
        float delay = 0.0f,
        float showingDuration = -1.0f,
        System.Action didCloseDelegate = null,
        bool forcesToShow = false,
        bool autoHide = true)
    {
        popupUI.ShowAt(
            windowPosition, title, message, animated, delay, showingDuration, didCloseDelegate, forcesToShow, autoHide
        );
    }

    public virtual void ShowPopupWithIcon(
        object iconData,
        string title,
        string message,
        float delay = 0.0f,
        float showingDuration = -1.0f,
        System.Action didCloseDelegate = null,
        bool forcesToShow = false,
        bool autoHide = true)
    {
        // The default icon popup has the icon on the left and the window at the bottom, and is
        // animated.
        ShowPopupWithIconAt(
            iconData, PopupUIIconPosition.Left, PopupUIWindowPosition.Bottom,
            title, message, true, delay, showingDuration, didCloseDelegate, forcesToShow, autoHide
        );
    }

    public void ShowPopupWithIconAt(
        object iconData, PopupUIIconPosition iconPosition, PopupUIWindowPosition windowPosition,
        string title,
        string message,
        bool animated,
        float delay = 0.0f,
        float showingDuration = -1.0f,
        System.Action didCloseDelegate = null,
        bool forcesToShow = false,
        bool autoHide = true
    )
    {
        popupUI.ShowWithIconAt(
            iconData, iconPosition, windowPosition, title, message, animated, delay, showingDuration, didCloseDelegate, forcesToShow, autoHide
        );
    }

    public void HidePopup(bool animated = true, System.Action didCloseDelegate = null)
    {
        popupUI.Hide(animated, didCloseDelegate);
    }

    public bool IsPopupHidden()
    {
        // A popup counts as hidden when its root object is inactive.
        return !popupUI.gameObject.activeSelf;
    }

    public void BeginCountingCombo()
    {
        comboCountIndicator.BeginCounting();
    }

    public void CountUpCombo()
    {
        comboCountIndicator.CountUp();
    }


    public RaidRescueRequestUIController GetRaidRescueRequestUI()
    {
        // Created on first request and then reused. Unity's overloaded null check also treats a
        // destroyed instance as null, so a destroyed one is created again.
        if (raidRescurRequestController == null)
        {
            raidRescurRequestController = Instantiate(raidRescurRequestControllerPrefab) as RaidRescueRequestUIController;
            raidRescurRequestController.transform.parent = TopUIEffectController.GetInstance().transform;
            raidRescurRequestController.transform.localScale = Vector3.one;
            // Placed under the top UI effect layer, 100 units toward the camera on local Z, at
            // unit scale. Init runs once, after parenting.
            raidRescurRequestController.transform.localPosition = -Vector3.forward * 100;
            raidRescurRequestController.Init();
        }
        return raidRescurRequestController;
    }
    public void ShowNameEntryUI()
    {
        // A new instance is created on every call, and the field keeps only the latest one.
        nameEntryFieldController = Instantiate(nameEntryUI) as NameEntryFieldController;
        nameEntryFieldController.gameObject.transform.parent = TopUIEffectController.GetInstance().transform;
        nameEntryFieldController.transform.localPosition = Vector3.forward * -70f;
        nameEntryFieldController.transform.localScale = Vector3.one;
        nameEntryFieldController.Open();
    }

    public void OpenSelectMonsterUI()
    {
        // Shared lazy creation with DecideFirstMonster, so both act on the same instance at local
        // Z −70.
        if (selectMonsterUI == null)
        {
            selectMonsterUI = Instantiate(selectMonsterPrefab) as OpeningSelectMonsterUIController;
            selectMonsterUI.gameObject.transform.parent = TopUIEffectController.GetInstance().transform;
            selectMonsterUI.transform.localPosition = Vector3.forward * -70f;
            selectMonsterUI.transform.localScale = Vector3.one;
        }

        selectMonsterUI.Open();
    }

    public void DecideFirstMonster()
    {
        // Same lazy creation as OpenSelectMonsterUI, so the choice can be made even if the select
        // screen was never opened.
        if (selectMonsterUI == null)
        {
            selectMonsterUI = Instantiate(selectMonsterPrefab) as OpeningSelectMonsterUIController;
            selectMonsterUI.gameObject.transform.parent = TopUIEffectController.GetInstance().transform;
            selectMonsterUI.transform.localPosition = Vector3.forward * -70f;
            selectMonsterUI.transform.localScale = Vector3.one;
        }

        selectMonsterUI.DecideFirstMonster();
    }

    private void CreateShopUIIfNeeded()
    {
        // Creates the shop under the top UI effect layer at local Z −70 and calls Init once. Every
        // shop method calls this first, so even hiding works before the shop has ever been shown.
        if (inGameShopUI == null)
        {
            inGameShopUI = Instantiate(inGameShopUIPrefab) as InGameShopUIController;
            inGameShopUI.transform.parent = TopUIEffectController.GetInstance().transform;
            inGameShopUI.transform.localPosition = -Vector3.forward * 70;
            inGameShopUI.transform.localScale = Vector3.one;
            inGameShopUI.Init();
        }
    }

    public void ShowPremiumCurrencyShopView(bool animated, System.Action didCloseDelegate = null)
    {
        CreateShopUIIfNeeded();
        // The close delegate is stored on the shop before showing, replacing any earlier one.
        inGameShopUI.didCloseDelegate = didCloseDelegate;
        inGameShopUI.ShowWithPremiumCurrencyShopView(animated, null);
    }

    public void ShowItemShopView(bool animated, System.Action didCloseDelegate = null)
    {
        CreateShopUIIfNeeded();
        // This view activates the shop object explicitly before showing; the premium-currency view
        // leaves that to the shop controller.
        inGameShopUI.gameObject.SetActive(true);
        inGameShopUI.didCloseDelegate = didCloseDelegate;
        inGameShopUI.ShowWithItemShopView(animated, null);
    }

    public void HideInGameShopUI(bool animated)
    {
        CreateShopUIIfNeeded();
        inGameShopUI.Hide(animated, null);
    }

    public LockedTreasureChestUIController GetLockedTreasureChestUI()
    {
        return this.lockedTreasureChestUI;
    }

    public MonsterInfoUIController GetMonsterInfoUI()
    {
        return monsterInfoUI;
    }

    public MonsterInfoUIController GetMaterialInfoUI()
    {
        return materialInfoUI;
    }

    public string FindMonsterAttackIndicator()
    {
        MonsterCageController cageController = Player.GetInstance().GetMonsterCage();
        // Returns the name of the first background's value display, or an empty string when there
        // are no backgrounds.
        foreach (CageBGController cageBG in cageController.MonsterCageBG)
        {
            return cageBG.valueDisplay.name;
        }
        return string.Empty;
    }

    public string FindLastMonsterInAttackDeck()
    {
        MonsterCageController cageController = Player.GetInstance().GetMonsterCage();
        // The count of MonsterCageArray is used as an index into MonsterCageBG. For example, 3
        // cages read background index 2, so MonsterCageBG must have at least as many entries.
        if (cageController.MonsterCageArray.Count >= 1)
        {
            return cageController.MonsterCageBG[cageController.MonsterCageArray.Count - 1].valueDisplay.name;
        }
        return string.Empty;
    }

    public string FindSkillCounter()
    {
        MonsterCageController cageController = Player.GetInstance().GetMonsterCage();
        // Attack cages are searched before deck cages. The first boost indicator found anywhere in
        // a cage's children supplies the name.
        foreach (MonsterCage monsterCage in cageController.MonsterCageArray)
        {
            MonsterSlotBoostIndicator boostIndicator = monsterCage.GetComponentInChildren<MonsterSlotBoostIndicator>();
            if (boostIndicator != null)
            {
                return boostIndicator.GetSkillCounterName();
            }
        }
        foreach (MonsterCage monsterCage in cageController.MonsterDeckArray)
        {
            MonsterSlotBoostIndicator boostIndicator = monsterCage.GetComponentInChildren<MonsterSlotBoostIndicator>();
            if (boostIndicator != null)
            {
                return boostIndicator.GetSkillCounterName();
            }
        }
        return string.Empty;
    }

    public string FindEnemyCounter()
    {
        // Returns the counter name of the first enemy tile object that has an Enemy component, or
        // an empty string if none has one.
        GameObject[] enemyArray = Labyrinth.GetInstance().GetTileObjectsOfType(TileObjectType.Enemy).ToArray();
        foreach (GameObject enemy in enemyArray)
        {
            Enemy enemyComponent = enemy.GetComponent<Enemy>();
            if (enemyComponent != null)
            {
                return enemyComponent.GetEnemyCounterName();
            }
        }
        return string.Empty;
    }

    public void ShowResultUI(LabyrinthResult result, System.Action didFinishShowingResultDelegate = null)
    {
        // Created on first use under TopAnchor/Contents, copying the prefab's scale and position
        // because the parent changes after instantiation.
        if (resultUI == null)
        {
            resultUI = (Instantiate(resultUIPrefab) as GameObject).GetComponent<ResultUIController>();
            resultUI.transform.parent = GameObject.Find("TopAnchor").transform.Find("Contents");
            resultUI.transform.localScale = resultUIPrefab.transform.localScale;
            resultUI.transform.localPosition = resultUIPrefab.transform.localPosition;
            resultUI.Init();
        }

        var profile = ProfileManager.GetInstance().currentProfile;
        var labyrinth = Labyrinth.GetInstance();

        // リージョンデータをリクエストして取得
        RegionManager.GetInstance().ShowRegionRequest(labyrinth.mJSONLabyrinthData.region_id, region =>
        {
            // Missing drop or mission arrays become empty arrays, so the loops below never meet
            // null.
            var drops = (result.drops != null) ? result.drops : new ContentJSON[0];
            var labyrinthMissionRewards = (result.labyrinthMissionRewards != null) ? result.labyrinthMissionRewards : new LabyrinthMissionRewardJSON[0];
            var regionReward = result.regionReward;
            var labyrinthReward = result.labyrinthReward;
            var traversalEventReward = default(ContentJSON);
            // The traversal reward is the first one whose continent contains this region. It stays
            // at its default when there are no rewards, when no continent is found, or when
            // nothing matches.
            if (result.traversalEventRewards != null)
            {
                var continent = ContinentManager.GetInstance().FindContinentIncludesRegion(region.id);
                if (continent != null)
                {
                    foreach (var r in result.traversalEventRewards)
                    {
                        if (r.continent_id == continent.id)
                        {
                            traversalEventReward = r.reward;
                            break;
                        }
                    }
                }
            }
            var goldAbilityBonusPercent = result.goldAbilityBonusPercent;
            var expAbilityBonusPercent = result.expAbilityBonusPercent;
            var goldBase = result.goldBase;
            var expBase = result.expBase;

            var gold = 0;
            var exp = 0;
            var materials = new System.Collections.Generic.List<MaterialData> { };
            var monsters = new System.Collections.Generic.List<MonsterData> { };
            var inventories = new System.Collections.Generic.List<InventoryJSON> { };
            var monsterRewards = new ContentMonsterRewardJSON[0];

            // Drops are summed. Empty uids are skipped, inventories are copied as they are, and
            // gold and exp are totalled.
            foreach (var drop in drops)
            {
                if (drop.materials != null)
                {
                    foreach (var uid in drop.materials)
                    {
                        if (!string.IsNullOrEmpty(uid))
                        {
                            var material = profile.GetMaterialDataForUID(uid);
                            materials.Add(material);
                        }
                    }
                }

                if (drop.monsters != null)
                {
                    foreach (var uid in drop.monsters)
                    {
                        if (!string.IsNullOrEmpty(uid))
                        {
                            var monster = profile.GetMonsterDataForUID(uid);
                            monsters.Add(monster);
                        }
                    }
                }

                if (drop.inventories != null)
                {
                    foreach (var inventory in drop.inventories)
                    {
                        inventories.Add(inventory);
                    }
                }

                gold += drop.gold;
                exp += drop.exp;

                // Monster rewards come from the first drop that supplies a non-null array while
                // the collected array is still empty.
                if (monsterRewards.Length == 0 && drop.monster_rewards != null)
                {
                    monsterRewards = drop.monster_rewards;
                }
            }


            // リージョン名はリテラルを含めて外に出さず、ここでカバーする
            string regionName = region.name.Replace("\\n", String.Empty);
            string labyrinthName = labyrinth.mJSONLabyrinthData.name;

            int currentGold = profile.money;
            // The start value is the current total minus this run's gain, floored at 0. For
            // example, 1000 money with 300 gained animates from 700 to 1000.
            int initialGold = Mathf.Max(currentGold - gold, 0);
            // The bonus is the gain minus its base. With goldBase 250 and gold 300, the bonus is
            // 50. With no base, the base is worked back from the bonus percent by dividing by 1 +
            // percent/100 and rounding. Exp below follows the same rule.
            int goldAbilityBonusValue = gold - ((goldBase > 0) ? goldBase : Mathf.RoundToInt(gold / (1 + goldAbilityBonusPercent / 100)));
            int currentExp = profile.experience;
            int initialExp = Mathf.Max(currentExp - exp, 0);
            int expAbilityBonusValue = exp - ((expBase > 0) ? expBase : Mathf.RoundToInt(exp / (1 + expAbilityBonusPercent / 100)));

            resultUI.gameObject.SetActive(true);
            resultUI.SetRegionData(region);
            resultUI.SetRegionName(regionName);
            resultUI.SetLabyrinthName(labyrinthName);

            resultUI.SetGold(initialGold, currentGold, goldAbilityBonusValue);
            resultUI.SetExp(initialExp, currentExp, expAbilityBonusValue);
            resultUI.SetMonsterRewards(monsterRewards);
            resultUI.SetReceivedMaterials(materials);
            resultUI.SetReceivedMonsters(monsters);
            resultUI.SetReceivedInventories(inventories);
            resultUI.SetLabyrinthMissionRewards(labyrinthMissionRewards);
            resultUI.SetLabyrinthReward(labyrinthReward);
            resultUI.SetRegionReward(regionReward);
            resultUI.SetTraversalEventReward(traversalEventReward);
            resultUI.SetBingoRewards(result.prevBingoCardData, result.newBingoCardData, result.receivedBingoRewards);
            // The finish delegate is set before Show so it is in place when the result screen
            // starts.
            resultUI.didFinishShowingResultDelegate = didFinishShowingResultDelegate;
            resultUI.Show(true);
        });
    }

    public void ShowRaidResultUI(string raidID, System.Action didFinishDelegate = null)
    {
        // The raid result is fetched first, and then the profile is updated before the result is
        // handled. When the fetch fails, or the fetched result is null, only didFinishDelegate is
        // called and no screen is shown.
        RaidManager.GetInstance().ReceiveRaidResult
        (
            raidID,
            (receivedRaidResult) =>
            {

        // レスポンスに含まれるprofileを使ってProfileを更新
        ProfileManager.GetInstance().UpdateProfile(() =>
                        {
                            // Checked only after the profile update, so the profile is refreshed
                            // even when there is no result to show.
                            if (receivedRaidResult == null)
                            {
                                if (didFinishDelegate != null)
                                {
                                    didFinishDelegate();
                                }
                                return;
                            }

                            var profile = ProfileManager.GetInstance().currentProfile;
                            if (receivedRaidResult.rewards != null)
                            {
                                // All four reward groups (attend, clear, killed, mvp) are applied
                                // to the profile's received monsters and materials before the
                                // screen is built.
                                profile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.attend);
                                profile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.clear);
                                profile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.killed);
                                profile.UpdateReceivedMonstersAndMaterials(receivedRaidResult.rewards.mvp);
                            }

                            if (raidResultUI == null)
                            {
                                // Created on first use under TopAnchor/Contents, with the prefab's
                                // scale and position, the same way as the normal result screen.
                                raidResultUI = Instantiate(raidResultUIPrefab) as RaidResultUIController;
                                raidResultUI.transform.parent = GameObject.Find("TopAnchor").transform.Find("Contents");
                                raidResultUI.transform.localScale = raidResultUIPrefab.transform.localScale;
                                raidResultUI.transform.localPosition = raidResultUIPrefab.transform.localPosition;
                                raidResultUI.Init();
                            }

                            raidResultUI.SetUp(receivedRaidResult);
                            // The finish delegate is set to run when the raid result screen
                            // closes.
                            raidResultUI.didCloseDelegate = didFinishDelegate;
                            raidResultUI.Show(true, null);
                        });
            },
            () =>
            {
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            }
        );
    }
}
