/*
 * Runs a monster management screen: a menu root from which the user opens team editing, fusion or
 * evolution, selling, a card list and an encyclopedia, each pushed onto the navigation stack
 * inherited from GameUINavigationController. Team edits move cards in monsterDeck, write the
 * layout into the current profile's deck and set isMonsterDeckUpdated. Leaving the screen through
 * the back button, Hide or PopToRoot first checks that a leader is set, then saves the profile and
 * uploads every deck before navigation goes on. Fusion, evolution and sale fill fusionDeck or
 * saleDeck and compute preview numbers locally. They then send a server request, refresh the
 * profile, and load and play a result animation scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class MonsterManagementUIController : GameUINavigationController
{
    // 親ノード
    [SerializeField] private MonsterDeck monsterDeck;
    /// <summary>
    /// Slot 0 of fusionDeck holds the base monster and slots from 1 hold the fusees; saleDeck slots
    /// are all equal and numbered from 0.
    /// </summary>
    [SerializeField] private FusionDeck fusionDeck;
    [SerializeField] private SaleDeck saleDeck;
    /// <summary>
    /// Overlay shown over a team card that is waiting for a second tap; its remove button takes
    /// that card out of the team.
    /// </summary>
    [SerializeField] private InventoryHighlightUIController inventoryHighlightUI;

    // テーブルUI(モンスターのカードが並ぶ領域)
    [SerializeField] private BookUIController bookUI;

    // 表示モード
    [SerializeField] private MonsterMenuUIController mMonsterMenuViewGroup;

    /// <summary>
    /// The content screens pushed for each mode; whether monsterBoxUI, fusionUI or saleUI is hidden
    /// is how the rest of the class tells which mode is active.
    /// </summary>
    [SerializeField] private MonsterBoxUIController monsterBoxUI;
    [SerializeField] private FusionUIController fusionUI;
    [SerializeField] private SaleUIController saleUI;

    // ボタン
    [SerializeField] private GameObject fuseButton;
    /// <summary>
    /// Both action buttons are shown and hidden with SetActive plus their GameUILayout, and are
    /// enabled or disabled by toggling their collider and tinting them.
    /// </summary>
    [SerializeField] private GameObject sellButton;

    // 大図鑑用
    [SerializeField] private BookUIController largeBookUI;

    [SerializeField] private CardListViewController cardListView;
    [SerializeField] private EncyclopediaViewController encyclopediaView;

    /// <summary>
    /// Title fade currently playing, if any; Show and Hide stop it before starting their own fade,
    /// and the completion callback clears it.
    /// </summary>
    private ABGAction showingAnimation;

    private MonsterSlot prevFocusedSlot;
    /// <summary>
    /// Team card tapped in team-edit mode that is waiting for a second tap; null when no tap is
    /// pending.
    /// </summary>
    private MonsterCard selectedMonsterCard;
    /// <summary>
    /// True while team layout or favorite changes have not been saved and uploaded;
    /// ApplyChangesInMonsterDeck and Show clear it, and a failed upload the user gives up on sets
    /// it again.
    /// </summary>
    private bool isMonsterDeckUpdated;
    /// <summary>
    /// Snapshot of the base monster taken in StartFusion; the animations use it as the "before"
    /// state, and after a full evolution its mUID is replaced with the evolved monster's UID.
    /// </summary>
    private MonsterData fusionBaseMonsterData;

    /// <summary>
    /// Archetype IDs (not UIDs) of the fusees or materials used in the last StartFusion; they are
    /// handed to the result animation.
    /// </summary>
    private List<string> fusionMonsterIDs = new List<string>();
    private List<string> fusionMaterialIDs = new List<string>();

    public MonsterManagementUIController()
    {

    }

    // Use this for initialization
    void Start()
    {
    }

    void Update()
    {
        // Polls the inherited back-button check once per frame.
        this.CheckIfBackButtonIsPressed();
    }

    public void Init()
    {
        // The menu becomes the navigation root, so PopToRoot returns to it.
        this.rootUI = this.mMonsterMenuViewGroup;

        this.InitializeLayout();

        // Deck page buttons and swipes both end in the same deck-switch handlers.
        this.monsterDeck.didPressPrevDeckButtonDelegate = this.MonsterDeckDidPressPrevDeckButton;
        this.monsterDeck.didPressNextDeckButtonDelegate = this.MonsterDeckDidPressNextDeckButton;

        // Each team slot gets its own status indicator, hidden at first, and routes taps on its
        // leader-marker placeholder to the leader-move handler.
        for (var i = 0; i < this.monsterDeck.GetSlotCount(); i++)
        {
            var slot = this.monsterDeck.GetSlotAtIndex(i);
            slot.CreateStatusIndicator();
            slot.EnableStatusIndicator(false);
            slot.didPressLeaderMonsterMarkerPlaceholderDelegate = this.MonsterSlotDidPressLeaderMonsterMarkerPlaceholder;
        }

        // This detector covers the deck area; each team card gets its own detector in
        // MonsterDeckDidCreateCard, because a card can take the swipe first.
        var swipeDetector = this.monsterDeck.GetComponentInChildren<GameUISwipeDetector>();
        if (swipeDetector != null)
        {
            swipeDetector.didDetectDelegate = (Vector2 delta) => {
                this.MonsterDeckDidDetectSwipe(delta);

            };
        }

        this.fusionDeck.didPressRemoveButtonDelegate = this.FusionDeckDidPressRemoveButton;

        this.bookUI.Initialize();
        // Starts hidden without animation; no edit is pending yet, so Hide skips the leader check
        // and the upload.
        this.Hide(false, null);
    }

    // 強化モンスター選択
    private void OnOpenEditMonsters()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        // SetUp runs in the push completion, so the box is filled before the two-page turn and
        // ShowContents reveal it; DidShowContents runs only after the reveal finishes.
        this.PushUI(this.monsterBoxUI, true, () =>
        {
            this.monsterBoxUI.SetUp(MonsterBoxType.Monster);

            this.bookUI.TurnToNextPage(2, 0.1f, () =>
            {
                this.bookUI.ShowContents(true, () =>
                {
                    this.monsterBoxUI.DidShowContents();
                });
            });
        });
    }

    // 合成
    private void OnOpenFuseMonsters()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        // The team row slides away for fusion; nothing waits on its completion.
        this.monsterDeck.Hide(true, () => {

        });
        // The fusion type is chosen before the push, and SetFusionType, SetUp and the left
        // (base-slot) part of fusionDeck follow the same page-turn chain as team editing.
        this.fusionUI.SetFusionType(FusionType.Fusion);

        this.PushUI(this.fusionUI, true, () => {
            this.fusionUI.SetUp(MonsterBoxType.Monster);
            this.bookUI.TurnToNextPage(2, 0.1f, () =>
            {
                this.bookUI.ShowContents(true, () =>
                {
                    this.fusionUI.DidShowContents();
                });
                // The base slot slides in at the same time as the book contents, and the buckle
                // sound plays when it lands.
                this.fusionDeck.ShowLeftPart(true, () => {
                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("Buckle", 1.0f, 1.0f, 0.0f, 0.0f);
                    }
                });
            });
        });
    }

    // 進化
    private void OnOpenEvolveMonsters()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        this.monsterDeck.Hide(true, () => {

        });
        // Same flow as fusion, except the type is Evolution; it is set both before the push and
        // again inside its completion, before SetUp.
        this.fusionUI.SetFusionType(FusionType.Evolution);

        this.PushUI(this.fusionUI, true, () => {
            this.fusionUI.SetFusionType(FusionType.Evolution);
            this.fusionUI.SetUp(MonsterBoxType.Monster);
            this.bookUI.TurnToNextPage(2, 0.1f, () =>
            {
                this.bookUI.ShowContents(true, () =>
                {
                    this.fusionUI.DidShowContents();
                });
                this.fusionDeck.ShowLeftPart(true, () => {
                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("Buckle", 1.0f, 1.0f, 0.0f, 0.0f);
                    }
                });
            });
        });
    }

    // 閲覧
    private void OnOpenViewMonsters()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        this.monsterDeck.Hide(true, () => {

        });

        // Pushes the sale screen, shows the book's bookmarks and slides in saleDeck; the sound
        // plays once the deck has finished showing.
        this.PushUI(this.saleUI, true, () => {
            this.saleUI.SetUp(MonsterBoxType.Monster);
            this.bookUI.TurnToNextPage(2, 0.1f, () =>
            {
                this.bookUI.ShowBookmarks(true);
                this.bookUI.ShowContents(true, () =>
                {
                    this.saleUI.DidShowContents();
                });
                this.saleDeck.Show(true, () => {
                    if (AudioManager.GetInstance() != null)
                    {
                        AudioManager.GetInstance().PlaySE("Buckle", 1.0f, 1.0f, 0.0f, 0.0f);
                    }
                });
            });
        });
    }

    // モンスターカード一覧
    private void DidPressCardListButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        this.ShowCardListView(true);
    }

    // モンスター図鑑
    private void DidPressMonsterEncyclopediaButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }
        this.ShowEncyclopediaView(true);
    }

    public void OnBackButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        // Only team editing with pending edits needs validation and upload before popping; any
        // other screen pops at once.
        if (!this.monsterBoxUI.IsHidden() && this.IsUpdatedMonsterDeck())
        {

            // With pending edits and no leader, an alert is shown and the screen stays where it
            // is.
            if (!this.CheckIsLeaderMonsterSet())
            {
                return;
            }
            // ApplyChangesInMonsterDeck saves locally and clears the flag before the upload
            // starts; the pop happens when the upload finishes, or when the user gives up after a
            // failure.
            this.ApplyChangesInMonsterDeck();
            this.StartCoroutine(this.UpdateMonsterTeam(() => {
                this.PopUI(true, null);
            }));
        }
        else
        {
            this.PopUI(true, null);
        }
    }

    bool CheckIsLeaderMonsterSet()
    {
        // An unchanged deck passes even without a leader; only pending edits with an empty leader
        // UID block leaving.
        if (this.IsUpdatedMonsterDeck() && string.IsNullOrEmpty(this.monsterDeck.GetLeaderMonsterUID()))
        {
            ABGAlertView.Show(string.Empty, "リーダーモンスターがセットされていません。", "OK", () => {
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
                }
            });
            return false;
        }
        return true;
    }

    bool IsUpdatedMonsterDeck()
    {
        return this.isMonsterDeckUpdated;
    }

    /// <summary>
    /// Uploads every deck in the profile, not only the current one, as a JSON array of TeamJSON,
    /// together with the active deck's number. For example, a profile with three decks sends a
    /// three-element array and its current deck's number. On success the user is logged in again to
    /// refresh the profile, preferences are saved and the delegate runs. On failure the user can
    /// retry, which restarts this whole coroutine, or give up.
    /// </summary>
    IEnumerator UpdateMonsterTeam(System.Action didFinishDelegate = null)
    {
        var profile = ProfileManager.GetInstance().currentProfile;
        var decks = profile.monsterDeckList;
        var teams = new TeamJSON[decks.Count];
        var index = 0;
        while (index < decks.Count)
        {
            var team = new TeamJSON();
            var deck = decks[index];
            team.number = deck.number;
            team.monster_ids = deck.monsterIDs.ToArray();
            team.leader_monster_id = deck.leaderMonster;
            team.friend_index = deck.friendIndex;

            teams[index] = team;
            index++;
        }
        var teamsData = JsonMapper.ToJson(teams);
        var activeTeamNumber = profile.monsterDeck.number;

        var request = PLNetworkManager.Instance.UpdateMonsterTeam(teamsData, activeTeamNumber);

        // An overlay indicator covers the screen while the request is in flight.
        LoadingIndicator.Show(LoadingIndicatorType.Overlay, "通信中...", true, null);

        // Waits for the request's own Send coroutine to finish before reading the response.
        yield return this.StartCoroutine(request.Send());

        LoadingIndicator.Hide(true, 0.0f, false);

        var responseStatus = request.response.meta.status;
        // Any status other than STATUS_OK, whatever its value, goes to the error alert.
        if (responseStatus == (int)MetaJSON.StatusCode.STATUS_OK)
        {
            // ok
            yield return this.StartCoroutine(ProfileManager.GetInstance().LoginUser(() => {

                PreferencesManager.GetInstance().SavePreferences();


                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            }));
        }
        else
        {
            // others
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました", request.response.error, () => {
                // Retry re-runs the full upload with the same delegate, so the pending navigation
                // still happens once it succeeds.
                this.RetryUpdateMonsterTeam(didFinishDelegate);
            }, () => {
                // Giving up marks the deck as changed again, so the next attempt to leave uploads
                // again; the delegate still runs, so navigation continues.
                this.isMonsterDeckUpdated = true;
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        }
    }

    void RetryUpdateMonsterTeam(System.Action didFinishDelegate = null)
    {
        this.StartCoroutine(this.UpdateMonsterTeam(didFinishDelegate));
    }

    public override void Show(bool animated, System.Action didFinishDelegate = null)
    {
        // Activates the screen, hides every sub-screen, deck and button at once, reloads the team
        // row from the profile, then fades the title in and shows the menu; the delegate runs when
        // the menu has finished showing.
        this.gameObject.SetActive(true);

        // Hide additional UI.
        this.bookUI.Hide(false, null);
        this.mMonsterMenuViewGroup.Hide(false, null);
        this.monsterBoxUI.Hide(false, null);
        this.fusionUI.Hide(false, null);
        this.saleUI.Hide(false, null);
        this.cardListView.Hide(false, null);
        this.encyclopediaView.Hide(false, null);

        this.monsterDeck.Hide(false, null);
        this.fusionDeck.Hide(false, null);
        this.saleDeck.Hide(false, null);

        this.HideBackButton(false);
        this.HideFuseButton(false);
        this.HideSellButton(false);

        this.inventoryHighlightUI.Hide();
        this.UpdateMonsterDeck();
        // Cleared after the reload, so the freshly loaded team does not count as an unsaved edit
        // left from an earlier visit.
        this.isMonsterDeckUpdated = false;

        // Stops a fade still running from an earlier Show or Hide so two tweens never drive the
        // title at once.
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
            this.showingAnimation = null;
        }

        this.title.SetActive(true);
        if (animated)
        {
            // Fades the title's alpha recursively; the field is cleared when the fade completes.
            this.showingAnimation = ABGActionNGUITweenColorAlphaRecursive.Action(this.title, 0.3f, 0.001f, 1.0f);
            this.showingAnimation.Play(() => {
                this.showingAnimation = null;
            });
        }
        else
        {
            // Without animation the title is set straight to full alpha, because an earlier Hide
            // may have left it faded out.
            GameUIUtility.SetAlphaRecursively(this.title, 1.0f);
        }

        this.mMonsterMenuViewGroup.Show(animated, () => {
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    public override void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        // Pending edits without a leader cancel the lobby's transition; the method returns, the
        // screen stays up and didFinishDelegate is never called.
        if (this.IsUpdatedMonsterDeck() && !this.CheckIsLeaderMonsterSet())
        {
            LobbyUIController.GetInstance().CancelTransition();
            return;
        }

        // Hide additional UI.
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
            this.showingAnimation = null;
        }
        if (animated)
        {
            // The title is only deactivated when the fade-out finishes.
            this.showingAnimation = ABGActionNGUITweenColorAlphaRecursive.ActionTo(this.title, 0.3f, 0.001f);
            this.showingAnimation.Play(() => {
                this.showingAnimation = null;
                this.title.SetActive(false);
            });
        }
        else
        {
            this.title.SetActive(false);
        }

        // The decks and buttons start hiding at once, while the content screens are cleaned up in
        // the action below, after the book has closed.
        this.monsterDeck.Hide(animated, null);
        this.fusionDeck.Hide(animated, null);
        this.saleDeck.Hide(animated, null);

        this.HideBackButton(animated);
        this.HideFuseButton(animated);
        this.HideSellButton(animated);

        this.inventoryHighlightUI.Hide();

        // Final step of hiding: every sub-screen is hidden, both books are cleared, and pending
        // edits are applied and uploaded. The object is deactivated and the delegate is called
        // only after the upload, or at once when nothing is pending.
        System.Action action = () => {
            this.mMonsterMenuViewGroup.Hide(false, null);
            this.monsterBoxUI.Hide(false, null);
            this.fusionUI.Hide(false, null);
            this.saleUI.Hide(false, null);
            this.cardListView.Hide(false, null);
            this.encyclopediaView.Hide(false, null);

            this.bookUI.Hide(false, null);
            this.bookUI.ClearContents();

            this.largeBookUI.Hide(false, null);
            this.largeBookUI.ClearContents();

            if (this.IsUpdatedMonsterDeck())
            {
                this.ApplyChangesInMonsterDeck();
                this.StartCoroutine(this.UpdateMonsterTeam(() => {
                    this.gameObject.SetActive(false);

                    if (didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                }));
            }
            else
            {
                this.gameObject.SetActive(false);

                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            }
        };

        // The cleanup waits for whichever book is visible to finish its hide animation; if neither
        // is visible, it runs at once.
        if (!this.bookUI.IsHidden())
        {
            this.bookUI.HideWithContents(animated, action);
        }
        else if (!this.largeBookUI.IsHidden())
        {
            this.largeBookUI.HideWithContents(animated, action);
        }
        else {
            action();
        }
    }

    public override void PopToRoot(bool animated, System.Action didFinishDelegate = null)
    {
        // Pending edits are validated, saved and uploaded first, and then PopToRoot is called
        // again; after a successful upload the flag is clear, so the second call falls through to
        // the base pop.
        if (this.IsUpdatedMonsterDeck())
        {
            if (!this.CheckIsLeaderMonsterSet())
            {
                return;
            }
            this.ApplyChangesInMonsterDeck();
            this.StartCoroutine(this.UpdateMonsterTeam(() => {
                this.PopToRoot(animated, didFinishDelegate);
            }));
            return;
        }
        else if (!this.largeBookUI.IsHidden())
        {
            this.largeBookUI.HideWithContents(animated, () => {
                this.largeBookUI.gameObject.SetActive(false);
            });
        }

        base.PopToRoot(animated, didFinishDelegate);
    }

    public override bool IsHidden()
    {
        // Uses activeSelf only, so the screen counts as visible even when a parent object is
        // inactive.
        return this.gameObject.activeSelf == false;
    }

    // カードリスト
    public void ShowCardListView(bool animated)
    {
        // If the card list ended up hidden once the push completed, it is popped at once so the
        // stack does not keep a screen that cannot be seen.
        this.PushUI(this.cardListView, animated, () => {
            if (!this.cardListView.IsHidden())
            {

            }
            else {
                this.PopUI(animated, null);
            }
        });
    }

    // 図鑑
    public void ShowEncyclopediaView(bool animated)
    {
        // Same rule as the card list: an encyclopedia that is hidden after the push is popped
        // again.
        this.PushUI(this.encyclopediaView, animated, () => {
            if (!this.encyclopediaView.IsHidden())
            {

            }
            else {
                this.PopUI(animated, null);
            }
        });
    }

    /// <summary>
    /// Refreshes every content screen that is currently visible; each check is independent, so more
    /// than one can refresh in a single call.
    /// </summary>
    public void UpdateCurrentContents()
    {
        if (!this.monsterBoxUI.IsHidden())
        {
            this.monsterBoxUI.UpdateContents(true, true, true);
        }
        if (!this.fusionUI.IsHidden())
        {
            this.fusionUI.UpdateContents(true, true, true);
        }
        if (!this.saleUI.IsHidden())
        {
            this.saleUI.UpdateContents(true, true, true);
        }
        if (!this.cardListView.IsHidden())
        {
            this.cardListView.UpdateContents(true, true, true);
        }
        if (!this.encyclopediaView.IsHidden())
        {
            this.encyclopediaView.UpdateContents(true, true, true);
        }
    }

    public void ShowFuseButton(bool animated = true)
    {
        // The button is activated before the layout's show animation, so that animation runs on a
        // visible object.
        this.fuseButton.SetActive(true);

        GameUILayout layout = this.fuseButton.GetComponent<GameUILayout>();
        if (layout != null)
        {
            layout.Show(animated, -1.0f, -1.0f, null);
        }
    }

    public void HideFuseButton(bool animated = true)
    {
        // The button is disabled first, so it cannot be tapped while its hide animation plays.
        this.EnableFuseButton(false);

        GameUILayout layout = this.fuseButton.GetComponent<GameUILayout>();
        if (layout != null)
        {
            // The button is deactivated only when the layout finishes hiding; a button without a
            // GameUILayout stays active but disabled.
            layout.Hide(animated, () => {
                this.fuseButton.SetActive(false);
            });
        }
    }

    public void SetFuseButtonLabel(string text)
    {
        // Inactive children are searched too, but the break means only the first label found gets
        // the text; with no label nothing changes.
        UISysFontLabel[] labels = this.fuseButton.GetComponentsInChildren<UISysFontLabel>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            UISysFontLabel label = labels[i];
            label.Text = text;
            break;
        }
    }

    public void EnableFuseButton(bool isEnabled)
    {
        if (isEnabled)
        {
            // The collider decides whether taps reach the button; white and gray show the same
            // state visually.
            this.fuseButton.collider.enabled = true;
            GameUIUtility.SetColorRecursively(this.fuseButton, Color.white);
        }
        else
        {
            this.fuseButton.collider.enabled = false;
            GameUIUtility.SetColorRecursively(this.fuseButton, Color.gray);
        }
    }

    public void ShowSellButton(bool animated = true)
    {
        // Same pattern as ShowFuseButton: the button is activated, then its layout animates it in.
        this.sellButton.SetActive(true);

        GameUILayout layout = this.sellButton.GetComponent<GameUILayout>();
        if (layout != null)
        {
            layout.Show(animated, -1.0f, -1.0f, null);
        }
    }

    public void HideSellButton(bool animated = true)
    {
        // Disabled before the hide animation and deactivated only when the animation ends, as with
        // the fuse button.
        this.EnableSellButton(false);

        GameUILayout layout = this.sellButton.GetComponent<GameUILayout>();
        if (layout != null)
        {
            layout.Hide(animated, () => {
                this.sellButton.SetActive(false);
            });
        }
    }

    public void EnableSellButton(bool isEnabled)
    {
        if (isEnabled)
        {
            this.sellButton.collider.enabled = true;
            GameUIUtility.SetColorRecursively(this.sellButton, Color.white);
        }
        else
        {
            this.sellButton.collider.enabled = false;
            GameUIUtility.SetColorRecursively(this.sellButton, Color.gray);
        }
    }


    // Deck management.

    public MonsterDeck GetMonsterDeck()
    {
        return this.monsterDeck;
    }

    public FusionDeck GetFusionDeck()
    {
        return this.fusionDeck;
    }

    public SaleDeck GetSaleDeck()
    {
        return this.saleDeck;
    }

    /// <summary>
    /// Copies the on-screen team (card UIDs, leader UID and bot index) into the profile's current
    /// deck in memory only. Nothing is written to disk or the server here; it just raises the
    /// pending-edit flag that the leave paths act on.
    /// </summary>
    private void SaveMonsterDeckChanges()
    {
        // プロフィール情報のデッキを更新する。
        var profile = ProfileManager.GetInstance().currentProfile;

        profile.monsterDeck.monsterIDs = this.monsterDeck.GetMonsterUIDs();
        profile.monsterDeck.leaderMonster = this.monsterDeck.GetLeaderMonsterUID();
        profile.monsterDeck.friendIndex = this.monsterDeck.GetBotMonsterIndex();

        this.isMonsterDeckUpdated = true;
    }

    /// <summary>
    /// Rebuilds the team row from the given UIDs, or from the profile's current deck when none are
    /// passed. Every created card is wired through MonsterDeckDidCreateCard. The leader marker is
    /// re-hooked because the row was rebuilt. This does not mark the deck as changed.
    /// </summary>
    public void UpdateMonsterDeck(List<string> monsterUIDs = null)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        if (monsterUIDs == null)
        {
            monsterUIDs = profile.monsterDeck.monsterIDs;
        }

        // Passes both the current deck index and the total deck count to the row.
        this.monsterDeck.SetDeckIndex(profile.monsterDeckIndex, profile.monsterDeckList.Count);
        this.monsterDeck.UpdateMonsterCards(monsterUIDs, (MonsterCard card) => {
            this.MonsterDeckDidCreateCard(card);
        });

        var leaderMonsterMarker = this.monsterDeck.GetLeaderMonsterMarker();
        if (leaderMonsterMarker != null)
        {
            leaderMonsterMarker.didSelectDelegate = this.LeaderMonsterMarkerDidSelect;
            leaderMonsterMarker.didDeselectDelegate = this.LeaderMonsterMarkerDidDeselect;
            leaderMonsterMarker.SetSelectable();
        }
    }

    private void MonsterDeckDidCreateCard(MonsterCard card)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        // Only real monsters, not empty placeholders or bots, get a status indicator, highlight,
        // long-press info and a favorite mark; every card, empty or not, stays selectable and
        // swipeable.
        if (!card.IsEmpty() && !card.IsBot())
        {
            card.CreateStatusIndicator();
            card.SetStatus(card.GetMonsterData());
            card.SetHighlightable();
            card.didPressLongDelegate = this.MonsterCardDidPressLong;
            card.SetIsFavorite(profile.IsFavoriteMonster(card.GetMonsterUID()));
        }
        card.SetSelectable();
        card.didSelectDelegate = this.MonsterCardDidSelect;
        card.didDeselectDelegate = this.MonsterCardDidDeselect;
        var swipeDetector = card.GetComponent<GameUISwipeDetector>();
        if (swipeDetector != null)
        {
            swipeDetector.didDetectDelegate = (Vector2 delta) => {
                // The card's own tap handling is cancelled, so a swipe that starts on a card
                // switches decks without also counting as a selection.
                card.CancelInteractions();
                this.MonsterDeckDidDetectSwipe(delta);
            };
        }
    }

    private void ApplyChangesInMonsterDeck()
    {
        // Persists the whole profile through ProfileManager and clears the pending flag; the
        // server upload is separate, and every caller starts UpdateMonsterTeam right after this.
        ProfileManager.GetInstance().Save();
        this.isMonsterDeckUpdated = false;

    }

    public InventoryHighlightUIController GetInventoryHighlightUI()
    {
        return this.inventoryHighlightUI;
    }

    // Table cards managment.

    private int FindSpecifiedMonsterCard(string[] specifiedIDs)
    {
        // Includes inactive cards. It returns the card's position plus one for the first card, in
        // book order, whose monster or material ID matches any of the given IDs, and 0 when none
        // match. For example, a match at array index 4 returns 5, whatever the order of the IDs.
        var cards = this.bookUI.GetComponentsInChildren<MonsterCard>(true);
        for (var i = 0; i < cards.Length; i++)
        {
            foreach (string specifiedID in specifiedIDs)
            {
                if (specifiedID == cards[i].GetMonsterID())
                {
                    return i + 1;
                }
                else if (specifiedID == cards[i].GetMaterialID())
                {
                    return i + 1;
                }
            }
        }
        return 0;
    }

    private int FindLastReceivedMonsterCard()
    {
        // Finds the most recently received monster or material. The strict comparison keeps the
        // earlier card on ties, cards that are neither type are skipped, and the result is
        // 1-based, or 0 when nothing qualifies.
        var cards = this.bookUI.GetComponentsInChildren<MonsterCard>(true);
        var maxTimeReceived = System.DateTime.MinValue;
        var foundIndex = 0;
        for (var i = 0; i < cards.Length; i++)
        {
            if (cards[i].IsMonster())
            {
                var monsterData = cards[i].GetMonsterData();
                if (monsterData.mTimeReceived > maxTimeReceived)
                {
                    maxTimeReceived = monsterData.mTimeReceived;
                    foundIndex = i + 1;
                }
            }
            else if (cards[i].IsMaterial())
            {
                var materialData = cards[i].GetMaterialData();
                if (materialData.mTimeReceived > maxTimeReceived)
                {
                    maxTimeReceived = materialData.mTimeReceived;
                    foundIndex = i + 1;
                }
            }
        }
        return foundIndex;
    }

    public int FindAvailableMonsterCard(string type = null)
    {
        // Named tutorial steps select a card either from a fixed ID list or by most recent
        // receipt; any other type, including null, falls through to the first enabled card.
        if (type == "FusionTutorialBase" || type == "EvolutionTutorialBase" || type == "TeamEditTutorial")
        {
            return this.FindSpecifiedMonsterCard(new string[] { "PL0116", "PL0117", "PL0118" });
        }
        else if (type == "FusionTutorialFusee" || type == "EvolutionTutorialMaterial")
        {
            return this.FindLastReceivedMonsterCard();
        }

        // The first enabled card in book order wins, 1-based. For example, a disabled card
        // followed by an enabled one returns 2; all disabled returns 0.
        var cards = this.bookUI.GetComponentsInChildren<MonsterCard>(true);
        for (var i = 0; i < cards.Length; i++)
        {
            if (cards[i].IsEnabled())
            {
                return i + 1;
            }
        }
        return 0;
    }

    public void SetCardForMonsterDeck(MonsterCard newCard, MonsterSlot newSlot)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;
        string newUID = newCard.GetMonsterUID();
        int index = newSlot.GetIndex();

        // A card already in the slot is cleared and its monster is re-enabled in the box, so it
        // can be chosen again.
        MonsterCard removedCard = newSlot.GetCard();
        if (removedCard != null)
        {
            string removedUID = removedCard.GetMonsterUID();
            newSlot.Clear();
            
            this.monsterBoxUI.EnableCard(removedUID, true);
        }

        // Create card.
        MonsterData newMonsterData = profile.GetMonsterDataForUID(newUID);

        // The team card is built from the profile's data for the UID, not from the box card, and
        // then gets the same wiring as cards created by UpdateMonsterDeck.
        MonsterCard createdCard = this.monsterDeck.CreateMonsterCardAtIndex(newMonsterData, index);
        this.MonsterDeckDidCreateCard(createdCard);

        this.monsterDeck.UpdateStatus(profile);
        newSlot.UpdateStatus();

        // The new card starts at the box card's world position plus its moving offset and then
        // animates into its slot.
        createdCard.GetContent().transform.position = newCard.GetContent().transform.position;
        createdCard.GetContent().transform.localPosition = createdCard.GetContent().transform.localPosition + createdCard.GetMovingOffset();
        createdCard.ResetContentPosition(true, null);


        var leaderMonsterMarker = this.monsterDeck.GetLeaderMonsterMarker();

        // When no slot has a leader marker, as happens when the first monster goes into an empty
        // team, the marker is created on this slot.
        if (leaderMonsterMarker == null)
        {
            leaderMonsterMarker = this.monsterDeck.CreateLeaderMonsterMarkerAtIndex(index);
            leaderMonsterMarker.didSelectDelegate = this.LeaderMonsterMarkerDidSelect;
            leaderMonsterMarker.didDeselectDelegate = this.LeaderMonsterMarkerDidDeselect;
            leaderMonsterMarker.SetSelectable();
        }

        this.SaveMonsterDeckChanges();

        // The placed monster is disabled in the box, so it cannot be added to the team twice.
        this.monsterBoxUI.EnableCard(newUID, false);
        this.monsterBoxUI.ShowCardStatus(1, newCard.GetCurrentShowingStatusIndex());
    }

    public int GetAvailableCostForSelectedMonsterSlot()
    {
        // -1 means no team card is pending; MonsterCardDidDeselect passes the same value to
        // EnableCards.
        if (this.selectedMonsterCard == null)
        {
            return -1; // Invalid.
        }

        // Free cost is the team cost limit minus what the team already uses, plus the pending
        // card's own cost, because that card would be replaced. For example, a limit of 50, a team
        // total of 42 and a pending card costing 10 gives 18. The result is never below 0.
        var availableCost = ProfileManager.GetInstance().currentProfile.teamCost;

        // 今のパーティーで使用中のコストを減らす。
        availableCost -= this.monsterDeck.CalculateTotalCost();

        // 選んでいるモンスターを入れられるようにコストを足す
        availableCost += this.selectedMonsterCard.GetCost();

        return Mathf.Max(availableCost, 0);
    }

    private void MoveStatusIndicatorFromIndexToIndex(MonsterSlotStatusIndicator statusIndicator, int fromIndex, int toIndex, System.Action didFinishDelegate = null)
    {
        // A slot without an indicator is skipped, and the delegate is not called in that case.
        if (statusIndicator == null)
        {
            return;
        }

        MonsterSlot fromSlot = this.monsterDeck.GetSlotAtIndex(fromIndex);
        MonsterSlot toSlot = this.monsterDeck.GetSlotAtIndex(toIndex);

        // The destination slot's status is refreshed before the move.
        toSlot.UpdateStatus();

        // The indicator snaps to the source slot and then animates to the destination, so it
        // visibly slides along with its card.
        statusIndicator.SetPosition(fromSlot.transform.position);
        statusIndicator.SetPosition(toSlot.transform.position, true, didFinishDelegate);
    }

    private void MoveCardToSlotAtIndex(MonsterCard card, int index, bool resetPosition, System.Action didFinishDelegate = null)
    {
        MonsterSlot targetSlot = this.monsterDeck.GetSlotAtIndex(index);
        // Reattaching moves the card into the slot's space; restoring the world position keeps it
        // from jumping, and ResetPosition then animates it into place when asked to.
        Vector3 previousPosition = card.transform.position;
        targetSlot.AttachCard(card);
        card.transform.position = previousPosition;
        card.Enable(true);

        if (resetPosition)
        {
            card.ResetPosition(true, didFinishDelegate);
        }
    }

    private void SetCardToInterspaceAtIndex(MonsterCard targetCard, int interspaceIndex)
    {
        MonsterSlot originalSlot = targetCard.GetSlot();
        int targetSlotIndex = originalSlot.GetIndex();
        // An interspace index k is the gap in front of slot k, so dropping to the right of the
        // card's own slot lands one index lower. For example, a card in slot 1 dropped into gap 4
        // goes to slot 3. Gaps 1 and 2 both resolve to slot 1, so nothing moves.
        int actualIndex = (interspaceIndex > targetSlotIndex) ? interspaceIndex - 1 : interspaceIndex;
        if (actualIndex == targetSlotIndex)
        {
            // Do nothing.
            return;
        }

        MonsterSlot nextSlot = this.monsterDeck.GetSlotAtIndex(actualIndex);

        // A bot card may never move into the leader slot.
        if (nextSlot.IsLeader() && targetCard.IsBot())
        {
            return;
        }

        int slotGap = Mathf.Abs(actualIndex - targetSlotIndex);
        int moveDirection = (int)Mathf.Sign(actualIndex - targetSlotIndex);

        // Each card between the old and new position shifts one slot back toward the moved card's
        // old slot. For slot 1 to slot 3, the card in slot 2 moves to 1 and the card in slot 3
        // moves to 2. The moved card then goes to 3 without a reset animation, because it stays
        // where it was dropped.
        for (var i = 0; i < slotGap; i++)
        {
            int currentIndex = targetSlotIndex + moveDirection * i;

            var card = this.monsterDeck.GetCardAtIndex(currentIndex + moveDirection);
            this.MoveCardToSlotAtIndex(card, currentIndex, true);
            this.MoveStatusIndicatorFromIndexToIndex(card.GetSlot().GetStatusIndicator(), currentIndex + moveDirection, currentIndex);
        }
        this.MoveCardToSlotAtIndex(targetCard, actualIndex, false);
        this.MoveStatusIndicatorFromIndexToIndex(targetCard.GetSlot().GetStatusIndicator(), targetSlotIndex, actualIndex);

        this.SaveMonsterDeckChanges();

        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0f, 1.0f, 0.0f, 0.0f);
        }
    }

    private void MoveLeaderMarker(MonsterSlot fromSlot, MonsterSlot toSlot)
    {
        var leaderMonsterMarker = fromSlot.GetLeaderMonsterMarker();

        // The marker keeps its world position while it changes parent, then animates into the new
        // slot.
        Vector3 previousPosition = leaderMonsterMarker.transform.position;
        toSlot.AttachLeaderMonsterMarker(leaderMonsterMarker);
        fromSlot.DetachLeaderMonsterMarker();
        leaderMonsterMarker.transform.position = previousPosition;

        leaderMonsterMarker.ResetPosition(true);
    }

    private void MonsterSlotDidPressLeaderMonsterMarkerPlaceholder(MonsterSlot sender)
    {
        LeaderMonsterMarker found = null;
        // Only the first slot found with a marker is used; the team is expected to hold at most
        // one leader marker.
        for (var i = 0; i < this.monsterDeck.GetSlotCount(); i++)
        {
            MonsterSlot slot = this.monsterDeck.GetSlotAtIndex(i);
            found = slot.GetLeaderMonsterMarker();
            if (found != null)
            {
                break;
            }
        }

        // This case must not actually occurred. Just in case.
        if (found == null)
        {
            return;
        }

        MonsterSlot toSlot = sender;
        MonsterSlot fromSlot = found.GetSlot();
        this.MoveLeaderMarker(fromSlot, toSlot);

        // Moving the leader counts as a team edit, so it is recorded for the leave-time upload.
        this.SaveMonsterDeckChanges();

        found.Deselect(false);
    }

    private void LeaderMonsterMarkerDidSelect(LeaderMonsterMarker sender)
    {
        // Check wheter the user is selecting or not.
        if (this.selectedMonsterCard != null)
        {
            // user is selecting.
            // Cancel
            this.selectedMonsterCard.Deselect(false);
            return;
        }

        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        // Placeholders appear on every other slot that holds a real, non-bot monster, so the
        // leader can only move onto such a slot.
        for (var i = 0; i < this.monsterDeck.GetSlotCount(); i++)
        {
            MonsterSlot slot = this.monsterDeck.GetSlotAtIndex(i);
            if (slot != sender.GetSlot()
                && !slot.IsEmpty()
                && !slot.IsBot())
            {
                slot.ShowLeaderMonsterMarkerPlaceholder();
            }
        }
    }

    private void LeaderMonsterMarkerDidDeselect(LeaderMonsterMarker sender)
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        // All placeholders are hidden, whichever slot they were on.
        for (var i = 0; i < this.monsterDeck.GetSlotCount(); i++)
        {
            MonsterSlot slot = this.monsterDeck.GetSlotAtIndex(i);
            slot.HideLeaderMonsterMarkerPlaceholder();
        }
    }

    public MonsterCard GetSelectedMonsterCard()
    {
        return this.selectedMonsterCard;
    }

    public void DeselectMonsterCard()
    {
        if (this.selectedMonsterCard != null)
        {
            this.selectedMonsterCard.Deselect(false);
            this.selectedMonsterCard = null;
        }
    }

    private void MonsterCardDidSelect(MonsterCard sender)
    {
        // if monsterbox is not used, do nothing.
        if (this.monsterBoxUI.IsHidden())
        {
            sender.Deselect(false);
            return;
        }

        // Leaderにモンスターがセットされていなかった場合、Leaderの振る舞いを気にする必要はない。

        LeaderMonsterMarker found = null;
        // If the leader marker is selected, this tap only cancels leader picking; otherwise the
        // search stops at the first marker found.
        for (var i = 0; i < this.monsterDeck.GetSlotCount(); i++)
        {
            MonsterSlot slot = this.monsterDeck.GetSlotAtIndex(i);
            found = slot.GetLeaderMonsterMarker();
            if (found != null)
            {
                if (found.IsSelected())
                {
                    found.Deselect(false);
                    return;
                }

                break;
            }
        }

        MonsterCard targetCard = sender;
        MonsterCard targetCardForMonsterDeck = this.monsterBoxUI.GetSelectedMonsterCard();
        // Tap rules: a box card already selected and a non-bot target place that box card into the
        // target's slot. Otherwise, a pending team card swaps with the target. Failing both, the
        // target becomes the pending card. A bot target skips the first rule.
        if (targetCardForMonsterDeck != null && targetCard.IsBot() == false)
        {
            this.monsterBoxUI.DeselectMonsterCard();

            // Whether the box card may go into this slot is decided by the team row, for example
            // by cost; a refused placement still clears the box selection.
            if (this.monsterDeck.CanSetCardToSlot(targetCardForMonsterDeck, targetCard.GetSlot()))
            {
                this.SetCardForMonsterDeck(targetCardForMonsterDeck, targetCard.GetSlot());
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0f, 1.0f, 0.0f, 0.0f);
                }
            }
        }
        else if (this.selectedMonsterCard != null)
        {
            // Swap: the pending card moves whole into the target's slot, while the target moves
            // into the pending card's old slot and only its content animates. Both keep their
            // current world positions before animating.
            MonsterCard tmpCard = this.selectedMonsterCard;
            this.DeselectMonsterCard();
            targetCard.Deselect(false);

            MonsterSlot fromSlot = tmpCard.GetSlot();
            MonsterSlot toSlot = targetCard.GetSlot();

            // Move cards.
            Vector3 prevPosition = tmpCard.transform.position;
            toSlot.AttachCard(tmpCard);
            tmpCard.transform.position = prevPosition;
            tmpCard.transform.localPosition += tmpCard.GetMovingOffset();
            tmpCard.ResetPosition(true);

            Vector3 prevPositionOfTarget = targetCard.transform.position;
            fromSlot.AttachCard(targetCard);
            targetCard.GetContent().transform.position = prevPositionOfTarget;
            targetCard.GetContent().transform.localPosition += targetCard.GetMovingOffset();
            targetCard.ResetContentPosition(true);

            // Move leader marker.
            if (fromSlot.IsLeader())
            {
                this.MoveLeaderMarker(fromSlot, toSlot);
            }
            else if (toSlot.IsLeader())
            {
                this.MoveLeaderMarker(toSlot, fromSlot);
            }

            toSlot.UpdateStatus();
            fromSlot.UpdateStatus();

            this.SaveMonsterDeckChanges();

            this.DeselectMonsterCard();
            if (AudioManager.GetInstance() != null)
            {
                AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0f, 1.0f, 0.0f, 0.0f);
            }
        }
        else
        {
            this.monsterBoxUI.DeselectMonsterCard();
            this.DeselectMonsterCard();

            this.selectedMonsterCard = targetCard;
            // The remove callback captures this target card and is replaced each time a new card
            // is selected, so it always acts on the current selection.
            this.inventoryHighlightUI.didPressRemoveButtonDelegate = (() => {
                this.inventoryHighlightUI.Hide();
                this.RemoveCardFromMonsterDeck(targetCard);
                this.SaveMonsterDeckChanges();
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0f, 1.0f, 0.0f, 0.0f);
                }
            });
            // The remove button is offered only for real monsters, not for empty slots or bots.
            this.inventoryHighlightUI.ShowOnObject(targetCard.gameObject, (!targetCard.IsEmpty() && !targetCard.IsBot()));
            // Box cards are filtered by the cost that would be free if the pending card were
            // replaced.
            this.monsterBoxUI.EnableCards(true, this.GetAvailableCostForSelectedMonsterSlot());
            if (AudioManager.GetInstance() != null)
            {
                AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
            }
        }
    }

    private void MonsterCardDidDeselect(MonsterCard sender)
    {
        // Outside team editing, deselection leaves the pending state untouched.
        if (this.monsterBoxUI.IsHidden()) {
            return;
        }

        this.selectedMonsterCard = null;
        this.inventoryHighlightUI.Hide();
        // -1 lifts the cost filter, so every box card is enabled again.
        this.monsterBoxUI.EnableCards(true, -1);
    }

    private void MonsterCardDidPressLong(MonsterCard sender)
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, true, true, null, null);
    }

    private void MonsterDeckDidPressPrevDeckButton()
    {
        this.DeselectMonsterCard();
        // Any pending team card is cleared first. The first callback is applied to each card the
        // switch creates. The second rebuilds the row from the profile and resets the box's
        // selection, status display and filter. The third records the deck change, so it is
        // uploaded on leave.
        this.monsterDeck.SwitchToPrevDeck(this.MonsterDeckDidCreateCard, () => {
            this.UpdateMonsterDeck();
            this.monsterBoxUI.DeselectMonsterCard();
            this.monsterBoxUI.ShowCardStatus(15);
            this.monsterBoxUI.EnableCards(true, -1);
        }, () => {
            this.SaveMonsterDeckChanges();
        });
    }

    private void MonsterDeckDidPressNextDeckButton()
    {
        this.DeselectMonsterCard();
        this.monsterDeck.SwitchToNextDeck(this.MonsterDeckDidCreateCard, () => {
            this.UpdateMonsterDeck();
            this.monsterBoxUI.DeselectMonsterCard();
            this.monsterBoxUI.ShowCardStatus(15);
            this.monsterBoxUI.EnableCards(true, -1);
        }, () => {
            this.SaveMonsterDeckChanges();
        });
    }

    private void MonsterDeckDidDetectSwipe(Vector2 delta)
    {
        // Only mostly horizontal swipes switch decks: a leftward swipe (negative x) goes to the
        // next deck and a rightward one to the previous. For example, (-30, 10) goes next, (5,
        // -40) is ignored, and equal magnitudes are ignored too.
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
        {
            if (delta.x < 0)
            {
                this.MonsterDeckDidPressNextDeckButton();
            }
            else
            {
                this.MonsterDeckDidPressPrevDeckButton();
            }
        }
    }

    public void RemoveCardFromMonsterDeck(MonsterCard targetCard)
    {
        MonsterSlot targetSlot = targetCard.GetSlot();
        int index = targetSlot.GetIndex();

        string monsterUID = targetCard.GetMonsterUID();

        // If the removed card held the leader marker, the marker moves to the first other slot
        // with a real, non-bot monster; if there is none, the marker is removed.
        if (targetSlot.IsLeader())
        {
            bool movedSuccessfully = false;
            for (var i = 0; i < this.monsterDeck.GetSlotCount(); i++)
            {
                if (i != index)
                {
                    MonsterSlot slot = this.monsterDeck.GetSlotAtIndex(i);
                    if (!slot.IsEmpty() && !slot.IsBot())
                    {
                        this.MoveLeaderMarker(targetSlot, slot);
                        movedSuccessfully = true;
                        break;
                    }
                }
            }
            if (!movedSuccessfully)
            {
                targetSlot.DetachLeaderMonsterMarker();
            }
        }

        // Create card.
        MonsterCard createdCard = this.monsterDeck.CreateEmptyCardAtIndex(index);
        this.MonsterDeckDidCreateCard(createdCard);

        this.monsterDeck.UpdateStatus(ProfileManager.GetInstance().currentProfile);
        targetSlot.UpdateStatus();

        this.monsterBoxUI.EnableCard(monsterUID, true);
    }

    private int CalculateFusionResultDeltaExp()
    {
        int ret = 0;

        // Needs a base plus at least one fusee, otherwise 0. Each fusee adds ceil(fusion EXP base
        // × its level × element bonus), and the bonus applies only when its element matches the
        // base's. For example, EXP base 7, level 3 and bonus 1.5 give 31.5, which rounds up to 32.
        // Each fusee is rounded separately.
        if (this.fusionDeck.GetCardCount() >= 2)
        {
            MonsterData baseMonsterData = this.fusionDeck.GetCardAtIndex(0).GetMonsterData();
            MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseMonsterData.mID);
            for (var i = 1; i < this.fusionDeck.GetSlotCount(); i++)
            {
                MonsterCard card = this.fusionDeck.GetCardAtIndex(i);
                if (card != null)
                {
                    MonsterData monsterData = card.GetMonsterData();
                    MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
                    float elementBonusOrigin = (monsterArchetype.mElement == baseMonsterArchetype.mElement) ? (float)ApplicationManager.GetInstance().GetFuseMonsterBonusSameElement() : 1.0f;
                    ret += Mathf.CeilToInt(monsterArchetype.mFusionEXPBase * monsterData.mLevel * elementBonusOrigin);
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Gold is 100 × base level × number of fusees, and 0 without a base. For example, a level 12
    /// base with 3 fusees costs 3600.
    /// </summary>
    private int CalculateRequiredGoldForFusion()
    {
        MonsterCard card = this.fusionDeck.GetCardAtIndex(0);
        int level = 0;

        if (card != null)
        {
            MonsterData monsterData = card.GetMonsterData();
            level = monsterData.mLevel;
        }

        int cardCount = 0;
        for (var i = 1; i < this.fusionDeck.GetSlotCount(); i++)
        {
            MonsterCard fuseeCard = this.fusionDeck.GetCardAtIndex(i);
            if (fuseeCard != null)
            {
                cardCount += 1;
            }
        }
        return 100 * level * cardCount;
    }

    private int CalculateEvolutionResultDeltaEvo(bool withElementBonus = true)
    {
        int ret = 0;

        // Evolution points from each material. A special material gives its full points only when
        // the base archetype lists it as acceptable, and 1 point otherwise. A normal material
        // gives ceil(points × bonus), with the same-element bonus used only when withElementBonus
        // is true. For example, 10 points with a bonus of 1.2 give 12.
        if (this.fusionDeck.GetCardCount() >= 2)
        {
            MonsterData baseMonsterData = this.fusionDeck.GetCardAtIndex(0).GetMonsterData();
            MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseMonsterData.mID);
            for (var i = 1; i < this.fusionDeck.GetSlotCount(); i++)
            {
                MonsterCard card = this.fusionDeck.GetCardAtIndex(i);
                if (card != null)
                {
                    MaterialData materialData = card.GetMaterialData();
                    MaterialArchetype materialArchetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID);

                    if (materialArchetype.isSpecial)
                    {
                        string acceptableID = baseMonsterArchetype.mAcceptableMaterials.Find(
                            id => id == materialArchetype.mID
                        );
                        if (!string.IsNullOrEmpty(acceptableID))
                        {
                            ret += materialArchetype.mEvolutionPoints;
                        }
                        else
                        {
                            ret += 1;
                        }
                    }
                    else
                    {
                        float elementBonusMaterial = (withElementBonus && materialArchetype.mElement == baseMonsterArchetype.mElement) ? (float)ApplicationManager.GetInstance().GetEvoMaterialBonusSameElement() : 1.0f;
                        ret += Mathf.CeilToInt(materialArchetype.mEvolutionPoints * elementBonusMaterial);
                    }
                }
            }
        }

        return ret;
    }

    private int CalculateRequiredGoldForEvolution()
    {
        MonsterCard card = this.fusionDeck.GetCardAtIndex(0);
        Rarity rarityOfTheCard = Rarity.None;
        int maxLevelOfTheCard = 0;
        int evoPointesRequiredOfTheCard = 0;

        if (card != null)
        {
            MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(card.GetMonsterID());
            rarityOfTheCard = monsterArchetype.mRarity;
            maxLevelOfTheCard = monsterArchetype.mMaxLevel;
            evoPointesRequiredOfTheCard = monsterArchetype.mEvolutionPointsRequired;
        }

        // Gold is ceil(rarity value / 2) × 100 × max level, divided with integer division by the
        // points the archetype requires, and then multiplied by the points gained without element
        // bonus. For example, rarity value 3 and max level 40 give 8000; 8000 / 30 = 266, and 266
        // × 12 points = 3192. Zero required points gives 0.
        int goldRequired = Mathf.CeilToInt(((int)rarityOfTheCard) / 2.0f) * 100 * maxLevelOfTheCard;
        if (evoPointesRequiredOfTheCard > 0)
        {
            return goldRequired / evoPointesRequiredOfTheCard * this.CalculateEvolutionResultDeltaEvo(false);
        }
        return 0;
    }

    public void UpdateFusionBase()
    {
        MonsterCard card = this.fusionDeck.GetCardAtIndex(0);
        if (card != null)
        {
            MonsterData monsterData = card.GetMonsterData();
            // The mode comes from fusionUI.mbShowingMonsters: true means fusion, false means
            // evolution.
            if (this.fusionUI.mbShowingMonsters)
            {
                this.fusionDeck.SetBaseMonsterData(monsterData);
                this.fusionDeck.SetRequiredGold(this.CalculateRequiredGoldForFusion(), false);
            }
            else
            {
                this.fusionDeck.SetEvolutionMonsterData(monsterData);
                this.fusionDeck.SetRequiredGold(this.CalculateRequiredGoldForEvolution(), false);
            }
        }
        else
        {
            // Without a base, the EXP and gold previews reset to 0; the result preview is then
            // refreshed without animation in every case.
            this.fusionDeck.SetFusionResultCurrentExp(0);
            this.fusionDeck.SetRequiredGold(0, false);
        }

        this.UpdateFusionResult(false);
    }

    public void UpdateFusionResult(bool animated = true)
    {
        if (this.fusionUI.mbShowingMonsters)
        {
            this.fusionDeck.SetFusionResultDeltaExp(this.CalculateFusionResultDeltaExp(), animated);
            this.fusionDeck.SetRequiredGold(this.CalculateRequiredGoldForFusion(), animated);
            // In fusion mode the box cards are also re-enabled without a cost limit after each
            // result change.
            this.fusionUI.EnableCards(true, -1);
        }
        else
        {
            this.fusionDeck.SetEvolutionResultDeltaEvo(this.CalculateEvolutionResultDeltaEvo(), animated);
            this.fusionDeck.SetRequiredGold(this.CalculateRequiredGoldForEvolution(), animated);
        }
    }

    public void SetCardForFusionDeck(MonsterCard newCard, MonsterSlot newSlot)
    {
        // A card already in the slot is cleared and re-enabled in the fusion box.
        MonsterCard removedCard = newSlot.GetCard();
        if (removedCard != null)
        {
            string removedUID = removedCard.GetUID();
            newSlot.Clear();

            this.fusionUI.EnableCard(removedUID, true);
        }

        int index = newSlot.GetIndex();

        // Create card.
        Profile profile = ProfileManager.GetInstance().currentProfile;
        MonsterCard createdCard = null;

        // Monster or material cards are rebuilt from the profile's data for the card's UID.
        if (newCard.IsMonster())
        {
            MonsterData monsterData = profile.GetMonsterDataForUID(newCard.GetMonsterUID());
            createdCard = this.fusionDeck.CreateMonsterCardAtIndex(monsterData, index);
        }
        else
        {
            MaterialData materialiData = profile.GetMaterialDataForUID(newCard.GetMaterialUID());
            createdCard = this.fusionDeck.CreateMaterialCardAtIndex(materialiData, index);
        }

        createdCard.SetHighlightable();
        createdCard.didPressLongDelegate = this.FusionCardDidPressLong;

        // Set position adjusted deck size.
        createdCard.transform.position = newCard.transform.position;
        createdCard.transform.localPosition += createdCard.GetMovingOffset();
        createdCard.transform.localScale = new Vector3(
            1.0f / newSlot.transform.parent.localScale.x,
            1.0f / newSlot.transform.parent.localScale.y,
            1.0f
        );

        // A base card is selectable so that tapping it removes it. Placing it reveals the fusee
        // side and prompts for fusees. In evolution mode the box switches to listing materials.
        if (index == 0)
        {
            createdCard.SetSelectable();
            createdCard.didSelectDelegate = this.FusionCardDidSelect;
            createdCard.didDeselectDelegate = this.FusionCardDidDeselect;

            this.UpdateFusionBase();
            this.fusionDeck.ShowRightPart(true, () => {
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("Buckle", 1.0f, 1.0f, 0.0f, 0.0f);
                }
            });
            if (this.fusionUI.GetFusionType() == FusionType.Fusion)
            {
                this.fusionDeck.SetFuseeText("素材モンスターを選択してください");
                this.fusionDeck.ShowBaseMonsterStatus();
            }
            else if (this.fusionUI.GetFusionType() == FusionType.Evolution)
            {
                this.fusionDeck.SetFuseeText("進化素材を選択してください");
                this.fusionDeck.ShowBaseMonsterStatus();
                this.fusionUI.ShowMaterialsAsFusee();
            }

        }
        else
        {
            // Adding a fusee shows the fusee slots and the action button. Fusion enables the
            // button when money covers the gold cost. Evolution also needs the base at its
            // archetype's max level: level 40 of 40 with enough money is enabled, level 39 never
            // is.
            if (this.fusionUI.GetFusionType() == FusionType.Fusion)
            {
                this.fusionDeck.ShowFuseeSlots(true, null);
                this.SetFuseButtonLabel("強化する");
                this.EnableFuseButton(profile.money >= this.CalculateRequiredGoldForFusion());
            }
            else if (this.fusionUI.GetFusionType() == FusionType.Evolution)
            {
                this.fusionDeck.ShowFuseeSlots(true, null);
                this.SetFuseButtonLabel("進化する");
                MonsterCard baseCard = this.fusionDeck.GetCardAtIndex(0);
                MonsterData baseMonsterData = baseCard.GetMonsterData();
                MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseMonsterData.mID);

                this.EnableFuseButton((baseMonsterData.mLevel >= baseMonsterArchetype.mMaxLevel) && !(profile.money < this.CalculateRequiredGoldForEvolution()));
            }
            this.ShowFuseButton();
            this.UpdateFusionResult();
        }

        // Reset position of the next card
        createdCard.ResetPosition(true, null);
    }

    public void RemoveCardFromFusionDeck(MonsterCard targetCard)
    {
        if (targetCard == null) {
            return;
        }

        Profile profile = ProfileManager.GetInstance().currentProfile;
        string uid = targetCard.GetUID();

        MonsterSlot targetSlot = targetCard.GetSlot();
        if (targetSlot != null)
        {
            // Clear fusee cards first
            //  clear 0 index
            if (targetSlot.GetIndex() == 0)
            {
                for (var i = 0; i < this.fusionDeck.GetSlotCount(); i++)
                {
                    MonsterCard card = this.fusionDeck.GetCardAtIndex(i);
                    if (card != null)
                    {
                        MonsterCard monsterBoxCard = this.fusionUI.GetCard(card.GetUID());
                        if (monsterBoxCard != null)
                        {
                            monsterBoxCard.Deselect(true);
                            monsterBoxCard.HideSelectedNumber();
                            monsterBoxCard.Enable(true);
                        }
                    }
                }

                // Clear fusee cards
                this.fusionDeck.Clear();

                this.bookUI.HideBookmarks();

                // Hide right (fusee) card
                this.fusionDeck.HideRightPart(true, null);

                // Called after the deck is cleared, so the previews reset to 0.
                this.UpdateFusionBase();

                if (this.fusionUI.GetFusionType() == FusionType.Fusion)
                {
                    this.fusionDeck.HideBaseMonsterStatus();
                }
                else if (this.fusionUI.GetFusionType() == FusionType.Evolution)
                {
                    this.fusionDeck.HideBaseMonsterStatus();
                    this.fusionUI.ShowMonstersAsFusee();
                }

                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("BuckleRemove", 1.0f, 1.0f, 0.0f, 0.0f);
                }
            }
            else
            {
                // Removing a fusee shifts every later card one slot left and renumbers its box
                // counterpart to its new slot index. For example, with fusees in slots 1, 2 and 3,
                // removing slot 1 moves 2 to 1 (number 1) and 3 to 2 (number 2).
                targetSlot.Clear();

                // Find cards which indexes are not zero
                for (var i = targetSlot.GetIndex() + 1; i < this.fusionDeck.GetSlotCount(); i++)
                {
                    MonsterCard card = this.fusionDeck.GetCardAtIndex(i);
                    if (card != null)
                    {
                        MonsterSlot prevSlot = this.fusionDeck.GetSlotAtIndex(i-1);
                        MonsterSlot slot = this.fusionDeck.GetSlotAtIndex(i);
                        prevSlot.AttachCard(card);
                        slot.Clear();
                        MonsterCard monsterBoxCard = this.fusionUI.GetCard(card.GetUID());
                        if (monsterBoxCard != null)
                        {
                            monsterBoxCard.ShowSelectedNumber(i - 1);
                        }
                    }
                }

                this.UpdateFusionResult();
            }
        }

        // The removed card's UID is re-enabled in the box, whichever slot it came from.
        this.fusionUI.EnableCard(uid, true);

        // With a base and at least one fusee left, the button state is recomputed with the same
        // rules as when adding. Fusion recomputes it only when a monster card is set. With fewer
        // cards, the button and fusee slots are hidden.
        if (this.fusionDeck.GetCardCount() >= 2)
        {
            if (this.fusionUI.GetFusionType() == FusionType.Fusion)
            {
                if (this.fusionDeck.IsMonsterCardSet())
                {
                    this.EnableFuseButton(profile.money >= this.CalculateRequiredGoldForFusion());
                }
            }
            else if (this.fusionUI.GetFusionType() == FusionType.Evolution)
            {
                MonsterCard baseCard = this.fusionDeck.GetCardAtIndex(0);
                MonsterData baseMonsterData = baseCard.GetMonsterData();
                MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseMonsterData.mID);

                this.EnableFuseButton((baseMonsterData.mLevel >= baseMonsterArchetype.mMaxLevel) && !(profile.money < this.CalculateRequiredGoldForEvolution()));
            }
        }
        else
        {
            this.HideFuseButton();
            this.fusionDeck.HideFuseeSlots();
        }
    }

    private void FusionCardDidSelect(MonsterCard sender)
    {
        MonsterCard targetCard = sender;

        // Only the base card is wired to this handler, so a tap clears the whole fusion deck.
        this.RemoveCardFromFusionDeck(targetCard);

        targetCard.Deselect(false);
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0f, 1.0f, 0.0f, 0.0f);
        }
    }

    private void FusionCardDidDeselect(MonsterCard sender)
    {

    }

    private void FusionCardDidPressLong(MonsterCard sender)
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        // Toggling favorite in the info view goes through UpdateMonsterFavorites, which also drops
        // a fusee that has just become a favorite.
        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, false, false, () => {
        }, (bool isFavorite) => {
            this.UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
        });
    }

    private void FusionDeckDidPressRemoveButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        // The remove button only acts on the base, which clears the whole deck; with no base it
        // does nothing.
        var baseMonsterCard = this.fusionDeck.GetCardAtIndex(0);
        if (baseMonsterCard != null)
        {
            this.RemoveCardFromFusionDeck(baseMonsterCard);
        }
    }

    private void DidPressFuseButton()
    {
        // Needs a base and at least one fusee; the box is locked while the request is being
        // confirmed or sent.
        if (this.fusionDeck.GetCardCount() < 2)
        {
            return;
        }
        this.fusionUI.EnableCards(false, -1);
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }
        var supposedError = false;
        if (this.fusionUI.GetFusionType() == FusionType.Fusion)
        {
        
            // In fusion mode, any fusee whose rarity value is 3 or more triggers a confirmation.
            // "いいえ" unlocks the box, and "はい" goes on with the fusion.
            for (var i = 1; i < this.fusionDeck.GetSlotCount(); i++)
            {
                MonsterCard card = this.fusionDeck.GetCardAtIndex(i);
                if (card != null)
                {
                    var monsterData = card.GetMonsterData();
                    var monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
                    if ((int)monsterArchetype.mRarity >= 3)
                    {
                        supposedError = true;
                        break;
                    }
                }
            }
        }

        if (supposedError)
        {
            ABGAlertView.Show(string.Empty, "素材に**R以上**のモンスターが含まれています。\nよろしいですか？", "いいえ", () => {
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
                }
                this.fusionUI.EnableCards(true, -1);
            }, "はい", () => {
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
                }
                this.StartFusion();
            });
        }
        else
        {
            this.StartFusion();
        }
    }

    private void StartFusion()
    {
        FusionType fusionType = FusionType.Unknown;
        // The request type is decided by whether the deck holds a monster card, not by fusionUI's
        // type.
        if (this.fusionDeck.IsMonsterCardSet())
        {
            fusionType = FusionType.Fusion;
        }
        else
        {
            fusionType = FusionType.Evolution;
        }

        MonsterCard card = this.fusionDeck.GetCardAtIndex(0);
        if (card != null)
        {
            this.fusionBaseMonsterData = card.GetMonsterData();
        }
        // UIDs go to the server, while archetype IDs are kept in the fields for the animation; the
        // fields are cleared first so that only this run's cards remain.
        List<string> monsterUIDs = new List<string>();
        List<string> materialUIDs = new List<string>();

        this.fusionMonsterIDs.Clear();
        this.fusionMaterialIDs.Clear();

        for (var i = 1; i < this.fusionDeck.GetSlotCount(); i++)
        {
            MonsterCard fuseeCard = this.fusionDeck.GetCardAtIndex(i);
            if (fuseeCard != null)
            {
                if (fusionType == FusionType.Fusion)
                {
                    monsterUIDs.Add(fuseeCard.GetMonsterUID());
                    this.fusionMonsterIDs.Add(fuseeCard.GetMonsterID());
                }
                else if (fusionType == FusionType.Evolution)
                {
                    materialUIDs.Add(fuseeCard.GetMaterialUID());
                    this.fusionMaterialIDs.Add(fuseeCard.GetMaterialID());
                }
            }
        }

        if (fusionType == FusionType.Fusion)
        {
            this.FuseMonsters(this.fusionBaseMonsterData.mUID, monsterUIDs.ToArray());
        }
        else
        {
            this.EvolveMonsters(this.fusionBaseMonsterData.mUID, materialUIDs.ToArray());
        }
    }

    private void FuseMonsters(string baseMonsterID, string[] monsterIds)
    {
        foreach (var monsterId in monsterIds)
        {
            Debug.Log(monsterId);
        }
        var request = PLNetworkManager.Instance.FuseMonsters(baseMonsterID, monsterIds);

        // ok
        request.Send((NetworkResponse response) => {
            Debug.Log(response.result);

            // The "succeed" field must be a member name of FusionResultType; System.Enum.Parse
            // throws for any other string.
            var data = JsonMapper.ToObject(response.result);
            var resultType = (FusionResultType)System.Enum.Parse(typeof(FusionResultType), (string)data["succeed"]);

            // The deck index chosen on this screen is saved before the profile refresh and
            // restored afterwards, so the user's current deck survives the refresh.
            var currentDeckIndex = ProfileManager.GetInstance().currentProfile.monsterDeckIndex;

            ProfileManager.GetInstance().UpdateProfile(() => {
                ProfileManager.GetInstance().currentProfile.monsterDeckIndex = currentDeckIndex;
                // The animation scene loads only after the refreshed profile is in place, because
                // the animation reads the new monster data from it.
                this.StartCoroutine(this.LoadAnimation("FusionAnimation", () => {
                    this.ShowFusionAnimation(resultType);
                }));
            });

        }, (NetworkResponse response) => {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:002", response.error, () => {
                // Retry re-sends the same base and fusee UIDs.
                this.RetryFuseMonsters(baseMonsterID, monsterIds);
            }, () => { });
            Debug.LogError(response.error);
        });
    }

    private void RetryFuseMonsters(string baseMonsterID, string[] monsterIds)
    {
        this.FuseMonsters(baseMonsterID, monsterIds);
    }

    private void EvolveMonsters(string baseMonsterID, string[] materialIds)
    {
        foreach (var materialId in materialIds)
        {
            Debug.Log(materialId);
        }

        var request = PLNetworkManager.Instance.EvolveMonsters(baseMonsterID, materialIds);

        // ok
        request.Send((NetworkResponse response) => {
            Debug.Log(response.result);

            var data = JsonMapper.ToObject(response.result);
            // The presence of "evo_monster_id" means a full evolution; without it the evolution is
            // incomplete.
            if (Utility.JsonDataContainsKey(data, "evo_monster_id"))
            {
                // evolution success
                this.fusionBaseMonsterData.mUID = (string)data["evo_monster_id"];
                this.UpdateMonsterFavorites(this.fusionBaseMonsterData.mUID, ProfileManager.GetInstance().currentProfile.IsFavoriteMonster(baseMonsterID));

                var currentDeckIndex = ProfileManager.GetInstance().currentProfile.monsterDeckIndex;
                ProfileManager.GetInstance().UpdateProfile(() => {
                    ProfileManager.GetInstance().currentProfile.monsterDeckIndex = currentDeckIndex;
                    // The encyclopedia is updated with the evolved monster after the refresh.
                    ProfileManager.GetInstance().currentProfile.UpdateMonsterEncyclopedia(this.fusionBaseMonsterData.mUID);
                    this.StartCoroutine(this.LoadAnimation("EvolutionAnimation", () => {
                        this.ShowEvolutionAnimation();
                    }));
                });

            }
            else
            {
                // incomplete evolution success
                // "ひんしが 0 になったため 素材モンスターが **にげてしまった**"

                var currentDeckIndex = ProfileManager.GetInstance().currentProfile.monsterDeckIndex;
                // An incomplete evolution still refreshes the profile and keeps the deck index,
                // but plays a different animation scene.
                ProfileManager.GetInstance().UpdateProfile(() => {
                    ProfileManager.GetInstance().currentProfile.monsterDeckIndex = currentDeckIndex;
                    this.StartCoroutine(this.LoadAnimation("IncompleteEvolutionAnimation", () => {
                        this.ShowIncompleteEvolutionAnimation(IncompleteEvolutionResultType.Normal);
                    }));
                });
            }
        }, (NetworkResponse response) => {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:003", response.error, () => {
                this.RetryEvolveMonsters(baseMonsterID, materialIds);
            }, () => { });
            Debug.LogError(response.error);
        });
    }

    private void RetryEvolveMonsters(string baseMonsterID, string[] materialIds)
    {
        this.EvolveMonsters(baseMonsterID, materialIds);
    }

    private IEnumerator LoadAnimation(string animationName, System.Action didFinishDelegate)
    {
        LoadingIndicator.Show(LoadingIndicatorType.OverlayWithProgress, "ロード中...");

        // The scene is loaded additively. Its name must match the object that the ShowXAnimation
        // methods look up with GameObject.Find, and the indicator's progress is updated each frame
        // until loading finishes.
        AsyncOperation async = Application.LoadLevelAdditiveAsync(animationName);

        while (!async.isDone)
        {
            LoadingIndicator.SetProgress(async.progress);
            yield return 0;
        }
        LoadingIndicator.Hide(true, 0.0f, false);

        didFinishDelegate();
    }

    private void ApplyFusionResult(MonsterData monsterData)
    {
        // 更新を適用
        MonsterCard baseCard = this.fusionDeck.GetCardAtIndex(0);
        // The base card takes the new data, and every fusee slot is emptied.
        baseCard.SetMonsterData(monsterData);
        for (var i = 1; i < this.fusionDeck.GetSlotCount(); i++)
        {
            // Remove fusee cards
            MonsterSlot fuseeSlot = this.fusionDeck.GetSlotAtIndex(i);
            fuseeSlot.Clear();
        }

        this.UpdateFusionBase();

        this.HideFuseButton();
        // The box and the team row are refreshed, because the monster may also be on the team and
        // the consumed cards are gone.
        this.fusionUI.UpdateContents(true, true, false);

        this.UpdateMonsterDeck();

        // Update UI
        SocialBarUIController.GetInstance().UpdateLabels(false);
    }

    private void ShowFusionAnimation(FusionResultType resultType)
    {
        GameObject animationObject = GameObject.Find("FusionAnimation");
        FusionAnimationController animation = animationObject.GetComponent<FusionAnimationController>();

        // The same UID is looked up in the refreshed profile, so the animation compares the
        // pre-request snapshot with the new data.
        var newMonsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(this.fusionBaseMonsterData.mUID);

        animation.Initialize(this.fusionBaseMonsterData, newMonsterData, this.fusionMonsterIDs.ToArray(), resultType);
        animation.didFinishDelegate = () => {
            MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
            // A base that has reached max level is removed from the deck when the animation
            // finishes, since it can gain no more EXP.
            if (newMonsterData.mLevel >= baseMonsterArchetype.mMaxLevel)
            {
                this.RemoveCardFromFusionDeck(this.fusionDeck.GetCardAtIndex(0));
            }

            // Lua event
            PLLuaManager.GetInstance().RaiseEvent("OnFinishFusion");

            // 5rocks

            FiveRocksUnity.FiveRocks.TrackEvent(
                "アセット", "ゴールド使用", "合成", fusionBaseMonsterData.mID + ":" + baseMonsterArchetype.mName,
                this.CalculateRequiredGoldForFusion());
        };


        // The result is applied at once, so the screen under the animation already shows the new
        // state.
        this.ApplyFusionResult(newMonsterData);
    }

    private void ShowEvolutionAnimation()
    {
        GameObject animationObject = GameObject.Find("EvolutionAnimation");
        EvolutionAnimationController animation = animationObject.GetComponent<EvolutionAnimationController>();

        // After a full evolution the snapshot's UID is already the evolved monster's, so this
        // lookup returns the evolved data.
        var newMonsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(this.fusionBaseMonsterData.mUID);

        animation.Initialize(this.fusionBaseMonsterData, newMonsterData, this.fusionMaterialIDs.ToArray());
        animation.didFinishDelegate = () => {
            // When the animation ends, the base is removed from the deck, and the evolved monster
            // leaves the team if the team's total cost now exceeds the limit; that removal is
            // recorded for upload.
            this.RemoveCardFromFusionDeck(this.fusionDeck.GetCardAtIndex(0));

            // コストオーバーした場合はモンスターを外す。
            if (this.monsterDeck.CalculateTotalCost() > ProfileManager.GetInstance().currentProfile.teamCost)
            {
                MonsterCard card = this.monsterDeck.GetMonsterCard(newMonsterData.mUID);
                this.RemoveCardFromMonsterDeck(card);
                this.SaveMonsterDeckChanges();
            }

            // Lua event
            PLLuaManager.GetInstance().RaiseEvent("OnFinishEvolution");

            // 5rocks
            if (!(newMonsterData.mID == "PL0006" || newMonsterData.mID == "PL0009" || newMonsterData.mID == "PL0012"))
            {
                    MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
                    FiveRocksUnity.FiveRocks.TrackEvent(
                        "アセット", "モンスター進化",
                        newMonsterData.mID + ":" + monsterArchetype.mName);
                    FiveRocksUnity.FiveRocks.TrackEvent(
                        "アセット", "ゴールド使用", "進化",
                        newMonsterData.mID + ":" + monsterArchetype.mName,
                        this.CalculateRequiredGoldForEvolution());
            }
        };

        this.ApplyFusionResult(newMonsterData);
    }

    private void ShowIncompleteEvolutionAnimation(IncompleteEvolutionResultType resultType)
    {
        GameObject animationObject = GameObject.Find("IncompleteEvolutionAnimation");
        IncompleteEvolutionAnimationController animation = animationObject.GetComponent<IncompleteEvolutionAnimationController>();

        // An incomplete evolution keeps the same UID, so this lookup returns the monster's
        // refreshed data.
        var newMonsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(this.fusionBaseMonsterData.mUID);

        animation.Initialize(this.fusionBaseMonsterData, newMonsterData, this.fusionMaterialIDs.ToArray(), resultType);
        animation.didFinishDelegate = () => {
            // Lua event
            PLLuaManager.GetInstance().RaiseEvent("OnFinishInCompleteEvolution");
        };

        this.ApplyFusionResult(newMonsterData);
    }

    private int CalculateSaleResultGold()
    {
        int ret = 0;

        // Monsters sell for their sell base × level and materials for their flat sell base. For
        // example, a base of 50 at level 10 plus a material worth 120 gives 620.
        for (var i = 0; i < this.saleDeck.GetSlotCount(); i++)
        {
            MonsterCard card = this.saleDeck.GetCardAtIndex(i);
            if (card != null)
            {
                if (card.IsMonster())
                {
                    MonsterData monsterData = card.GetMonsterData();
                    MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
                    ret += monsterArchetype.mSellGoldBase * monsterData.mLevel;
                }
                else if (card.IsMaterial())
                {
                    MaterialData materialData = card.GetMaterialData();
                    MaterialArchetype materialiArchetype = MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID);
                    ret += materialiArchetype.mSellGoldBase;
                }
            }
        }

        return ret;
    }

    public void UpdateSaleResult(bool animated = true)
    {
        this.saleDeck.SetSaleResultGold(this.CalculateSaleResultGold(), animated);
    }

    public void SetCardForSaleDeck(MonsterCard newCard, MonsterSlot newSlot)
    {
        // A card already in the slot is cleared and re-enabled in the sale box.
        MonsterCard removedCard = newSlot.GetCard();
        if (removedCard != null)
        {
            string removedUID = removedCard.GetUID();
            newSlot.Clear();

            this.saleUI.EnableCard(removedUID, true);
        }

        int index = newSlot.GetIndex();

        // Create card.
        Profile profile = ProfileManager.GetInstance().currentProfile;
        MonsterCard createdCard = null;

        if (newCard.IsMonster())
        {
            MonsterData monsterData = profile.GetMonsterDataForUID(newCard.GetMonsterUID());
            createdCard = this.saleDeck.CreateMonsterCardAtIndex(monsterData, index);
            // Only monster cards in the sale row get a status indicator.
            createdCard.CreateStatusIndicator();
            createdCard.SetStatus(monsterData);
            this.saleUI.ShowCardStatus(1, newCard.GetCurrentShowingStatusIndex());
        }
        else
        {
            MaterialData materialiData = profile.GetMaterialDataForUID(newCard.GetMaterialUID());
            createdCard = this.saleDeck.CreateMaterialCardAtIndex(materialiData, index);
        }

        // Every sale card is selectable, so tapping any of them takes it back out.
        createdCard.SetSelectable();
        createdCard.didSelectDelegate = this.SaleCardDidSelect;
        createdCard.didDeselectDelegate = this.SaleCardDidDeselect;

        createdCard.SetHighlightable();
        createdCard.didPressLongDelegate = this.SaleCardDidPressLong;

        // Set position adjusted deck size.
        createdCard.transform.position = newCard.transform.position;
        createdCard.transform.localPosition += createdCard.GetMovingOffset();
        createdCard.transform.localScale = new Vector3(
            1.0f / newSlot.transform.parent.localScale.x,
            1.0f / newSlot.transform.parent.localScale.y,
            1.0f
        );

        // The sale slots are revealed when the first card goes in; adding any card enables and
        // shows the sell button.
        if (this.saleDeck.GetCardCount() == 1)
        {
            this.saleDeck.ShowSaleSlots(true, null);
        }

        this.EnableSellButton(true);
        this.ShowSellButton();
        this.UpdateSaleResult();

        // Reset position of the next card
        createdCard.ResetPosition(true, null);
    }

    public void RemoveCardFromSaleDeck(MonsterCard targetCard)
    {
        if (targetCard == null) {
            return;
        }

        string uid = targetCard.GetUID();

        MonsterSlot targetSlot = targetCard.GetSlot();
        if (targetSlot != null)
        {
            // The card's box counterpart is deselected, unnumbered and re-enabled.
            MonsterCard monsterBoxCard = this.saleUI.GetCard(targetCard.GetUID());
            if (monsterBoxCard != null)
            {
                monsterBoxCard.Deselect(true);
                monsterBoxCard.HideSelectedNumber();
                monsterBoxCard.Enable(true);
            }
            targetSlot.Clear();
            // Find cards which indexes are not zero
            for (var i = targetSlot.GetIndex() + 1; i < this.saleDeck.GetSlotCount(); i++)
            {
                MonsterCard card = this.saleDeck.GetCardAtIndex(i);
                if (card != null)
                {
                    MonsterSlot prevSlot = this.saleDeck.GetSlotAtIndex(i - 1);
                    MonsterSlot slot = this.saleDeck.GetSlotAtIndex(i);
                    prevSlot.AttachCard(card);
                    slot.Clear();
                    monsterBoxCard = this.saleUI.GetCard(card.GetUID());
                    if (monsterBoxCard != null)
                    {
                        monsterBoxCard.ShowSelectedNumber(i-1+1);
                    }
                }
            }

            this.UpdateSaleResult();
        }

        this.saleUI.EnableCard(uid, true);

        // When the deck is empty, the sell button and sale slots are hidden.
        if (this.saleDeck.GetCardCount() >= 1)
        {
        }
        else
        {
            this.HideSellButton();
            this.saleDeck.HideSaleSlots();
        }
    }

    private void SaleCardDidSelect(MonsterCard sender)
    {
        MonsterCard targetCard = sender;
        this.RemoveCardFromSaleDeck(targetCard);

        targetCard.Deselect(true);

        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0f, 1.0f, 0.0f, 0.0f);
        }
    }

    private void SaleCardDidDeselect(MonsterCard sender)
    {

    }

    private void SaleCardDidPressLong(MonsterCard sender)
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, false, true, () => {
        }, (bool isFavorite) => {
            this.UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
        });
    }


    private void DidPressSellButton()
    {
        // Needs at least one card; the box is locked until the user confirms or cancels.
        if (this.saleDeck.GetCardCount() < 1)
        {
            return;
        }
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        this.saleUI.EnableCards(false, -1);

        List<string> monsterUIDs = new List<string>();
        List<string> materialUIDs = new List<string>();

        for (var i = 0; i < this.saleDeck.GetSlotCount(); i++)
        {
            MonsterCard targetCard = this.saleDeck.GetCardAtIndex(i);
            if (targetCard == null)
            {
                continue;
            }
            if (targetCard.IsMonster())
            {
                monsterUIDs.Add(targetCard.GetMonsterUID());
            }
            else if (targetCard.IsMaterial())
            {
                materialUIDs.Add(targetCard.GetMaterialUID());
            }
        }

        var gold = this.CalculateSaleResultGold();

        string message = string.Empty;
        // The confirmation text depends on whether monsters, materials or both are being sold. The
        // gold is formatted with thousands separators, for example 12345 becomes 12,345.
        if (monsterUIDs.Count >= 1 && materialUIDs.Count >= 1)
        {
            message = string.Format("{0}体のモンスターと{1}個の進化素材を *{2:#,0}ゴールド* で売却します。\nよろしいですか？", monsterUIDs.Count, materialUIDs.Count, gold);
        }
        else if (monsterUIDs.Count >= 1)
        {
            message = string.Format("{0}体のモンスターを *{1:#,0}ゴールド* で売却します。\nよろしいですか？", monsterUIDs.Count, gold);
        }
        else if (materialUIDs.Count >= 1)
        {
            message = string.Format("{0}個の進化素材を *{1:#,0}ゴールド* で売却します。\nよろしいですか？", materialUIDs.Count, gold);
        }

        ABGAlertView.Show(string.Empty, message, "キャンセル", () => {
            if (AudioManager.GetInstance() != null)
            {
                AudioManager.GetInstance().PlaySE("MenuCancel", 1.0f, 1.0f, 0.0f, 0.0f);
            }
            this.saleUI.EnableCards(true, -1);
        }, "売却", () => {
            if (AudioManager.GetInstance() != null)
            {
                AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
            }
            this.SellMonstersAndMaterials(monsterUIDs.ToArray(), materialUIDs.ToArray());
        });
    }

    private void SellMonstersAndMaterials(string[] monsterUIDs, string[] materialUIDs)
    {
        // The tracking event is recorded before the request, so each retry records it again.
        var gold = this.CalculateSaleResultGold();
        FiveRocksUnity.FiveRocks.TrackEvent(
            "アセット", "ゴールド獲得", "売却", string.Empty, gold);
        var request = PLNetworkManager.Instance.SellMonsters(monsterUIDs, materialUIDs);

        // ok
        request.Send((NetworkResponse response) => {
            // After a successful sale the profile refresh updates the gold labels and the box,
            // then the sale row is emptied and its total recomputed.
            ProfileManager.GetInstance().UpdateProfile(() => {
                // Update UI
                SocialBarUIController.GetInstance().UpdateLabels(false);
                this.saleUI.UpdateContents(true, true, false);
                this.saleDeck.Clear();
                this.UpdateSaleResult();


            });
        }, (NetworkResponse response) => {
            PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:004", response.error, () => {
                this.RetryToSellMonstersAndMaterials(monsterUIDs, materialUIDs);
            }, () => { });
            Debug.LogError(response.error);
        });
    }

    private void RetryToSellMonstersAndMaterials(string[] monsterUIDs, string[] materialUIDs)
    {
        this.SellMonstersAndMaterials(monsterUIDs, materialUIDs);
    }

    public void UpdateMonsterFavorites(string monsterUID, bool isFavorite)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        // お気に入りモンスターに追加する。
        if (profile.IsFavoriteMonster(monsterUID) == isFavorite)
        {
            return;
        }
        if (isFavorite)
        {
            profile.AddFavoriteMonster(monsterUID);
        }
        else
        {
            profile.RemoveFavoriteMonster(monsterUID);
        }

        this.isMonsterDeckUpdated = true;

        // 各テーブル上のお気に入りを更新する。
        var cards = this.bookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in cards)
        {
            if (card != null && card.GetMonsterUID() == monsterUID)
            {
                card.SetIsFavorite(isFavorite);
            }
        }

        var largeBookCards = this.largeBookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in largeBookCards)
        {
            if (card != null && card.GetMonsterUID() == monsterUID)
            {
                card.SetIsFavorite(isFavorite);
            }
        }

        for (var i = 0; i < this.monsterDeck.GetSlotCount(); i++)
        {
            MonsterCard card = this.monsterDeck.GetCardAtIndex(i);
            if (card != null && card.GetMonsterUID() == monsterUID)
            {
                card.SetIsFavorite(isFavorite);
            }
        }

        if (this.monsterBoxUI.IsHidden() == false)
        {
            // The box filter is reapplied, because favorites can affect which box cards are
            // enabled.
            this.monsterBoxUI.EnableCards(true, this.GetAvailableCostForSelectedMonsterSlot());
        }

        if (this.fusionUI.IsHidden() == false)
        {
            for (var i = 0; i < this.fusionDeck.GetSlotCount(); i++)
            {
                MonsterCard card = this.fusionDeck.GetCardAtIndex(i);
                if (card != null && card.GetMonsterUID() == monsterUID)
                {
                    card.SetIsFavorite(isFavorite);
                    // A fusee that becomes a favorite is taken out of the fusion deck; the base is
                    // only re-marked.
                    if (isFavorite && i > 0)
                    {
                        this.RemoveCardFromFusionDeck(card);
                    }
                }
            }
            this.fusionUI.EnableCards(true, -1);
        }

        if (this.saleUI.IsHidden() == false)
        {
            for (var i = 0; i < this.saleDeck.GetSlotCount(); i++)
            {
                MonsterCard card = this.saleDeck.GetCardAtIndex(i);
                if (card != null && card.GetMonsterUID() == monsterUID)
                {
                    card.SetIsFavorite(isFavorite);
                    // A monster that becomes a favorite is taken out of the sale deck.
                    if (isFavorite)
                    {
                        this.RemoveCardFromSaleDeck(card);
                    }
                }
            }
            this.saleUI.EnableCards(true, -1);
        }
    }
}
