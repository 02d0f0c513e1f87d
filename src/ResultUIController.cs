/*
 * Runs the post-battle result screen: a book-style UI that steps through a fixed series of pages,
 * followed by a chain of reward dialogs, and then hides itself and calls
 * didFinishShowingResultDelegate. Callers set the data first through the Set methods, then call
 * Init and Show. Show opens page 0, where gold and then player experience count up, with rank-ups
 * shown along the way. Each tap on the overlay reaches DidPressOverlay, which either skips the
 * running animation or moves on to the next page that has something to show. After the last page,
 * the mission, bingo, labyrinth, region and traversal-event rewards are shown one after another.
 * Shared flags and per-page indices decide which animation a tap skips and when long presses are
 * allowed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResultUIController : MonoBehaviour
{
    /// <summary>
    /// Invoked once, after the final animated Hide has finished, at the end of the whole result
    /// sequence.
    /// </summary>
    public System.Action didFinishShowingResultDelegate = null;

    // Page 0
    [SerializeField] private GameObject overlay = null;
    /// <summary>
    /// Faded in and out together with the overlay by Show and Hide.
    /// </summary>
    [SerializeField] private GameObject title = null;
    [SerializeField] private BookUIController bookUI = null;
    [SerializeField] private GameObject prefabMissionResultUI = null;
    private GameObject objMissionResultUI;
    private MissionResultDialogController csMissionResultUI;
    [SerializeField] private GameObject prefabBingoCardView = null;
    private GameObject objBingoCardView;
    private BingoCardViewController csBingoCardView;
    [SerializeField] private Vector3 contentsOffset = Vector3.zero;
    [SerializeField] private float itemWidth = 90f;
    [SerializeField] private float itemHeight = 104f;
    [SerializeField] private int horizontalItemCount = 4;
    [SerializeField] private int verticalItemCount = 3;
    [SerializeField] private int maxVerticalMargin = 16;
    [SerializeField] private UISysFontLabel regionNameLabel = null;
    [SerializeField] private UISysFontLabel labyrinthNameLabel = null;
    /// <summary>
    /// Indexed by currentPageIndex. Only the page at that index is active after ShowPage runs.
    /// </summary>
    [SerializeField] private GameObject[] pages = null;
    [SerializeField] private GameObject tapToNext = null;
    [SerializeField] private GameObject messageDialogUI = null;
    [SerializeField] private MonsterInfoUIController monsterInfoUI = null;
    [SerializeField] private MonsterInfoUIController materialInfoUI = null;

    /// <summary>
    /// Index into pages. DidShowPage and DidPressOverlay use it to decide what starts or what a tap
    /// does. After the last page, DidPressOverlay pushes it past 3 so that later taps match no page
    /// block.
    /// </summary>
    private int currentPageIndex = 0;
    /// <summary>
    /// Used by both Show and Hide, so whichever runs second stops the other's fade before starting
    /// its own.
    /// </summary>
    private ABGAction showingAnimation = null;

    /// <summary>
    /// Tap gate checked at the start of DidPressOverlay. Each tap clears it, and a method that the
    /// tap triggers must set it again before the next tap counts.
    /// </summary>
    private bool isInputEnabled = false;

    // Page 1
    [SerializeField] private GameObject monsterCardPrefab = null;
    /// <summary>
    /// Face-down tile placed in the materials grid for each received material. It is later flipped
    /// away to reveal the real card.
    /// </summary>
    [SerializeField] private GameObject turnedCardPrefab = null;
    [SerializeField] private GameObject soulPrefab = null;
    [SerializeField] private GameObject receivedInventoryItemPrefab = null;
    [SerializeField] private GameUIDigitIndicatorController earnedGoldIndicator = null;
    [SerializeField] private GameUIDigitIndicatorController totalGoldIndicator = null;
    [SerializeField] private GameUIDigitIndicatorController goldAbilityBonusIndicator = null;
    /// <summary>
    /// Base length in seconds of the count-up animations. The exp count-up spreads this time over
    /// its rank segments, and inventory items reuse it for their own progress.
    /// </summary>
    [SerializeField] private float increaseDuration = 2f;
    [SerializeField] private string increaseSoundEffect = "UICountUp";
    [SerializeField] private GameUIDigitIndicatorController earnedExpIndicator = null;
    [SerializeField] private GameUIDigitIndicatorController totalExpIndicator = null;
    [SerializeField] private GameUIDigitIndicatorController expAbilityBonusIndicator = null;
    [SerializeField] private UISysFontLabel rankLabel = null;
    [SerializeField] private GameObject totalExpBar = null;
    /// <summary>
    /// Width of the experience bar's x scale when the current rank is completely filled.
    /// </summary>
    [SerializeField] private float expBarLength = 228f;
    [SerializeField] private GameObject rankUpAnimationPrefab = null;
    [SerializeField] private GameObject soulFlashAnimationPrefab = null;
    [SerializeField] private Vector3 soulFlashOffset = new Vector3(0f, 0f, -10f);
    /// <summary>
    /// Holds the 0.5 s pause between the end of the gold count-up and the start of the exp
    /// count-up. A tap during this pause stops it and starts the exp count-up at once.
    /// </summary>
    private ABGAction waitingForIncreaseExpAnimation = null;
    private GameObject rankUpAnimation;

    /// <summary>
    /// Baseline gold. The earned-gold indicator always shows the animated total minus this value.
    /// </summary>
    private int prevGold;
    private int newGold;
    private int goldAbilityBonus;
    /// <summary>
    /// Rank being displayed. It starts at the rank that prevExp reaches and goes up by one at each
    /// rank-up during the count-up.
    /// </summary>
    private int currentRank;
    private int maxRank;
    /// <summary>
    /// Starting experience after clamping in SetExp. Both the earned-exp display and the duration
    /// split in StartExpIncreasing are measured from it.
    /// </summary>
    private int prevExp;
    private int currentExp;
    private int newExp;
    private int expAbilityBonus;
    /// <summary>
    /// Total experience at which currentRank begins. It is the low end of the bar's range.
    /// </summary>
    private int currentRankExp;
    /// <summary>
    /// Total experience needed for the rank above currentRank. It is the high end of the bar's
    /// range and the cap for each count-up segment.
    /// </summary>
    private int nextRankExp;

    private List<ResultMonsterSlot> resultMonsterSlots = new List<ResultMonsterSlot>();

    [SerializeField] private UIGrid resultMonsterSlotsGrid = null;
    [SerializeField] private GameObject resultMonsterSlotPrefab = null;

    /// <summary>
    /// Set once the gold and exp count-up on page 0 is complete. Until then, long presses on the
    /// result monster slots are ignored.
    /// </summary>
    private bool isPage1Finished = false;

    // Page 2
    [SerializeField] private UISysFontLabel noReceivedMaterialsLabel = null;
    /// <summary>
    /// Holds one face-down tile per received material. Child index i matches receivedMaterials[i],
    /// which is how ShowReceivedMaterial finds the tile to flip.
    /// </summary>
    [SerializeField] private UIGrid receivedMaterialsGrid = null;
    [SerializeField] private float showingReceivedMaterialsDelay;
    [SerializeField] private float showingReceivedMaterialInterval;
    [SerializeField] private float showingReceivedMaterialDuration;
    private List<MaterialData> receivedMaterials;
    private ABGAction showingReceivedMaterialsAnimation = null;
    /// <summary>
    /// Next material to reveal. It starts at -1 so that the first DidShowReceivedMaterial call
    /// moves it to 0.
    /// </summary>
    private int showingReceivedMaterialIndex;

    // Page 3
    [SerializeField] private UISysFontLabel noReceivedMonstersLabel = null;
    [SerializeField] private UIGrid receivedMonstersGrid = null;
    [SerializeField] private float showingReceivedMonstersDelay;
    [SerializeField] private float showingReceivedMonsterInterval;
    [SerializeField] private float showingReceivedMonsterDuration;
    private List<MonsterData> receivedMonsters;
    private ABGAction showingReceivedMonstersAnimation = null;
    /// <summary>
    /// Next monster to reveal. Like the materials index, it starts at -1 and advances inside
    /// DidShowReceivedMonster.
    /// </summary>
    private int showingReceivedMonsterIndex;

    // Page 4
    [SerializeField] private UISysFontLabel noReceivedInventoriesLabel = null;
    [SerializeField] private UIGrid receivedInventoriesGrid = null;
    [SerializeField] private float showingReceivedInventoriesDelay;
    /// <summary>
    /// One entry per received inventory, in the same order as the grid children created in
    /// SetReceivedInventories.
    /// </summary>
    private List<ReceivedInventoryItem> receivedInventoryItems = new List<ReceivedInventoryItem>();
    private ABGAction showingReceivedInventoriesAnimation = null;
    /// <summary>
    /// Index of the inventory item whose progress is running or comes next. Unlike the other reveal
    /// indices, it starts at 0. Setting it to Count marks every item as done.
    /// </summary>
    private int showingReceivedInventoryIndex;

    /// <summary>
    /// Replaced in Init by an instance created from userDetailPrefab.
    /// </summary>
    [SerializeField] private UserDetailViewController userDetailView = null;
    [SerializeField] private UserDetailViewController userDetailPrefab = null;
    [SerializeField] private GameObject pvpResultPrefab = null;
    private GameObject pvpResultDialogObj;
    /// <summary>
    /// While false, the tap that follows the exp count-up on page 0 opens the PvP result dialog
    /// instead of moving to the next page.
    /// </summary>
    private bool isPvpResultFinished = false;

    /// <summary>
    /// Called once the PvP result dialog is done. It marks that step complete and re-enables taps,
    /// so the next tap moves past page 0.
    /// </summary>
    public void PvpResultFinish()
    {
        isPvpResultFinished = true;
        EnableInput(true);
    }

    // Internal
    private LabyrinthMissionRewardJSON[] labyrinthMissionRewards = null;
    /// <summary>
    /// Used only to pick the name shown in the traversal-event reward title.
    /// </summary>
    private RegionJSON regionData = null;
    private ContentJSON regionReward = null;
    private ContentJSON labyrinthReward = null;
    private ContentJSON traversalEventReward = null;
    private BingoCardData prevBingoCardData;
    private BingoCardData newBingoCardData;
    private BingoLineRewardJSON[] receivedBingoRewards = null;

    /// <summary>
    /// Creates the mission result dialog and the bingo card view from their prefabs under this
    /// object, each only if it does not exist yet. Each copy takes its prefab's local scale and
    /// position. The mission dialog starts inactive. The controller components are read afterwards
    /// so that later steps in the chain can call them.
    /// </summary>
    void Start()
    {
        if (objMissionResultUI == null)
        {
            objMissionResultUI = UnityEngine.Object.Instantiate(prefabMissionResultUI) as GameObject;
            objMissionResultUI.transform.parent = this.transform;
            objMissionResultUI.transform.localScale = prefabMissionResultUI.transform.localScale;
            objMissionResultUI.transform.localPosition = prefabMissionResultUI.transform.localPosition;
            objMissionResultUI.SetActive(false);
        }
        if (csMissionResultUI == null)
        {
            csMissionResultUI = objMissionResultUI.GetComponent<MissionResultDialogController>();
        }
        if (objBingoCardView == null)
        {
            objBingoCardView = UnityEngine.Object.Instantiate(prefabBingoCardView) as GameObject;
            objBingoCardView.transform.parent = this.transform;
            objBingoCardView.transform.localScale = prefabBingoCardView.transform.localScale;
            objBingoCardView.transform.localPosition = prefabBingoCardView.transform.localPosition;
		}
        if (csBingoCardView == null)
        {
            csBingoCardView = objBingoCardView.GetComponent<BingoCardViewController>();
        }
    }

    /// <summary>
    /// Sets up the layout once the object exists. It configures the book's contents grid, copies
    /// that grid's cell layout to the page 2 and 3 grids, creates the user detail view, and then
    /// hides everything without animation.
    /// </summary>
    public void Init()
    {
        // Page 0
        bookUI.SetContentsGridOffset(contentsOffset);
        // The -1f values are passed through unchanged to SetContentsGridGeometry.
        // maxVerticalMargin caps the vertical spacing between rows.
        bookUI.SetContentsGridGeometry(itemWidth, itemHeight, horizontalItemCount, verticalItemCount, -1f, maxVerticalMargin, -1f, -1f);

        // Page 2, 3
        UIGrid contentsGrid = bookUI.GetContentsGrid();
        // Gives the materials and monsters grids the same per-line count, cell size and world
        // position as the book's contents grid.
        if (contentsGrid != null)
        {
            receivedMaterialsGrid.maxPerLine = contentsGrid.maxPerLine;
            receivedMaterialsGrid.cellWidth = contentsGrid.cellWidth;
            receivedMaterialsGrid.cellHeight = contentsGrid.cellHeight;
            receivedMaterialsGrid.transform.position = contentsGrid.transform.position;
            receivedMonstersGrid.maxPerLine = contentsGrid.maxPerLine;
            receivedMonstersGrid.cellWidth = contentsGrid.cellWidth;
            receivedMonstersGrid.cellHeight = contentsGrid.cellHeight;
            receivedMonstersGrid.transform.position = contentsGrid.transform.position;
        }

		// Page 1
		goldAbilityBonusIndicator.labelFormat = "アビリティボーナス +{0:#,0}";
        // Both bonus indicators use the same format, which shows the value with thousands
        // separators, for example 1,200.
        expAbilityBonusIndicator.labelFormat = "アビリティボーナス +{0:#,0}";

        // The detail view is parented to this object's parent, not to this object. Hide
        // deactivates this object, and that would otherwise deactivate the detail view with it.
        GameObject obj = UnityEngine.Object.Instantiate(userDetailPrefab.gameObject) as GameObject;
        userDetailView = obj.GetComponent<UserDetailViewController>();
        userDetailView.gameObject.transform.parent = this.transform.parent;
        userDetailView.transform.localScale = userDetailPrefab.transform.localScale;
        userDetailView.transform.localPosition = userDetailPrefab.transform.localPosition;
        userDetailView.Hide(false);

        // Starting true means the PvP dialog is skipped unless something clears this flag before
        // the player taps through page 0.
        isPvpResultFinished = true;
        Hide(false, null);

        // Passing true also reaches inactive children, so layouts on pages that are currently
        // hidden get initialized too.
        foreach (GameUILayout item in this.GetComponentsInChildren<GameUILayout>(true))
        {
            item.Initialize();
        }
    }

    /// <summary>
    /// While a total indicator is animating, the matching earned indicator is derived each frame as
    /// the current total minus its baseline, and the exp bar follows the animated exp total. For
    /// example, with prevGold 1000 and the total currently at 1350, earned shows 350.
    /// </summary>
    void Update()
    {
        if (totalGoldIndicator.IsInProgress())
        {
            earnedGoldIndicator.SetValue(totalGoldIndicator.GetCurrentValue() - prevGold);
        }
        if (totalExpIndicator.IsInProgress())
        {
            earnedExpIndicator.SetValue(totalExpIndicator.GetCurrentValue() - prevExp);
            SetExpBarLength((int)totalExpIndicator.GetCurrentValue());
        }
    }

    /// <summary>
    /// Blocks taps until page 0 and the book are fully shown. The animated path first fades the
    /// overlay and title from alpha 0 to 1 over 0.3 s. In both paths, DidShowPage runs in the
    /// book's completion callback, which starts the gold count-up.
    /// </summary>
    public void Show(bool animated)
    {
        EnableInput(false);

        if (showingAnimation != null)
        {
            showingAnimation.Stop();
        }
        gameObject.SetActive(true);
        if (animated)
        {
            float duration = 0.3f;
            showingAnimation = ABGActionSet.Action(
                ABGActionNGUITweenColorAlpha.Action(overlay, duration, 0f, 1f),
                ABGActionNGUITweenColorAlphaRecursive.Action(title, duration, 0f, 1f)
            );
            showingAnimation.Play(() =>
            {
                showingAnimation = null;

                // Show page 0
                ShowPage(0, false);
                bookUI.ShowWithContents(true, () =>
                {
                    EnableInput(true);
                    DidShowPage();
                });
            });
        }
        else
        {
            // Show page 0
            ShowPage(0, false);
            bookUI.ShowWithContents(false, () =>
            {
                EnableInput(true);
                DidShowPage();
            });
        }
    }

    /// <summary>
    /// Animated hiding fades the overlay and title, then hides the book, and only after that
    /// deactivates this object and calls didFinishDelegate. Without animation, only the book hide
    /// and the deactivation run.
    /// </summary>
    public void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        if (showingAnimation != null)
        {
            showingAnimation.Stop();
        }
        if (animated)
        {
            float duration = 0.3f;
            // The fade stops at alpha 0.001 rather than 0. The object is then deactivated once the
            // book has finished hiding.
            showingAnimation = ABGActionSet.Action(
                ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f),
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(title, duration, 0.001f)
            ).Play(() =>
            {
                showingAnimation = null;
                bookUI.HideWithContents(true, () =>
                {
                    gameObject.SetActive(false);
                    if (didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
            });
        }
        else
        {
            bookUI.HideWithContents(false, () =>
            {
                gameObject.SetActive(false);
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        }
    }

    /// <summary>
    /// The animated path is a chain of callbacks: hide the book contents, deactivate the old page,
    /// clear the contents, turn one page, activate the new page, show the contents, and then
    /// DidShowPage starts that page's reveal. The non-animated path only switches which page is
    /// active and does not call DidShowPage.
    /// </summary>
    private void ShowPage(int index, bool animated)
    {
        EnableInput(false);

        if (animated)
        {
            tapToNext.SetActive(false);
            bookUI.HideContents(true, () =>
            {
                pages[currentPageIndex].SetActive(false);
                bookUI.ClearContents();
                bookUI.TurnToNextPage(1, -1f, () =>
                {
                    currentPageIndex = index;
                    pages[currentPageIndex].SetActive(true);
                    bookUI.ShowContents(true, () =>
                    {
                        EnableInput(true);
                        DidShowPage();
                    });
                });
            });
        }
        else
        {
            currentPageIndex = index;
            for (int i = 0; i < pages.Length; ++i)
            {
                pages[i].SetActive(i == currentPageIndex);
            }
            EnableInput(true);
        }
    }

    /// <summary>
    /// Starts what belongs to each page index once it is on screen: gold and monster exp at 0, then
    /// the material, monster and inventory reveals at 1, 2 and 3. Every case also shows the
    /// tap-to-next hint again, which the animated ShowPage hides.
    /// </summary>
    private void DidShowPage()
    {
        switch (currentPageIndex)
        {
            case 0:
                tapToNext.SetActive(true);
                StartGoldIncreasing(newGold);
                StartMonsterExpIncreasing();
                break;
            case 1:
                tapToNext.SetActive(true);
                StartShowingReceivedMaterials();
                break;
            case 2:
                tapToNext.SetActive(true);
                StartShowingReceivedMonsters();
                break;
            case 3:
                tapToNext.SetActive(true);
                StartShowingReceivedInventories();
                break;
        }
    }

    /// <summary>
    /// Null is allowed and means there is no mission step. ShowMissionResult checks for both null
    /// and an empty array. Each reward is logged at warning level.
    /// </summary>
    public void SetLabyrinthMissionRewards(LabyrinthMissionRewardJSON[] labyrinthMissionRewards)
    {
        this.labyrinthMissionRewards = labyrinthMissionRewards;
        if (this.labyrinthMissionRewards != null)
        {
            foreach (LabyrinthMissionRewardJSON mission in this.labyrinthMissionRewards)
            {
                Debug.LogWarning("Mission " + mission.id + " reward.content=" + mission.content);
            }
        }
    }

    public void SetRegionData(RegionJSON region)
    {
        this.regionData = region;
    }

    public void SetRegionName(string text)
    {
        regionNameLabel.Text = text;
    }

    public void SetLabyrinthName(string text)
    {
        labyrinthNameLabel.Text = text;
    }

    public void SetRegionReward(ContentJSON reward)
    {
        this.regionReward = reward;
    }

    public void SetLabyrinthReward(ContentJSON reward)
    {
        this.labyrinthReward = reward;
    }

    public void SetTraversalEventReward(ContentJSON reward)
    {
        this.traversalEventReward = reward;
    }

    /// <summary>
    /// Stored only to be passed to the bingo card view when the reward chain reaches
    /// ShowBingoResult.
    /// </summary>
    public void SetBingoRewards(BingoCardData prevCardData, BingoCardData newCardData, BingoLineRewardJSON[] receivedRewards)
    {
        this.prevBingoCardData = prevCardData;
        this.newBingoCardData = newCardData;
        this.receivedBingoRewards = receivedRewards;
    }

    // Page 1

    public void SetGold(int prevValue, int newValue, int abilityBonus = 0)
    {
        // Resets both indicators to the starting point: earned 0 and total prevValue. The count-up
        // in StartGoldIncreasing then animates the total toward newGold. The bonus indicator is
        // shown only for a positive bonus.
        prevGold = prevValue;
        newGold = newValue;
        earnedGoldIndicator.SetValue(0f);
        totalGoldIndicator.SetValue(prevGold);
        goldAbilityBonus = abilityBonus;
        if (goldAbilityBonus > 0)
        {
            goldAbilityBonusIndicator.gameObject.SetActive(true);
            goldAbilityBonusIndicator.SetValue(0f);
        }
        else
        {
            goldAbilityBonusIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Works out the rank that prevValue has reached, then sets the label, bar and exp fields for
    /// that rank. newValue is stored as the final target of the count-up, which may cross several
    /// ranks.
    /// </summary>
    public void SetExp(int prevValue, int newValue, int abilityBonus = 0)
    {
        newExp = newValue;
        currentRank = 1;
        currentRankExp = 0;
        nextRankExp = 0;
        maxRank = PlayerRankManager.GetInstance().maxRank;
        // Walks up from rank 1 while prevValue reaches the threshold of the next rank. For
        // example, with thresholds 100 for rank 2, 250 for rank 3 and 500 for rank 4, and
        // prevValue 300, it stops at rank 3 with currentRankExp 250 and nextRankExp 500. It also
        // stops at maxRank, or when a threshold is not positive.
        while (currentRank < maxRank && prevValue >= (nextRankExp = ProfileManager.GetInstance().ExperienceForLevel(currentRank + 1)) && nextRankExp > 0)
        {
            ++currentRank;
            currentRankExp = nextRankExp;
        }

        // Clamps the starting value to the next threshold. When the loop stopped at maxRank,
        // nextRankExp still holds the last threshold reached and equals currentRankExp, so
        // experience beyond the top rank is not counted.
        currentExp = Mathf.Min(prevValue, nextRankExp);
        prevExp = currentExp;

        earnedExpIndicator.SetValue(0f);
        UpdateTotalExpLabelFormat();
        totalExpIndicator.SetValue(currentExp);
        SetExpBarLength(currentExp);
        SetRank(currentRank);

        expAbilityBonus = abilityBonus;
        if (expAbilityBonus > 0)
        {
            expAbilityBonusIndicator.gameObject.SetActive(true);
            expAbilityBonusIndicator.SetValue(0f);
        }
        else
        {
            expAbilityBonusIndicator.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The children are copied into a list before anything is removed, so the grid's child
    /// collection is not changed while it is being enumerated. They are then detached and destroyed
    /// immediately, and the slot list is emptied.
    /// </summary>
    public void ClearResultMonsterSlots()
    {
        List<GameObject> objs = new List<GameObject>();
        foreach (Transform child in resultMonsterSlotsGrid.transform)
        {
            objs.Add(child.gameObject);
        }
        resultMonsterSlotsGrid.transform.DetachChildren();
        foreach (GameObject obj in objs)
        {
            GameObject.DestroyImmediate(obj);
        }
        resultMonsterSlots.Clear();
    }

    /// <summary>
    /// Replaces all slots with one per reward, in array order. Each slot sends its long press to
    /// ResultMonsterSlotDidPressLong. The grid is repositioned afterwards so the new slots are laid
    /// out.
    /// </summary>
    public void SetMonsterRewards(ContentMonsterRewardJSON[] monsterRewards)
    {
        ClearResultMonsterSlots();

        for (int i = 0; i < monsterRewards.Length; ++i)
        {
            ContentMonsterRewardJSON monsterReward = monsterRewards[i];

            GameObject obj = UnityEngine.Object.Instantiate(resultMonsterSlotPrefab) as GameObject;
            obj.transform.parent = resultMonsterSlotsGrid.transform;
            obj.transform.localScale = resultMonsterSlotPrefab.transform.localScale;
            obj.transform.localPosition = Vector3.zero;

            ResultMonsterSlot resultMonsterSlot = obj.GetComponent<ResultMonsterSlot>();
            resultMonsterSlot.Initialize(monsterReward);
            resultMonsterSlot.didPressLongDelegate = ResultMonsterSlotDidPressLong;

            resultMonsterSlots.Add(resultMonsterSlot);
        }
        resultMonsterSlotsGrid.repositionNow = true;
    }

    /// <summary>
    /// The doubled braces survive Format as a literal {0:#,0}. With nextRankExp 12500, the
    /// indicator format becomes "{0:#,0}/12,500", and the indicator fills in its own current value.
    /// </summary>
    private void UpdateTotalExpLabelFormat()
    {
        totalExpIndicator.labelFormat = string.Format("{{0:#,0}}/{0:#,0}", nextRankExp);
    }

    /// <summary>
    /// Only the x scale changes. The y and z scales are kept as they are.
    /// </summary>
    private void SetExpBarLength(int exp)
    {
        totalExpBar.transform.localScale = new Vector3(expBarLength * ExpRateAgainstNextRankExp(exp), totalExpBar.transform.localScale.y, totalExpBar.transform.localScale.z);
    }

    /// <summary>
    /// Fraction of the current rank's range. With currentRankExp 250 and nextRankExp 500, an exp of
    /// 300 gives 0.2, which makes the bar 45.6 long when expBarLength is 228. It returns 0 when the
    /// range is empty, for example at max rank.
    /// </summary>
    private float ExpRateAgainstNextRankExp(int exp)
    {
        return nextRankExp > currentRankExp ? (float)(exp - currentRankExp) / (float)(nextRankExp - currentRankExp) : 0f;
    }

    /// <summary>
    /// Public, so callers can set the rank directly. Note that this also overwrites currentRank,
    /// which the exp count-up relies on.
    /// </summary>
    public void SetRank(int rank)
    {
        currentRank = rank;
        rankLabel.Text = string.Format("ランク {0}", rank);
    }

    /// <summary>
    /// Counts the total gold up to toValue and starts the looping count-up sound. The indicator's
    /// finish callback moves on to DidFinishGoldIncreasing, which later starts the exp count-up.
    /// </summary>
    private void StartGoldIncreasing(int toValue)
    {
        EnableInput(true);
        PlayIncreaseSoundEffect();

        totalGoldIndicator.didFinishDelegate = () =>
        {
            DidFinishGoldIncreasing();
        };
        float duration = increaseDuration;
        // Small gains get a proportionally shorter animation. With increaseDuration 2 and 30 gold
        // to go, the duration becomes 30 / 100 × 2 = 0.6 s. A gain of 100 or more takes the full 2
        // s.
        float toGo = (float)toValue - totalGoldIndicator.GetCurrentValue();
        if (toGo < 100f)
        {
            duration = toGo / 100f * duration;
        }
        totalGoldIndicator.StartProgress(duration, (float)toValue);
        if (goldAbilityBonus > 0)
        {
            goldAbilityBonusIndicator.StartProgress(duration, goldAbilityBonus);
        }
    }

    /// <summary>
    /// Stops the sound and sets the earned value to its final amount. It then waits 0.5 s before
    /// the exp count-up, stopping any pause that is already pending so that only one is active.
    /// </summary>
    private void DidFinishGoldIncreasing()
    {
        StopIncreaseSoundEffect();
        earnedGoldIndicator.SetValue(totalGoldIndicator.GetCurrentValue() - prevGold);

        if (waitingForIncreaseExpAnimation != null)
        {
            waitingForIncreaseExpAnimation.Stop();
        }
        waitingForIncreaseExpAnimation = ABGActionDelay.Action(0.5f).Play(() =>
        {
            waitingForIncreaseExpAnimation = null;
            StartExpIncreasing();
        });
    }

    /// <summary>
    /// Animates only up to the next rank threshold. Crossing that threshold goes through a rank-up
    /// in DidFinishExpIncreasing before the next segment starts.
    /// </summary>
    private void StartExpIncreasing()
    {
        StartExpIncreasing(Mathf.Min(newExp, nextRankExp));
    }

    private void StartExpIncreasing(int toValue)
    {
        EnableInput(true);
        PlayIncreaseSoundEffect();

        // Splits increaseDuration across the rank segments in proportion to their size. With
        // prevExp 300, newExp 700, and a first segment from 300 to 500, that segment takes 2 × 200
        // / 400 = 1 s. The next segment, from 500 to 700, takes the remaining 1 s.
        float duration = increaseDuration * (toValue - currentExp) / (newExp - prevExp);
        totalExpIndicator.didFinishDelegate = () =>
        {
            DidFinishExpIncreasing();
        };
        // Like the gold count-up, a segment shorter than 100 has its duration scaled down further
        // by toGo / 100.
        float toGo = (float)toValue - totalExpIndicator.GetCurrentValue();
        if (toGo < 100f)
        {
            duration = toGo / 100f * duration;
        }
        totalExpIndicator.StartProgress(duration, toValue);
        if (expAbilityBonus > 0)
        {
            expAbilityBonusIndicator.StartProgress(duration, expAbilityBonus);
        }
    }

    /// <summary>
    /// Reads the animated value back into currentExp. When that value reaches the next threshold
    /// and the player is below maxRank, the rank goes up and the rank-up dialog takes over.
    /// Otherwise page 0's count-up is complete.
    /// </summary>
    private void DidFinishExpIncreasing()
    {
        StopIncreaseSoundEffect();
        currentExp = (int)totalExpIndicator.GetCurrentValue();
        earnedExpIndicator.SetValue(currentExp - prevExp);
        SetExpBarLength(currentExp);

        if (currentRank < maxRank && currentExp >= nextRankExp)
        {
            ++currentRank;
            SetRank(currentRank);
            ShowRankUpAnimation();
        }
        else
        {
            EnableInput(true);
            isPage1Finished = true;
        }
    }

    /// <summary>
    /// Blocks taps while the rank-up effect and dialog are showing. The effect is created under the
    /// reward dialog's anchor and destroyed when the dialog closes. If more exp remains, the close
    /// callback starts the next count-up segment.
    /// </summary>
    private void ShowRankUpAnimation()
    {
        EnableInput(false);
        rankUpAnimation = UnityEngine.Object.Instantiate(rankUpAnimationPrefab) as GameObject;
        // Parented to the reward dialog's anchor, not to this object, and given the prefab's local
        // scale and position.
        rankUpAnimation.transform.parent = RewardDialogController.GetInstance().GetAnchorObject().transform;
        rankUpAnimation.transform.localScale = rankUpAnimationPrefab.transform.localScale;
        rankUpAnimation.transform.localPosition = rankUpAnimationPrefab.transform.localPosition;
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("RankUp");
        }

		string contentStr = string.Format("ランク *{0}* になった！", currentRank);
		string addition2ContentStr = string.Empty;

		// Compares the rank tables for the rank just left and the new rank. Stamina and team cost
		// are shown as the difference between them, while the slot and team counts come straight
		// from the new rank's table.
		PlayerRankTableJSON oldRank = PlayerRankManager.GetInstance().GetPlayerRankTableWithRank(currentRank-1);
		PlayerRankTableJSON newRank = PlayerRankManager.GetInstance().GetPlayerRankTableWithRank(currentRank);
		if (newRank.stamina_max > oldRank.stamina_max)
		{
			addition2ContentStr += string.Format("最大スタミナが *{0}* 増えた！", (newRank.stamina_max - oldRank.stamina_max) );
		}
		// These values are shown only when positive and come from the new rank's entry alone.
		if (newRank.monster_slot > 0)
		{
			// Adds a newline before a line only when text already exists, so the first line never
			// starts with a break.
			addition2ContentStr += !string.IsNullOrEmpty(addition2ContentStr) ? "\n" : string.Empty;
			addition2ContentStr += string.Format("モンスターの所持上限が *{0}* 増えた！", newRank.monster_slot );
		}
		if (newRank.material_slot > 0)
		{
			addition2ContentStr += !string.IsNullOrEmpty(addition2ContentStr) ? "\n" : string.Empty;
			addition2ContentStr += string.Format("進化素材の所持上限が *{0}* 増えた！", newRank.material_slot );
		}
		if (newRank.friend_slot > 0)
		{
			addition2ContentStr += !string.IsNullOrEmpty(addition2ContentStr) ? "\n" : string.Empty;
			addition2ContentStr += string.Format("フレンドの登録上限が *{0}* 増えた！", newRank.friend_slot);
		}
		if (newRank.team_cost > oldRank.team_cost)
		{
			addition2ContentStr += !string.IsNullOrEmpty(addition2ContentStr) ? "\n" : string.Empty;
			addition2ContentStr += string.Format("デッキコストの上限が *{0}* 増えた！", (newRank.team_cost - oldRank.team_cost) );
		}
		if (newRank.team_count > 0)
		{
			addition2ContentStr += !string.IsNullOrEmpty(addition2ContentStr) ? "\n" : string.Empty;
			addition2ContentStr += string.Format("デッキが *{0}* 増えた！", newRank.team_count);
		}

        RewardDialogController.GetInstance().SetType(RewardDialogController.Type.RankUp);
        RewardDialogController.Show(contentStr, addition2ContentStr, true, 1.5f, null, () =>
        {
            UnityEngine.Object.DestroyImmediate(rankUpAnimation);
            EnableInput(true);
            // Moves on only if the player is still below maxRank and the animated exp has not
            // reached newExp. It shifts the range up one rank, with the old upper threshold
            // becoming the new lower one, before continuing the count-up.
            if (currentRank < maxRank && currentExp < newExp)
            {
                currentRankExp = nextRankExp;
                nextRankExp = ProfileManager.GetInstance().ExperienceForLevel(currentRank + 1);
                UpdateTotalExpLabelFormat();
                StartExpIncreasing(Mathf.Min(newExp, nextRankExp));
            }
            else
            {
                isPage1Finished = true;
            }
        });
    }

    /// <summary>
    /// Starts every result slot's own exp animation. These run alongside the player's gold and exp
    /// count-up.
    /// </summary>
    private void StartMonsterExpIncreasing()
    {
        foreach (ResultMonsterSlot resultMonsterSlot in resultMonsterSlots)
        {
            resultMonsterSlot.StartExpIncreasing();
        }
    }

    /// <summary>
    /// Finishes every result slot's exp animation at once.
    /// </summary>
    private void SkipMonsterExpIncreasing()
    {
        foreach (ResultMonsterSlot resultMonsterSlot in resultMonsterSlots)
        {
            resultMonsterSlot.SkipExpIncreasing();
        }
    }

    /// <summary>
    /// These guard against a missing AudioManager instance. Play and Stop use the same name, so
    /// they pair up on the same loop.
    /// </summary>
    private void PlayIncreaseSoundEffect()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlayLoop(increaseSoundEffect);
        }
    }

    private void StopIncreaseSoundEffect()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().StopLoop(increaseSoundEffect);
        }
    }

    // Page 2

    public void SetReceivedMaterials(List<MaterialData> receivedMaterials)
    {
        // Keeps the list for the reveal, and adds one face-down tile per material in list order,
        // passing each material's mID to SetRarity. The "none" label is shown only when the list
        // is empty.
        this.receivedMaterials = receivedMaterials;
        for (int i = 0; i < receivedMaterials.Count; ++i)
        {
            GameObject obj = UnityEngine.Object.Instantiate(turnedCardPrefab) as GameObject;
            obj.transform.parent = receivedMaterialsGrid.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            TileMaterial tileMaterial = obj.GetComponent<TileMaterial>();
            tileMaterial.SetRarity(receivedMaterials[i].mID);
        }
        if (receivedMaterials.Count >= 1)
        {
            noReceivedMaterialsLabel.Text = string.Empty;
        }
        else
        {
            noReceivedMaterialsLabel.Text = "なし";
        }
        receivedMaterialsGrid.repositionNow = true;
    }

    /// <summary>
    /// Clears the book contents and, after showingReceivedMaterialsDelay, starts the reveal chain
    /// from index -1. With no materials, nothing is started and the animation field stays null.
    /// </summary>
    private void StartShowingReceivedMaterials()
    {
        bookUI.ClearContents();
        if (receivedMaterials.Count > 0)
        {
            // Starting at -1 lets the first DidShowReceivedMaterial call increment to index 0 and
            // then call ShowReceivedMaterial for it.
            showingReceivedMaterialIndex = -1;
            showingReceivedMaterialsAnimation = ABGActionDelay.Action(showingReceivedMaterialsDelay);
            showingReceivedMaterialsAnimation.Play(() =>
            {
                DidShowReceivedMaterial(true);
            });
        }
    }

    /// <summary>
    /// Reveals receivedMaterials[index] by adding its card to the book and, when animated, flipping
    /// the grid tile at the same index into that card. Each finished reveal calls
    /// DidShowReceivedMaterial, which moves to the next item, so the list is walked by mutual
    /// recursion between the two methods.
    /// </summary>
    private void ShowReceivedMaterial(bool animated)
    {
        EnableInput(true);
        // A negative index means no item is current yet, so control passes straight to
        // DidShowReceivedMaterial to advance.
        if (showingReceivedMaterialIndex < 0)
        {
            DidShowReceivedMaterial(animated);
            return;
        }
        // Relies on the grid's child order matching receivedMaterials, as set up in
        // SetReceivedMaterials.
        GameObject turnedCardObj = receivedMaterialsGrid.transform.GetChild(showingReceivedMaterialIndex).gameObject;

        GameObject monsterCardObj = UnityEngine.Object.Instantiate(monsterCardPrefab) as GameObject;
        bookUI.AddContent(monsterCardObj);
        MonsterCard monsterCard = monsterCardObj.GetComponent<MonsterCard>();
        monsterCard.SetMaterialData(receivedMaterials[showingReceivedMaterialIndex]);
        monsterCard.SetHighlightable();
        monsterCard.didPressLongDelegate = MonsterCardDidPressLong;
        if (animated)
        {
            // The card starts with x scale 0. The sequence then waits the interval, shrinks the
            // tile's x scale to 0, and grows the card's x scale to 1. Each half takes half of
            // showingReceivedMaterialDuration, which gives a card-flip effect.
            monsterCardObj.transform.localScale = new Vector3(0f, 1f, 1f);
            showingReceivedMaterialsAnimation = ABGActionSequential.Action(
                ABGActionDelay.Action(showingReceivedMaterialInterval),
                ABGActioniTween.Action(turnedCardObj, "ScaleTo", "time", showingReceivedMaterialDuration / 2f, "x", 0f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
                ABGActioniTween.Action(monsterCardObj, "ScaleTo", "time", showingReceivedMaterialDuration / 2f, "x", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
            );
            showingReceivedMaterialsAnimation.Play(() =>
            {
                turnedCardObj.SetActive(false);
                DidShowReceivedMaterial(animated);
            });
            if (AudioManager.GetInstance() != null)
            {
                AudioManager.GetInstance().PlaySE("OpenSoulPost");
            }
        }
        else
        {
            monsterCardObj.transform.localScale = Vector3.one;
            turnedCardObj.SetActive(false);
            DidShowReceivedMaterial(animated);
        }
    }

    /// <summary>
    /// Snaps every card in the book to full scale, which finishes any flip that a skip cut short.
    /// It then advances the index and reveals the next item, if any. On a skip this runs with
    /// animated false, so all remaining cards appear at once.
    /// </summary>
    private void DidShowReceivedMaterial(bool animated)
    {
        EnableInput(true);
        // Goes through every MonsterCard under the book, not only the current one.
        foreach (MonsterCard monsterCard in bookUI.GetComponentsInChildren<MonsterCard>())
        {
            monsterCard.transform.localScale = Vector3.one;
        }
        if (++showingReceivedMaterialIndex < receivedMaterials.Count)
        {
            ShowReceivedMaterial(animated);
        }
    }

    // Page 3

    public void SetReceivedMonsters(List<MonsterData> receivedMonsters)
    {
        // Works like SetReceivedMaterials, except that each monster gets a soul tile in the
        // monsters grid, in list order.
        this.receivedMonsters = receivedMonsters;
        for (int i = 0; i < receivedMonsters.Count; ++i)
        {
            GameObject obj = UnityEngine.Object.Instantiate(soulPrefab) as GameObject;
            obj.transform.parent = receivedMonstersGrid.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            TileSoul tileSoul = obj.GetComponent<TileSoul>();
            tileSoul.SetRarity(receivedMonsters[i].mID);
        }
        if (receivedMonsters.Count >= 1)
        {
            noReceivedMonstersLabel.Text = string.Empty;
        }
        else
        {
            noReceivedMonstersLabel.Text = "なし";
        }
        receivedMonstersGrid.repositionNow = true;
    }

    /// <summary>
    /// Starts the monster reveal in the same way as the material reveal, after
    /// showingReceivedMonstersDelay, with the index starting at -1.
    /// </summary>
    private void StartShowingReceivedMonsters()
    {
        bookUI.ClearContents();
        if (receivedMonsters.Count > 0)
        {
            showingReceivedMonsterIndex = -1;
            showingReceivedMonstersAnimation = ABGActionDelay.Action(showingReceivedMonstersDelay);
            showingReceivedMonstersAnimation.Play(() =>
            {
                DidShowReceivedMonster(true);
            });
        }
    }

    /// <summary>
    /// Reveals receivedMonsters[index] as a card. A monster whose id is not flagged as first
    /// received is revealed like a material and advances by itself. For a flagged monster, the flag
    /// is cleared and taps are blocked, and a flash effect plays on the card; when the flash
    /// finishes, the monster info dialog opens, and only that dialog's close moves the reveal on.
    /// </summary>
    private void ShowReceivedMonster(bool animated)
    {
        EnableInput(true);
        if (showingReceivedMonsterIndex < 0)
        {
            DidShowReceivedMonster(animated);
            return;
        }
        MonsterData monsterData = receivedMonsters[showingReceivedMonsterIndex];
        string monsterTableID = monsterData.mID;
        GameObject soulObj = receivedMonstersGrid.transform.GetChild(showingReceivedMonsterIndex).gameObject;
        
        GameObject monsterCardObj = UnityEngine.Object.Instantiate(monsterCardPrefab) as GameObject;
        bookUI.AddContent(monsterCardObj);
        MonsterCard monsterCard = monsterCardObj.GetComponent<MonsterCard>();
        monsterCard.SetMonsterData(monsterData);
        monsterCard.SetHighlightable();
        monsterCard.didPressLongDelegate = MonsterCardDidPressLong;
        if (animated)
        {
            monsterCardObj.transform.localScale = new Vector3(0f, 1f, 1f);
            showingReceivedMonstersAnimation = ABGActionSequential.Action(
                ABGActionDelay.Action(showingReceivedMonsterInterval),
                ABGActioniTween.Action(soulObj, "ScaleTo", "time", showingReceivedMonsterDuration / 2f, "x", 0f, "islocal", true, "easetype", iTween.EaseType.easeInQuint)
            );
        }
        // This is the ordinary case: after the soul shrinks, the card grows in and the chain
        // advances.
        if (!ProfileManager.GetInstance().currentProfile.IsMonsterFirstReceived(monsterTableID))
        {
            if (animated)
            {
                ((ABGActionSequential)showingReceivedMonstersAnimation).AddAction(
                    ABGActioniTween.Action(monsterCardObj, "ScaleTo", "time", showingReceivedMonsterDuration / 2f, "x", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
                );
                showingReceivedMonstersAnimation.Play(() =>
                {
                    soulObj.SetActive(false);
                    DidShowReceivedMonster(animated);
                });
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("OpenSoulPost");
                }
            }
            else
            {
                monsterCardObj.transform.localScale = Vector3.one;
                soulObj.SetActive(false);
                DidShowReceivedMonster(animated);
            }
        }
        else
        {
            // Clears the flag right away, so each monster id gets the special reveal only once.
            ProfileManager.GetInstance().currentProfile.RemoveFirstReceivedMonster(monsterTableID);
            if (animated)
            {
                ((ABGActionSequential)showingReceivedMonstersAnimation).AddAction(
                    ABGActioniTween.Action(monsterCardObj, "ScaleTo", "time", showingReceivedMonsterDuration / 2f, "x", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
                );
                // In this branch the sequence completion only hides the soul tile. Advancing to
                // the next monster waits for the flash and the info dialog.
                showingReceivedMonstersAnimation.Play(() =>
                {
                    soulObj.SetActive(false);
                });
            }
            else
            {
                soulObj.SetActive(false);
            }
            // Taps stay blocked until DidShowReceivedMonster re-enables them after the info dialog
            // is closed.
            EnableInput(false);

            GameObject soulFlashAnimation = UnityEngine.Object.Instantiate(soulFlashAnimationPrefab) as GameObject;
            soulFlashAnimation.transform.parent = monsterCardObj.transform;
            soulFlashAnimation.transform.localScale = Vector3.one;
            soulFlashAnimation.transform.localPosition = soulFlashOffset;
            soulFlashAnimation.SetActive(true);
            SsSprite soulFlashSprite = soulFlashAnimation.GetComponent<SsSprite>();
            // The flash sprite's completion callback is the only thing that moves a first-received
            // reveal forward.
            soulFlashSprite.AnimationFinished = delegate(SsSprite sender)
            {
                ShowMonsterInfo(monsterData);
            };

            if (AudioManager.GetInstance() != null)
            {
                AudioManager.GetInstance().PlaySE("OpenSoulFirstTime");
            }
        }
    }

    /// <summary>
    /// Opens the monster info dialog and continues the reveal with DidShowReceivedMonster when it
    /// closes. Without an info dialog, the reveal continues immediately.
    /// </summary>
    private void ShowMonsterInfo(MonsterData monsterData)
    {
        if (monsterInfoUI != null)
        {
            monsterInfoUI.didCloseDelegate = () =>
            {
                DidShowReceivedMonster(true);
            };
            monsterInfoUI.EnableFavoriteButton(false);
            monsterInfoUI.Show(monsterData, null, true, true, true, false, false);
        }
        else
        {
            DidShowReceivedMonster(true);
        }
    }

    /// <summary>
    /// Besides restoring every card's scale, as the material version does, this also resets every
    /// card's alpha to 1. It then advances to the next monster, if any.
    /// </summary>
    private void DidShowReceivedMonster(bool animated)
    {
        EnableInput(true);
        foreach (MonsterCard monsterCard in bookUI.GetComponentsInChildren<MonsterCard>())
        {
            monsterCard.transform.localScale = Vector3.one;
            GameUIUtility.SetAlphaRecursively(monsterCard.gameObject, 1f);
        }
        if (++showingReceivedMonsterIndex < receivedMonsters.Count)
        {
            ShowReceivedMonster(animated);
        }
    }

    // Page 4

    public void SetReceivedInventories(List<InventoryJSON> receivedInventories)
    {   
        // Rebuilds the item list with one grid item per inventory, in order. Each item is set up
        // from its inventory entry.
        receivedInventoryItems.Clear();
        for (int i = 0; i < receivedInventories.Count; ++i)
        {
            GameObject obj = UnityEngine.Object.Instantiate(receivedInventoryItemPrefab) as GameObject;
            obj.transform.parent = receivedInventoriesGrid.transform;
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = Vector3.zero;
            ReceivedInventoryItem receivedInventoryItem = obj.GetComponent<ReceivedInventoryItem>();
            receivedInventoryItem.SetUp(receivedInventories[i]);
            receivedInventoryItems.Add(receivedInventoryItem);
        }
        if (receivedInventoryItems.Count >= 1)
        {
            noReceivedInventoriesLabel.Text = string.Empty;
        }
        else
        {
            noReceivedInventoriesLabel.Text = "なし";
        }
        receivedInventoriesGrid.repositionNow = true;
    }

    /// <summary>
    /// After showingReceivedInventoriesDelay, runs each item's progress one after another, starting
    /// at index 0. With no items, nothing starts.
    /// </summary>
    private void StartShowingReceivedInventories()
    {
        bookUI.ClearContents();
        if (receivedInventoryItems.Count > 0)
        {
            showingReceivedInventoryIndex = 0;
            showingReceivedInventoriesAnimation = ABGActionDelay.Action(showingReceivedInventoriesDelay);
            showingReceivedInventoriesAnimation.Play(() =>
            {
                ShowReceivedInventory();
            });
        }
    }

    private void ShowReceivedInventory()
    {
        EnableInput(true);
        // Stops once the index has moved past the last item, for example after a skip has set it
        // to Count.
        if (showingReceivedInventoryIndex > receivedInventoryItems.Count -1)
        {
            return;
        }
        // Each item animates for increaseDuration, and its completion callback advances the index
        // and starts the next item. The items therefore run strictly one at a time.
        receivedInventoryItems[showingReceivedInventoryIndex].StartProgress(increaseDuration, () =>
        {
            if (++showingReceivedInventoryIndex < receivedInventoryItems.Count)
            {
                ShowReceivedInventory();
            }
        });
    }

    /// <summary>
    /// Checks the current item and every item after it. Items before the index have already
    /// finished.
    /// </summary>
    private bool IsShowingReceivedInventoriesAnimationInProgress()
    {
        for (int i = showingReceivedInventoryIndex; i < receivedInventoryItems.Count; ++i)
        {
            if (receivedInventoryItems[i].IsInProgress())
            {
                Debug.Log("IsShowingReceivedInventoriesAnimationInProgress = true");
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finishes every item that has not completed yet, then sets the index to Count. Any completion
    /// callback fired afterwards then finds no next item to start.
    /// </summary>
    private void SkipShowingReceivedInventories()
    {
        EnableInput(true);
        for (int i = showingReceivedInventoryIndex; i < receivedInventoryItems.Count; ++i)
        {
            receivedInventoryItems[i].SkipProgress();
        }
        showingReceivedInventoryIndex = receivedInventoryItems.Count;
    }

    // Page 5

    private void ShowMissionResult(bool animated)
    {
        // First step of the reward chain that runs after the pages. The mission dialog is shown
        // only when at least one mission reward exists. Either way, the chain continues with the
        // bingo result.
        if (labyrinthMissionRewards != null && labyrinthMissionRewards.Length > 0)
        {
            csMissionResultUI.Init();
            csMissionResultUI.Show(labyrinthMissionRewards, () =>
            {
                ShowBingoResult(true);
            });
        }
        else
        {
            ShowBingoResult(true);
        }
    }

    // Page 6
    private void ShowBingoResult(bool animated)
    {
        // Without a bingo view, this step is skipped and the chain goes straight to the labyrinth
        // reward.
        if (csBingoCardView != null)
        {
            // Of the two callbacks, only the first shows the card view before continuing. The
            // second goes directly to the labyrinth reward.
            csBingoCardView.GetBingoDataForResult(prevBingoCardData, newBingoCardData, receivedBingoRewards, () => 
            {
                csBingoCardView.ShowFromResult(() =>
                {
                    ShowLabyrinthReward(true);
                });
            }, () => 
            {
                ShowLabyrinthReward(true);
            });
        }
        else
        {
            ShowLabyrinthReward(true);
        }
    }

    // Page 7

    private void ShowLabyrinthReward(bool animated)
    {
        // Each reward dialog step is shown only when its reward is set. Its close callback starts
        // the next step, in this order: labyrinth, region, traversal event, then finish.
        if (labyrinthReward != null)
        {
            // The title reuses the text already shown in the labyrinth name label.
            string title = string.Format("{0} クリア！", labyrinthNameLabel.Text);
            string content = "報酬を獲得！";
            RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Clear);
            RewardDialogController.ShowWithContent(labyrinthReward, true, title, content, true, 0f, null, () =>
            {
                ShowRegionReward(true);
            });
        }
        else
        {
            ShowRegionReward(true);
        }
    }

    // Page 8 

    private void ShowRegionReward(bool animated)
    {
        // Same pattern as the labyrinth reward, but titled with the region name label's text.
        if (regionReward != null)
        {
            string title = string.Format("{0} クリア！", regionNameLabel.Text);
            string content = "報酬を獲得！";
            RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Clear);
            RewardDialogController.ShowWithContent(regionReward, true, title, content, true, 0f, null, () =>
            {
                ShowTraversalEventReward(true);
            });
        }
        else
        {
            ShowTraversalEventReward(true);
        }
    }

    private void ShowTraversalEventReward(bool animated)
    {
        if (traversalEventReward != null)
        {
            string eventName = string.Empty;
            // Picks the event name from the region's spot when that spot has a non-empty
            // to_spot_id. Otherwise it uses the continent that contains the region. The name stays
            // empty when neither is found or regionData is null.
            if (regionData != null)
            {
                SpotJSON spot = ContinentManager.GetInstance().FindSpot(regionData.spot_id);
                if (spot != null && !string.IsNullOrEmpty(spot.to_spot_id))
                {
                    eventName = spot.name;
                }
                else
                {
                    ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesRegion(regionData.id);
                    if (continent != null)
                    {
                        eventName = continent.name;
                    }
                }
            }
            string title = string.Format("{0} クリア！", eventName);
            string content = "報酬を獲得！";
            RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Clear);
            RewardDialogController.ShowWithContent(traversalEventReward, true, title, content, true, 0f, null, () =>
            {
                FinishShowingResult();
            });
        }
        else
        {
            FinishShowingResult();
        }
    }
    
    /// <summary>
    /// Before closing, if the chosen bot is not a friend and still has a pending request, the user
    /// detail view is shown, and its finish action completes the result. In every other case the
    /// result completes immediately.
    /// </summary>
    private void FinishShowingResult()
    {
		Profile profile = ProfileManager.GetInstance().currentProfile;
		Bot cb = profile.chosenBot;
		if (cb != null)
		{
			// The Lua event is raised once the detail view has been shown.
			if (!cb.is_friend && cb.request != PendingRequest.None)
			{
				userDetailView.didFinishActionDelegate = () =>
				{
					DidFinishShowingResult();
				};
                userDetailView.SetUserData(cb);
                userDetailView.ShowWithDetail(UserDetailViewType.Wanderer, true, () =>
                {
                    PLLuaManager.GetInstance().RaiseEvent("OnOpenFriendRequestDialog");
                });
			}
			else
			{
				DidFinishShowingResult();
			}
		}
		else
		{
			DidFinishShowingResult();
		}
    }

    /// <summary>
    /// Blocks taps, hides the hint, and plays the animated Hide. The caller's delegate runs only
    /// after this object has been deactivated.
    /// </summary>
    private void DidFinishShowingResult()
    {
        EnableInput(false);
        tapToNext.SetActive(false);
        Hide(true, () =>
        {
            if (didFinishShowingResultDelegate != null)
            {
                didFinishShowingResultDelegate();
            }
        });
    }

    /// <summary>
    /// Only stores the flag. DidPressOverlay is where it is read.
    /// </summary>
    private void EnableInput(bool isEnabled)
    {
        isInputEnabled = isEnabled;
    }

    /// <summary>
    /// Handles each tap on the overlay. It works through the page blocks using a local copy of the
    /// page index. When a page has nothing left to show, the copy is incremented so the next block
    /// runs in the same tap. For example, on page 0 with no materials or monsters, one tap can fall
    /// through to page 3. A block that starts an animation or a page turn leaves the copy
    /// unchanged, so the later blocks are skipped.
    /// </summary>
    private void DidPressOverlay()
    {
        if (!isInputEnabled)
        {
            return;
        }
        // Every accepted tap disables input. Whatever the tap triggers must re-enable it before
        // another tap is accepted.
        EnableInput(false);

        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        int pageIndex = currentPageIndex;
        // The order on page 0 follows the count-up stages: skip the gold count-up, then skip the
        // pause before exp, then skip the exp count-up, then open the PvP dialog if it is still
        // pending, and only then leave the page.
        if (pageIndex == 0)
        {
            if (totalGoldIndicator.IsInProgress())
            {
                totalGoldIndicator.SkipProgress();
                earnedGoldIndicator.SetValue((int)totalGoldIndicator.GetCurrentValue() - prevGold);
                goldAbilityBonusIndicator.SkipProgress();
            }
            else if (waitingForIncreaseExpAnimation != null)
            {
                waitingForIncreaseExpAnimation.Stop();
                StartExpIncreasing();
            }
            else if (totalExpIndicator.IsInProgress())
            {
                totalExpIndicator.SkipProgress();
                earnedExpIndicator.SetValue((int)totalExpIndicator.GetCurrentValue() - prevExp);
                expAbilityBonusIndicator.SkipProgress();
            }
            else if (!isPvpResultFinished)
            {
                pvpResultDialogObj = UnityEngine.Object.Instantiate(pvpResultPrefab) as GameObject;
                pvpResultDialogObj.transform.parent = this.transform;
                pvpResultDialogObj.transform.localScale = Vector3.one;
                pvpResultDialogObj.transform.localPosition = new Vector3(0f, 0f, -10f);
                PvpResultDialogController pvpResult = pvpResultDialogObj.GetComponent<PvpResultDialogController>();
                pvpResult.Show(true);
            }
            else
            {
                // Also marked here so that result slot long presses work even if the tap arrives
                // before DidFinishExpIncreasing has set the flag.
                isPage1Finished = true;
                if (receivedMaterials.Count >= 1)
                {
                    ShowPage(1, true);
                }
                else
                {
                    // With no materials, the page is not turned. The tap falls into the page 1
                    // block, which decides whether monsters can be shown.
                    ++pageIndex;
                }
            }
        }
        // The page 1 block handles both a real tap on page 1 and a fall-through from page 0.
        if (pageIndex == 1)
        {
            if (showingReceivedMaterialsAnimation != null)
            {
                showingReceivedMaterialsAnimation.Stop();
                DidShowReceivedMaterial(false);
            }
            else if (receivedMonsters.Count >= 1)
            {
                ShowPage(2, true);
            }
            else
            {
                ++pageIndex;
            }
        }
        // A non-null monster reveal animation is stopped, and the rest are shown without
        // animation. Otherwise the tap turns to the inventory page or falls through.
        if (pageIndex == 2)
        {
            if (showingReceivedMonstersAnimation != null)
            {
                showingReceivedMonstersAnimation.Stop();
                DidShowReceivedMonster(false);
            }
            else if (receivedInventoryItems.Count >= 1)
            {
                ShowPage(3, true);
            }
            else
            {
                ++pageIndex;
            }
        }
        // While any inventory item is still pending or animating, the tap skips them all.
        // Otherwise it starts the reward chain.
        if (pageIndex == 3)
        {
            if (showingReceivedInventoriesAnimation != null || IsShowingReceivedInventoriesAnimationInProgress())
            {
                SkipShowingReceivedInventories();
            }
            else
            {
                ShowMissionResult(true);
                // Moves the page index past 3, so later taps match no page block and cannot start
                // the reward chain a second time.
                ++currentPageIndex;
            }
        }
    }

    /// <summary>
    /// Opens the info dialog that matches the card's kind: monster info for monsters, material info
    /// for materials. Each is opened only if its dialog exists.
    /// </summary>
    private void MonsterCardDidPressLong(MonsterCard sender)
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }
        if (sender.IsMonster())
        {
            MonsterData monsterData = sender.GetMonsterData();
            if (monsterInfoUI != null)
            {
                monsterInfoUI.EnableFavoriteButton(false);
                monsterInfoUI.Show(monsterData, null, true, true, true, false, false);
            }
        }
        else if (sender.IsMaterial())
        {
            MaterialData materialData = sender.GetMaterialData();
            if (materialInfoUI != null)
            {
                monsterInfoUI.EnableFavoriteButton(false);
                materialInfoUI.Show(materialData);
            }
        }
    }

    /// <summary>
    /// Ignored until page 0's count-up has finished. After that, it opens monster info with both
    /// the slot's base data and its new data.
    /// </summary>
    private void ResultMonsterSlotDidPressLong(ResultMonsterSlot sender)
    {
        if (!isPage1Finished)
        {
            return;
        }
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }
        if (monsterInfoUI != null)
        {
            monsterInfoUI.EnableFavoriteButton(false);
            monsterInfoUI.Show(sender.baseMonsterData, sender.newMonsterData);
        }
    }
}
