/*
 * Shows the player's monsters or materials as a paged grid of cards inside a book UI. SetUp
 * restores the saved sort orders, sizes the grid and wires page, sort and swipe callbacks.
 * SetUpContents then sorts a copy of the profile's list, sets the page count and label, and
 * restarts the RefreshCells coroutine, which fills only the current page. When navigationUI is a
 * MonsterManagementUIController, selecting, enabling and highlighting cards work with its deck and
 * selected slot, so a box card can be placed into a deck slot. mbShowingMonsters decides which
 * list and sort index every method uses, and itemCountPerPage must be set by SetUp before any
 * refill.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/// <summary>
/// Implements the show, hide and hidden checks of GameUIController by activating this object and
/// animating the book contents.
/// </summary>
public class MonsterBoxUIController : GameUIController
{
	private const float kMonsterIconDimensions = 97f; // サイズ（１辺）
	protected const int LEVEL = (int)MonsterCard.StatusKey.Level;
	protected const int HEALTH = (int)MonsterCard.StatusKey.Health;
	protected const int ATTACK = (int)MonsterCard.StatusKey.Attack;
	protected const int COST = (int)MonsterCard.StatusKey.Cost;
	protected const int STATE = (int)MonsterCard.StatusKey.StatusText;

    [SerializeField]
    protected GameUINavigationController navigationUI;
    [SerializeField]
    protected BookUIController bookUI;
	/// <summary>
	/// Instantiated for every filled cell; its MonsterCard component receives the data, and without
	/// one the cell is added empty.
	/// </summary>
	public GameObject mMonsterIconPrefab;
    [SerializeField]
    protected GameObject emptyCellPrefab;
    [SerializeField]
    protected string cardPrefix = "Card";
    /// <summary>
    /// Holds the box card chosen while no deck slot is waiting; SetUpContents deselects it before
    /// the cards are destroyed.
    /// </summary>
    protected MonsterCard selectedMonsterCard = null;
    /// <summary>
    /// Set by SetUp from the box type and checked by nearly every method to choose the monster or
    /// material path.
    /// </summary>
    public bool mbShowingMonsters = true;

    public GameObject mMonsterDetailedView;

    protected MonsterSlot prevFocusedSlot;

    /// <summary>
    /// Zero until SetUp computes it from the book height, so a refill before SetUp creates no
    /// cells.
    /// </summary>
    private int itemCountPerPage;
    [SerializeField]
    private int itemCountPerLine = 4;
    [SerializeField]
    private Vector3 contentsOffset = new Vector3(0f, -12f, 0f);
    [SerializeField]
    private float itemWidth = 92f;
    [SerializeField]
    private float itemHeight = 106f;
    [SerializeField]
    private int horizontalItemCount = 4;
    /// <summary>
    /// Overwritten in SetUp with the row count that fits the book height.
    /// </summary>
    [SerializeField]
    private int verticalItemCount = 3;
    [SerializeField]
    private float maxHorizontalMargin = -1f;
    [SerializeField]
    private float maxVerticalMargin = -1f;
    [SerializeField]
    private float minHorizontalMargin = -1f;
    [SerializeField]
    private float minVerticalMargin = 4f;

    /// <summary>
    /// Order the sort button cycles through; it is indexed directly and used with modulo, so an
    /// empty array throws.
    /// </summary>
    [SerializeField]
    protected MonsterSortOrder[] monsterSortOrders;
    [SerializeField]
    protected MaterialSortOrder[] materialSortOrders;
    /// <summary>
    /// Restored from the profile in SetUp and advanced with wraparound by DidPressSortButton.
    /// </summary>
    protected int currentMonsterSortOrderIndex = 0;
    protected int currentMaterialSortOrderIndex = 0;

    /// <summary>
    /// Copies of the profile lists, rebuilt only when SetUpContents runs with initialize, and read
    /// by index in RefreshCells.
    /// </summary>
    protected List<MonsterData> sortedMonsterData = null;
    protected List<MaterialData> sortedMaterialData = null;


    // Use this for initialization
    void Start()
    {
	
    }

    void OnEnable()
    {

    }

    void OnDestroy()
    {

    }

    public override void Show(bool animated, System.Action didFinishDelegate = null)
    {
        navigationUI.SetTitle("デッキ編成");
        navigationUI.ShowTitle(animated);

        gameObject.SetActive(true);

        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
        {
        }

        // Lua
        PLLuaManager pLLuaManager = PLLuaManager.GetInstance();
        // The Lua event is raised on every Show, and the callback runs at once without waiting for
        // any animation.
        pLLuaManager.RaiseEvent("OnEnterEditMonsters");

        if (didFinishDelegate != null)
        {
            didFinishDelegate();
        }
    }

    public override void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
        {
            ((MonsterManagementUIController)navigationUI).GetInventoryHighlightUI().Hide();
        }
         
        // Deactivated before the book animation starts, so IsHidden reports true immediately.
        gameObject.SetActive(false);

        // Contents are cleared only after the hide animation ends, and the caller's callback waits
        // for that too.
        bookUI.HideContents(animated, () =>
        {
            bookUI.ClearContents();
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    public override void HideToOppositeSide(bool animated, System.Action didFinishDelegate = null)
    {
        Hide(animated, didFinishDelegate);
    }

    public override bool IsHidden()
    {
        // Reads activeSelf, so an active object under an inactive parent still counts as shown.
        return !gameObject.activeSelf;
    }

    protected virtual void CreateSortedMonsterData(MonsterSortOrder monsterSortOrder)
    {
        System.Comparison<MonsterData> comparison = MonsterManager.ComparisonMethodFromMonsterSortOrder(monsterSortOrder);

        // Sorting a new list leaves the order of the profile's monster box untouched.
        sortedMonsterData = new List<MonsterData>(ProfileManager.GetInstance().currentProfile.monsterBox);
        sortedMonsterData.Sort(comparison);

        // 編成されているものは前に
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        // Moves every monster used in any deck to the front, keeping the sorted order inside each
        // group. After a move, the elements before i shift up by one, so ++i re-examines the same
        // index, and ++min stops the scan before the moved items. Example: [A,B,C,D] with B and D
        // in decks gives, at i=3, [D,A,B,C] with min 1; at i=2, [B,D,A,C] with min 2; the loop
        // then ends.
        int max = sortedMonsterData.Count - 1;
        int min = 0;
        for (int i = max; i >= min; i--)
        {
            MonsterData monsterData = sortedMonsterData[i];

            if (currentProfile.IsMonsterInAnyDeck(monsterData.mUID))
            {
                sortedMonsterData.RemoveAt(i);
                sortedMonsterData.Insert(0, monsterData);
                ++i;
                ++min;
            }
        }
    }

    protected virtual void CreateSortedMaterialData(MaterialSortOrder materialSortOrder)
    {
        System.Comparison<MaterialData> comparison = MonsterManager.ComparisonMethodFromMaterialSortOrder(materialSortOrder);

        // Materials are only copied and sorted, with no deck grouping.
        sortedMaterialData = new List<MaterialData>(ProfileManager.GetInstance().currentProfile.materials);
        sortedMaterialData.Sort(comparison);
    }

    /// <summary>
    /// Passed to SetMonsterData as the callback that finishes a monster card: status display, event
    /// handlers, enabled state, favorite and new marks.
    /// </summary>
    protected virtual void DidCreateMonsterCard(MonsterCard card)
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;

        if (card != null)
        {
            card.CreateStatusIndicator();
            card.SetStatus(card.GetMonsterData());
            // Shows only the stat that matches the current sort order.
            card.ShowStatus(GetCurrentStatusIndicatorKeys(), -1);

            card.didSelectDelegate = MonsterCardDidSelect;
            card.didDeselectDelegate = MonsterCardDidDeselect;
            card.SetHighlightable();

            card.didPressDelegate = MonsterCardDidPress;
            card.didPressLongDelegate = MonsterCardDidPressLong;

            if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
            {
                // The cost left for the slot picked in the management screen limits which cards
                // are enabled, and the reason overload of Enable shows why a card is off.
                int cost = ((MonsterManagementUIController)navigationUI).GetAvailableCostForSelectedMonsterSlot();
                card.Enable(CanEnableCard(card, cost), false);
            }

            card.SetIsFavorite(currentProfile.IsFavoriteMonster(card.GetMonsterUID()));
            card.SetIsNew(currentProfile.IsMonsterNew(card.GetMonsterUID()));

            GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector>();
            if (swipeDetector != null)
            {
                // A swipe that starts on a card cancels its press handling first, so it turns the
                // page without also counting as a tap.
                swipeDetector.didDetectDelegate = (delta) =>
                {
                    card.CancelInteractions();
                    DidDetectSwipe(delta);
                };
            }
        }
    }

    /// <summary>
    /// Materials get no status indicator or favorite mark, and CanEnableCard runs without a cost
    /// limit.
    /// </summary>
    protected virtual void DidCreateMaterialCard(MonsterCard card)
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;

        if (card != null)
        {
            card.didSelectDelegate = MonsterCardDidSelect;
            card.didDeselectDelegate = MonsterCardDidDeselect;
            card.SetHighlightable();

            card.didPressDelegate = MonsterCardDidPress;
            card.didPressLongDelegate = MonsterCardDidPressLong;

            card.Enable(CanEnableCard(card), false);

            card.SetIsNew(currentProfile.IsMaterialNew(card.GetMaterialUID()));

            GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector>();
            if (swipeDetector != null)
            {
                swipeDetector.didDetectDelegate = (delta) =>
                {
                    card.CancelInteractions();
                    DidDetectSwipe(delta);
                };
            }
        }
    }

    /// <summary>
    /// Coroutine that refills the current page with indices [page*perPage, (page+1)*perPage), e.g.
    /// page 2 with 12 per page covers 24..35. It yields once per filled card, so cards appear over
    /// several frames, and calls DidShowContents when the loop ends.
    /// </summary>
    public IEnumerator RefreshCells()
    {
        // ページを初期化する
        bookUI.ClearContents();

        Profile currentProfile = ProfileManager.GetInstance().currentProfile;

        if (mbShowingMonsters)
        {
            int currentPageIndex = bookUI.GetCurrentPageIndex();
            int count = 0;

            for (int monsterIndex = currentPageIndex * itemCountPerPage; monsterIndex < (currentPageIndex + 1) * itemCountPerPage; ++monsterIndex)
            {
                // With no sorted list, the loop runs through without making cells, and
                // DidShowContents still runs.
                if (sortedMonsterData == null)
                {
                    continue;
                }

                if (monsterIndex >= sortedMonsterData.Count)
                {
                    // 空セル作成
					if (GetType() != typeof(EncyclopediaViewController))
					{
	                    // Empty monster cells stop at box capacity. Example: 30 monsters, capacity
	                    // 40, 12 per page: page 2 gives cards 24..29 and empty cells 30..35, and
	                    // page 3 gives empty cells 36..39 and nothing after.
	                    if (monsterIndex < currentProfile.monsterBoxCapacity)
	                    {
		                    if (emptyCellPrefab != null)
		                    {
		                        GameObject emptyCellGroup = (GameObject)Instantiate(emptyCellPrefab);
								emptyCellGroup.name = string.Format("{0}_{1}", this.cardPrefix, count + 1);
		                        bookUI.AddContent(emptyCellGroup);
		                        count++;
		                    }
	                    }
					}
                    continue;
                }

                // アイコングループ作成
                GameObject newMonsterIconGroup = (GameObject)Instantiate(mMonsterIconPrefab);
				newMonsterIconGroup.name = string.Format("{0}_{1}", this.cardPrefix, count + 1);
                bookUI.AddContent(newMonsterIconGroup);
                MonsterCard card = newMonsterIconGroup.GetComponent<MonsterCard>();
                if (card != null)
                {
                    // The card calls DidCreateMonsterCard itself once its data is set.
                    card.SetMonsterData(sortedMonsterData[monsterIndex], DidCreateMonsterCard);
                }

                ++count;
                // A yielded int makes Unity resume the coroutine on the next frame; empty cells
                // are added without yielding.
                yield return monsterIndex;
            }
        }
        else
        {
            int currentPageIndex = bookUI.GetCurrentPageIndex();
            int count = 0;

            for (int monsterIndex = currentPageIndex * itemCountPerPage; monsterIndex < (currentPageIndex + 1) * itemCountPerPage; ++monsterIndex)
            {
                // Outside the encyclopedia, material indices at or beyond capacity are skipped
                // even when data exists there, unlike the monster path.
                if (sortedMaterialData == null || 
                    (GetType() != typeof(EncyclopediaViewController) && monsterIndex >= currentProfile.materialBoxCapacity)
                )
                {
                    continue;
                }

                if (monsterIndex >= sortedMaterialData.Count)
                {
                    // 空セル作成
					if (GetType() != typeof(EncyclopediaViewController))
					{
	                    if (emptyCellPrefab != null)
	                    {
	                        GameObject emptyCellGroup = (GameObject)Instantiate(emptyCellPrefab);
							emptyCellGroup.name = string.Format("{0}_{1}", this.cardPrefix, count + 1);
	                        bookUI.AddContent(emptyCellGroup);
	                        count++;
	                    }
					}
                    continue;
                }

                // アイコングループ作成
                GameObject newMonsterIconGroup = (GameObject)Instantiate(mMonsterIconPrefab);
				newMonsterIconGroup.name = string.Format("{0}_{1}", this.cardPrefix, count + 1);
                bookUI.AddContent(newMonsterIconGroup);
                MonsterCard card = newMonsterIconGroup.GetComponent<MonsterCard>();
                if (card != null)
                {
                    card.SetMaterialData(sortedMaterialData[monsterIndex]);
                    // Material setup is called right after the data is set rather than passed as a
                    // callback.
                    DidCreateMaterialCard(card);
                }

                ++count;
                yield return monsterIndex;
            }
        }

        DidShowContents();
    }

    public virtual void DidShowContents()
    {
        // Includes inactive cards, so cards that are still hidden also become selectable and get
        // their status refreshed.
        MonsterCard[] cards = bookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in cards)
        {
            card.SetSelectable();
        }
        ShowCardStatus();
    }

    /// <summary>
    /// For monsters, the passed keys are replaced by the single indicator for the current sort
    /// order, and any other order falls back to Level; for materials, the keys come back as passed,
    /// which defaults to All.
    /// </summary>
    protected virtual int GetCurrentStatusIndicatorKeys(int keys = (int)MonsterCard.StatusIndicatorKeys.All)
    {
        if (mbShowingMonsters)
        {
            MonsterSortOrder order = monsterSortOrders[currentMonsterSortOrderIndex];
            switch (order)
            {
                case MonsterSortOrder.Level:
                    keys = (int)MonsterCard.StatusIndicatorKeys.Level;
                    break;
                case MonsterSortOrder.Health:
                    keys = (int)MonsterCard.StatusIndicatorKeys.Health;
                    break;
                case MonsterSortOrder.Attack:
                    keys = (int)MonsterCard.StatusIndicatorKeys.Attack;
                    break;
                case MonsterSortOrder.Cost:
                    keys = (int)MonsterCard.StatusIndicatorKeys.Cost;
                    break;
                default:
                    keys = (int)MonsterCard.StatusIndicatorKeys.Level;
                    break;
            }
        }
        else
        {
            MaterialSortOrder order = materialSortOrders[currentMaterialSortOrderIndex];
        }

        return keys;
    }

    public virtual void ShowCardStatus(int keys = (int)MonsterCard.StatusIndicatorKeys.All, int startIndex = -1)
    {
        // Applies the same key choice to the box cards and, when present, to the deck's cards.
        keys = GetCurrentStatusIndicatorKeys(keys);

        MonsterCard[] cards = bookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in cards)
        {
            card.ShowStatus(keys, startIndex);
        }

        MonsterDeck monsterDeck = GetCurrentDeck();
        if (monsterDeck != null)
        {
            monsterDeck.ShowCardStatus(keys, startIndex);
        }
    }

    public void HideCardStatus()
    {
        MonsterCard[] cards = bookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in cards)
        {
            card.EnableStatusIndicator(false);
        }

        MonsterDeck monsterDeck = GetCurrentDeck();
        if (monsterDeck != null)
        {
            monsterDeck.EnableCardStatusIndicator(false);
        }
    }

    public void UpdateCurrentStats()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnPress(bool isDown)
    {
    }
    // モンスターアイコンをタップした時の詳細
    private void OpenDetailedView()
    {
        mMonsterDetailedView.SetActive(true);
    }

    /// <summary>
    /// Must run before contents are shown; it sets the page size and the callbacks that every
    /// refill relies on.
    /// </summary>
    public virtual void SetUp(MonsterBoxType type)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        // ソート順番
        for (int i = 0; i < monsterSortOrders.Length; ++i)
        {
            MonsterSortOrder order = monsterSortOrders[i];
            // If the saved order is not in the array, the index keeps its earlier value, which
            // starts at 0.
            if (order == profile.monsterSortOrder)
            {
                currentMonsterSortOrderIndex = i;
                break;
            }
        }
        
        for (int i = 0; i < materialSortOrders.Length; ++i)
        {
            MaterialSortOrder order = materialSortOrders[i];
            if (order == profile.materialSortOrder)
            {
                currentMaterialSortOrderIndex = i;
                break;
            }
        }

        mbShowingMonsters = (type == MonsterBoxType.Monster);

        // ページのコンテンツサイズ設定
        bookUI.SetContentsGridOffset(contentsOffset);
        // Rows that fit the height times columns, e.g. height 340 and itemHeight 106 give
        // Floor(3.2)=3 rows, so 3*4=12 items; a height below itemHeight gives 0.
        itemCountPerPage = itemCountPerLine * (int)Mathf.Floor(bookUI.GetContentsHeight() / itemHeight);
        verticalItemCount = itemCountPerPage / itemCountPerLine;
        bookUI.SetContentsGridGeometry(itemWidth, itemHeight, horizontalItemCount, verticalItemCount, maxHorizontalMargin, maxVerticalMargin, minHorizontalMargin, minVerticalMargin);

        // ページのボタン設定
        bookUI.EnableSortButton(true);
        bookUI.EnablePageLabel(true);
        // A page turn refills cells from the existing sorted lists without re-sorting or
        // recounting pages.
        bookUI.willTurnPageDelegate = () =>
        {
            SetUpContents(false);
        };
        bookUI.didTurnPageDelegate = null;
        bookUI.didFinishTurnPageDelegate = () =>
        {
        };
        bookUI.didPressSortButtonDelegate = () =>
        {
            DidPressSortButton();
        };

        // Swipes on the book background turn pages directly; each card wires its own detector when
        // it is created.
        GameUISwipeDetector swipeDetector = bookUI.GetComponentInChildren<GameUISwipeDetector>();
        if (swipeDetector != null)
        {
            swipeDetector.didDetectDelegate = DidDetectSwipe;
        }

        // データセットアップ
        SetUpContents(true);
    }

    /// <summary>
    /// With initialize, re-sorts, relabels and recounts pages; without it, only refills the current
    /// page. keepPage keeps the page index, clamped to the new count, instead of going back to page
    /// 0.
    /// </summary>
    protected virtual void SetUpContents(bool initialize, bool keepPage = false)
    {
        if (selectedMonsterCard != null)
        {
            DeselectMonsterCard();
        }

        // アイテムリストクリア
        bookUI.ClearContents();

        if (initialize)
        {
            // ラベル設定
            Profile currentProfile = ProfileManager.GetInstance().currentProfile;
            string sortLabel = string.Empty;
            int capacity = 0;

            if (mbShowingMonsters)
            {
                CreateSortedMonsterData(monsterSortOrders[currentMonsterSortOrderIndex]);

                sortLabel = string.Format("{0}順", MonsterManager.StringFromMonsterSortOrder(monsterSortOrders[currentMonsterSortOrderIndex]));
                capacity = currentProfile.monsterBoxCapacity;
            }
            else
            {
                CreateSortedMaterialData(materialSortOrders[currentMaterialSortOrderIndex]);

                sortLabel = string.Format("{0}順", MonsterManager.StringFromMaterialSortOrder(materialSortOrders[currentMaterialSortOrderIndex]));
                capacity = currentProfile.materialBoxCapacity;
            }
            bookUI.SetSortButtonLabel(sortLabel);

            // 選択したカテゴリによってページ数を設定
            int pageCount = 0;
            int itemCount = 0;
            int boxCount = 0;
            if (mbShowingMonsters)
            {
                if (sortedMonsterData != null)
                {
                    itemCount = sortedMonsterData.Count;
                }
				// These two types add pages for empty slots up to capacity, other types only for
				// items. Example: 30 items, capacity 40, 12 per page gives Ceil(40/12)=4 pages
				// here, against Ceil(30/12)=3 otherwise.
				if (this.GetType() == typeof(MonsterBoxUIController) || this.GetType() == typeof(CardListViewController))
				{
					boxCount = Mathf.Max(itemCount, currentProfile.monsterBoxCapacity);
				}
				else
				{
					boxCount = itemCount;
				}
            }
            else
            {
                if (sortedMaterialData != null)
                {
                    itemCount = sortedMaterialData.Count;
                }
				if (this.GetType() == typeof(MonsterBoxUIController) || this.GetType() == typeof(CardListViewController))
				{
					boxCount = Mathf.Max(itemCount, currentProfile.materialBoxCapacity);
				}
				else
				{
					boxCount = itemCount;
				}
            }

            pageCount = Mathf.CeilToInt((float)boxCount / (float)itemCountPerPage);

            string formatPage = "{CurrentPage}/{MaxPage}ページ";
            // Doubled braces come out as a literal placeholder for bookUI to fill, e.g. capacity
            // 40 gives "{TotalCount}/40".
            string formatStatus = string.Format("{{TotalCount}}/{0}", capacity);

            // The count text is wrapped in ** markers only when items exceed capacity.
            if (itemCount > capacity)
            {
                formatStatus = "**" + formatStatus + "**";
            }

            bookUI.SetPageLabelFormat(string.Format("{0} - {1}", formatPage, formatStatus));
            bookUI.SetCountOfPages(pageCount, itemCountPerPage, itemCount);
            if (keepPage)
            {
                // Example: on index 3 when the count drops to 3 pages, Min(3, 2) gives 2; with
                // zero pages, Max keeps the index at 0.
                bookUI.SetCurrentPageIndex(Mathf.Min(bookUI.GetCurrentPageIndex(), Mathf.Max(pageCount - 1, 0)));
            }
            else
            {
                bookUI.SetCurrentPageIndex(0);
            }
        }

        // モンスターアイコン作成
        StopCoroutine("RefreshCells");
        StartCoroutine("RefreshCells");
    }


    /// <summary>
    /// Hides the page, rebuilds it, then optionally animates a turn before showing it again. An
    /// unanimated update shows it at once.
    /// </summary>
    public void UpdateContents(bool initialize, bool keepPage = false, bool animated = true)
    {
        bookUI.HideContents(animated, () =>
        {
            SetUpContents(initialize, keepPage);

            System.Action showAction = () =>
            {
                bookUI.ShowContents(animated, DidShowContents);
            };

            if (animated)
            {
                // A refill of monsters without initialize turns backward; every other case turns
                // forward.
                if (mbShowingMonsters && !initialize)
                {
                    bookUI.TurnToPrevPage(2, 0.1f, showAction);
                }
                else
                {
                    bookUI.TurnToNextPage(2, 0.1f, showAction);
                }
            }
            else
            {
                showAction();
            }
        });
    }

    protected virtual MonsterDeck GetCurrentDeck()
    {
        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
        {
            return ((MonsterManagementUIController)navigationUI).GetMonsterDeck();
        }
        return null;
    }

    /// <summary>
    /// Checks deck membership first, then cost; a negative cost skips the cost check, e.g. cost 5
    /// with a card costing 7 gives CostExceeds.
    /// </summary>
    protected virtual CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
    {
        // 編成済みには変更できない
        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
        {
            MonsterDeck monsterDeck = GetCurrentDeck();
            if (monsterDeck.IsMonsterCardSet(card.GetMonsterUID()))
            {
                return CanEnableCardReason.AlreadySetInMonsterDeck;
            }
        }

        if (cost >= 0 && card.GetCost() > cost)
        {
            return CanEnableCardReason.CostExceeds;
        }
        return CanEnableCardReason.AvailableToSet;
    }

    /// <summary>
    /// Acts only on the first card with a matching UID on the current page, and evaluates each card
    /// without a cost limit.
    /// </summary>
    public void EnableCard(string uid, bool isEnabled)
    {
        MonsterCard[] cards = bookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in cards)
        {
            CanEnableCardReason reason = CanEnableCard(card);
            if (card.GetUID() == uid)
            {
                if (reason == CanEnableCardReason.AvailableToSet)
                {
                    card.Enable(isEnabled, true);
                }
                else
                {
                    // A card with a blocking reason is set by that reason, whatever isEnabled
                    // says.
                    card.Enable(reason, true);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Applies enabling to every card on the page, and highlightability follows isEnabled.
    /// </summary>
    public void EnableCards(bool isEnabled, int cost = -1)
    {
        MonsterCard[] cards = bookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in cards)
        {
            CanEnableCardReason reason = CanEnableCard(card, cost);
            if (reason == CanEnableCardReason.AvailableToSet)
            {
                card.Enable(isEnabled, true);
            }
            else
            {
                card.Enable(reason, true);
                // When disabling, a card that its reason alone left enabled is forced off.
                if (!isEnabled && card.IsEnabled())
                {
                    card.Enable(isEnabled, true);
                }
            }
            if (isEnabled)
            {
                card.SetHighlightable();
            }
            else
            {
                card.SetUnhighlightable();
            }
        }
    }

    /// <summary>
    /// Only cards of the current page exist, so a UID on another page returns null.
    /// </summary>
    public MonsterCard GetCard(string uid)
    {
        MonsterCard[] cards = bookUI.GetComponentsInChildren<MonsterCard>(true);
        foreach (MonsterCard card in cards)
        {
            if (card.GetUID() == uid)
            {
                return card;
            }
        }
        return null;
    }

    public MonsterCard GetSelectedMonsterCard()
    {
        return selectedMonsterCard;
    }

    public void DeselectMonsterCard()
    {
        if (selectedMonsterCard != null)
        {
            selectedMonsterCard.Deselect(false);
            selectedMonsterCard = null;
        }
    }

    // MonsterCardイベント

    protected virtual void MonsterCardDidSelect(MonsterCard sender)
    {
        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
        {
            MonsterDeck monsterDeck = GetCurrentDeck();
            MonsterCard card = sender;
            MonsterCard slot = ((MonsterManagementUIController)navigationUI).GetSelectedMonsterCard();


            if (slot != null && !slot.IsBot())
            {
                ((MonsterManagementUIController)navigationUI).DeselectMonsterCard();
                // Both selections are cleared before the placement check, so they are gone even
                // when the card cannot be set.
                card.Deselect(false);

                if (monsterDeck.CanSetCardToSlot(card, slot.GetSlot()))
                {
                    ((MonsterManagementUIController)navigationUI).SetCardForMonsterDeck(card, slot.GetSlot());

                    AudioManager audioManager = AudioManager.GetInstance();
                    if (audioManager != null)
                    {
                        audioManager.PlaySE("CardDragEnd");
                    }
                }
            }
            else
            {
                ((MonsterManagementUIController)navigationUI).DeselectMonsterCard();
                DeselectMonsterCard();

                selectedMonsterCard = card;

                // ハイライト設定
                ((MonsterManagementUIController)navigationUI).GetInventoryHighlightUI().ShowOnObject(card.gameObject, false, false);

                // セットできるスロットをハイライト
                monsterDeck.EnableSlotsAvailableToSetCard(card);

                AudioManager audioManager = AudioManager.GetInstance();
                if (audioManager != null)
                {
                    audioManager.PlaySE("MenuConfirm");
                }
            }
        }
    }

    protected virtual void MonsterCardDidDeselect(MonsterCard sender)
    {
        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
        {
            selectedMonsterCard = null;

            // ハイライト解除
            ((MonsterManagementUIController)navigationUI).GetInventoryHighlightUI().Hide();

            MonsterDeck monsterDeck = GetCurrentDeck();
            // Passing null clears the slot highlighting set up on selection.
            monsterDeck.EnableSlotsAvailableToSetCard(null);
        }
    }

    /// <summary>
    /// Clears the new mark both in the profile and on the card itself.
    /// </summary>
    protected virtual void MonsterCardDidPress(MonsterCard sender)
    {
        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        if (sender.IsMonster())
        {
            currentProfile.RemoveNewReceivedMonster(sender.GetMonsterUID());
        }
        else if (sender.IsMaterial())
        {
            currentProfile.RemoveNewReceivedMaterial(sender.GetMaterialUID());
        }
        sender.SetIsNew(false);
    }

    protected virtual void MonsterCardDidPressLong(MonsterCard sender)
    {
        AudioManager audioManager = AudioManager.GetInstance();
        if (audioManager != null)
        {
            audioManager.PlaySE("MenuConfirm");
        }

        // The favorite callback is forwarded to the management screen so it can update the deck
        // for the changed monster.
        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, true, true, () =>
        {
        }, (isFavorite) =>
        {
            if (navigationUI != null && navigationUI.GetType() == typeof(MonsterManagementUIController))
            {
                ((MonsterManagementUIController)navigationUI).UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
            }
        });
    }

    private void DidPressSortButton()
    {
        AudioManager audioManager = AudioManager.GetInstance();
        if (audioManager != null)
        {
            audioManager.PlaySE("MenuConfirm");
        }

        Profile currentProfile = ProfileManager.GetInstance().currentProfile;
        if (mbShowingMonsters)
        {
            // Wraps around, e.g. with 3 orders, index 2 goes to 0; saving it in the profile lets
            // SetUp restore it next time.
            currentMonsterSortOrderIndex = (currentMonsterSortOrderIndex + 1) % monsterSortOrders.Length;
            currentProfile.monsterSortOrder = monsterSortOrders[currentMonsterSortOrderIndex];
        }
        else
        {
            currentMaterialSortOrderIndex = (currentMaterialSortOrderIndex + 1) % materialSortOrders.Length;
            currentProfile.materialSortOrder = materialSortOrders[currentMaterialSortOrderIndex];
        }

        bookUI.HideContents(true, () =>
            {
                // Full reinitialize, so the list is re-sorted and the view returns to the first
                // page.
                SetUpContents(true);
                bookUI.ShowContents(true, DidShowContents);
            }
        );
    }

    private void DidDetectSwipe(Vector2 delta)
    {
        // Only a mainly horizontal swipe turns the page; a leftward one (negative x) goes to the
        // next page. Example: (-40,10) goes next, and (5,30) is ignored.
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
        {
            if (delta.x < 0f)
            {
                bookUI.gameObject.SendMessage("DidPressNextPageButton");
            }
            else
            {
                bookUI.gameObject.SendMessage("DidPressPrevPageButton");
            }
        }
    }
}
