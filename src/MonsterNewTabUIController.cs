/*
 * Runs the monster tab of the lobby. It is a navigation controller that pushes sub-screens for
 * deck editing, fusion, evolution, sale, card list and encyclopedia over one shared monster
 * library view, and it keeps four deck strips (team, fusion, evolve, sale) in step with those
 * screens. Deck edits change the current profile's deck in memory and set isMonsterDeckUpdated.
 * Leaving through the back button, Hide or PopToRoot then saves the profile and uploads every team
 * through UpdateMonsterTeam before navigation goes on. Fusion, evolution and sale each fill their
 * strip from library cards and recompute gold and point previews as cards come and go. On
 * confirmation they send a network request, refresh the profile and play an animation scene loaded
 * additively. Init wires delegates once, and Show resets every child view each time the tab opens.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Several members are virtual or protected (Init, UpdateMonsterTeam, SaveMonsterDeckChanges,
/// MonsterDeckDidCreateCard, MonsterCardDidSelect, SetCardForMonsterDeck, RemoveCardFromMonsterDeck
/// and others), so a subclass can change how the team strip is built, edited and saved while
/// reusing the navigation and fusion flow.
/// </summary>
public class MonsterNewTabUIController : GameUINavigationController
{
    /// <summary>
    /// One action button shared by fusion and evolution. Its label and its enabled state are set by
    /// whichever deck changed last, through SetFuseButtonLabel and EnableFuseButton.
    /// </summary>
    [SerializeField] private GameObject fuseButton;

    /// <summary>
    /// Confirm button for the sale screen. It is shown and enabled when a card enters the sale deck
    /// and hidden when the deck becomes empty.
    /// </summary>
    [SerializeField] private GameObject sellButton;

    /// <summary>
    /// Strip of the active team's slots. SaveMonsterDeckChanges copies its card UIDs, leader UID
    /// and bot index into the profile's current deck.
    /// </summary>
    [SerializeField] protected MonsterDeck monsterDeck;
    /// <summary>
    /// In both the fusion and evolve strips, slot 0 holds the base monster and the slots from index
    /// 1 hold the fusees or materials. Every calculation loop starts at 1 to skip the base.
    /// </summary>
    [SerializeField] private FusionDeck fusionDeck;
    [SerializeField] private EvolveDeck evolveDeck;
    [SerializeField] private SaleDeck saleDeck;
    /// <summary>
    /// Popup with remove and leader buttons for a selected team card. While shown it is parented
    /// under deckEditUI, and HideInventoryHighlightUI moves it back under this controller.
    /// </summary>
    [SerializeField] protected InventoryHighlightUIController inventoryHighlightUI;

    /// <summary>
    /// Library of owned cards shared by every sub-screen. The Find* helpers search its cards, and
    /// the open sub-screen decides which of them are enabled.
    /// </summary>
    [SerializeField] protected MonsterViewerUIController monsterLibUI;
    /// <summary>
    /// Becomes rootUI in Init, so popping to root returns to this menu.
    /// </summary>
    [SerializeField] private MonsterNewMenuUIController mMonsterMenuViewGroup;
    [SerializeField] protected MonsterDeckUIController deckEditUI;
    [SerializeField] private MonsterFusionUIController fusionUI;
    [SerializeField] private MonsterEvolveUIController evolveUI;
    [SerializeField] private MonsterSaleUIController saleUI;
    [SerializeField] private MonsterCardListUIController cardListUI;
    [SerializeField] private MonsterEncyclopediaUIController encyclopediaUI;

    [SerializeField] private GameObject menuTopLeft;
    [SerializeField] private GameObject menuBottomRight;

    // Evolution & Fusion
    private FusionType fusionType;
    /// <summary>
    /// Archetype IDs (GetMonsterID, not the per-instance UID) of the consumed monsters. StartFusion
    /// and StartEvolve capture them, and they are passed to the animation controllers.
    /// fusionMaterialIDs does the same for materials.
    /// </summary>
    private List<string> fusionMonsterIDs = new List<string>();
    private List<string> fusionMaterialIDs = new List<string>();

    /// <summary>
    /// Stopped and cleared in both Show and Hide, so an animation never survives a reopen.
    /// </summary>
    protected QUABERENAction showingAnimation;

    private MonsterSlot prevFocusedSlot;
    /// <summary>
    /// Team card the player picked while editing. It is null when nothing is picked. It also sets
    /// the cost room in GetAvailableCostForSelectedMonsterSlot, because that card would be
    /// replaced.
    /// </summary>
    protected MonsterCard selectedMonsterCard;

    /// <summary>
    /// Dirty flag for the team data. SaveMonsterDeckChanges, UpdateMonsterFavorites and a failed
    /// upload set it. ApplyChangesInMonsterDeck and Show clear it. Back, Hide and PopToRoot use it
    /// to decide whether to check the leader and upload.
    /// </summary>
    protected bool isMonsterDeckUpdated;

    /// <summary>
    /// Base monster captured when a fusion or evolution starts. After an evolution its mUID is
    /// overwritten with the evolved monster's UID, so the Show*Animation methods look up the new
    /// monster.
    /// </summary>
    private MonsterData fusionBaseMonsterData;

    private void Start()
    {
    }

    private void Update()
    {
        // Polls the back button every frame while this component is enabled.
        CheckIfBackButtonIsPressed();
    }

    public virtual void Init()
    {
        // Menu
        rootUI = mMonsterMenuViewGroup;

        // Lays out the controller's views before any delegate wiring below touches the strips.
        InitializeLayout();

        // Monster Deck
        monsterDeck.didPressPrevDeckButtonDelegate = MonsterDeckDidPressPrevDeckButton;
        // Both arrow buttons and horizontal swipes lead to the same switch handlers.
        monsterDeck.didPressNextDeckButtonDelegate = MonsterDeckDidPressNextDeckButton;

        // Each slot gets a status indicator that is created hidden. A press on its leader
        // placeholder is routed to the handler that moves the leader marker to that slot.
        for (int i = 0 ; i < monsterDeck.GetSlotCount() ; i++) {
            MonsterSlot slot = monsterDeck.GetSlotAtIndex(i);

            slot.CreateStatusIndicator();
            slot.EnableStatusIndicator(false);

            slot.didPressLeaderMonsterMarkerPlaceholderDelegate = MonsterSlotDidPressLeaderMonsterMarkerPlaceholder;
        }

        // A swipe anywhere on the strip, not only on a card, can switch decks. Cards get their own
        // swipe hook in MonsterDeckDidCreateCard.
        GameUISwipeDetector swipeDetector = monsterDeck.GetComponentInChildren<GameUISwipeDetector>();
        if (swipeDetector != null) {
            swipeDetector.didDetectDelegate = (Vector2 delta) => {
                MonsterDeckDidDetectSwipe(delta);
            };
        }

        // fusion
        fusionDeck.didPressRemoveButtonDelegate = FusionDeckDidPressRemoveButton;
        // The remove buttons on the fusion and evolve strips drop the base card, and that clears
        // the whole strip.
        evolveDeck.didPressRemoveButtonDelegate = EvolveDeckDidPressRemoveButton;

        // The library is initialised here, once. Every sub-screen only shows and hides its
        // contents after that.
        monsterLibUI.Init();

        // Starts the tab inactive. The dirty flag is still false, so Hide skips the leader check
        // and the upload, and ends by deactivating the game object.
        Hide(false);
    }

    /// <summary>
    /// Opens the deck editor. Unlike the other screens it leaves the team strip visible, because
    /// edits happen on that strip.
    /// </summary>
    void OnOpenEditMonsters()
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        // Setup runs in the push completion, so the editor is configured for monsters before the
        // library reveals its contents. The editor is told when that reveal ends.
        PushUI(deckEditUI, true, () => {
            deckEditUI.SetUp(MonsterBoxType.Monster);
            monsterLibUI.ShowContents(true, () => {
                deckEditUI.DidShowContents();
            });
        });
    }

    /// <summary>
    /// The field set here decides which strip DidPressFuseButton reads: the fusion deck for Fusion,
    /// the evolve deck otherwise.
    /// </summary>
    void OnOpenFuseMonsters()
    {
        fusionType = FusionType.Fusion;

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        // The team strip is hidden while the fusion strip takes its place. The empty callback
        // means nothing waits on it.
        monsterDeck.Hide(true, () => {
        });

        fusionUI.SetFusionType(FusionType.Fusion);

        PushUI(fusionUI, true, () => {
            fusionUI.SetUp(MonsterBoxType.Monster);
            monsterLibUI.ShowContents(true, () => {
                fusionUI.DidShowContents();
            });
            // Both halves of the fusion strip animate in together, and the buckle sound plays when
            // the left half finishes.
            fusionDeck.ShowRightPart(true);
            fusionDeck.ShowLeftPart(true, () => {
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("Buckle");
                }
            });
        });
    }

    /// <summary>
    /// Mirrors OnOpenFuseMonsters for the evolve screen and evolve strip, with fusionType set to
    /// Evolution.
    /// </summary>
    void OnOpenEvolveMonsters()
    {
        fusionType = FusionType.Evolution;

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        monsterDeck.Hide(true, () => {
        });

        evolveUI.SetFusionType(FusionType.Evolution);

        PushUI(evolveUI, true, () => {
            evolveUI.SetUp(MonsterBoxType.Monster);
            monsterLibUI.ShowContents(true, () => {
                evolveUI.DidShowContents();
            });
            evolveDeck.ShowLeftPart(true, () => {
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("Buckle");
                }
            });
            evolveDeck.ShowRightPart(true);
        });
    }

    /// <summary>
    /// Opens the sale screen. The sale strip shows as one piece, with no left and right halves.
    /// </summary>
    void OnOpenSaleMonsters()
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        monsterDeck.Hide(true, () => {
        });

        PushUI(saleUI, true, () => {
            saleUI.SetUp(MonsterBoxType.Monster);
            monsterLibUI.ShowContents(true, () => {
                saleUI.DidShowContents();
            });
            saleDeck.Show(true, () => {
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("Buckle");
                }
            });
        });
    }

    /// <summary>
    /// Opens the read-only card list with the team strip hidden.
    /// </summary>
    void OnOpenCardList()
    {
        if (AudioManager.GetInstance()) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        monsterDeck.Hide(true, () => {
        });

        bool animated = true;
        // When the push completes but the card list still reports hidden, the screen is popped at
        // once instead of being set up.
        PushUI(cardListUI, animated, () => {
            if (!cardListUI.IsHidden()) {
                cardListUI.SetUp(MonsterBoxType.Monster);
                monsterLibUI.ShowContents(animated, () => {
                    cardListUI.ShowCardStatus(MonsterCardStatus.Index);
                });
            } else {
                PopUI(animated, null, true);
            }
        });
    }

    /// <summary>
    /// Opens the encyclopedia. As with the card list, a screen that is still hidden after the push
    /// is popped again.
    /// </summary>
    void OnOpenEncyclopedia()
    {
        if (AudioManager.GetInstance()) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        monsterDeck.Hide(true, () => {
        });

        bool animated = true;
        PushUI(encyclopediaUI, animated, () => {
            if (!encyclopediaUI.IsHidden()) {
                // nothing to do
            } else {
                PopUI(animated, null, true);
            }
        });
    }

    /// <summary>
    /// Inside the deck editor with unsaved edits, leaving is refused while no leader is set, and
    /// the alert comes from CheckIsLeaderMonsterSet. Otherwise the profile is saved and the teams
    /// are uploaded before the pop. In every other case it pops straight away.
    /// </summary>
    public void OnBackButton()
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuCancel");
        }

        if (!deckEditUI.IsHidden() && IsUpdatedMonsterDeck()) {
            if (!CheckIsLeaderMonsterSet()) {
                return;
            }

            ApplyChangesInMonsterDeck();
            // The pop sits in the upload's completion, which runs after a successful re-login, or
            // when the player dismisses the error alert without retrying.
            StartCoroutine(UpdateMonsterTeam(() => {
                PopUI(true, null, true);
            }));
        } else {
            PopUI(true, null, true);
        }
    }

    /// <summary>
    /// Fails, and shows an alert, only when the deck is dirty and the leader UID is null or empty.
    /// An untouched deck passes even if it has no leader.
    /// </summary>
    public virtual bool CheckIsLeaderMonsterSet()
    {
        if (IsUpdatedMonsterDeck() && string.IsNullOrEmpty(monsterDeck.GetLeaderMonsterUID())) {
            QUABERENAlertView.Show(string.Empty, "リーダーモンスターがセットされていません。", "OK", () => {
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("MenuConfirm");
                }
            });
            return false;
        }
        return true;
    }

    protected bool IsUpdatedMonsterDeck()
    {
        return isMonsterDeckUpdated;
    }

    /// <summary>
    /// Turns every deck in profile.monsterDeckList into a TeamJSON entry, serialises the array with
    /// LitJson, and sends it together with the active team number under an overlay indicator. On
    /// success the user is logged in again, preferences are saved and the delegate runs. On failure
    /// an alert offers a retry, which reruns this whole coroutine with the same delegate, or a
    /// cancel, which calls the delegate anyway.
    /// </summary>
    protected virtual IEnumerator UpdateMonsterTeam(Action didFinishDelegate = null)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        List<Deck> decks = profile.monsterDeckList;
        // One entry per deck, in list order, so the server always receives all teams, not only the
        // edited one.
        TeamJSON[] teams = new TeamJSON[decks.Count];

        // The active team is sent by the deck's own number field, not by its position in the list.
        int activeTeamNumber = profile.monsterDeck.number;

        for (int i = 0 ; i < decks.Count ; i++) {
            TeamJSON team = new TeamJSON();
            Deck deck = decks[i];
            team.number = deck.number;
            // Positions emptied by RemoveEvolvedMonsterFromAnyDeckIfNecessary hold null and stay
            // in the array at their index.
            team.monster_ids = deck.monsterIDs.ToArray();
            team.leader_monster_id = deck.leaderMonster;
            team.friend_index = deck.friendIndex;

            teams[i] = team;
        }

        string teamsData = LitJson.JsonMapper.ToJson(teams);

        NetworkRequest request = PLNetworkManager.Instance.UpdateMonsterTeam(teamsData, activeTeamNumber);
        LoadingIndicator.Show(LoadingIndicatorType.Overlay);
        // Waits for the request coroutine to finish. The indicator is hidden on both success and
        // failure.
        yield return StartCoroutine(request.Send());
        LoadingIndicator.Hide();

        // Any status other than STATUS_OK counts as a failure, including server-side errors that
        // arrived over a working connection.
        int status = request.response.meta.status;

        if (status != (int)MetaJSON.StatusCode.STATUS_OK) {
            // The deck is still unsent, so the tab stays dirty until a later upload succeeds.
            isMonsterDeckUpdated = true;
        } else {
            // The caller's delegate runs inside the LoginUser callback, so it fires only after the
            // re-login completes and preferences are saved.
            yield return StartCoroutine(ProfileManager.GetInstance().LoginUser(() => {
                PreferencesManager.GetInstance().SavePreferences();

                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            }));

            // Stops here so the error handling below is skipped.
            yield break;
        }

        // Reached only on failure. Retry starts a fresh upload of the current profile decks, so
        // edits made since the first attempt go too.
        PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました", request.response.error, () => {
            RetryUpdateMonsterTeam(didFinishDelegate);
        }, () => {
            // The tab stays dirty, so the caller goes on and a later leave uploads the deck again.
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    /// <summary>
    /// Starts a new coroutine rather than re-entering the running one, which has already ended by
    /// the time the alert button is pressed.
    /// </summary>
    protected void RetryUpdateMonsterTeam(Action didFinishDelegate = null)
    {
        StartCoroutine(UpdateMonsterTeam(didFinishDelegate));
    }

    /// <summary>
    /// Activates the object, hides every sub-screen, strip and button without animation, rebuilds
    /// the team strip from the profile, resets the dirty flag, sets the title, and then animates in
    /// the root menu. The caller's delegate runs only after that menu has shown.
    /// </summary>
    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        gameObject.SetActive(true);
        base.Show(animated);

        // Hide all child objects
        mMonsterMenuViewGroup.Hide(false);
        deckEditUI.Hide(false);
        fusionUI.Hide(false);
        evolveUI.Hide(false);
        saleUI.Hide(false);
        cardListUI.Hide(false);
        encyclopediaUI.Hide(false);

        monsterDeck.Hide(false);
        fusionDeck.Hide(false);
        evolveDeck.Hide(false);
        saleDeck.Hide(false);

        HideBackButton(false);
        HideFuseButton(false);
        HideSellButton(false);
        HideInventoryHighlightUI();

        // handle various state variables
        UpdateMonsterDeck(null);
        // The flag starts false each time the tab opens, so only edits made after this point lead
        // to an upload when leaving.
        isMonsterDeckUpdated = false;

        if (showingAnimation != null) {
            showingAnimation.Stop();
            showingAnimation = null;
        }

        // The top title belongs to the whole tab. The sub-screens change only the subtitle,
        // through SetTitle.
        SocialBarUIController.GetInstance().SetTitle("モンスター");

        mMonsterMenuViewGroup.Show(animated, () => {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    /// <summary>
    /// If the deck is dirty and leaderless, the lobby transition is cancelled and the tab stays
    /// open. Otherwise the strips and buttons animate out, the visible layer hides, the sub-screens
    /// are reset, and any pending edits are saved and uploaded before the object deactivates and
    /// the caller's delegate runs.
    /// </summary>
    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
        // 育成データでエラーがある状態で画面を遷移させた場合
        if (IsUpdatedMonsterDeck() && !CheckIsLeaderMonsterSet()) {
            LobbyUIController.GetInstance().CancelTransition();
            return;
        }

        if (showingAnimation != null) {
            showingAnimation.Stop();
            showingAnimation = null;
        }

        monsterDeck.Hide(animated);
        fusionDeck.Hide(animated);
        evolveDeck.Hide(animated);
        saleDeck.Hide(animated);

        HideBackButton(animated);
        HideFuseButton(animated);
        HideSellButton(animated);
        HideInventoryHighlightUI();

        // Shared tail for the three hide paths below. Each of them ends by calling it exactly
        // once.
        Action didHideDelegate = () => {
            mMonsterMenuViewGroup.ClearContents();

            deckEditUI.Hide(false);
            fusionUI.Hide(false);
            evolveUI.Hide(false);
            saleUI.Hide(false);
            cardListUI.Hide(false);
            encyclopediaUI.Hide(false);

            monsterLibUI.Hide(false);
            monsterLibUI.ClearContents();

            // Deactivation waits for the upload's completion because Unity stops coroutines on an
            // inactive object, so the object must stay active while the upload runs.
            if (IsUpdatedMonsterDeck()) {
                ApplyChangesInMonsterDeck();
                StartCoroutine(UpdateMonsterTeam(() => {
                    gameObject.SetActive(false);
                    if (didFinishDelegate != null) {
                        didFinishDelegate();
                    }
                }));
            } else {
                gameObject.SetActive(false);
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            }
            // base.Hide runs as soon as the upload starts, not when it ends, so the base
            // navigation state is torn down while the request is still in flight.
            base.Hide(animated);
        };

        // Animates out whichever layer is on screen: the root menu if visible, otherwise the
        // library contents, otherwise nothing.
        if (!mMonsterMenuViewGroup.IsHidden()) {
            mMonsterMenuViewGroup.Hide(animated, didHideDelegate);
        } else if (!monsterLibUI.IsHidden()) {
            monsterLibUI.HideContents(animated, () => {
                didHideDelegate();
            });
        } else {
            didHideDelegate();
        }

    }

    /// <summary>
    /// Pending edits are saved and uploaded first, and then this method calls itself again.
    /// ApplyChangesInMonsterDeck clears the flag before the upload, so after a successful upload
    /// the second call goes straight on to the pop.
    /// </summary>
    public override void PopToRoot(bool animated, Action didFinishDelegate = null)
    {
        if (IsUpdatedMonsterDeck()) {
            if (!CheckIsLeaderMonsterSet()) {
                return;
            }

            ApplyChangesInMonsterDeck();
            StartCoroutine(UpdateMonsterTeam(() => {
                PopToRoot(animated, didFinishDelegate);
            }));
            return;
        }

        // The fusion and evolve strips are hidden here explicitly before the base class pops the
        // sub-screens.
        if (!fusionDeck.IsHidden()) {
            fusionDeck.Hide(animated);
        }

        if (!evolveDeck.IsHidden()) {
            evolveDeck.Hide(animated);
        }

        base.PopToRoot(animated, didFinishDelegate);
    }

    public override bool IsHidden()
    {
        // Checks only this object's own active flag, so a tab under an inactive parent can still
        // report visible.
        return (!gameObject.activeSelf);
    }

    public override void SetTitle(string text)
    {
        // Sub-screen titles map to the social bar's subtitle, so the main title set in Show stays
        // in place.
        SocialBarUIController.GetInstance().SetSubTitle(text);
    }

    public override void ShowTitle(bool animated)
    {
        SocialBarUIController.GetInstance().ShowSubTitle(animated);
    }

    public override void HideTitle(bool animated)
    {
        SocialBarUIController.GetInstance().HideSubTitle(animated);
    }

    /// <summary>
    /// Refreshes each sub-screen that reports visible. Every check is independent, so if more than
    /// one is visible, each of them is refreshed.
    /// </summary>
    public virtual void UpdateCurrentContents()
    {
        if (!deckEditUI.IsHidden()) {
            deckEditUI.UpdateContents(true, true, true);
        }

        if (!fusionUI.IsHidden()) {
            fusionUI.UpdateContents(true, true, true);
        }

        if (!evolveUI.IsHidden()) {
            evolveUI.UpdateContents(true, true, true);
        }

        if (!saleUI.IsHidden()) {
            saleUI.UpdateContents(true, true, true);
        }

        if (!cardListUI.IsHidden()) {
            cardListUI.UpdateContents(true, true, true);
        }

        if (!encyclopediaUI.IsHidden()) {
            encyclopediaUI.UpdateContents(true, true, true);
        }
    }

    /// <summary>
    /// Activates the button first so its layout can animate in. Without a GameUILayout the button
    /// simply appears.
    /// </summary>
    public void ShowFuseButton(bool animated=true)
    {
        fuseButton.SetActive(true);
        GameUILayout layoutGroup = fuseButton.GetComponent<GameUILayout>();
        if (layoutGroup) {
            layoutGroup.Show(animated);
        }
    }

    /// <summary>
    /// The button is disabled before its hide animation, so it cannot be pressed while fading. It
    /// is deactivated only in the layout's completion, so without a GameUILayout it stays active
    /// but grey and disabled.
    /// </summary>
    public void HideFuseButton(bool animated=true)
    {
        EnableFuseButton(false);

        GameUILayout layoutGroup = fuseButton.GetComponent<GameUILayout>();
        if (layoutGroup) {
            layoutGroup.Hide(animated, () => {
                fuseButton.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Searches inactive children too, but the break means only the first label found gets the
    /// text.
    /// </summary>
    public void SetFuseButtonLabel(string text)
    {
        UISysFontLabel[] labels = fuseButton.GetComponentsInChildren<UISysFontLabel>(true);
        for(int i = 0; i < labels.Length; i++){
            UISysFontLabel label = labels [i];
            label.Text = text;
            break;
        }
    }

    /// <summary>
    /// Input is toggled through the legacy collider shortcut, and the button is tinted white or
    /// grey recursively so the state can be seen.
    /// </summary>
    public void EnableFuseButton(bool isEnabled)
    {
        if (isEnabled) {
            fuseButton.collider.enabled = true;
            GameUIUtility.SetColorRecursively(fuseButton, Color.white);
        } else {
            fuseButton.collider.enabled = false;
            GameUIUtility.SetColorRecursively(fuseButton, Color.gray);
        }
    }

    public void ShowSellButton(bool animated=true)
    {
        sellButton.SetActive(true);
        GameUILayout layoutGroup = sellButton.GetComponent<GameUILayout>();
        if (layoutGroup) {
            layoutGroup.Show(animated);
        }
    }

    /// <summary>
    /// Same pattern as HideFuseButton: disable first, and deactivate only after the layout has
    /// animated out.
    /// </summary>
    public void HideSellButton(bool animated=true)
    {
        EnableSellButton(false);

        GameUILayout layoutGroup = sellButton.GetComponent<GameUILayout>();
        if (layoutGroup) {
            layoutGroup.Hide(animated, () => {
                sellButton.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Same collider-and-tint toggle as EnableFuseButton, applied to the sell button.
    /// </summary>
    public void EnableSellButton(bool isEnabled)
    {
        if (isEnabled) {
            sellButton.collider.enabled = true;
            GameUIUtility.SetColorRecursively(sellButton, Color.white);
        } else {
            sellButton.collider.enabled = false;
            GameUIUtility.SetColorRecursively(sellButton, Color.gray);
        }
    }

    public MonsterDeck GetMonsterDeck()
    {
        return monsterDeck;
    }

    public FusionDeck GetFusionDeck()
    {
        return fusionDeck;
    }

    public EvolveDeck GetEvolveDeck()
    {
        return evolveDeck;
    }

    public SaleDeck GetSaleDeck()
    {
        return saleDeck;
    }

    /// <summary>
    /// Writes the strip's card UIDs, leader UID and bot index into the profile's current deck in
    /// memory and marks the tab dirty. Writing to storage waits for ApplyChangesInMonsterDeck.
    /// </summary>
    protected virtual void SaveMonsterDeckChanges()
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        profile.monsterDeck.monsterIDs = monsterDeck.GetMonsterUIDs();
        profile.monsterDeck.leaderMonster = monsterDeck.GetLeaderMonsterUID();
        profile.monsterDeck.friendIndex = monsterDeck.GetBotMonsterIndex();
        isMonsterDeckUpdated = true;
    }

    /// <summary>
    /// A null list means rebuild from the profile's current deck. Each new card passes through
    /// MonsterDeckDidCreateCard, so that hook alone decides card behaviour. A leader marker, if the
    /// strip has one, is rewired afterwards.
    /// </summary>
    public virtual void UpdateMonsterDeck(List<string> monsterUIDs = null)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile; 

        if (monsterUIDs == null) {
            monsterUIDs = profile.monsterDeck.monsterIDs;
        }

        // The deck count is passed with the index so the strip can show where the current team
        // sits among all teams.
        monsterDeck.SetDeckIndex(profile.monsterDeckIndex, profile.monsterDeckList.Count);
        monsterDeck.UpdateMonsterCards(monsterUIDs, (MonsterCard card) => {
            MonsterDeckDidCreateCard(card);
        });

        // Markers are recreated with the cards, so their delegates are set again on every rebuild.
        LeaderMonsterMarker leaderMonsterMarker = monsterDeck.GetLeaderMonsterMarker();

        if (leaderMonsterMarker != null) {
            leaderMonsterMarker.didSelectDelegate = LeaderMonsterMarkerDidSelect;
            leaderMonsterMarker.didDeselectDelegate = LeaderMonsterMarkerDidDeselect;

            leaderMonsterMarker.SetSelectable();
        }
    }

    /// <summary>
    /// Owned cards get a status indicator, highlight, long-press info and a favourite star. Empty
    /// and bot cards get none of these. Every card is selectable, so an empty slot can still be
    /// tapped as a drop target.
    /// </summary>
    protected virtual void MonsterDeckDidCreateCard(MonsterCard card)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        if (!card.IsEmpty() && !card.IsBot()) {
            card.CreateStatusIndicator();
            card.SetStatus(card.GetMonsterData());
            card.SetHighlightable();
            card.didPressLongDelegate = MonsterCardDidPressLong;
            card.SetIsFavorite(profile.IsFavoriteMonster(card.GetMonsterUID()));
        }

        card.SetSelectable();
        card.didSelectDelegate = MonsterCardDidSelect;
        card.didDeselectDelegate = MonsterCardDidDeselect;

        // A swipe on a card first cancels the card's own press, so the gesture switches decks
        // without also selecting the card.
        GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector>();

        if (swipeDetector != null) {
            swipeDetector.didDetectDelegate = (Vector2 delta) => {
                card.CancelInteractions();
                MonsterDeckDidDetectSwipe(delta);
            };
        }
    }

    /// <summary>
    /// Only saves the profile and clears the flag. The server upload is a separate step,
    /// UpdateMonsterTeam, which each caller starts right after this.
    /// </summary>
    protected void ApplyChangesInMonsterDeck()
    {
        ProfileManager.GetInstance().Save();

        isMonsterDeckUpdated = false;
    }

    public InventoryHighlightUIController GetInventoryHighlightUI()
    {
        return inventoryHighlightUI;
    }

    /// <summary>
    /// Undoes the reparenting under deckEditUI done in MonsterCardDidSelect, so the popup always
    /// rests under this controller when hidden.
    /// </summary>
    public void HideInventoryHighlightUI()
    {
        inventoryHighlightUI.Hide();
        inventoryHighlightUI.transform.parent = gameObject.transform;
    }

    /// <summary>
    /// Returns the one-based position of the first library card, in GetComponentsInChildren order
    /// and including inactive ones, whose monster or material ID equals any given ID. Zero means no
    /// match. For example, a match at cards[2] returns 3.
    /// </summary>
    private int FindSpecifiedMonsterCard(string[] specifiedIDs)
    {
        MonsterCard[] cards = monsterLibUI.GetComponentsInChildren<MonsterCard>(true);
        for (int i = 0; i <  cards.Length; i++) {
            foreach (string specifiedID in specifiedIDs) {
                if (specifiedID == cards[i].GetMonsterID() || specifiedID == cards[i].GetMaterialID()) {
                    return i + 1;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the one-based position of the monster or material card received most recently. The
    /// comparison is strict, so on a tie the earlier card wins. The result is 0 when there are no
    /// such cards or every time equals DateTime.MinValue.
    /// </summary>
    private int FindLastReceivedMonsterCard()
    {
        MonsterCard[] cards = monsterLibUI.GetComponentsInChildren<MonsterCard>(true);
        DateTime lastReceived = DateTime.MinValue;
        int lastIndex = 0;
        for (int i = 0; i <  cards.Length; i++) {
            if (cards[i].IsMonster()) {
                MonsterData monsterData = cards[i].GetMonsterData();
                if (monsterData.mTimeReceived > lastReceived) {
                    lastReceived = monsterData.mTimeReceived;
                    lastIndex = i + 1;
                }
            } else if (cards[i].IsMaterial()) {
                MaterialData materialData = cards[i].GetMaterialData();
                if (materialData.mTimeReceived > lastReceived) {
                    lastReceived = materialData.mTimeReceived;
                    lastIndex = i + 1;
                }
            }
        }

        return lastIndex;
    }

    /// <summary>
    /// Tutorial step names pick a card either from a fixed ID list or by latest receipt. Any other
    /// value, null included, returns the first enabled library card, one-based, or 0 when none is
    /// enabled.
    /// </summary>
    public int FindAvailableMonsterCard(string type = null)
    {
        if (type == "FusionTutorialBase" || type == "EvolutionTutorialBase" || type == "TeamEditTutorial") {
            return FindSpecifiedMonsterCard(new string[]{ "PL0116", "PL0117", "PL0118" });
        } else if (type == "FusionTutorialFusee" || type == "EvolutionTutorialMaterial") {
            return FindLastReceivedMonsterCard();
        }

        MonsterCard[] cards = monsterLibUI.GetComponentsInChildren<MonsterCard>(true);
        for (int i = 0; i <  cards.Length; i++) {
            if (cards[i].IsEnabled()) {
                return i + 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Puts a library card into a team slot. Any card already there is cleared and made pickable
    /// again, a fresh deck card is built from profile data, totals and slot status are refreshed,
    /// the card animates in from the library card's position, and a leader marker is created if the
    /// team had none. The change is then saved.
    /// </summary>
    public virtual void SetCardForMonsterDeck(MonsterCard newCard, MonsterSlot newSlot)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        string newCardUID = newCard.GetMonsterUID();
        int newSlotIndex = newSlot.GetIndex();

        // The displaced card's UID is re-enabled in the editor so the player can pick it again.
        MonsterCard existentCard = newSlot.GetCard();
        if (existentCard != null) {
            string existentCardUID = existentCard.GetMonsterUID();
            newSlot.Clear();
            deckEditUI.EnableCard(existentCardUID, true);
        }

        MonsterData monsterData = profile.GetMonsterDataForUID(newCardUID);
        // The strip gets a new card built from the profile's data. The library card itself stays
        // in the library.
        MonsterCard card = monsterDeck.CreateMonsterCardAtIndex(monsterData, newSlotIndex);
        MonsterDeckDidCreateCard(card);

        // Deck-wide totals are refreshed before the slot's own status so the slot reads the new
        // figures.
        monsterDeck.UpdateStatus(profile);
        newSlot.UpdateStatus();

        // The new card's content starts at the library card's world position plus the moving
        // offset and then animates home, so it appears to fly from the library into the slot.
        card.GetContent().transform.position = newCard.GetContent().transform.position;
        card.GetContent().transform.localPosition += card.GetMovingOffset();
        card.ResetContentPosition(true);

        LeaderMonsterMarker leaderMonsterMarker = monsterDeck.GetLeaderMonsterMarker();
        // When the team had no leader, the first card placed becomes leader, and its marker gets
        // the same handlers as in UpdateMonsterDeck.
        if (leaderMonsterMarker == null) {
            leaderMonsterMarker = monsterDeck.CreateLeaderMonsterMarkerAtIndex(newSlotIndex);
            leaderMonsterMarker.didSelectDelegate = LeaderMonsterMarkerDidSelect;
            leaderMonsterMarker.didDeselectDelegate = LeaderMonsterMarkerDidDeselect;

            leaderMonsterMarker.SetSelectable();
        }

        // save
        SaveMonsterDeckChanges();

		// デッキ選択画面から同じモンスターが選択された場合、強制解除する
		deckEditUI.EnableCard(newCardUID, false);
        // The picked UID is disabled, so the same monster cannot be placed twice.
        deckEditUI.ShowCardStatus(MonsterCardStatus.Cost, newCard.GetCurrentShowingStatusIndex());
    }

    /// <summary>
    /// Returns the cost room for the selected slot: team cost minus the deck total, plus the
    /// selected card's cost, since that card would be replaced. For example, a team cost of 50, a
    /// deck total of 45 and a selected cost of 10 give 15. The result is never below 0, and it is
    /// -1 when no card is selected.
    /// </summary>
    public int GetAvailableCostForSelectedMonsterSlot()
    {
        if (selectedMonsterCard == null) {
            return -1;
        }

        int availableCost = ProfileManager.GetInstance().currentProfile.teamCost;
        availableCost -= monsterDeck.CalculateTotalCost();
        availableCost += selectedMonsterCard.GetCost();

        return Mathf.Max(availableCost, 0);
    }

    /// <summary>
    /// Snaps the indicator to the source slot without animation and then animates it to the target
    /// slot. A null indicator is ignored.
    /// </summary>
    private void MoveStatusIndicatorFromIndexToIndex(MonsterSlotStatusIndicator statusIndicator, int fromIndex, int toIndex, Action didFinishDelegate = null)
    {
        if (statusIndicator == null) {
            return;
        }

        MonsterSlot fromSlot = monsterDeck.GetSlotAtIndex(fromIndex);
        MonsterSlot toSlot = monsterDeck.GetSlotAtIndex(toIndex);

        toSlot.UpdateStatus();
        statusIndicator.SetPosition(fromSlot.transform.position, false, null);
        statusIndicator.SetPosition(toSlot.transform.position, true, didFinishDelegate);
    }

    /// <summary>
    /// AttachCard reparents the card, so its world position is saved and restored so that it does
    /// not jump. It can then animate into the new slot.
    /// </summary>
    private void MoveCardToSlotAtIndex(MonsterCard card, int index, bool resetPosition, Action didFinishDelegate = null)
    {
        MonsterSlot slot = monsterDeck.GetSlotAtIndex(index);
        Vector3 offsetSave = card.transform.position;
        slot.AttachCard(card);
        card.transform.position = offsetSave;
        card.Enable(true, true);

        if (resetPosition) {
            card.ResetPosition(true, didFinishDelegate);
        }
    }

    /// <summary>
    /// An interspace index names the gap before slot i. Dropping a card from slot 1 into gap 4
    /// gives newIndex 3. The loop then moves the card at 2 into 1 and the card at 3 into 2, and the
    /// dragged card takes slot 3 without a reset animation. A bot cannot be dropped into the leader
    /// slot, and dropping into its own gap does nothing.
    /// </summary>
    private void SetCardToInterspaceAtIndex(MonsterCard targetCard, int interspaceIndex)
    {
        MonsterSlot slot = targetCard.GetSlot();
        int originalIndex = slot.GetIndex();
        int newIndex = (interspaceIndex > originalIndex) ? (interspaceIndex - 1) : interspaceIndex;

        if (newIndex == originalIndex) {
            return;
        }

        MonsterSlot newSlot = monsterDeck.GetSlotAtIndex(newIndex);
        if (newSlot.IsLeader() && targetCard.IsBot()) {
            return;
        }

        int moveDistance = Mathf.Abs(newIndex - originalIndex);
        int moveDirection = (int)Mathf.Sign(newIndex - originalIndex);
        for (int i = 0; i < moveDistance; i++) {
            int currentIndex = originalIndex + (moveDirection * i);
            MonsterCard card = monsterDeck.GetCardAtIndex(currentIndex + moveDirection);
            MoveCardToSlotAtIndex(card, currentIndex, true);

            MoveStatusIndicatorFromIndexToIndex(card.GetSlot().GetStatusIndicator(), currentIndex+moveDirection, currentIndex);
        }
        MoveCardToSlotAtIndex(targetCard, newIndex, false);
        MoveStatusIndicatorFromIndexToIndex(targetCard.GetSlot().GetStatusIndicator(), originalIndex, newIndex);

        SaveMonsterDeckChanges();

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
        }
    }

    /// <summary>
    /// The marker keeps its world position across the reparent and then animates into the new slot.
    /// Any open popup is closed, since it may refer to the old leader.
    /// </summary>
    private void MoveLeaderMarker(MonsterSlot fromSlot, MonsterSlot toSlot)
    {
        LeaderMonsterMarker leaderMonsterMarker = fromSlot.GetLeaderMonsterMarker();
        Vector3 offsetSave = leaderMonsterMarker.transform.position;
        toSlot.AttachLeaderMonsterMarker(leaderMonsterMarker);
        fromSlot.DetachLeaderMonsterMarker();
        leaderMonsterMarker.transform.position = offsetSave;

        leaderMonsterMarker.ResetPosition(true);
        HideInventoryHighlightUI();
    }

    /// <summary>
    /// Moves the leader marker to the pressed slot. The marker is found in the first slot that
    /// holds one. Nothing happens when the team has no marker or the press is on the marker's own
    /// slot.
    /// </summary>
    private void MonsterSlotDidPressLeaderMonsterMarkerPlaceholder(MonsterSlot sender)
    {
        // prepare
        LeaderMonsterMarker leaderMonsterMarker = null;

        for (int i = 0 ; i < monsterDeck.GetSlotCount() ; i++) {
            MonsterSlot slot = monsterDeck.GetSlotAtIndex(i);
            leaderMonsterMarker = slot.GetLeaderMonsterMarker();
            if (leaderMonsterMarker != null) {
                break;
            }
        }

        if (leaderMonsterMarker == null) {
            return;
        }

        MonsterSlot toSlot = sender;
        MonsterSlot fromSlot = leaderMonsterMarker.GetSlot();

        // Moving the marker counts as a deck edit, so the tab becomes dirty and leaving triggers
        // an upload.
        if (toSlot != fromSlot) {
            MoveLeaderMarker(fromSlot, toSlot);

            // save
            SaveMonsterDeckChanges();

            // finish
            leaderMonsterMarker.Deselect();
        }
    }

    /// <summary>
    /// If a team card is selected, this tap only deselects that card. Otherwise placeholders appear
    /// on every other occupied, non-bot slot as places the marker can move to.
    /// </summary>
    private void LeaderMonsterMarkerDidSelect(LeaderMonsterMarker sender)
    {
        if (selectedMonsterCard != null) {
            selectedMonsterCard.Deselect();
            return;
        }

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        for (int i = 0 ; i < monsterDeck.GetSlotCount() ; i++) {
            MonsterSlot slot = monsterDeck.GetSlotAtIndex(i);
            if (slot == sender.GetSlot()) {
                continue;
            }

            if (!slot.IsEmpty() && !slot.IsBot()) {
                slot.ShowLeaderMonsterMarkerPlaceholder(true);
            }
        }
    }

    /// <summary>
    /// Hides the placeholders on every slot, including the marker's own, which never showed one.
    /// </summary>
    private void LeaderMonsterMarkerDidDeselect(LeaderMonsterMarker sender)
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        for (int i = 0 ; i < monsterDeck.GetSlotCount() ; i++) {
            MonsterSlot slot = monsterDeck.GetSlotAtIndex(i);
            slot.HideLeaderMonsterMarkerPlaceholder(true);
        }
    }

    public MonsterCard GetSelectedMonsterCard()
    {
        return selectedMonsterCard;
    }

    /// <summary>
    /// Clears the field only when something was selected, so the card's deselect delegate runs at
    /// most once per selection.
    /// </summary>
    public void DeselectMonsterCard()
    {
        if (selectedMonsterCard != null) {
            selectedMonsterCard.Deselect();
            selectedMonsterCard = null;
        }
    }

    /// <summary>
    /// Handles a tap on a team card. It is ignored outside the deck editor, and it only deselects
    /// the leader marker if that marker is selected. With a library card held, that card is placed
    /// into this slot, unless the slot is a bot. With another team card already selected, the two
    /// cards swap. Otherwise this card becomes the selection and the popup opens on it.
    /// </summary>
    protected virtual void MonsterCardDidSelect(MonsterCard sender)
    {
        if (deckEditUI.IsHidden()) {
            sender.Deselect();
            return;
        }

        // leader marker is selected
        LeaderMonsterMarker leaderMonsterMarker = null;
        // Stops at the first slot holding the marker. leaderMonsterMarker stays set to it for the
        // leader-button check further down.
        for (int i = 0 ; i < monsterDeck.GetSlotCount() ; i++) {
            MonsterSlot slot = monsterDeck.GetSlotAtIndex(i);
            leaderMonsterMarker = slot.GetLeaderMonsterMarker();
            if (leaderMonsterMarker != null) {
                if (leaderMonsterMarker.IsSelected()) {
                    leaderMonsterMarker.Deselect();
                    return;
                }
                break;
            }
        }

        MonsterCard targetCard = sender;

        MonsterCard holderCard = deckEditUI.GetSelectedMonsterCard();

        // A held library card tapped onto a bot slot is not placed. It falls through to the
        // branches below.
        if (holderCard != null && !targetCard.IsBot()) {
            // Deselect holder card
            deckEditUI.DeselectMonsterCard();

            // The placement still needs CanSetCardToSlot to allow it. If it is refused, the held
            // card has already been deselected and nothing is placed.
            if (monsterDeck.CanSetCardToSlot(holderCard, targetCard.GetSlot())) {
                SetCardForMonsterDeck(holderCard, targetCard.GetSlot());

                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
                }
            }
        } else {
            if (selectedMonsterCard != null) {
                // moving card or changing position on monster deck
                MonsterCard fromCard = selectedMonsterCard;
                DeselectMonsterCard();
                targetCard.Deselect();

                MonsterSlot fromSlot = fromCard.GetSlot();
                MonsterSlot toSlot = targetCard.GetSlot();

                // Each card is attached to the other's slot, keeps its world position plus the
                // moving offset, and animates home, so the two visibly cross.
                Vector3 offsetSave = fromCard.transform.position;
                toSlot.AttachCard(fromCard);
                fromCard.transform.position = offsetSave;
                fromCard.transform.localPosition += fromCard.GetMovingOffset();
                fromCard.ResetPosition(true);

                Vector3 offsetSave2 = targetCard.transform.position;
                fromSlot.AttachCard(targetCard);
                targetCard.GetContent().transform.position = offsetSave2;
                targetCard.GetContent().transform.localPosition += targetCard.GetMovingOffset();
                targetCard.ResetContentPosition(true);

                // The leader marker follows the monster: if either slot was the leader's, the
                // marker moves to the slot that monster now occupies.
                if (fromSlot.IsLeader()) {
                    MoveLeaderMarker(fromSlot, toSlot);
                } else if (toSlot.IsLeader()) {
                    MoveLeaderMarker(toSlot, fromSlot);
                }

                // update status
                toSlot.UpdateStatus();
                fromSlot.UpdateStatus();

                // save
                SaveMonsterDeckChanges();

                DeselectMonsterCard();
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
                }
            } else {
                // Deselect holder card
                deckEditUI.DeselectMonsterCard();

                DeselectMonsterCard();
                selectedMonsterCard = targetCard;

                // replace the event
                inventoryHighlightUI.didPressRemoveButtonDelegate = () => {
                    inventoryHighlightUI.Hide();
                    inventoryHighlightUI.transform.parent = gameObject.transform;

                    DeselectMonsterCard();

                    RemoveCardFromMonsterDeck(targetCard);

                    // save
                    SaveMonsterDeckChanges();

                    // sound
                    if (AudioManager.GetInstance() != null) {
                        AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
                    }
                };

                // replace the event
                inventoryHighlightUI.didPressLeaderButtonDelegate = () => {
                    inventoryHighlightUI.Hide();
                    inventoryHighlightUI.transform.parent = gameObject.transform;

                    DeselectMonsterCard();

                    SetLeaderCardFromMonsterDeck(targetCard);

                    // save
                    SaveMonsterDeckChanges();

                    // sound
                    if (AudioManager.GetInstance() != null) {
                        AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
                    }
                };

                // True when the tapped card already sits in the leader's slot. It is used to leave
                // out the leader button below.
                bool showLeaderButton = false;
                if (leaderMonsterMarker != null) {
                    showLeaderButton = (leaderMonsterMarker.GetSlot().GetCard() == sender);
                }

                inventoryHighlightUI.transform.parent = deckEditUI.gameObject.transform;
                // Both flags are true only for a real, non-bot card. The second is also false when
                // the card is already leader.
                inventoryHighlightUI.ShowOnObject(targetCard.gameObject,
                                    (!targetCard.IsEmpty() && (!targetCard.IsBot())),
                                    (!targetCard.IsEmpty() && (!targetCard.IsBot()) && !showLeaderButton));

                // Library cards are enabled against the room left once the selected card is
                // replaced.
                deckEditUI.EnableCards(true, GetAvailableCostForSelectedMonsterSlot());

                // sound
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("MenuConfirm");
                }
            }
        }
    }

    /// <summary>
    /// Clears the selection, closes the popup and re-enables the library cards without the cost
    /// limit that the selection imposed.
    /// </summary>
    protected void MonsterCardDidDeselect(MonsterCard sender)
    {
        if (deckEditUI.IsHidden()) {
            return;
        }

        selectedMonsterCard = null;
        HideInventoryHighlightUI();

        deckEditUI.EnableCards(true);
    }

    protected void MonsterCardDidPressLong(MonsterCard sender)
    {
        // sound
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        // Opens the shared card info view. The fusion and sale long-press handlers pass different
        // flags and also a favourite callback.
        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, true, true);
    }

	/// <summary>
	/// Clears the popup and selection and locks the team cards during the switch. One callback
	/// refreshes the strip and editor after a 0.02 second delay, and the other saves and unlocks
	/// the cards. Because the save marks the tab dirty, switching teams alone leads to an upload
	/// when leaving.
	/// </summary>
	private void MonsterDeckDidPressPrevDeckButton()
	{
		HideInventoryHighlightUI();
		DeselectMonsterCard();

        MonsterCard[] cards = monsterDeck.GetComponentsInChildren<MonsterCard>();
        foreach (MonsterCard card in cards) {
            card.SetUnselectable();
        }

        monsterDeck.SwitchToPrevDeck(MonsterDeckDidCreateCard, () => {

            // Multi-frame: Multiple objects may make it slower.
            QUABERENActionDelay.Action(0.02f).Play(() => {
                UpdateMonsterDeck();
                deckEditUI.DeselectMonsterCard();
                deckEditUI.ShowCardStatus(MonsterCardStatus.Index);
                deckEditUI.EnableCards(true);
            });
            
        }, () => {
            // Saving here records the newly shown team in the profile fields that
            // SaveMonsterDeckChanges writes.
            SaveMonsterDeckChanges();

            MonsterCard[] deckCards = monsterDeck.GetComponentsInChildren<MonsterCard>();
            foreach (MonsterCard deckCard in deckCards) {
                deckCard.SetSelectable();
            }
            HideInventoryHighlightUI();
        });
	}
	 
    /// <summary>
    /// Mirror of MonsterDeckDidPressPrevDeckButton, calling SwitchToNextDeck instead.
    /// </summary>
    private void MonsterDeckDidPressNextDeckButton()
    {
		HideInventoryHighlightUI();
		DeselectMonsterCard();

        MonsterCard[] cards = monsterDeck.GetComponentsInChildren<MonsterCard>();
        foreach (MonsterCard card in cards) {
            card.SetUnselectable();
        }

        monsterDeck.SwitchToNextDeck(MonsterDeckDidCreateCard, () => {

            // Multi-frame: Multiple objects may make it slower.
            QUABERENActionDelay.Action(0.02f).Play(() => {
                UpdateMonsterDeck();
                deckEditUI.DeselectMonsterCard();
                deckEditUI.ShowCardStatus(MonsterCardStatus.Index);
                deckEditUI.EnableCards(true);
            });
            
        }, () => {
            SaveMonsterDeckChanges();

            MonsterCard[] deckCards = monsterDeck.GetComponentsInChildren<MonsterCard>();
            foreach (MonsterCard deckCard in deckCards) {
                deckCard.SetSelectable();
            }
            HideInventoryHighlightUI();
        });
    }

    /// <summary>
    /// Only swipes that are mainly horizontal count. A leftward swipe (negative x) goes to the next
    /// team and a rightward one to the previous. For example, delta (-30, 10) goes next, while (5,
    /// 40) and exact ties do nothing.
    /// </summary>
    private void MonsterDeckDidDetectSwipe(Vector2 delta)
    {
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
            // horizontal
            if (delta.x < 0.0f) {
                MonsterDeckDidPressNextDeckButton();
            } else {
                MonsterDeckDidPressPrevDeckButton();
            }
        }
    }

    /// <summary>
    /// Reuses the slot's placeholder delegate, which Init set to
    /// MonsterSlotDidPressLeaderMonsterMarkerPlaceholder, so the marker moves exactly as when the
    /// placeholder is pressed.
    /// </summary>
    public void SetLeaderCardFromMonsterDeck(MonsterCard targetCard)
    {
        MonsterSlot slot = targetCard.GetSlot();
        slot.didPressLeaderMonsterMarkerPlaceholderDelegate(slot);
    }

    /// <summary>
    /// Empties a team slot. If it held the leader, the marker passes to the lowest-indexed other
    /// occupied, non-bot slot. With no such slot the marker is dropped and the team becomes
    /// leaderless, which CheckIsLeaderMonsterSet later blocks when leaving. An empty card fills the
    /// slot, and the monster becomes pickable again in the editor.
    /// </summary>
    public virtual void RemoveCardFromMonsterDeck(MonsterCard targetCard)
    {
        MonsterSlot slot = targetCard.GetSlot();
        int index = slot.GetIndex();
        string monsterUID = targetCard.GetMonsterUID();

        if (slot.IsLeader()) {
            bool leaderMarkerMoved = false;
            for (int i = 0 ; i < monsterDeck.GetSlotCount() ; i++) {
                if (i == index) {
                    continue;
                }

                MonsterSlot movingToSlot = monsterDeck.GetSlotAtIndex(i);
                if (!movingToSlot.IsEmpty() && !movingToSlot.IsBot()) {
                    MoveLeaderMarker(slot, movingToSlot);
                    leaderMarkerMoved = true;
                    break;
                }
            }

            if (!leaderMarkerMoved) {
                slot.DetachLeaderMonsterMarker();
            }
        }

        // The empty card goes through the usual creation hook so it stays selectable and swipeable
        // like any other slot.
        MonsterCard card = monsterDeck.CreateEmptyCardAtIndex(index);
        MonsterDeckDidCreateCard(card);
  
        monsterDeck.UpdateStatus(ProfileManager.GetInstance().currentProfile);
        slot.UpdateStatus();

        deckEditUI.EnableCard(monsterUID, true);
    }

    /// <summary>
    /// Needs at least a base and one fusee, otherwise it returns 0. Each fusee adds
    /// ceil(fusionEXPBase × level × bonus), where bonus is the configured same-element bonus when
    /// its element matches the base's and 1 otherwise. For example, a base of 7 at level 3 with a
    /// bonus of 1.5 gives ceil(31.5) = 32.
    /// </summary>
    private int CalculateFusionResultDeltaExp()
    {
        int deltaExp = 0;
        if (fusionDeck.GetCardCount() >= 2) {
            MonsterData baseData = fusionDeck.GetCardAtIndex(0).GetMonsterData();
            MonsterArchetype baseArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseData.mID);

            // From index #1 (without Base)
            for (int i = 1; i < fusionDeck.GetSlotCount(); i++) {
                MonsterCard card = fusionDeck.GetCardAtIndex(i);
                if (card != null) {
                    MonsterData data = card.GetMonsterData();
                    MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
                    float bonus = (archetype.mElement == baseArchetype.mElement) ? (float)ApplicationManager.GetInstance().GetFuseMonsterBonusSameElement() : 1.0f;

                    deltaExp += Mathf.CeilToInt(archetype.mFusionEXPBase * data.mLevel * bonus);
                }
            }
        }

        return deltaExp;
    }

    /// <summary>
    /// Cost is 100 × base level × number of fusees. For example, a base at level 5 with 3 fusees
    /// costs 1500. With no base the level stays 0, so the cost is 0.
    /// </summary>
    private int CalculateRequiredGoldForFusion()
    {
        MonsterCard baseCard = fusionDeck.GetCardAtIndex(0);
        int baseLevel = 0;
        if (baseCard != null) {
            MonsterData baseData = baseCard.GetMonsterData();
            baseLevel = baseData.mLevel;
        }

        int fusionCount = 0;
        for (int i = 1; i < fusionDeck.GetSlotCount(); i++) {
            MonsterCard card = fusionDeck.GetCardAtIndex(i);
            if (card != null) {
                fusionCount++;
            }
        }

        return 100 * baseLevel * fusionCount;
    }

    /// <summary>
    /// Sums the archetype fusePoint of every fusee, using the monster or the material archetype as
    /// the card's type requires. The base in slot 0 adds nothing.
    /// </summary>
    private int CalculateFusionResultPoint()
    {
        int fusionPoint = 0;
        for (int i = 1; i < fusionDeck.GetSlotCount(); i++) {
            MonsterCard card = fusionDeck.GetCardAtIndex(i);
            if (card != null) {
                if (card.IsMonster()) {
                    MonsterData data = card.GetMonsterData();
                    MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
                    fusionPoint += archetype.fusePoint;
                } else if (card.IsMaterial()) {
                    MaterialData materialData = card.GetMaterialData();
                    MaterialArchetype archetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID);
                    fusionPoint += archetype.fusePoint;
                }
            }
        }
        
        return fusionPoint;
    }

    /// <summary>
    /// Same level-based formula as fusion, applied to the evolve strip.
    /// </summary>
    private int CalculateRequiredGoldForEvolve()
    {
        MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
        int baseLevel = 0;
        if (baseCard != null) {
            MonsterData baseData = baseCard.GetMonsterData();
            baseLevel = baseData.mLevel;
        }

        int evoCount = 0;
        for (int i = 1; i < evolveDeck.GetSlotCount(); i++) {
            MonsterCard card = evolveDeck.GetCardAtIndex(i);
            if (card != null) {
                evoCount++;
            }
        }

        return 100 * baseLevel * evoCount;
    }

    /// <summary>
    /// Needs a base and at least one material. A special material adds its full evolution points
    /// only if the base accepts its ID, and adds 1 otherwise. A regular material adds ceil(points ×
    /// bonus), and the same-element bonus applies only when checkElement is true. For example, 10
    /// points with a 1.2 bonus give 12.
    /// </summary>
    private int CalculateEvolutionResultDeltaEvo(bool checkElement = true)
    {
        int deltaEvo = 0;
        if (evolveDeck.GetCardCount() >= 2) {
            MonsterData baseData = evolveDeck.GetCardAtIndex(0).GetMonsterData();
            MonsterArchetype baseArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseData.mID);

            // From index #1 (without Base)
            for (int i = 1; i < evolveDeck.GetSlotCount(); i++) {
                MonsterCard card = evolveDeck.GetCardAtIndex(i);
                if (card != null) {
                    MaterialData materialData = card.GetMaterialData();
                    MaterialArchetype materialArchetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID);

                    if (materialArchetype.isSpecial) {
                        // List.Find returns null when no ID matches, so IsNullOrEmpty treats a
                        // missing ID as not accepted.
                        if (!string.IsNullOrEmpty(baseArchetype.mAcceptableMaterials.Find( (string id) => {
                            return id == materialArchetype.mID;
                        }))) {
                            deltaEvo += materialArchetype.mEvolutionPoints;
                        } else {
                            deltaEvo += 1;
                        }
                    } else {
                        float bonus = (checkElement && (materialArchetype.mElement == baseArchetype.mElement)) ? (float)ApplicationManager.GetInstance().GetEvoMaterialBonusSameElement() : 1.0f;
                        deltaEvo += Mathf.CeilToInt(materialArchetype.mEvolutionPoints * bonus);
                    }
                }
            }
        }

        return deltaEvo;
    }

    private int CalculateRequiredGoldForEvolution()
    {
        // Evolve and Evolution have completly different GoldBase.
        MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
        // With no base card, rarity None, level 0 and required points 0 make the method return 0.
        Rarity rarity = Rarity.None;
        int maxLevel = 0;
        int evoPointsRequired = 0;
        if (baseCard != null) {
            MonsterArchetype baseArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseCard.GetMonsterID());
            rarity = baseArchetype.mRarity;
            maxLevel = baseArchetype.mMaxLevel;
            evoPointsRequired = baseArchetype.mEvolutionPointsRequired;
        }

        // [レアリティ（数値）÷2の繰り上げ値] × 100 × [進化後の最大レベル] を基本値とする
        int requiredGoldBase = Mathf.CeilToInt((int)rarity / 2.0f) * 100 * maxLevel;

        // 基本値 ÷ [進化に必要なポイント] を、１ポイントの進化に必要なゴールド量とし、
        // それに対して([進化素材の進化ポイント] × [そのモンスター/素材の特効補正])をかけあわせたものを
        // 消費する進化ゴールド量（整数切り上げ）とします。
        if (evoPointsRequired > 0) {
            // Integer division runs before the multiplication. Continuing the example, 10000 / 30
            // = 333, and 333 × 12 = 3996. Points are counted with checkElement false, so the
            // element bonus never raises the gold.
            return requiredGoldBase / evoPointsRequired * CalculateEvolutionResultDeltaEvo(false);
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Branches on fusionUI.mbShowingMonsters. At 0 the fusion strip gets the base data,
    /// level-based gold and points. Any other value writes the base into the evolve strip with
    /// evolution gold. With no base card the fusion fields are reset to zero. Either way the result
    /// preview is then recomputed without animation.
    /// </summary>
    public void UpdateFusionBase()
    {
        MonsterCard baseCard = fusionDeck.GetCardAtIndex(0);
        if (baseCard != null) {
            MonsterData baseData = baseCard.GetMonsterData();

            // Fusion
            if (fusionUI.mbShowingMonsters == 0) {
                fusionDeck.SetBaseMonsterData(baseData);
                fusionDeck.SetRequiredGold(CalculateRequiredGoldForFusion(), false);
                fusionDeck.SetFusePoint(CalculateFusionResultPoint(), false);
            // Evolution
            } else {
                evolveDeck.SetEvolutionMonsterData(baseData);
                evolveDeck.SetRequiredGold(CalculateRequiredGoldForEvolution(), false);
            }
        } else {
            fusionDeck.SetFusionResultCurrentExp(0);
            fusionDeck.SetRequiredGold(0, false);
            fusionDeck.SetFusePoint(0, false);
        }

        UpdateFusionResult(false);
    }

    /// <summary>
    /// Both branches write the same values into the evolve strip. Only the no-base case differs,
    /// resetting the evolve fields. The result preview is recomputed without animation afterwards.
    /// </summary>
    public void UpdateEvolveBase()
    {
        MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
        if (baseCard != null) {
            MonsterData baseData = baseCard.GetMonsterData();

            // Evolve
            if (evolveUI.mbShowingMonsters == 0) {
                evolveDeck.SetEvolutionMonsterData(baseData);
                evolveDeck.SetRequiredGold(CalculateRequiredGoldForEvolution(), false);
            // Evolution
            } else {
                evolveDeck.SetEvolutionMonsterData(baseData);
                evolveDeck.SetRequiredGold(CalculateRequiredGoldForEvolution(), false);
            }
        } else {
            evolveDeck.SetEvolveResultCurrentExp(0);
            evolveDeck.SetRequiredGold(0, false);
        }

        UpdateEvolveResult(false);
    }

    // Fusion
    public void UpdateFusionResult(bool animated=true)
    {
        // At 0 the preview uses the fusion formulas. Afterwards the IDs from every team and every
        // favourite are gathered without duplicates and passed to fusionUI.EnableCard with true.
        if (fusionUI.mbShowingMonsters == 0) {
            fusionDeck.SetFusionResultDeltaExp(CalculateFusionResultDeltaExp(), animated);
            fusionDeck.SetRequiredGold(CalculateRequiredGoldForFusion(), animated);
            fusionDeck.SetFusePoint(CalculateFusionResultPoint(), animated);

            // Update Collider with Deck
            List<string> monsterIDs = new List<string>();
            foreach (Deck deck in ProfileManager.GetInstance().currentProfile.monsterDeckList) {
                foreach (string id in deck.monsterIDs) {
                    if (!monsterIDs.Contains(id)) {
                        monsterIDs.Add(id);
                    }
                }
            }
            foreach (string id in ProfileManager.GetInstance().currentProfile.favoriteMonsters.Keys) {
                if (!monsterIDs.Contains(id)) {
                    monsterIDs.Add(id);
                }
            }

            foreach (string id in monsterIDs) {
                fusionUI.EnableCard(id, true);
            }
        // Evolution
        } else {
            evolveDeck.SetEvolutionResultDeltaEvo(CalculateEvolutionResultDeltaEvo(), animated);
            evolveDeck.SetRequiredGold(CalculateRequiredGoldForEvolution(), animated);
        }
    }

    // Evolve
    public void UpdateEvolveResult(bool animated=true)
    {
        // At 0 the gold shown uses the level-based Evolve formula, and the evolution formula is
        // used otherwise. The same team-and-favourite ID pass then runs against evolveUI.
        if (evolveUI.mbShowingMonsters == 0) {
            evolveDeck.SetEvolutionResultDeltaEvo(CalculateEvolutionResultDeltaEvo(), animated);
            evolveDeck.SetRequiredGold(CalculateRequiredGoldForEvolve(), animated);

            // Update Collider with Deck
            List<string> monsterIDs = new List<string>();
            foreach (Deck deck in ProfileManager.GetInstance().currentProfile.monsterDeckList) {
                foreach (string id in deck.monsterIDs) {
                    if (!monsterIDs.Contains(id)) {
                        monsterIDs.Add(id);
                    }
                }
            }
            foreach (string id in ProfileManager.GetInstance().currentProfile.favoriteMonsters.Keys) {
                if (!monsterIDs.Contains(id)) {
                    monsterIDs.Add(id);
                }
            }

            foreach (string id in monsterIDs) {
                evolveUI.EnableCard(id, true);
            }
        // Evolution
        } else {
            evolveDeck.SetEvolutionResultDeltaEvo(CalculateEvolutionResultDeltaEvo(), animated);
            evolveDeck.SetRequiredGold(CalculateRequiredGoldForEvolution(), animated);
        }
    }

    /// <summary>
    /// Puts a library card into a fusion slot. The previous occupant is cleared and re-enabled in
    /// the library, and a new monster or material card is built from profile data. Slot 0 becomes
    /// the tappable base, which fills in the base figures and prompt. Any other slot shows the
    /// fusee slots, sets the button label and its money check, and refreshes the preview.
    /// </summary>
    public void SetCardForFusionDeck(MonsterCard newCard, MonsterSlot newSlot)
    {
        MonsterCard existentCard = newSlot.GetCard();
        if (existentCard != null) {
            string existentCardUID = existentCard.GetUID();
            newSlot.Clear();
            fusionUI.EnableCard(existentCardUID, true);
        }

        int newSlotIndex = newSlot.GetIndex();

        Profile profile = ProfileManager.GetInstance().currentProfile;
        MonsterCard card;
        if (newCard.IsMonster()) {
            MonsterData monsterData = profile.GetMonsterDataForUID(newCard.GetMonsterUID());
            card = fusionDeck.CreateMonsterCardAtIndex(monsterData, newSlotIndex);
        } else {
            MaterialData materialData = profile.GetMaterialDataForUID(newCard.GetMaterialUID());
            card = fusionDeck.CreateMaterialCardAtIndex(materialData, newSlotIndex);
        }

        card.SetHighlightable();
        card.didPressLongDelegate = FusionCardDidPressLong;

        card.transform.position = newCard.transform.position;
        card.transform.localPosition += card.GetMovingOffset();

        // Divides out the parent's scale so the card keeps its natural size. For example, a parent
        // scale of 0.8 gives 1.25.
        card.transform.localScale = new Vector3(1.0f / newSlot.transform.parent.localScale.x, 1.0f / newSlot.transform.parent.localScale.y, 1.0f);

        // Only the base card is selectable, and tapping it calls FusionCardDidSelect, which
        // removes it and with it the whole strip.
        if (newSlotIndex == 0) {
            card.SetSelectable();
            card.didSelectDelegate = FusionCardDidSelect;
            card.didDeselectDelegate = FusionCardDidDeselect;

            UpdateFusionBase();

            fusionDeck.SetRightPart(true, () => {
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("Buckle");
                }
            });

            // The first test reads fusionUI's type and the second reads evolveUI's, so the
            // evolution prompt and material list appear only when fusionUI is not in Fusion mode.
            if (fusionUI.GetFusionType() == FusionType.Fusion) {
                fusionDeck.SetFuseeText("素材モンスターを選択してください");
                fusionDeck.ShowBaseMonsterStatus(true);
            } else if (evolveUI.GetFusionType() == FusionType.Evolution) {
                evolveDeck.SetFuseeText("進化素材を選択してください");
                evolveDeck.ShowBaseMonsterStatus(true);

                // Update fusee
                evolveUI.ShowMaterialsAsFusee();
            }
        } else {
            // Fusion, Evolve
            if (fusionUI.GetFusionType() == FusionType.Fusion) {
                fusionDeck.ShowFuseeSlots(true);
                SetFuseButtonLabel("強化する");

                // Check Money
                bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForFusion();
                EnableFuseButton(hasEnoughMoney);
            } else if (evolveUI.GetFusionType() == FusionType.Evolution) {
                evolveDeck.ShowFuseeSlots(true);
                SetFuseButtonLabel("進化する");

                MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
                MonsterData baseData = baseCard.GetMonsterData();
                MonsterArchetype baseArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseData.mID);

                // Evolution needs both the base at its maximum level and enough money, and the
                // button stays disabled until both hold.
                bool hasReachedMaxLevel = baseData.mLevel >= baseArchetype.mMaxLevel;
                bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForEvolution();
                EnableFuseButton(hasReachedMaxLevel && hasEnoughMoney);
            }

            ShowFuseButton();

            UpdateFusionResult();
        }

        card.ResetPosition(true);
    }
    
    /// <summary>
    /// Removing the base clears the whole strip and restores every library counterpart. Removing a
    /// fusee shifts later cards one slot left and renumbers them. After either, the button is
    /// checked again with two or more cards left, and hidden with fewer. A null card does nothing.
    /// </summary>
    public void RemoveCardFromFusionDeck(MonsterCard targetCard)
    {
        if (targetCard == null) {
            return;
        }

        Profile profile = ProfileManager.GetInstance().currentProfile;
        string targetCardUID = targetCard.GetUID();
        MonsterSlot slot = targetCard.GetSlot();

        if (slot != null) {
            if (slot.GetIndex() == 0) {
                // clear all
                for (int i = 0; i < fusionDeck.GetSlotCount(); i++) {
                    MonsterCard card = fusionDeck.GetCardAtIndex(i);

                    // if there is a card
                    if (card != null) {
                        // get its counterpart
                        MonsterCard counterpartCard = fusionUI.GetCard(card.GetUID());
                        if (counterpartCard != null) {
                            // reset state
                            counterpartCard.Deselect(true);
                            counterpartCard.HideSelectedNumber();
                            counterpartCard.Enable(true, true);
                        }
                    }
                }
                fusionDeck.Clear();
                fusionDeck.ResetRightPart(true);

                UpdateFusionBase();

                if (fusionUI.GetFusionType() == FusionType.Fusion) {
                    fusionDeck.HideBaseMonsterStatus(true); 
                } else if (fusionUI.GetFusionType() == FusionType.Evolution) {
                    evolveDeck.HideBaseMonsterStatus(true); 

                    // Update fusee
                    evolveUI.ShowMonstersAsFusee();
                }

                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("BuckleRemove");
                }
            } else {
                slot.Clear();
                // Later cards move one slot left. For example, removing slot 2 moves 3 into 2 and
                // 4 into 3, and each library counterpart then shows the index of its new slot.
                for (int i = slot.GetIndex()+1; i < fusionDeck.GetSlotCount(); i++) {
                    MonsterCard card = fusionDeck.GetCardAtIndex(i);

                    if (card != null) {
                        fusionDeck.GetSlotAtIndex(i-1).AttachCard(card);
                        fusionDeck.GetSlotAtIndex(i).Clear();

                        // update selected number
                        MonsterCard counterpartCard = fusionUI.GetCard(card.GetUID());
                        if (counterpartCard != null) {
                            counterpartCard.ShowSelectedNumber(i-1);
                        }
                    }
                }

                UpdateFusionResult();
            }
        }

        // Runs for both base and fusee removal, so the removed card can be picked again.
        fusionUI.EnableCard(targetCardUID, true);

        if (fusionDeck.GetCardCount() >= 2) {
            if (fusionUI.GetFusionType() == FusionType.Fusion) {
                // Check Money
                if (fusionDeck.IsMonsterCardSet()) {
                    bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForFusion();
                    EnableFuseButton(hasEnoughMoney);
                }
            } else if (fusionUI.GetFusionType() == FusionType.Evolution) {
                MonsterCard baseCard = fusionDeck.GetCardAtIndex(0);
                MonsterData baseData = baseCard.GetMonsterData();
                MonsterArchetype baseArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseData.mID);

                bool hasReachedMaxLevel = baseData.mLevel >= baseArchetype.mMaxLevel;
                bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForEvolution();
                EnableFuseButton(hasReachedMaxLevel && hasEnoughMoney);
            }
        } else {
            HideFuseButton();
            fusionDeck.HideFuseeSlots(true);
        }
    }

    /// <summary>
    /// Evolve-strip counterpart of SetCardForFusionDeck. Here the Fusion branch checks money with
    /// the level-based Evolve formula.
    /// </summary>
    public void SetCardForEvolveDeck(MonsterCard newCard, MonsterSlot newSlot)
    {
        MonsterCard existentCard = newSlot.GetCard();
        if (existentCard != null) {
            string existentCardUID = existentCard.GetUID();
            newSlot.Clear();
            evolveUI.EnableCard(existentCardUID, true);
        }

        int newSlotIndex = newSlot.GetIndex();

        Profile profile = ProfileManager.GetInstance().currentProfile;
        MonsterCard card;
        if (newCard.IsMonster()) {
            MonsterData monsterData = profile.GetMonsterDataForUID(newCard.GetMonsterUID());
            card = evolveDeck.CreateMonsterCardAtIndex(monsterData, newSlotIndex);
        } else {
            MaterialData materialData = profile.GetMaterialDataForUID(newCard.GetMaterialUID());
            card = evolveDeck.CreateMaterialCardAtIndex(materialData, newSlotIndex);
        }

        card.SetHighlightable();
        card.didPressLongDelegate = EvolveCardDidPressLong;

        card.transform.position = newCard.transform.position;
        card.transform.localPosition += card.GetMovingOffset();

        card.transform.localScale = new Vector3(1.0f / newSlot.transform.parent.localScale.x, 1.0f / newSlot.transform.parent.localScale.y, 1.0f);

        if (newSlotIndex == 0) {
            card.SetSelectable();
            card.didSelectDelegate = EvolveCardDidSelect;
            card.didDeselectDelegate = EvolveCardDidDeselect;

            UpdateEvolveBase();

            evolveDeck.SetRightPart(true, () => {
                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("Buckle");
                }
            });

            if (evolveUI.GetFusionType() == FusionType.Fusion) {
                evolveDeck.SetFuseeText("素材モンスターを選択してください");
                evolveDeck.ShowBaseMonsterStatus(true);
            } else if (evolveUI.GetFusionType() == FusionType.Evolution) {
                evolveDeck.SetFuseeText("進化素材を選択してください");
                evolveDeck.ShowBaseMonsterStatus(true);

                // Update fusee
                evolveUI.ShowMaterialsAsFusee();
            }
        } else {
            // Fusion, Evolve
            if (evolveUI.GetFusionType() == FusionType.Fusion) {
                evolveDeck.ShowFuseeSlots(true);
                SetFuseButtonLabel("強化する");

                // Check Money
                bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForEvolve();
                EnableFuseButton(hasEnoughMoney);
            } else if (evolveUI.GetFusionType() == FusionType.Evolution) {
                evolveDeck.ShowFuseeSlots(true);
                SetFuseButtonLabel("進化する");

                MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
                MonsterData baseData = baseCard.GetMonsterData();
                MonsterArchetype baseArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseData.mID);

                bool hasReachedMaxLevel = baseData.mLevel >= baseArchetype.mMaxLevel;
                bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForEvolution();
                EnableFuseButton(hasReachedMaxLevel && hasEnoughMoney);
            }

            ShowFuseButton();

            UpdateEvolveResult();
        }

        card.ResetPosition(true);
    }
    
    /// <summary>
    /// Evolve-strip counterpart of RemoveCardFromFusionDeck, with the same base-clears-all and
    /// shift-left rules.
    /// </summary>
    public void RemoveCardFromEvolveDeck(MonsterCard targetCard)
    {
        if (targetCard == null) {
            return;
        }

        Profile profile = ProfileManager.GetInstance().currentProfile;
        string targetCardUID = targetCard.GetUID();
        MonsterSlot slot = targetCard.GetSlot();

        if (slot != null) {
            if (slot.GetIndex() == 0) {
                // clear all
                for (int i = 0; i < evolveDeck.GetSlotCount(); i++) {
                    MonsterCard card = evolveDeck.GetCardAtIndex(i);

                    // if there is a card
                    if (card != null) {
                        // get its counterpart
                        MonsterCard counterpartCard = evolveUI.GetCard(card.GetUID());
                        if (counterpartCard != null) {
                            // reset state
                            counterpartCard.Deselect(true);
                            counterpartCard.HideSelectedNumber();
                            counterpartCard.Enable(true, true);
                        }
                    }
                }
                evolveDeck.Clear();
                evolveDeck.ResetRightPart(true);

                UpdateEvolveBase();

                if (evolveUI.GetFusionType() == FusionType.Fusion) {
                    evolveDeck.HideBaseMonsterStatus(true); 
                } else if (evolveUI.GetFusionType() == FusionType.Evolution) {
                    evolveDeck.HideBaseMonsterStatus(true); 

                    // Update fusee
                    evolveUI.ShowMonstersAsFusee();
                }

                if (AudioManager.GetInstance() != null) {
                    AudioManager.GetInstance().PlaySE("BuckleRemove");
                }
            } else {
                slot.Clear();
                // The same left shift as in the fusion strip, renumbering each evolve-screen
                // counterpart to its new slot index.
                for (int i = slot.GetIndex()+1; i < evolveDeck.GetSlotCount(); i++) {
                    MonsterCard card = evolveDeck.GetCardAtIndex(i);

                    if (card != null) {
                        evolveDeck.GetSlotAtIndex(i-1).AttachCard(card);
                        evolveDeck.GetSlotAtIndex(i).Clear();

                        // update selected number
                        MonsterCard counterpartCard = evolveUI.GetCard(card.GetUID());
                        if (counterpartCard != null) {
                            counterpartCard.ShowSelectedNumber(i-1);
                        }
                    }
                }

                UpdateEvolveResult();
            }
        }

        evolveUI.EnableCard(targetCardUID, true);

        if (evolveDeck.GetCardCount() >= 2) {
            if (evolveUI.GetFusionType() == FusionType.Fusion) {
                // Check Money
                if (evolveDeck.IsMonsterCardSet()) {
                    bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForFusion();
                    EnableFuseButton(hasEnoughMoney);
                }
            } else if (evolveUI.GetFusionType() == FusionType.Evolution) {
                MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
                MonsterData baseData = baseCard.GetMonsterData();
                MonsterArchetype baseArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseData.mID);

                bool hasReachedMaxLevel = baseData.mLevel >= baseArchetype.mMaxLevel;
                bool hasEnoughMoney = profile.money >= CalculateRequiredGoldForEvolution();
                EnableFuseButton(hasReachedMaxLevel && hasEnoughMoney);
            }
        } else {
            HideFuseButton();
            evolveDeck.HideFuseeSlots(true);
        }
    }

    // Fusion
    private void FusionCardDidSelect(MonsterCard sender)
    {
        // Only the base card carries this delegate, so tapping it removes the base and clears the
        // strip.
        MonsterCard targetCard = sender;
        RemoveCardFromFusionDeck(targetCard);
        targetCard.Deselect();

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
        }
    }
    
    // Evolution
    private void EvolveCardDidSelect(MonsterCard sender)
    {
        MonsterCard targetCard = sender;
        RemoveCardFromEvolveDeck(targetCard);
        targetCard.Deselect();

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
        }
    }

    private void FusionCardDidDeselect(MonsterCard sender)
    {
    }

    private void EvolveCardDidDeselect(MonsterCard sender)
    {
    }

    private void FusionCardDidPressLong(MonsterCard sender)
    {
        // sound
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, false, false, () => {
            // cancel action
        }, (bool isFavorite) => {
            // update action
            UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
        });
    }

    private void EvolveCardDidPressLong(MonsterCard sender)
    {
        // sound
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, false, false, () => {
            // cancel action
        }, (bool isFavorite) => {
            // update action
            UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
        });
    }

    /// <summary>
    /// Dropping the base card empties the whole strip. An already empty strip only plays the cancel
    /// sound.
    /// </summary>
    private void FusionDeckDidPressRemoveButton()
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuCancel");
        }

        MonsterCard baseCard = fusionDeck.GetCardAtIndex(0);
        if (baseCard != null) {
            RemoveCardFromFusionDeck(baseCard);
        }
    }

    private void EvolveDeckDidPressRemoveButton()
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuCancel");
        }

        MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
        if (baseCard != null) {
            RemoveCardFromEvolveDeck(baseCard);
        }
    }

    /// <summary>
    /// fusionType, set when the screen opened, picks the strip. At least a base and one other card
    /// are needed. The library is locked while deciding. If any consumed card's rarity is R or
    /// above, an alert asks first: No unlocks the library, and Yes starts the operation.
    /// </summary>
    private void DidPressFuseButton()
    {
        if (fusionType == FusionType.Fusion) {
            if (fusionDeck.GetCardCount() < 2) {
                return;
            }

            fusionUI.EnableCards(false);

            if (AudioManager.GetInstance() != null) {
                AudioManager.GetInstance().PlaySE("MenuConfirm");
            }

            // check R and SR
            bool hasRareMonsterOrMore = false;
            // The rarity scan runs only when that screen reports the matching type. Otherwise no
            // warning is shown.
            if (fusionUI.GetFusionType() == FusionType.Fusion) {
                for (int i = 1; i < fusionDeck.GetSlotCount(); i++) {
                    MonsterCard card = fusionDeck.GetCardAtIndex(i);
                    if (card != null) {
                        MonsterData data = card.GetMonsterData();
                        MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
                        if (archetype.mRarity >= Rarity.R) {
                            hasRareMonsterOrMore = true;
                            break;
                        }
                    }
                }
            }

            if (hasRareMonsterOrMore) {
                QUABERENAlertView.Show(string.Empty, "素材に**R以上**のモンスターが含まれています。\nよろしいですか？", "いいえ", () => {
                    if (AudioManager.GetInstance() != null) {
                        AudioManager.GetInstance().PlaySE("MenuCancel");
                    }

                    fusionUI.EnableCards(true);
                }, "はい", () => {
                    if (AudioManager.GetInstance() != null) {
                        AudioManager.GetInstance().PlaySE("MenuConfirm");
                    }

                    StartFusion();
                });
            } else {
                StartFusion();
            }
        } else {
            if (evolveDeck.GetCardCount() < 2) {
                return;
            }

            evolveUI.EnableCards(false);

            if (AudioManager.GetInstance() != null) {
                AudioManager.GetInstance().PlaySE("MenuConfirm");
            }

            // check R and SR
            bool hasRareMonsterOrMore = false;
            if (evolveUI.GetFusionType() == FusionType.Evolution) {
                for (int i = 1; i < evolveDeck.GetSlotCount(); i++) {
                    MonsterCard card = evolveDeck.GetCardAtIndex(i);
                    if (card != null) {
                        MonsterData data = card.GetMonsterData();
                        MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
                        if (archetype.mRarity >= Rarity.R) {
                            hasRareMonsterOrMore = true;
                            break;
                        }
                    }
                }
            }

            if (hasRareMonsterOrMore) {
                QUABERENAlertView.Show(string.Empty, "素材に**R以上**のモンスターが含まれています。\nよろしいですか？", "いいえ", () => {
                    if (AudioManager.GetInstance() != null) {
                        AudioManager.GetInstance().PlaySE("MenuCancel");
                    }

                    evolveUI.EnableCards(true);
                }, "はい", () => {
                    if (AudioManager.GetInstance() != null) {
                        AudioManager.GetInstance().PlaySE("MenuConfirm");
                    }

                    StartEvolve();
                });
            } else {
                StartEvolve();
            }
        }
    }

    /// <summary>
    /// The local fusionType hides the field. It comes from whether a monster card is set, so the
    /// fusion strip can send either a fusion or an evolution request.
    /// </summary>
    private void StartFusion()
    {
        FusionType fusionType = FusionType.Unknown;
        if (fusionDeck.IsMonsterCardSet()) {
            fusionType = FusionType.Fusion;
        } else {
            fusionType = FusionType.Evolution;
        }

        // The library scroll position is saved before the request so the library can return to the
        // same place after the result.
        monsterLibUI.ScrollController().SaveScrollPosition();

        MonsterCard baseCard = fusionDeck.GetCardAtIndex(0);
        if (baseCard != null) {
            fusionBaseMonsterData = baseCard.GetMonsterData();
        }

        // UIDs go to the server request, while the archetype IDs in the fields feed the animation.
        List<string> monsterIds = new List<string>();
        List<string> materialIds = new List<string>();

        fusionMonsterIDs.Clear();
        fusionMaterialIDs.Clear();

        for (int i = 1; i < fusionDeck.GetSlotCount(); i++) {
            MonsterCard card = fusionDeck.GetCardAtIndex(i);
            if (card != null) {
                if (fusionType == FusionType.Fusion) {
                    monsterIds.Add(card.GetMonsterUID());

                    fusionMonsterIDs.Add(card.GetMonsterID());
                } else if (fusionType == FusionType.Evolution) {
                    materialIds.Add(card.GetMaterialUID());

                    fusionMaterialIDs.Add(card.GetMaterialID());
                }
            }
        }

        if(fusionType == FusionType.Fusion) {
            FuseMonsters(fusionBaseMonsterData.mUID, monsterIds.ToArray());
        } else {
            EvolveMonsters(fusionBaseMonsterData.mUID, materialIds.ToArray());
        }
    }

    /// <summary>
    /// Evolve-strip counterpart of StartFusion. The type is fixed to Evolution, so only material
    /// UIDs and IDs are collected.
    /// </summary>
    private void StartEvolve()
    {
        FusionType fusionType = FusionType.Evolution;

        monsterLibUI.ScrollController().SaveScrollPosition();

        MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
        if (baseCard != null) {
            fusionBaseMonsterData = baseCard.GetMonsterData();
        }

        List<string> monsterIds = new List<string>();
        List<string> materialIds = new List<string>();

        fusionMonsterIDs.Clear();
        fusionMaterialIDs.Clear();

        for (int i = 1; i < evolveDeck.GetSlotCount(); i++) {
            MonsterCard card = evolveDeck.GetCardAtIndex(i);
            if (card != null) {
                if (fusionType == FusionType.Fusion) {
                    monsterIds.Add(card.GetMonsterUID());

                    fusionMonsterIDs.Add(card.GetMonsterID());
                } else if (fusionType == FusionType.Evolution) {
                    materialIds.Add(card.GetMaterialUID());

                    fusionMaterialIDs.Add(card.GetMaterialID());
                }
            }
        }

        if(fusionType == FusionType.Fusion) {
            FuseMonsters(fusionBaseMonsterData.mUID, monsterIds.ToArray());
        } else {
            EvolveMonsters(fusionBaseMonsterData.mUID, materialIds.ToArray());
        }
    }

    /// <summary>
    /// Sends the base UID and the fusee UIDs. On success the "succeed" field is parsed by name into
    /// FusionResultType, and Enum.Parse throws if the name is unknown. The counts of "fuse_points"
    /// entries whose master_id equals the configured point inventory ID are added up. The profile
    /// is then refreshed, and the animation scene is loaded and played. A failure offers a retry
    /// with the same arguments.
    /// </summary>
    private void FuseMonsters(string baseMonsterID, string[] monsterIds)
    {
        foreach (var monsterId in monsterIds)
        {
            Debug.Log(monsterId);
        }

        NetworkRequest request = PLNetworkManager.Instance.FuseMonsters(baseMonsterID, monsterIds);
        request.Send((NetworkResponse response) => {

            Debug.Log(response.result);

            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(response.result);
            FusionResultType resultType = (FusionResultType)Enum.Parse(typeof(FusionResultType), (string)jsonData["succeed"]);
            int pointDelta = 0;
            if (jsonData.Keys.Contains("fuse_points")) {
                SellPointJSON[] sellPoints = LitJson.JsonMapper.ToObject<SellPointJSON[]>(jsonData["fuse_points"].ToJson());
                string pointInventoryID = ApplicationManager.GetInstance().GetMonsterSellPointInventoryID();
                foreach (SellPointJSON point in sellPoints) {
                    if (point.inventory.master_id == pointInventoryID) {
                        pointDelta += point.inventory.count;
                    }
                }
            }

            // The selected team index is saved before the profile refresh and written back in its
            // callback, so the refresh does not change which team is shown.
            int currentDeckIndex = ProfileManager.GetInstance().currentProfile.monsterDeckIndex;

            ProfileManager.GetInstance().UpdateProfile( () => {
                ProfileManager.GetInstance().currentProfile.monsterDeckIndex = currentDeckIndex;
                StartCoroutine(LoadAnimation("FusionAnimation", () => {
                    ShowFusionAnimation(resultType, pointDelta);
                }));
            });
        }, (NetworkResponse response) => {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:002", response.error, () => {
                RetryFuseMonsters(baseMonsterID, monsterIds);
            }, () => {
                // do nothing
            });
            Debug.LogError(response.error);
        });
    }

    private void RetryFuseMonsters(string baseMonsterID, string[] monsterIds)
    {
        FuseMonsters(baseMonsterID, monsterIds);
    }

    /// <summary>
    /// In every team whose total cost now exceeds the team cost, positions holding the evolved UID
    /// are set to null, with the bot index skipped. In the current team the card is also removed
    /// from the strip. The profile is then saved and uploaded in every case, with an empty
    /// completion.
    /// </summary>
    private void RemoveEvolvedMonsterFromAnyDeckIfNecessary(string evolvedMonsterUID)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        for (int i = 0; i < profile.monsterDeckList.Count; i++) {
            if (profile.monsterDeckList[i].TotalCost() > profile.teamCost) {
                for (int j = 0; j < profile.monsterDeckList[i].monsterIDs.Count; j++) {
                    if (j == profile.monsterDeckList[i].friendIndex) {
                        continue;
                    }
                    if (profile.monsterDeckList[i].monsterIDs[j] == evolvedMonsterUID) {
                        profile.monsterDeckList[i].monsterIDs[j] = null;
                    }
                }

                if (i == profile.monsterDeckIndex) {
                    MonsterCard card = monsterDeck.GetMonsterCard(evolvedMonsterUID);
                    if (card != null) {
                        RemoveCardFromMonsterDeck(card);
                        SaveMonsterDeckChanges();
                    }
                }
            }
        }

        ApplyChangesInMonsterDeck();
        StartCoroutine(UpdateMonsterTeam(() => {

        }));
    }

    /// <summary>
    /// A response with "evo_monster_id" means a full evolution. The base's UID is replaced with the
    /// new one, the favourite flag is copied from the old UID, over-cost teams are pruned, the
    /// encyclopedia is updated, and the evolution scene plays. Without that key the
    /// incomplete-evolution scene plays instead. A failure offers a retry with the same arguments.
    /// </summary>
    private void EvolveMonsters(string baseMonsterID, string[] materialIds)
    {
        foreach (var materialId in materialIds)
        {
            Debug.Log(materialId);
        }

        NetworkRequest request = PLNetworkManager.Instance.EvolveMonsters(baseMonsterID, materialIds);
        request.Send((NetworkResponse response) => {

            Debug.Log(response.result);

            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(response.result);
            if (Utility.JsonDataContainsKey(jsonData, "evo_monster_id")) {
                int currentDeckIndex = ProfileManager.GetInstance().currentProfile.monsterDeckIndex;

                ProfileManager.GetInstance().UpdateProfile( () => {
                    ProfileManager.GetInstance().currentProfile.monsterDeckIndex = currentDeckIndex;
                    fusionBaseMonsterData.mUID = (string)jsonData["evo_monster_id"];

                    // The old UID's favourite status is read after the profile refresh and applied
                    // to the new UID, so a favourited monster stays favourited after it evolves.
                    UpdateMonsterFavorites(fusionBaseMonsterData.mUID, ProfileManager.GetInstance().currentProfile.IsFavoriteMonster(baseMonsterID));

                    RemoveEvolvedMonsterFromAnyDeckIfNecessary(fusionBaseMonsterData.mUID);

                    ProfileManager.GetInstance().currentProfile.UpdateMonsterEncyclopedia(fusionBaseMonsterData.mUID);

                    StartCoroutine(LoadAnimation("EvolutionAnimation", () => {
                        ShowEvolutionAnimation();
                    }));
                });
            } else {
                int currentDeckIndex = ProfileManager.GetInstance().currentProfile.monsterDeckIndex;
                ProfileManager.GetInstance().UpdateProfile(() => {
                    ProfileManager.GetInstance().currentProfile.monsterDeckIndex = currentDeckIndex;
                    StartCoroutine(LoadAnimation("IncompleteEvolutionAnimation", () => {
                        ShowIncompleteEvolutionAnimation(IncompleteEvolutionResultType.Normal);
                    }));
                });
            }
        }, (NetworkResponse response) => {

            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:003", response.error, () => {
                RetryEvolveMonsters(baseMonsterID, materialIds);
            }, () => {
                // do nothing
            });
            Debug.LogError(response.error);
        });
    }

    private void RetryEvolveMonsters(string baseMonsterID, string[] materialIds)
    {
        EvolveMonsters(baseMonsterID, materialIds);
    }

    /// <summary>
    /// Loads the named scene on top of the current one, feeds its progress to the indicator each
    /// frame until it is done, hides the indicator, and then calls the delegate. The animation
    /// objects therefore exist when the delegate looks them up by name.
    /// </summary>
    private IEnumerator LoadAnimation(string animationName, Action didFinishDelegate)
    {
        LoadingIndicator.Show(LoadingIndicatorType.OverlayWithProgress);
        AsyncOperation operation = Application.LoadLevelAdditiveAsync(animationName);
        while ( !operation.isDone ) {
            LoadingIndicator.SetProgress(operation.progress);
            yield return 0;
        }
        LoadingIndicator.Hide();

        didFinishDelegate();
    }

    /// <summary>
    /// Writes the result into the base card, clears every fusee slot, recomputes the base figures
    /// and hides the button. It then refreshes the library, the team strip and the currency labels.
    /// </summary>
    private void ApplyFusionResult(MonsterData monsterData)
    {
        MonsterCard baseCard = fusionDeck.GetCardAtIndex(0);
        baseCard.SetMonsterData(monsterData);

        // clear deck
        for (int i = 1; i < fusionDeck.GetSlotCount(); i++) {
            MonsterSlot slot = fusionDeck.GetSlotAtIndex(i);
            slot.Clear();
        }

        UpdateFusionBase();

        // disable fuse button
        HideFuseButton();

        fusionUI.UpdateContents(true, true, false);
        UpdateMonsterDeck(null);
        SocialBarUIController.GetInstance().UpdateLabels(false);
    }

    private void ApplyEvolutionResult(MonsterData monsterData)
    {
        MonsterCard baseCard = evolveDeck.GetCardAtIndex(0);
        baseCard.SetMonsterData(monsterData);

        // clear deck
        for (int i = 1; i < evolveDeck.GetSlotCount(); i++) {
            MonsterSlot slot = evolveDeck.GetSlotAtIndex(i);
            slot.Clear();
        }

        UpdateEvolveBase();

        // disable fuse button
        HideFuseButton();

        evolveUI.UpdateContents(true, true, false);
        UpdateMonsterDeck(null);
        SocialBarUIController.GetInstance().UpdateLabels(false);
    }

    /// <summary>
    /// The scene's root object is found by the same name that LoadAnimation loaded.
    /// ApplyFusionResult runs straight away, not when the animation ends. When the animation ends,
    /// a base that has reached its maximum level is removed from the strip, and script events are
    /// raised, with a point event only when points were gained.
    /// </summary>
    private void ShowFusionAnimation(FusionResultType resultType, int sellPointDelta = 0)
    {
        GameObject animation = GameObject.Find("FusionAnimation");
        FusionAnimationController animationController = animation.GetComponent<FusionAnimationController>();
        // fusionBaseMonsterData still holds the stats from before the request, so the controller
        // gets both the before and the after data for the same UID.
        MonsterData newMonsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(fusionBaseMonsterData.mUID);
        animationController.Initialize(fusionBaseMonsterData, newMonsterData, fusionMonsterIDs.ToArray(), resultType);
        animationController.didFinishDelegate = () => {
            MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
            if (newMonsterData.mLevel >= archetype.mMaxLevel) {
                RemoveCardFromFusionDeck(fusionDeck.GetCardAtIndex(0));
            }
            PLLuaManager.GetInstance().RaiseEvent("OnFinishFusion");

            if (sellPointDelta > 0) {
                PLLuaManager.GetInstance().RaiseEvent("OnGetSellPoint", sellPointDelta, ProfileManager.GetInstance().currentProfile.GetTotalSellPoint());
            }
        };
        ApplyFusionResult(newMonsterData);
    }

    /// <summary>
    /// After the animation the base is always removed from the strip and a script event is raised.
    /// An analytics event is sent for every resulting monster ID except the three listed.
    /// </summary>
    private void ShowEvolutionAnimation()
    {
        GameObject animation = GameObject.Find("EvolutionAnimation");
        EvolutionAnimationController animationController = animation.GetComponent<EvolutionAnimationController>();
        MonsterData newMonsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(fusionBaseMonsterData.mUID);
        animationController.Initialize(fusionBaseMonsterData, newMonsterData, fusionMaterialIDs.ToArray());
        animationController.didFinishDelegate = () => {
            RemoveCardFromEvolveDeck(evolveDeck.GetCardAtIndex(0));
            PLLuaManager.GetInstance().RaiseEvent("OnFinishEvolution");

            if (newMonsterData.mID != "PL0006" &&
                newMonsterData.mID != "PL0009" &&
                newMonsterData.mID != "PL0012") {
                MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
                FiveRocksUnity.FiveRocks.TrackEvent("アセット", "モンスター進化", newMonsterData.mID + ":" + archetype.mName, null, 0L);
            }
        };
        ApplyEvolutionResult(newMonsterData);
    }

    /// <summary>
    /// Shows the partial result. The base stays in the strip and only a script event follows the
    /// animation.
    /// </summary>
    private void ShowIncompleteEvolutionAnimation(IncompleteEvolutionResultType resultType)
    {
        GameObject animation = GameObject.Find("IncompleteEvolutionAnimation");
        IncompleteEvolutionAnimationController animationController = animation.GetComponent<IncompleteEvolutionAnimationController>();
        MonsterData newMonsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(fusionBaseMonsterData.mUID);
        animationController.Initialize(fusionBaseMonsterData, newMonsterData, fusionMaterialIDs.ToArray(), resultType);
        animationController.didFinishDelegate = () => {
            PLLuaManager.GetInstance().RaiseEvent("OnFinishInCompleteEvolution");
        };
        ApplyEvolutionResult(newMonsterData);
    }

    /// <summary>
    /// A monster adds its archetype's sell gold × level, and a material adds its flat sell gold.
    /// For example, a monster with base 50 at level 4 plus a material worth 30 gives 230. Empty
    /// slots are skipped.
    /// </summary>
    private int CalculateSaleResultGold()
    {
        int goldDelta = 0;
        for (int i = 0; i < saleDeck.GetSlotCount(); i++) {
            MonsterCard card = saleDeck.GetCardAtIndex(i);
            if (card != null) {
                if (card.IsMonster()) {
                    MonsterData data = card.GetMonsterData();
                    MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
                    goldDelta += archetype.mSellGoldBase * data.mLevel;
                } else if (card.IsMaterial()) {
                    MaterialData data = card.GetMaterialData();
                    MaterialArchetype archetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(data.mID);
                    goldDelta += archetype.mSellGoldBase;
                }
            }
        }

        return goldDelta;
    }

    /// <summary>
    /// Adds each sold card's archetype sellPoint, using the monster or material archetype as the
    /// card's type requires.
    /// </summary>
    private int CalculateSaleResultPoint()
    {
        int pointDelta = 0;
        for (int i = 0; i < saleDeck.GetSlotCount(); i++) {
            MonsterCard card = saleDeck.GetCardAtIndex(i);
            if (card != null) {
                if (card.IsMonster()) {
                    MonsterData data = card.GetMonsterData();
                    MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
                    pointDelta += archetype.sellPoint;
                } else if (card.IsMaterial()) {
                    MaterialData materialData = card.GetMaterialData();
                    MaterialArchetype archetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID);
                    pointDelta += archetype.sellPoint;
                }
            }
        }

        return pointDelta;
    }

    public void UpdateSaleResult(bool animated=true)
    {
        saleDeck.SetSaleResultGold(CalculateSaleResultGold(), animated);
        saleDeck.SetSellPoint(CalculateSaleResultPoint(), animated);
    }

    /// <summary>
    /// Any slot can hold a sale card. Monsters also get a status indicator and switch the library
    /// to cost view. Tapping a sale card removes it, and the sell button is enabled and shown after
    /// every addition.
    /// </summary>
    public void SetCardForSaleDeck(MonsterCard newCard, MonsterSlot newSlot)
    {
        MonsterCard existentCard = newSlot.GetCard();
        if (existentCard != null) {
            string existentCardUID = existentCard.GetUID();
            newSlot.Clear();
            saleUI.EnableCard(existentCardUID, true);
        }

        int newSlotIndex = newSlot.GetIndex();

        Profile profile = ProfileManager.GetInstance().currentProfile;
        MonsterCard card;
        if (newCard.IsMonster()) {
            MonsterData monsterData = profile.GetMonsterDataForUID(newCard.GetMonsterUID());
            card = saleDeck.CreateMonsterCardAtIndex(monsterData, newSlotIndex);
            card.CreateStatusIndicator();
            card.SetStatus(monsterData);
            saleUI.ShowCardStatus(MonsterCardStatus.Cost, newCard.GetCurrentShowingStatusIndex());
        } else {
            MaterialData materialData = profile.GetMaterialDataForUID(newCard.GetMaterialUID());
            card = saleDeck.CreateMaterialCardAtIndex(materialData, newSlotIndex);
        }
        card.SetSelectable();
        card.didSelectDelegate = SaleCardDidSelect;
        card.didDeselectDelegate = SaleCardDidDeselect;
        card.SetHighlightable();
        card.didPressLongDelegate = SaleCardDidPressLong;

        card.transform.position = newCard.transform.position;
        card.transform.localPosition += card.GetMovingOffset();

        card.transform.localScale = new Vector3(1.0f / newSlot.transform.parent.localScale.x, 1.0f / newSlot.transform.parent.localScale.y, 1.0f);

        // The sale slots are revealed only when this is the first card in the strip.
        if (saleDeck.GetCardCount() == 1) {
            saleDeck.ShowSaleSlots(true);
        }

        EnableSellButton(true);
        ShowSellButton();

        UpdateSaleResult();

        card.ResetPosition(true);
    }

    /// <summary>
    /// Resets the library counterpart, clears the slot, and shifts later cards one slot left. Each
    /// moved card's counterpart then shows i, one more than the index of the slot it moved to. When
    /// the strip ends up empty, the sell button and slots are hidden.
    /// </summary>
    public void RemoveCardFromSaleDeck(MonsterCard targetCard)
    {
        if (targetCard == null) {
            return;
        }

        string targetCardUID = targetCard.GetUID();
        MonsterSlot slot = targetCard.GetSlot();

        if (slot != null) {
            MonsterCard card = saleUI.GetCard(targetCard.GetUID());
            if (card != null) {
                card.Deselect(true);
                card.HideSelectedNumber();
                card.Enable(true, true);
            }

            slot.Clear();
            for (int i = slot.GetIndex()+1; i < saleDeck.GetSlotCount(); i++) {
                card = saleDeck.GetCardAtIndex(i);

                if (card != null) {
                    saleDeck.GetSlotAtIndex(i-1).AttachCard(card);
                    saleDeck.GetSlotAtIndex(i).Clear();

                    // update selected number
                    card = saleUI.GetCard(card.GetUID());
                    if (card != null) {
                        card.ShowSelectedNumber(i-1+1);
                    }
                }
            }

            UpdateSaleResult();
        }

        saleUI.EnableCard(targetCardUID, true);

        // Nothing needs changing while cards remain. Only an empty strip hides the controls.
        if (saleDeck.GetCardCount() >= 1) {
        } else {
            HideSellButton();
            saleDeck.HideSaleSlots(true);
        }
    }

    // Monsters and Materials
    private void SaleCardDidSelect(MonsterCard sender)
    {
        MonsterCard targetCard = sender;
        RemoveCardFromSaleDeck(targetCard);
        targetCard.Deselect(true);

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("CardDragEnd", 1f, 1f, 0f);
        }
    }

    private void SaleCardDidDeselect(MonsterCard sender)
    {
    }

    private void SaleCardDidPressLong(MonsterCard sender)
    {
        // sound
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, false, true, () => {
            // cancel action
        }, (bool isFavorite) => {
            // update action
            UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
        });
    }

    /// <summary>
    /// Collects the monster and material UIDs, computes gold and points, and picks one of three
    /// messages by which kinds are present. The placeholders are {0} monster count, {1} material
    /// count, {2} gold, {3} the point name and {4} points, and #,0 adds thousands separators, so
    /// 12345 shows as 12,345. Cancel unlocks the library and Sell sends the request.
    /// </summary>
    private void DidPressSellButton()
    {
        if (saleDeck.GetCardCount() < 1) {
            return;
        }

        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        saleUI.EnableCards(false);

        List<string> monsterUIDs = new List<string>();
        List<string> materialUIDs = new List<string>();

        for (int i = 0; i < saleDeck.GetSlotCount(); i++) {
            MonsterCard card = saleDeck.GetCardAtIndex(i);
            if (card == null) {
                continue;
            }

            if (card.IsMonster()) {
                monsterUIDs.Add(card.GetMonsterUID());
            } else if (card.IsMaterial()) {
                materialUIDs.Add(card.GetMaterialUID());
            }
        }

        int gold = CalculateSaleResultGold();
        int point = CalculateSaleResultPoint();

        string pointMessage = ApplicationManager.GetInstance().GetMonsterSellPointInventoryName();

        string messageFormat = string.Empty;
        string message = string.Empty;

        if (monsterUIDs.Count >= 1 && materialUIDs.Count >= 1) {
            messageFormat = "{0}体のモンスターと{1}個の進化素材を売却します。\nゴールド *+{2:#,0}*\n{3} *+{4:#,0}*\nよろしいですか？";
        } else if (monsterUIDs.Count >= 1) {
            messageFormat = "{0}体のモンスターを売却します。\nゴールド *+{2:#,0}*\n{3} *+{4:#,0}*\nよろしいですか？";
        } else if (materialUIDs.Count >= 1) {
            messageFormat = "{1}個の進化素材を売却します。\nゴールド *+{2:#,0}*\n{3} *+{4:#,0}*\nよろしいですか？";
        }

        message = string.Format(messageFormat, monsterUIDs.Count, materialUIDs.Count, gold, pointMessage, point);

        QUABERENAlertView.Show(string.Empty, message, "キャンセル", () => {
            if (AudioManager.GetInstance() != null) {
                AudioManager.GetInstance().PlaySE("MenuCancel");
            }

            saleUI.EnableCards(true);
        }, "売却", () => {
            if (AudioManager.GetInstance() != null) {
                AudioManager.GetInstance().PlaySE("MenuConfirm");
            }

            SellMonstersAndMaterials(monsterUIDs.ToArray(), materialUIDs.ToArray());
        });
    }

    /// <summary>
    /// On success, adds up the counts of "sell_points" entries matching the configured inventory
    /// ID. The profile is then refreshed, the labels and library updated, and the sale strip
    /// cleared, so the recomputed preview drops to zero. A point event is raised when points were
    /// gained, and a failure offers a retry with the same UIDs.
    /// </summary>
    private void SellMonstersAndMaterials(string[] monsterUIDs, string[] materialUIDs)
    {
        NetworkRequest request = PLNetworkManager.Instance.SellMonsters(monsterUIDs, materialUIDs);
        request.Send((NetworkResponse response) => {

            LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject(response.result);
            int pointDelta = 0;
            if (jsonData.Keys.Contains("sell_points")) {
                SellPointJSON[] sellPoints = LitJson.JsonMapper.ToObject<SellPointJSON[]>(jsonData["sell_points"].ToJson());
                string pointInventoryID = ApplicationManager.GetInstance().GetMonsterSellPointInventoryID();
                foreach (SellPointJSON point in sellPoints) {
                    if (point.inventory.master_id == pointInventoryID) {
                        pointDelta += point.inventory.count;
                    }
                }
            }

            ProfileManager.GetInstance().UpdateProfile( () => {
                SocialBarUIController.GetInstance().UpdateLabels(false);
                saleUI.UpdateContents(true, true, false);
                saleDeck.Clear();
                UpdateSaleResult();

                if (pointDelta > 0) {
                    PLLuaManager.GetInstance().RaiseEvent("OnGetSellPoint", pointDelta, ProfileManager.GetInstance().currentProfile.GetTotalSellPoint());
                }
            });
        }, (NetworkResponse response) => {

            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:004", response.error, () => {
                RetryToSellMonstersAndMaterials(monsterUIDs, materialUIDs);
            }, () => {
                // do nothing
            });
            Debug.LogError(response.error);
        });
    }

    private void RetryToSellMonstersAndMaterials(string[] monsterUIDs, string[] materialUIDs)
    {
        SellMonstersAndMaterials(monsterUIDs, materialUIDs);
    }

    /// <summary>
    /// Does nothing when the flag already matches. Otherwise it updates the profile, marks the tab
    /// dirty so leaving saves and uploads, and refreshes the star on every matching card in the
    /// library and the team strip. A new favourite is also pulled out of fusion and evolve material
    /// slots (the base slot is kept) and out of the sale strip.
    /// </summary>
    public void UpdateMonsterFavorites(string monsterUID, bool isFavorite)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        if (profile.IsFavoriteMonster(monsterUID) == isFavorite) {
            return;
        }

        if (isFavorite) {
            profile.AddFavoriteMonster(monsterUID);
        } else {
            profile.RemoveFavoriteMonster(monsterUID);
        }

        // apply changes
        isMonsterDeckUpdated = true;

        // Monster View
        MonsterCard[] monsterCards = monsterLibUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in monsterCards) {
            if (card != null && card.GetMonsterUID() == monsterUID) {
                card.SetIsFavorite(isFavorite);
            }
        }

        // Monster Deck
        for (int i = 0; i < monsterDeck.GetSlotCount(); i++) {
            MonsterCard card = monsterDeck.GetCardAtIndex(i);
            if (card != null && card.GetMonsterUID() == monsterUID) {
                card.SetIsFavorite(isFavorite);
            }
        }

        // inventory
        if (!deckEditUI.IsHidden()) {
            // Cards are enabled again against the current cost room, so the editor's state follows
            // the changed favourites.
            deckEditUI.EnableCards(true, GetAvailableCostForSelectedMonsterSlot());
        }

        // fusion
        if (!fusionUI.IsHidden()) {
            for (int i = 0; i < fusionDeck.GetSlotCount(); i++) {
                MonsterCard card = fusionDeck.GetCardAtIndex(i);

                if (card != null && card.GetMonsterUID() == monsterUID) {
                    card.SetIsFavorite(isFavorite);
                    // Index 0 is the base, so a favourited base stays in the strip while
                    // favourited materials are removed.
                    if (isFavorite && i > 0) {
                        RemoveCardFromFusionDeck(card);
                    }
                }
            }

            fusionUI.EnableCards(true);
        }

        // evolve
        if (!evolveUI.IsHidden()) {
            for (int i = 0; i < evolveDeck.GetSlotCount(); i++) {
                MonsterCard card = evolveDeck.GetCardAtIndex(i);

                if (card != null && card.GetMonsterUID() == monsterUID) {
                    card.SetIsFavorite(isFavorite);
                    if (isFavorite && i > 0) {
                        RemoveCardFromEvolveDeck(card);
                    }
                }
            }

            evolveUI.EnableCards(true);
        }

        // sale
        if (!saleUI.IsHidden()) {
            for (int i = 0; i < saleDeck.GetSlotCount(); i++) {
                MonsterCard card = saleDeck.GetCardAtIndex(i);

                if (card != null && card.GetMonsterUID() == monsterUID) {
                    card.SetIsFavorite(isFavorite);
                    // Any sale slot holding the newly favourited monster is emptied.
                    if (isFavorite) {
                        RemoveCardFromSaleDeck(card);
                    }
                }
            }

            saleUI.EnableCards(true);
        }
    }
}
