/*
 * Shows the player's monsters or evolution materials as cards in a scrolling viewer, and links
 * card taps to a deck when the navigation controller is a MonsterNewTabUIController. SetUp reads
 * the saved sort orders, resets the filters, wires the viewer buttons and calls SetUpContents.
 * SetUpContents builds a sorted and filtered copy of the profile data, updates the labels and the
 * count, and restarts the RefreshCells coroutine. That coroutine creates the cards a few per
 * frame, pads them with empty cells up to the box capacity, and finishes with DidShowContents. The
 * sort, filter and type buttons change state, save the profile where needed, and rebuild the
 * contents inside a viewer hide/show transition.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MonsterNewBoxUIController : GameUIController
{
	private const float kMonsterIconDimensions = 97f;

    [SerializeField]
    protected GameUINavigationController navigationUI;

    [SerializeField]
    protected MonsterViewerUIController viewerUI;

    /// <summary>
    /// Base name for each created cell; cells are named "Card_1", "Card_2" and so on, counted from
    /// one in creation order, with empty cells included in the count.
    /// </summary>
    [SerializeField]
    protected string cardPrefix="Card";
    
    public GameObject mMonsterIconPrefab;

    [SerializeField]
    protected GameObject emptyCellPrefab;

    /// <summary>
    /// The box card picked while the player chooses a deck slot for it. DeselectMonsterCard and
    /// MonsterCardDidDeselect set it back to null.
    /// </summary>
    protected MonsterCard selectedMonsterCard;

    public GameObject mMonsterDetailedView;

    protected MonsterSlot prevFocusedSlot;
    public MonsterBoxType mbShowingMonsters;

    [SerializeField]
    protected MonsterSortOrder[] monsterSortOrders;

    [SerializeField]
    protected MaterialSortOrder[] materialSortOrders;
    
    /// <summary>
    /// These are positions in monsterSortOrders and materialSortOrders, not enum values. SetUp sets
    /// them from the profile and DidSelectSortButton sets them from the dialog.
    /// </summary>
    protected int currentMonsterSortOrderIndex;
    protected int currentMaterialSortOrderIndex;
    
    /// <summary>
    /// Rebuilt from the profile only when SetUpContents runs with initialize set; RefreshCells
    /// reads whichever list matches mbShowingMonsters.
    /// </summary>
    protected List<MonsterData> sortedMonsterData;
    protected List<MaterialData> sortedMaterialData;
    
    [SerializeField]
    private FilterDialogUIContoller filterDialog;

    [SerializeField]
    private SortDialogUIContoller sortDialog;

    [SerializeField]
    private GameObject sortMenuUIPrefab;

    /// <summary>
    /// Each box type keeps its own mask, so switching between monsters and materials keeps the
    /// other type's filter; SetUp resets both to the default.
    /// </summary>
    public uint monsterFilterBitMask = FilterDialogUIContoller.GetDefaultBit();
    public uint materialFilterBitMask = FilterDialogUIContoller.GetDefaultBit();


    /// <summary>
    /// Box capacity stored by the last initializing SetUpContents. RefreshCells fills the viewer
    /// with empty cells up to this size; for example, a capacity of 100 with 37 monsters gives 63
    /// empty cells.
    /// </summary>
    private int dataCapacity;

    void Start()
    {
    }

    void OnEnable()
    {
    }

    void OnDestroy()
    {
    }
        
    /// <summary>
    /// Always switches to the monster box and rebuilds the sort menu to match it, but builds no
    /// cards; SetUp does that. The animated flag is not used, and the callback runs before this
    /// method returns.
    /// </summary>
    public override void Show(bool animated, Action didFinishDelegate = null)
    {
	    mbShowingMonsters = MonsterBoxType.Monster;
        CreateSortMenu();
	    filterDialog.Hide(false);

	    gameObject.SetActive(true);

        if (didFinishDelegate != null)
        {
            didFinishDelegate();
        }
    }

    /// <summary>
    /// The object is turned off at once and the dialogs and highlight are closed. The viewer
    /// contents are cleared, and the caller's callback runs, only once the viewer's hide completes.
    /// </summary>
    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
	    gameObject.SetActive(false);
        
	    filterDialog.Hide(false);
	    sortDialog.Hide(false);
	    // GetType() == typeof(...) is an exact type match, so a subclass of
	    // MonsterNewTabUIController does not pass this check here or anywhere else in this class.
	    if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
	    {
		    ((MonsterNewTabUIController) navigationUI).GetInventoryHighlightUI().Hide();
	    }

	    viewerUI.HideContents(animated, () =>
	    {
            viewerUI.ClearContents();

            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }
    
    

    public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
    {
        Hide(animated, didFinishDelegate);
    }

    public override bool IsHidden()
    {
        return !gameObject.activeSelf;
    }
    
    /// <summary>
    /// Copies the profile's monster box, sorts the copy, moves every monster used in any deck to
    /// the front, then filters. Deck members keep their sorted order relative to each other.
    /// </summary>
    protected virtual void CreateSortedMonsterData(MonsterSortOrder monsterSortOrder)
    {
        Comparison<MonsterData> comparisonMethod =
            MonsterManager.ComparisonMethodFromMonsterSortOrder(monsterSortOrder);

        sortedMonsterData = new List<MonsterData>(ProfileManager.GetInstance().currentProfile.monsterBox);
        sortedMonsterData.Sort(comparisonMethod);

	    Profile profile = ProfileManager.GetInstance().currentProfile;

	    // j walks from the end and i counts the deck members already moved to the front. Moving a
	    // member to index 0 shifts the earlier items up by one, so j++ makes the next pass read
	    // the same index again, and i++ stops the scan before the moved block. For example,
	    // [A,B,C] with B and C in decks becomes [C,A,B], then [B,C,A], and stops at A.
	    for (int i = 0, j = sortedMonsterData.Count - 1; j >= i; j--)
	    {
		    MonsterData md = sortedMonsterData[j];

		    if (profile.IsMonsterInAnyDeck(md.mUID)==true)
		    {
			    sortedMonsterData.RemoveAt(j);
			    sortedMonsterData.Insert(0, md);
			    j++;
			    i++;
		    }
		    
	    }
	    
	    // The filter receives the list after the deck members have been moved to the front, and
	    // nothing it returns is used.
	    FilterDialogUIContoller.MonsterFiltering(sortedMonsterData, monsterFilterBitMask);

	    // The filter button shows the mask of the box type currently on screen, not always the
	    // monster mask.
	    uint currentFilter = mbShowingMonsters == MonsterBoxType.Monster ? monsterFilterBitMask : materialFilterBitMask;
	    viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(mbShowingMonsters, currentFilter));
    }
    
    
    /// <summary>
    /// Same as the monster version, but materials get no deck reordering.
    /// </summary>
    protected virtual void CreateSortedMaterialData(MaterialSortOrder materialSortOrder)
    {
        Comparison<MaterialData> comparisonMethod =
            MonsterManager.ComparisonMethodFromMaterialSortOrder(materialSortOrder);

        sortedMaterialData = new List<MaterialData>(ProfileManager.GetInstance().currentProfile.materials);
        sortedMaterialData.Sort(comparisonMethod);
	    
	    FilterDialogUIContoller.MaterialFiltering(sortedMaterialData, materialFilterBitMask);

	    uint currentFilter = mbShowingMonsters == MonsterBoxType.Monster ? monsterFilterBitMask : materialFilterBitMask;
	    viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(mbShowingMonsters, currentFilter));
    }
    
    
    /// <summary>
    /// Passed as the callback to SetMonsterData, so the card's status, delegates, enabled state and
    /// flags are set here and not at creation time.
    /// </summary>
    protected virtual void DidCreateMonsterCard(MonsterCard card)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

            if (card != null)
            {
                card.CreateStatusIndicator();
                
                    card.SetStatus(card.GetMonsterData());
                
                
                card.ShowStatus(GetCurrentStatusIndicatorKeys());

                card.didSelectDelegate = MonsterCardDidSelect;
                card.didDeselectDelegate = MonsterCardDidDeselect;
                card.SetHighlightable();
                card.didPressDelegate = MonsterCardDidPress;
                card.didPressLongDelegate = MonsterCardDidPressLong;
                
			    if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
			    {
				    // Passes the cost left for the deck slot selected in the tab, so a card whose
				    // cost is above it gets CostExceeds, and a card already in the deck gets
				    // AlreadySetInMonsterDeck.
				    card.Enable(CanEnableCard(card, ((MonsterNewTabUIController) navigationUI).GetAvailableCostForSelectedMonsterSlot()));
			    }
                
			    card.SetIsFavorite(profile.IsFavoriteMonster(card.GetMonsterUID()));
			    card.SetIsNew(profile.IsMonsterNew(card.GetMonsterUID()));
                //スワイプの際にタッチを感知しないように
                GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector>();

                // The card's swipes go to the same DidDetectSwipe the viewer uses, so a mostly
                // vertical swipe that starts on a card still scrolls the list.
                if(swipeDetector != null)
                swipeDetector.didDetectDelegate = delegate(UnityEngine.Vector2 delta)
                {
                    card.CancelInteractions();
                    DidDetectSwipe(delta);
                    
                };
            }
    }
    
    /// <summary>
    /// Called directly after SetMaterialData. Material cards get no status indicator and no
    /// favorite flag. CanEnableCard runs with its default cost of -1, so only the deck check can
    /// disable one.
    /// </summary>
    protected virtual void DidCreateMaterialCard(MonsterCard card)
    {
	    Profile profile = ProfileManager.GetInstance().currentProfile;

	    if (card != null)
	    {
		    card.didSelectDelegate = MonsterCardDidSelect;
		    card.didDeselectDelegate = MonsterCardDidDeselect;
		    card.SetHighlightable();
		    card.didPressDelegate = MonsterCardDidPress;
		    card.didPressLongDelegate = MonsterCardDidPressLong;
		    card.Enable(CanEnableCard(card));
		    card.SetIsNew(profile.IsMaterialNew(card.GetMaterialUID()));
		    GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector>();

		    //スワイプの際にタッチを感知しないように
		    if(swipeDetector != null)
			    swipeDetector.didDetectDelegate = delegate(UnityEngine.Vector2 delta)
			    {
				    card.CancelInteractions();
				    DidDetectSwipe(delta);
			    };
	    }
    }
    
    
    
    /// <summary>
    /// Coroutine that fills the viewer with max(capacity, data count) cells: real cards first, then
    /// empty cells. It ends with DidShowContents. SetUpContents stops and restarts it, so a stopped
    /// run never reaches that call.
    /// </summary>
    public IEnumerator RefreshCells()
    {
	    if (sortedMonsterData == null)
	    {
		    Debug.Log("sortedMonsterData==null !");
	    }
        viewerUI.ClearContents();

	    if (mbShowingMonsters == MonsterBoxType.Monster)
	    {
		    // Example: capacity 60 with 50 monsters gives 60 cells, 50 cards and 10 empty cells.
		    int maxCount = dataCapacity>sortedMonsterData.Count ? dataCapacity : sortedMonsterData.Count;
		    viewerUI.SetNumContents(maxCount);
		    viewerUI.RedrawContents();


		    int count = 0;
		    int monsterIndex = 0;
		    int createMax = 40;
		    while (monsterIndex < maxCount)
		    {
			    for (int j = 0; j < createMax; j++)
			    {
				    if (monsterIndex >= maxCount)
				    {
					    break;
				    }

				    if (monsterIndex < sortedMonsterData.Count)
				    {
					    GameObject newMonsterIconGroup = (GameObject) Instantiate(mMonsterIconPrefab);
					    newMonsterIconGroup.name = string.Format("{0}_{1}", cardPrefix, count + 1);

					    viewerUI.AddContent(newMonsterIconGroup);

					    UIPanel panel = newMonsterIconGroup.GetComponent<UIPanel>();
					    // Removes only the prefab's own UIPanel component, after 0.01 seconds; the
					    // cell stays in the viewer.
					    if (panel != null) Destroy(panel, 0.01f);

					    MonsterCard card = newMonsterIconGroup.GetComponent<MonsterCard>();
					    if (card != null)
					    {
						    card.SetMonsterData(sortedMonsterData[monsterIndex], DidCreateMonsterCard);
					    }
				    }
				    else
				    {
					    GameObject obj = (GameObject) Instantiate(emptyCellPrefab);
					    obj.name = string.Format("{0}_{1}", cardPrefix, count + 1);

					    viewerUI.AddContent(obj);

					    UIPanel panel = obj.GetComponent<UIPanel>();
					    if (panel != null) Destroy(panel, 0.01f);
				    }

				    monsterIndex++;
				    count++;
			    }

			    // The first batch makes up to 40 cells and later batches make 5 each, one batch
			    // per frame. For 60 cells that is 40, then 5, 5, 5, 5. Unity waits one frame for a
			    // yielded int.
			    createMax = 5;
			    yield return monsterIndex;
		    }
	    }
	    else
	    {
		    int maxCount =dataCapacity> sortedMaterialData.Count ? dataCapacity : sortedMaterialData.Count;

		    viewerUI.SetNumContents(maxCount);
		    viewerUI.RedrawContents();

		    int count = 0;
		    int monsterIndex = 0;
		    int createMax = 40;
		    while (monsterIndex < maxCount)
		    {
			    for (int j = 0; j < createMax; j++)
			    {
				    if (monsterIndex >= maxCount)
				    {
					    break;
				    }

				    if (monsterIndex < sortedMaterialData.Count)
				    {
					    GameObject newMonsterIconGroup = (GameObject) Instantiate(mMonsterIconPrefab);
					    newMonsterIconGroup.name = string.Format("{0}_{1}", cardPrefix, count + 1);

					    viewerUI.AddContent(newMonsterIconGroup);

					    UIPanel panel = newMonsterIconGroup.GetComponent<UIPanel>();
					    // Here the panel is removed without a delay, which differs from the
					    // monster branch.
					    if (panel != null) Destroy(panel);

					    MonsterCard card = newMonsterIconGroup.GetComponent<MonsterCard>();
					    if (card != null)
					    {
						    card.SetMaterialData(sortedMaterialData[monsterIndex]);
						    DidCreateMaterialCard(card);
					    }
				    }
				    else
				    {
					    GameObject obj = (GameObject) Instantiate(emptyCellPrefab);
					    obj.name = string.Format("{0}_{1}", cardPrefix, count + 1);

					    viewerUI.AddContent(obj);

					    UIPanel panel = obj.GetComponent<UIPanel>();
					    if (panel != null) Destroy(panel);
				    }

				    monsterIndex++;
				    count++;
				    // The material branch yields inside the inner loop, so it makes one cell per
				    // frame; createMax only limits the inner loop.
				    yield return monsterIndex;
			    }
		    }

	    }
	    DidShowContents();
	    
    }
    
    
    /// <summary>
    /// Runs at the end of RefreshCells and is also passed to viewerUI.ShowContents by the rebuild
    /// paths, so it can run twice for one rebuild. The true argument includes inactive cards.
    /// </summary>
    public virtual void DidShowContents()
    {
        MonsterCard[] monsterCards = viewerUI.GetComponentsInChildren<MonsterCard>(true);

        foreach (MonsterCard monsterCard in monsterCards)
        {
            monsterCard.SetSelectable();
        }

        ShowCardStatus();

        uint currentFilter = mbShowingMonsters == MonsterBoxType.Monster ? monsterFilterBitMask : materialFilterBitMask;
        viewerUI.SetOnFilterButton(FilterDialogUIContoller.IsFiltering(mbShowingMonsters, currentFilter));
    }
    
    /// <summary>
    /// In the monster box, the passed keys are replaced by the single key that matches the current
    /// sort order. For example, sorting by Attack shows only Attack, and sort orders not listed
    /// fall back to Level. In the material box, the keys are returned unchanged.
    /// </summary>
    protected virtual int GetCurrentStatusIndicatorKeys(int keys = MonsterCard.StatusValueKey.Level | MonsterCard.StatusValueKey.Attack | MonsterCard.StatusValueKey.Health| MonsterCard.StatusValueKey.Cost)
    {
	    if (mbShowingMonsters == MonsterBoxType.Monster)
	    {
		    switch (monsterSortOrders[currentMonsterSortOrderIndex])
		    {
			    case MonsterSortOrder.Level:
				    keys = MonsterCard.StatusValueKey.Level;
				    break;
			    case MonsterSortOrder.Health:
				    keys = MonsterCard.StatusValueKey.Health;
				    break;
			    case MonsterSortOrder.Attack:
				    keys = MonsterCard.StatusValueKey.Attack;
				    break;
			    case MonsterSortOrder.Cost:
				    keys = MonsterCard.StatusValueKey.Cost;
				    break;
			    default:
				    keys = MonsterCard.StatusValueKey.Level;
				    break;
		    }   
	    }
	    else
	    {
		    MaterialSortOrder materialSortOrder = materialSortOrders[currentMaterialSortOrderIndex];
	    }

	    return keys;
    }

    /// <summary>
    /// Applies the sort-dependent keys to every box card and, in the tab, to the deck cards too;
    /// startIndex is passed through unchanged.
    /// </summary>
    public virtual void ShowCardStatus(int keys=(MonsterCard.StatusValueKey.Level | MonsterCard.StatusValueKey.Attack | MonsterCard.StatusValueKey.Health| MonsterCard.StatusValueKey.Cost), int startIndex=-1)
    {
	    keys = GetCurrentStatusIndicatorKeys(keys);

	    MonsterCard[] cards = viewerUI.GetComponentsInChildren<MonsterCard>(true);
	    
	    foreach (MonsterCard card in cards)
	    {
			    card.ShowStatus(keys, startIndex);
	    }

	    MonsterDeck deck = GetCurrentDeck();
	    if (deck != null)
	    {
		    deck.ShowCardStatus(keys, startIndex);
	    }
    }
    
    /// <summary>
    /// Turns off the status indicators on both the box cards and the current deck, the same set
    /// that ShowCardStatus updates.
    /// </summary>
    public void HideCardStatus()
    {
	    MonsterCard[] cards = viewerUI.GetComponentsInChildren<MonsterCard>(true);

	    foreach (MonsterCard card in cards)
	    {
		    card.EnableStatusIndicator(false);
	    }

	    MonsterDeck deck = GetCurrentDeck();
	    if (deck != null)
	    {
		    deck.EnableCardStatusIndicator(false);
	    }
    }

    public void UpdateCurrentStats()
    {
    }

    void Update()
    {
    }


    private void OnPress(bool isDown)
    {

    }

    private void OpenDetailedView()
    {
        mMonsterDetailedView.SetActive(true);
    }
    
    /// <summary>
    /// Entry point that builds the screen for the given box type. If the profile's sort order is
    /// not in the array, the index keeps its previous value, which is 0 at first.
    /// </summary>
    public virtual void SetUp(MonsterBoxType boxType)
    {

        mbShowingMonsters = boxType;
        
        Profile profile = ProfileManager.GetInstance().currentProfile;

        for (int i = 0; i < monsterSortOrders.Length; i++)
        {
            if (monsterSortOrders[i] == profile.monsterSortOrder)
            {
                currentMonsterSortOrderIndex = i;
                break;
            }
        }

        for (int i = 0; i < materialSortOrders.Length; i++)
        {
            if (materialSortOrders[i] == profile.materialSortOrder)
            {
                currentMaterialSortOrderIndex = i;
                break;
            }
        }

        // Filters start from the default on every SetUp, for both box types.
        monsterFilterBitMask = FilterDialogUIContoller.GetDefaultBit();
        materialFilterBitMask = FilterDialogUIContoller.GetDefaultBit();

        viewerUI.EnableSortButton(true);

        viewerUI.didPressTypeButtonDelegate = delegate()
        {
            DidPressTypeButton();
        };

        viewerUI.didPressSortButtonDelegate = delegate()
        {
            DidPressSortButton();
        };

        viewerUI.didPressFilterButtonDelegate = delegate()
        {
            DidPressFilterButton();
        };
        
        // The viewer's own swipe detector, separate from the per-card detectors wired in the card
        // callbacks.
        GameUISwipeDetector swipeDetector = viewerUI.GetComponentInChildren<GameUISwipeDetector>();
         if(swipeDetector!=null) swipeDetector.didDetectDelegate=DidDetectSwipe;
        
        SetUpContents(true, false);
        
    }

    /// <summary>
    /// Deselects, clears the viewer, and with initialize set rebuilds the data, labels, count text
    /// and dataCapacity. Without initialize it reuses the previous lists and capacity. Either way
    /// it restarts RefreshCells. keepPage is not read.
    /// </summary>
    protected virtual void SetUpContents(bool initialize, bool keepPage = false)
    {
	    if (selectedMonsterCard != null)
		{
		    DeselectMonsterCard();
	    }
	    viewerUI.ClearContents();

	    if (initialize)
	    {
		    Profile profile = ProfileManager.GetInstance().currentProfile;

		    string sortOrderString = string.Empty;

		    int boxCapacity = 0;
		    
		    if (mbShowingMonsters == MonsterBoxType.Monster)
		    {
			    CreateSortedMonsterData(monsterSortOrders[currentMonsterSortOrderIndex]);
			    // The sort label is the manager's name for the order plus a suffix; CreateSortMenu
			    // builds the dialog's item labels the same way.
			    sortOrderString = string.Format("{0}順", MonsterManager.StringFromMonsterSortOrder(monsterSortOrders[currentMonsterSortOrderIndex]));
			    boxCapacity = profile.monsterBoxCapacity;
		    }
		    else
		    {
			    CreateSortedMaterialData(materialSortOrders[currentMaterialSortOrderIndex]);
			    sortOrderString = string.Format("{0}順", MonsterManager.StringFromMaterialSortOrder(materialSortOrders[currentMaterialSortOrderIndex]));
			    boxCapacity = profile.materialBoxCapacity;
		    }

		    viewerUI.SetSortButtonLabel(sortOrderString);
		    
		    string boxTypeLabel = mbShowingMonsters == MonsterBoxType.Monster ? "モンスター" : "進化素材";
		    viewerUI.SetTypeButtonLabel(boxTypeLabel);
		    
		    int cntContents = 0;
		    
		    if (mbShowingMonsters == MonsterBoxType.Monster)
		    {
			    if (sortedMonsterData != null) cntContents = sortedMonsterData.Count;

			    // Exact type match: for MonsterEncyclopediaUIController, capacity equals the
			    // count, so the label reads n/n and no empty cells are added.
			    if (this.GetType() == typeof( MonsterEncyclopediaUIController))
				    boxCapacity = cntContents;
		    }
		    else 
		    {
			    if (sortedMaterialData != null) cntContents = sortedMaterialData.Count;
		    }

		    // For example, 37 monsters in a box of 100 gives "37/100".
		    string boxCount = String.Format("{0}/{1}", cntContents, boxCapacity);

		    viewerUI.SetContentsCount(boxCount);
		    dataCapacity = boxCapacity;
	    }
	    
	    // The string form of StopCoroutine stops runs started by the string form of
	    // StartCoroutine, so only one build fills the viewer at a time.
	    StopCoroutine("RefreshCells");
	    StartCoroutine("RefreshCells");
    }

    /// <summary>
    /// Hides the viewer, rebuilds inside the hide callback, then shows the viewer with
    /// DidShowContents as its completion. Both branches below do the same thing.
    /// </summary>
    public void UpdateContents(bool initialize, bool keepPage = false, bool animated = true)
    {
	    viewerUI.HideContents(animated, () => {
		    SetUpContents(initialize, keepPage);
		    Action didFinishDelegate = () =>
		    {
			    viewerUI.ShowContents(animated, DidShowContents);		    
		    };

		    if (animated)
		    {
			    didFinishDelegate();
		    }
		    else
		    {
			    didFinishDelegate();
		    }
		    
	    });
    }

    /// <summary>
    /// Returns null outside the tab controller; callers that use a deck reach it only after the
    /// same type check.
    /// </summary>
    protected virtual MonsterDeck GetCurrentDeck()
    {
	    if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
	    {
		    return ((MonsterNewTabUIController)navigationUI).GetMonsterDeck();
	    }

	    return null;
    }

    /// <summary>
    /// Deck membership is checked before cost. A cost of -1 or less skips the cost check, so a card
    /// not in the deck returns AvailableToSet. For example, a cost-5 card with 3 available returns
    /// CostExceeds.
    /// </summary>
    protected virtual CanEnableCardReason CanEnableCard(MonsterCard card, int cost=-1)
    {
	    
	    if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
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
    /// Linear search over all cards, including inactive ones; returns the first UID match, or null.
    /// </summary>
    public MonsterCard GetCard(string uid)
    {
        MonsterCard[] cards = viewerUI.GetComponentsInChildren<MonsterCard>(true);

        foreach (MonsterCard card in cards)
        {
            if (card.GetUID() == uid)
            {
                return card;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Acts only on the first card whose UID matches. Highlighting follows isEnabled, not the
    /// reason from CanEnableCard.
    /// </summary>
    public void EnableCard(string uid, bool isEnabled,int cost=-1)
    {
        MonsterCard[] cards = viewerUI.GetComponentsInChildren<MonsterCard>(true);

        foreach (MonsterCard card in cards)
        {
            if (card.GetUID() != uid)
            {
                continue;
            }

            CanEnableCardReason reason = CanEnableCard(card, cost);
            
            if (reason == CanEnableCardReason.AvailableToSet)
            {
            	card.Enable(isEnabled, true);
            }
            else
            {
	            // When the card cannot be set, the reason is passed on. If that call left the card
	            // enabled while the caller asked to disable it, the card is then disabled
	            // explicitly.
	            card.Enable(reason, true);
	            
	            if (isEnabled == false && card.IsEnabled())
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
            break;
        }
    }

    /// <summary>
    /// Same rules as EnableCard, applied to every card in the viewer.
    /// </summary>
    public void EnableCards(bool isEnabled,int cost=-1)
    {
        MonsterCard[] cards = viewerUI.GetComponentsInChildren<MonsterCard>(true);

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
	            
	            if (isEnabled == false && card.IsEnabled())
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

    public MonsterCard GetSelectedMonsterCard()
    {
        return selectedMonsterCard;
    }

    public void DeselectMonsterCard()
    {
        if (selectedMonsterCard != null)
        {
            selectedMonsterCard.Deselect();
            selectedMonsterCard = null;
        }
    }

    /// <summary>
    /// Works only in the tab. If a deck-side card that is not a bot is selected, this card goes
    /// into that card's slot when the deck allows it, and both selections are cleared. Otherwise
    /// this card becomes the box selection, and the deck enables the slots that can take it.
    /// </summary>
    protected virtual void MonsterCardDidSelect(MonsterCard sender)
    {
        
        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
        {
            
            MonsterDeck monsterDeck = GetCurrentDeck();
            
            MonsterCard card = sender;

            MonsterCard cardForSetting = ((MonsterNewTabUIController)navigationUI).GetSelectedMonsterCard();
            
            if(cardForSetting!=null && cardForSetting.IsBot()==false)
            {
                ((MonsterNewTabUIController)navigationUI).DeselectMonsterCard();
                card.Deselect();

                if (monsterDeck.CanSetCardToSlot(card, cardForSetting.GetSlot()))
				{
					((MonsterNewTabUIController)navigationUI).SetCardForMonsterDeck(card, cardForSetting.GetSlot());

					if (AudioManager.GetInstance() != null)
					{
						AudioManager.GetInstance().PlaySE("CardDragEnd");
					}
				}
            }
            else
            {
                ((MonsterNewTabUIController)navigationUI).DeselectMonsterCard();
                DeselectMonsterCard();
                selectedMonsterCard = card;

                ((MonsterNewTabUIController)navigationUI).GetInventoryHighlightUI().transform.parent = card.gameObject.transform;
                
			    ((MonsterNewTabUIController)navigationUI).GetInventoryHighlightUI().ShowOnObject(card.gameObject);
                
                
                monsterDeck.EnableSlotsAvailableToSetCard(card);
				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
            }
        }
        
    }
    
    
    
    protected virtual void MonsterCardDidDeselect(MonsterCard sender)
    {
        if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
        {
            selectedMonsterCard = null;

            ((MonsterNewTabUIController)navigationUI).GetInventoryHighlightUI().Hide();

            // Passing null clears the slot marking done by EnableSlotsAvailableToSetCard.
            GetCurrentDeck().EnableSlotsAvailableToSetCard(null);
        }
        
    }
    
    /// <summary>
    /// Clears the new flag both in the profile and on the card. The profile is not saved here.
    /// </summary>
    protected virtual void MonsterCardDidPress(MonsterCard sender)
    {
	    Profile profile = ProfileManager.GetInstance().currentProfile;

	    if (sender.IsMonster())
	    {
		    profile.RemoveNewReceivedMonster(sender.GetMonsterUID());
	    }
	    else if (sender.IsMaterial())
	    {
		    profile.RemoveNewReceivedMaterial(sender.GetMaterialUID());
	    }
	    
	    sender.SetIsNew(false);
    }
    
    /// <summary>
    /// Opens the card info. A favorite change made there is forwarded to the tab so its view of
    /// that monster can be updated.
    /// </summary>
    protected virtual void MonsterCardDidPressLong(MonsterCard sender)
    {
	    if (AudioManager.GetInstance() != null)
	    {
		    AudioManager.GetInstance().PlaySE("MenuConfirm");
	    }
	    LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, true, true, ()=> {},(bool isFavorite) =>
	    {
		    if (navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
		    {
			    ((MonsterNewTabUIController)navigationUI).UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
		    }
	    });
    }
    
    /// <summary>
    /// Toggles between Monster and Box. The sort menu is rebuilt before the hide so the dialog
    /// lists the orders for the new type.
    /// </summary>
    private void DidPressTypeButton()
    {
	    if (AudioManager.GetInstance() != null)
	    {
		    AudioManager.GetInstance().PlaySE("MenuConfirm");
	    }

	    mbShowingMonsters = mbShowingMonsters == MonsterBoxType.Monster ? MonsterBoxType.Box : MonsterBoxType.Monster;
	    CreateSortMenu();

	    viewerUI.HideContents(true, () =>
	    {
		    SetUpContents(true, false);
		    viewerUI.ShowContents(true, DidShowContents);		    
	    });
    }

    /// <summary>
    /// Creates one menu item per sort order, in array order, so the index the dialog reports can be
    /// used directly by DidSelectSortButton. Every label in an item gets the same text.
    /// </summary>
    public void CreateSortMenu()
    {
	    sortDialog.ClearSortMenu();
	    
		int count=0;
		
	    if (mbShowingMonsters == MonsterBoxType.Monster)
	    {
		    count = monsterSortOrders.Length;
		    for (int i = 0; i < count; ++i)
		    {
			    GameObject menuItem = (GameObject) Instantiate(sortMenuUIPrefab);

			    menuItem.name = string.Format("MenuContents{0}", i);

			    UISysFontLabel[] labels = menuItem.GetComponentsInChildren<UISysFontLabel>(true);

			    foreach (UISysFontLabel label in labels)
			    {
				    label.Text = string.Format("{0}順",
					    MonsterManager.StringFromMonsterSortOrder(monsterSortOrders[i]));
			    }
            
	
			    sortDialog.AddSortMenuItem(menuItem);
		    }	    
	    }
	    else
	    {
		    count = materialSortOrders.Length;
		    for (int i = 0; i < count; ++i)
		    {
			    GameObject menuItem = (GameObject) Instantiate(sortMenuUIPrefab);

			    menuItem.name = string.Format("MenuContents{0}", i);

			    UISysFontLabel[] labels = menuItem.GetComponentsInChildren<UISysFontLabel>(true);

			    foreach (UISysFontLabel label in labels)
			    {
				    label.Text = 
					        label.Text = string.Format("{0}順",
						         MonsterManager.StringFromMaterialSortOrder(materialSortOrders[i]));
			    }
			    
			    sortDialog.AddSortMenuItem(menuItem);
		    }	    
	    }

	    sortDialog.SetupSortMenu(mbShowingMonsters, count, (int index) =>
	    {
		    DidSelectSortButton(index);
	    });
    }
    
    /// <summary>
    /// Preselects the current index so the dialog opens on the order in use.
    /// </summary>
    private void DidPressSortButton()
    {
	    ((MonsterNewTabUIController)navigationUI).HideInventoryHighlightUI();
	    DeselectMonsterCard();

	    sortDialog.selectedIndex = mbShowingMonsters == MonsterBoxType.Monster ? currentMonsterSortOrderIndex : currentMaterialSortOrderIndex;
	    sortDialog.Show(true);
    }

    /// <summary>
    /// Stores both the index and the enum, saves the profile, then rebuilds. The index must be
    /// within the array for the current box type.
    /// </summary>
    private void DidSelectSortButton(int index)
    {
	    Profile profile = ProfileManager.GetInstance().currentProfile;
	    if (mbShowingMonsters == MonsterBoxType.Monster)
	    {
		    currentMonsterSortOrderIndex = index;
		    profile.monsterSortOrder = monsterSortOrders[index];
	    }
	    else
	    {
		    currentMaterialSortOrderIndex = index;
		    profile.materialSortOrder = materialSortOrders[index];
	    }
	    
            ProfileManager.GetInstance().Save();
		    viewerUI.HideContents(true, () =>
		    {
			    SetUpContents(true, false);
			    viewerUI.ShowContents(true, DidShowContents);		    
		    });
    }

    /// <summary>
    /// Opens the filter dialog, or closes it if it is already open. Applying a filter stores the
    /// mask in the field and the profile, saves, and rebuilds. The encyclopedia subclass hides the
    /// material filter.
    /// </summary>
    private void DidPressFilterButton()
    {
	    ((MonsterNewTabUIController)navigationUI).HideInventoryHighlightUI();
	    if (filterDialog.IsHidden())
	    {
		    uint currentBitMask = mbShowingMonsters == MonsterBoxType.Monster ? monsterFilterBitMask : materialFilterBitMask;

		    bool showsMaterialFilter = this.GetType() != typeof(MonsterEncyclopediaUIController);
		    
		    filterDialog.Setup(mbShowingMonsters, currentBitMask, showsMaterialFilter, (uint bitMask) =>
		    {
			    Profile profile = ProfileManager.GetInstance().currentProfile;
			    if (mbShowingMonsters == MonsterBoxType.Monster)
			    {
				    monsterFilterBitMask = bitMask;
				    profile.monsterFilterBitMask = monsterFilterBitMask;
			    }
			    else
			    {
				    materialFilterBitMask = bitMask;
				    profile.materialFilterBitMask = materialFilterBitMask;
			    }
			    ProfileManager.GetInstance().Save();
			    viewerUI.HideContents(true, () =>
			    {
				    SetUpContents(true, false);
				    viewerUI.ShowContents(true, DidShowContents);		    
			    });
		    });
		    filterDialog.Show(true);
	    }
	    else
	    {
		    filterDialog.Hide(false, null);
	    }
    }

    /// <summary>
    /// Set when a vertical swipe starts a scroll press, cleared on release; while it is set,
    /// DidDraggingSwipe forwards drags.
    /// </summary>
    private bool isDragPress;
 
    /// <summary>
    /// Only swipes that are more vertical than horizontal start a scroll press. For example, (2,10)
    /// starts one, while (10,2) and ties are ignored.
    /// </summary>
    private void DidDetectSwipe(UnityEngine.Vector2 delta)
    {
    if (Mathf.Abs(delta.x) < Mathf.Abs(delta.y))
	{
	    isDragPress = true;
	    viewerUI.ScrollController().Press(isDragPress);
	}
    }
    
    private void DidDraggingSwipe(UnityEngine.Vector2 delta)
    {
	    if (isDragPress)
	    {
		    viewerUI.ScrollController().Drag(delta);	
	    }
    }

    /// <summary>
    /// A release ends the scroll press and clears the drag flag; a press only logs.
    /// </summary>
    private void DidPressSwipe(bool press)
    {
	    Debug.Log("MonsterNewBoxUIController::DidPressSwipe()<-" + press);

	    if (!press)
	    {
		    viewerUI.ScrollController().Press(false);
            isDragPress = false;
        }
    }
}
