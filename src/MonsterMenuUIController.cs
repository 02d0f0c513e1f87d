/*
 * Builds and drives the monster menu inside a shared book UI. Show passes a delegate to bookUI.
 * When bookUI calls it, SetUp builds one button per label and the monster deck is shown. Hide
 * deactivates only this object and the book contents. HideToOppositeSide also hides the deck and
 * the book when the tab group's next UI is the card list or the encyclopedia.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FiveRocksUnity;

public class MonsterMenuUIController : GameUIController {

    [SerializeField]
    private MonsterManagementUIController monsterTabGroup;

    [SerializeField]
    private BookUIController bookUI;

    [SerializeField]
    private GameObject menuButtonPrefab;

    [SerializeField]
    Vector3 contentsOffset = new Vector3(140.0f, 0.0f, 0.0f);

    [SerializeField]
    private float itemWidth = 256.0f;

    [SerializeField]
    private float itemHeight = 120.0f;

    /// <summary>
    /// Used as a divisor and modulus in SetUp, so it must be nonzero; verticalItemCount must also
    /// be nonzero whenever this is above one.
    /// </summary>
    [SerializeField]
    private int horizontalItemCount = 1;

    [SerializeField]
    private int verticalItemCount = 3;

    [SerializeField]
    private float maxHorizontalMargin = 16.0f;

    [SerializeField]
    private float maxVerticalMargin = -1.0f;

    [SerializeField]
    private float minHorizontalMargin = -1.0f;

    [SerializeField]
    private float minVerticalMargin = -1.0f;

    /// <summary>
    /// Parallel to menuButtonCallbacks: both are read at the same index n, and this array's length
    /// sets how many buttons are built.
    /// </summary>
    [SerializeField]
    private string[] menuButtonLabels;

    [SerializeField]
    private string[] menuButtonCallbacks;

    public GameObject mDetailedView;


    // Use this for initialization
    void Start() {
        this.OnEnable();
    }

    void OnEnable() {
        // Show activates this object each time, so the placement content is requested on every
        // showing.
        FiveRocks.RequestPlacementContent("enter@monster");
    }

    void OnDestroy() {
    }
    
    // Update is called once per frame
    void Update() {
    }

    public void OpenDetailedView() {
        this.mDetailedView.SetActive(true);
    }

    public void SetUp() {
        // Rebuilds the book from nothing on every call; the page-turn and bookmark delegates are
        // nulled so no handler set earlier stays attached.
        this.bookUI.ClearContents();

        this.bookUI.SetContentsGridOffset(this.contentsOffset);

        this.bookUI.SetContentsGridGeometry(this.itemWidth, this.itemHeight, this.horizontalItemCount, this.verticalItemCount, this.maxHorizontalMargin, this.maxVerticalMargin, this.minHorizontalMargin, this.minVerticalMargin);

        this.bookUI.EnableSortButton(false);
        this.bookUI.EnablePageLabel(false);

        this.bookUI.SetCountOfPages(0, 0, 0);
        this.bookUI.willTurnPageDelegate = null;
        this.bookUI.didTurnPageDelegate = null;
        this.bookUI.didFinishTurnPageDelegate = null;
        this.bookUI.didPressBookmarkDelegate = null;
        
        List<GameObject> items = new List<GameObject>();
        // True if either flag is set; only the buttons with n from 1 to 3 depend on it.
        bool isTutorialCompleted = PLLuaManager.GetInstance().GetBoolValue("Flag.onFirstMonsterFusionTutorial");
        isTutorialCompleted = isTutorialCompleted || PLLuaManager.GetInstance().GetBoolValue("Flag.isFirstMonsterFusionTutorialEnded");

        // May be null; each comment then becomes an empty string, which MonsterMenuButton turns
        // into a hidden label and background.
        MonsterManagementUICommentsJSON strJSONComments = ApplicationManager.GetInstance().GetMonsterManagementUIComments();
        for(int i = 0; i < this.menuButtonLabels.Length; i++) {
            // Maps item order to label index: with horizontalItemCount 2 and verticalItemCount 3,
            // i = 0..5 gives n = 0,3,1,4,2,5; with one item per row, n equals i.
            int n = (i / this.horizontalItemCount + (i % this.horizontalItemCount) * this.verticalItemCount);
            GameObject itemObject = UnityEngine.Object.Instantiate(this.menuButtonPrefab) as GameObject;
            // Items that start a row get a one-part name; for example, i = 1 with counts 2 and 3
            // gives n = 3 and MonsterMenuButton_1_1.
            if(i % this.horizontalItemCount == 0) { 
                itemObject.name = string.Format("MonsterMenuButton_{0}", (n + 1));
            } else {
                itemObject.name = string.Format("MonsterMenuButton_{0}_{1}", (n % this.verticalItemCount + 1), i % this.horizontalItemCount);
            }
        
            MonsterMenuButton button = itemObject.GetComponent<MonsterMenuButton>();
            if(button != null) {
                button.SetTextLabel(this.menuButtonLabels[n]);
                // The callback name at index n is sent to the tab group's GameObject, so a label
                // and its action always share an index.
                button.SetCallback(monsterTabGroup.gameObject, this.menuButtonCallbacks[n]);

                // Only indices 1 to 3 call SetIsEnabled; the others keep the prefab's state, and
                // an n of 6 or more gets no comment.
                if(n == 0) {
                    button.SetCommentLabel(strJSONComments != null ? strJSONComments.EditDeck : string.Empty);

                } else if(n == 1) {   // フュージョン
                    button.SetIsEnabled(isTutorialCompleted);
                    button.SetCommentLabel(strJSONComments != null ? strJSONComments.FuseMonsters : string.Empty);
                    
                } else if(n == 2) {   // 進化
                    button.SetIsEnabled(isTutorialCompleted);
                    button.SetCommentLabel(strJSONComments != null ? strJSONComments.EvolveMonsters : string.Empty);
                    
                } else if(n == 3) {   // 売却
                    button.SetIsEnabled(isTutorialCompleted);
                    button.SetCommentLabel(strJSONComments != null ? strJSONComments.SellMonsters : string.Empty);

                } else if(n == 4) {   // パーツ
                    button.SetCommentLabel(strJSONComments != null ? strJSONComments.Parts : string.Empty);

                } else if(n == 5) {   // モンスター図鑑
                    button.SetCommentLabel(strJSONComments != null ? strJSONComments.Encyclopedia : string.Empty);
                }
            }
            items.Add(itemObject);
        }

        this.bookUI.AddContents(items);

        // 全てのABGAlphaを初期化.
        foreach (ABGAlpha itemObject in this.bookUI.GetComponentsInChildren<ABGAlpha>(true)) {
            itemObject.ResetChildren();
        }
    }

    public override void Show(bool animated, Action didFinishDelegate = null) {
        this.gameObject.SetActive(true);

        this.monsterTabGroup.SetTitle("モンスター");

        // 表示時のコールバック.
        Action didAttachedDelegate = delegate() {
            SetUp();
            bookUI.ShowContents(animated, delegate() {
                // The Lua event fires only for animated shows, but didFinishDelegate runs in both
                // cases once ShowContents completes.
                if(animated) { 
                    PLLuaManager.GetInstance().RaiseEvent("OnEnterMonsterMenu");
                }
                if(didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });

            // 無効なボタンの色を淡く.
            foreach (GameUIButton button in this.bookUI.GetContentsGrid().GetComponentsInChildren<GameUIButton>(true)) {
                if (!button.IsEnabled()) {
                    ABGActionNGUITweenColorAlphaRecursive.ActionTo(button.gameObject, 0.15f, 0.50f).Play();
                }
            }

            MonsterDeck monsterDeck = this.monsterTabGroup.GetMonsterDeck();
            monsterDeck.Show(animated);
            monsterDeck.EnableCardStatusIndicator(true);
            monsterDeck.ShowCardStatus(15, -1);
        };

        // アニメーションを考慮して, 表示状態と隠れている状態で分岐させる.
        if (this.bookUI.IsHidden()) {
            this.bookUI.gameObject.SetActive(true);
            this.bookUI.Show(animated, didAttachedDelegate);

        } else {
            this.bookUI.TurnToPrevPage(2, 0.10f, didAttachedDelegate);
        }
    }

    public override void Hide(bool animated, Action didFinishDelegate = null) {
        // モンスターメニューのGameObjectだけ非表示にして, 他のコンポーネントは処理しない.
        this.gameObject.SetActive(false);
        this.bookUI.HideContents(animated, didFinishDelegate);
    }

    public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null) {
        // The book is hidden only for these two next UIs. GetNextUI must return an object here,
        // because GetType is called on its result.
        if(this.monsterTabGroup.GetNextUI().GetType() == typeof(CardListViewController) ||
           this.monsterTabGroup.GetNextUI().GetType() == typeof(EncyclopediaViewController)) {

            MonsterDeck monsterDeck = this.monsterTabGroup.GetMonsterDeck();
            monsterDeck.Hide(animated);
            this.bookUI.HideWithContents(animated, delegate() {
                // The book and this object are deactivated inside the hide callback, before
                // didFinishDelegate runs.
                this.bookUI.gameObject.SetActive(false);
                this.gameObject.SetActive(false);
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });

        } else {
            // モンスターメニューのGameObjectだけ非表示にして, 他のコンポーネントは処理しない.
            this.gameObject.SetActive(false);
            this.bookUI.HideContents(animated, didFinishDelegate);
        }
    }

    public override bool IsHidden() {
        // Uses activeSelf, so an inactive parent does not count as hidden; the value follows the
        // SetActive calls made by Show and both hide methods.
        return !this.gameObject.activeSelf;
    }
}
