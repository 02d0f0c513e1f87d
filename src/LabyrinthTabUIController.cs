/*
 * Drives the home map tab. Button delegates from the region view lead to handlers that push detail
 * views onto the inherited navigation stack. Selection handlers store the chosen labyrinth, raid,
 * PvP opponent and helper bot in fields that later entry requests read. Stamina and TP are checked
 * before moving on, with restoration offered through items or premium currency. Starting a normal
 * or PvP entry sets mbWaitingForLabyrinth and clears mbFinishedQuery and mbFogFinished; the entry
 * code and the fog callback each set one back, and Update hands off to the lobby once both are
 * set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LabyrinthTabUIController : GameUINavigationController {
	
    /// <summary>
    /// Activated and faded up to full alpha while hiding, so it covers the sub-views before they
    /// are switched off; faded down and deactivated again when Show finishes.
    /// </summary>
    [SerializeField] private GameObject overlayBackground;
	[SerializeField] private NewsListViewController newsListView;

	/// <summary>
	/// Becomes rootUI in Init, so the base navigation controller pops back to it, and its button
	/// delegates start most of the navigation in this class.
	/// </summary>
	public RegionViewController mRegionViewGroup;
	[SerializeField] private EventListViewController eventListView;
	[SerializeField] private EventDetailViewController eventDetailView;
	[SerializeField] private RaidListViewController raidListView;
	[SerializeField] public TraversalEventViewController traversalEventView;
	[SerializeField] private SpotDetailViewController spotDetailView;
	[SerializeField] private ChooseBotListViewController chooseBotListView;
	public MapDetailViewController mMapDetailViewGroup;
	[SerializeField] private PremiumCurrencyShopViewController premiumCurrencyShopView;
	[SerializeField] private PvpViewController pvpView;
	[SerializeField] private PvpEditDeckUIController pvpEditDeckUI;

	
	/// <summary>
	/// Starts true so no entry is pending. An entry attempt sets it false and sets it true again
	/// only once the server result has been stored; Update needs it true together with
	/// mbFogFinished before handing off.
	/// </summary>
	private bool mbFinishedQuery = true;
	/// <summary>
	/// Holds the current overlay fade so Show and Hide can stop it before starting their own,
	/// keeping two fades from driving the overlay at once.
	/// </summary>
	private ABGAction showingAnimation;

	[SerializeField] private GameObject prefabBingoResult;

    /// <summary>
    /// Created once from prefabBingoResult in Init and parented under this object; csBingoResult is
    /// its controller component and is pushed like any other sub-view.
    /// </summary>
    private GameObject objBingoResult;
    private BingoCardViewController csBingoResult;
    [SerializeField]private GameObject objBingoButton;

	/// <summary>
	/// Set when a labyrinth entry starts and cleared on failure or when Update hands off;
	/// PrepareToEnterLabyrinth and PrepareToEnterRaid return early while it is set, so repeated
	/// presses do nothing.
	/// </summary>
	private bool mbWaitingForLabyrinth;
	/// <summary>
	/// Set only by FogFinished, from the lobby fog callback or from the end of the PvP fade.
	/// </summary>
	private bool mbFogFinished;


    #region data

    /// <summary>
    /// Set from the pressed map button and cleared for raid and PvP entries; when non-null,
    /// EnterLabyrinth copies its missions into the labyrinth data it stores.
    /// </summary>
    private LabyrinthJSON _selectedLabyrinthData;
    public LabyrinthJSON selectedLabyrinthData
    {
        get { return _selectedLabyrinthData; }
    }

    /// <summary>
    /// Sent with the enter request and written into the Lua context. It is null after a raid is
    /// chosen, empty after ResetSelection, and a fixed ID when PvP starts.
    /// </summary>
    private string mSelectedLabyrinthID = "-1";
    private string mSelectedLabyrinthName;
    /// <summary>
    /// Compared with the current stamina before entry; the stamina restoration helpers also use it
    /// as the amount to reach.
    /// </summary>
    private int mStaminaCost;
    private int mSelectedLabyrinthEnemryLevel = 1;

    /// <summary>
    /// When non-null, PrepareToEnterLabyrinth routes to the raid path and selectedLabyrinthName
    /// reports the raid's name instead of the labyrinth's.
    /// </summary>
    private Raid selectedRaid;
    /// <summary>
    /// TP the player chose to spend on a raid; stored only after the current battle points were
    /// found to cover it, and sent unchanged with the raid entry request.
    /// </summary>
    private int raidTPAmount;
    public string selectedLabyrinthName
    {
        get
        {
            if (selectedRaid != null)
            {
                return selectedRaid.name;
            }
            else
            {
                return mSelectedLabyrinthName;
            }
        }
    }

    /// <summary>
    /// Opponent chosen in the PvP view; EnterPvpLabyrinth reads it to decide between an NPC level
    /// and a user ID.
    /// </summary>
    public PvpOpponentJSON selectedPvpOpponent;
    /// <summary>
    /// A null bot means no helper; the entry requests then send null user and leader monster IDs.
    /// </summary>
    public Bot chosenBot;

    #endregion data
	#region マップ遷移

	private ABGAction showingTitleAnimation;

	private void OnEnable()
	{
		// Requests placement content for the home entry placement each time this object becomes
		// active, so every Show after a Hide repeats the request.
		FiveRocksUnity.FiveRocks.RequestPlacementContent("enter@home");
	}

	/*
	 * The Init function only does the first initialization of the LabyrinthTabUIController
	 * It hides all elements
	 */
	public void Init()
	{
		// The base navigation returns to the region view through rootUI. The bingo view must be
		// created before the Hide call below, because Hide also hides csBingoResult.
		rootUI = mRegionViewGroup;
        if(objBingoResult == null && prefabBingoResult != null)
        {
            objBingoResult = GameObject.Instantiate(prefabBingoResult) as GameObject;
            objBingoResult.transform.parent = this.transform;
            objBingoResult.transform.localScale = prefabBingoResult.transform.localScale;
            objBingoResult.transform.localPosition = prefabBingoResult.transform.localPosition;

            // The component is looked up only once, so a later Init reuses both the instance and
            // its controller.
            if(csBingoResult == null)
            {
                csBingoResult = objBingoResult.GetComponent<BingoCardViewController>();
                csBingoResult.SetNavigationUI(this);

            }
        }

		// The non-animated Hide hides every sub-view at once and deactivates this object, so the
		// tab starts closed.
		Hide(false, null);
		HideBackButton(false);

		newsListView.Init();
		HideNewsListView(false);

		mRegionViewGroup.Init();
		// Every region-view button is routed to a handler in this class; without these assignments
		// the map buttons would not navigate.
		mRegionViewGroup.didPressContinentButtonDelegate = DidPressContinentButton;
		mRegionViewGroup.didPressSpotButtonDelegate = DidPressSpotButton;
		mRegionViewGroup.didPressEventButtonDelegate = DidPressEventButton;
		mRegionViewGroup.didPressRaidButtonDelegate = DidPressRaidButton;
		mRegionViewGroup.didPressPvpButtonDelegate = DidPressPvpButton;
		mRegionViewGroup.didPressBingoInfoButtonDelegate = DidPressBingoInfoButton;

		spotDetailView .Init();
		eventListView.Init();
		eventListView.didPressEventListItemDelegate = DidPressEventListItem;
		eventDetailView.Init();

		raidListView.Init();

		traversalEventView .Init();

		chooseBotListView.Init();
		premiumCurrencyShopView.Init();

		pvpView.Init();
		pvpView.didPressOpponentButtonDelegate = DidPressPvpOpponentButton;
		pvpEditDeckUI.Init();

		// Clears PvP mode so PrepareToEnterLabyrinth takes the stamina path until PvP is started
		// again.
		PvpDataMngr.GetInstance ().SetPvp (false);

        csBingoResult.Init();

	}

	private void OnClick()
	{
	}

	
	
	/// <summary>
	/// Polls each frame. Whichever of the entry result and the fog finishes last releases the
	/// handoff, and the wait flag is cleared before calling the lobby so the handoff happens once.
	/// </summary>
	private void Update()
	{
		if (mbWaitingForLabyrinth) {
            if (mbFinishedQuery && mbFogFinished)
            {
                mbWaitingForLabyrinth = false;
                LobbyUIController.GetInstance().EnterLabyrinth();
            }
		} 
		// The back-button check runs only while the world map is showing.
		if (mRegionViewGroup != null) {
			if (!mRegionViewGroup.IsWorldMapHidden()) {
				CheckIfBackButtonIsPressed();
			}
		}
		
	}
	
	/// <summary>
	/// Returns early when the lobby shows a capacity alert, closing the sub menu and ending the
	/// lobby transition. Otherwise the continents are fetched and the same callback is passed for
	/// success and failure, so the tab opens either way. The overlay then fades to an alpha of
	/// 0.001 over 0.2 seconds, or is set to 1 without animation; in both cases OnEnterHome is
	/// raised, the caller is notified and the overlay is deactivated.
	/// </summary>
	public override void Show(bool animated, Action didFinishDelegate = null)
	{
        if (LobbyUIController.GetInstance().ShowCapacityAlertIfNecessary(false, true))
		{
            SocialBarUIController.GetInstance().HideSubMenu(false);
            LobbyUIController.GetInstance().EndTransition();
			return;
		}
        
		if (showingAnimation!=null)
		{
			showingAnimation.Stop();
		}

		System.Action showingAnimationFinished = delegate() {
			gameObject.SetActive(true);
			
			// show social bar and stamina
			if(!mRegionViewGroup.IsHidden() && !IsWorldMapHidden())
			{
				SocialBarUIController.GetInstance().SetTitle("ホーム");
				SocialBarUIController.GetInstance().ShowSubMenu(animated);
			}
			// Passes no completion callback, so the fade below starts without waiting for the
			// continent effects.
			mRegionViewGroup.ApplyClearedContinentEffects(null);
			
			System.Action showingTitleAnimationFinished = delegate() {
                PLLuaManager.GetInstance().RaiseEvent("OnEnterHome");
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
				overlayBackground.SetActive(false);
			};
			
			#region オーバーレイをフェードさせる
			if (animated)
			{
				float backgroundFadeDurationInSeconds = 0.2f;
				showingAnimation = ABGActionNGUITweenColorAlphaRecursive.ActionTo(overlayBackground,backgroundFadeDurationInSeconds,0.001f).Play(showingTitleAnimationFinished);
			}
			else
			{
                GameUIUtility.SetAlphaRecursively(overlayBackground, 1);
				showingTitleAnimationFinished.Invoke();
			}
			#endregion
			
		};
		
        LobbyUIController.GetInstance().GetContinents(showingAnimationFinished, showingAnimationFinished);
	}
	
	/// <summary>
	/// Refuses to close while the map detail view or the PvP deck editor is showing without a
	/// leader monster; the check shows its own alert and the lobby transition is cancelled.
	/// Otherwise the overlay fades to full alpha over 0.2 seconds, or is set to 1 at once, and only
	/// then are all sub-views hidden without animation, this object deactivated and the caller
	/// notified.
	/// </summary>
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
        if (!mMapDetailViewGroup.IsHidden() && !CheckIsLeaderMonsterSet())
        {
            LobbyUIController.GetInstance().CancelTransition();
            return;
        }
		if (!pvpEditDeckUI.IsHidden() && !pvpEditDeckUI.CheckIsLeaderMonsterSet())
		{
            LobbyUIController.GetInstance().CancelTransition();
			return;
		}

		if (showingAnimation!=null)
		{
			showingAnimation.Stop();
		}
		// The sub menu belongs to the region view, so it is hidden only when that view is showing.
		if (!mRegionViewGroup.IsHidden()) {
			SocialBarUIController.GetInstance().HideSubMenu(animated);
		}
		HideTitle(animated);

		System.Action hideAnimationFinished = delegate() {

			mRegionViewGroup.Hide(false, null);
			eventListView.Hide(false, null);
			eventDetailView.Hide(false, null);
			raidListView.Hide(false, null);
			traversalEventView .Hide(false, null);
			spotDetailView.Hide(false, null);
			chooseBotListView.Hide(false, null);
			mMapDetailViewGroup.Hide(false, null);
			premiumCurrencyShopView.Hide(false, null);

			pvpView.Hide(false, null);
			pvpEditDeckUI.Hide(false, null);

			csBingoResult.Hide(false, null);

			gameObject.SetActive(false);
			
			if (didFinishDelegate!=null)
			{
				didFinishDelegate();
			}
		};

		// Activated before the fade so it covers the views while they are switched off in the
		// callback.
		overlayBackground.SetActive(true);

		if (animated)
		{
			float backgroundFadeDurationInSeconds = 0.2f;
			showingAnimation = ABGActionNGUITweenColorAlphaRecursive.ActionTo(overlayBackground,backgroundFadeDurationInSeconds,1.0f).Play(hideAnimationFinished);
		}
		else
		{
            GameUIUtility.SetAlphaRecursively(overlayBackground, 1);
			hideAnimationFinished.Invoke();
		}
	}
	
	/// <summary>
	/// Uses activeSelf, so the answer reflects this object's own flag and not whether a parent is
	/// inactive.
	/// </summary>
	public override bool IsHidden()
	{
		return !gameObject.activeSelf;
	}
		
	/// <summary>
	/// The base pop is always animated, whatever animated is. The third argument keeps the back
	/// button only in the continent view, where the region view shows but the world map is hidden.
	/// The callback reads ui, which is assigned when base.PopUI returns, so it sees the returned
	/// view only if the callback runs after that.
	/// </summary>
	public override GameUIController PopUI (bool animated, Action didFinishDelegate = null, bool hidesBackButtonIfNecessary = true)
	{
		GameUIController ui = null;
		
		Action otherDelegate = delegate () {
            // Restores the home title, sub menu and news list and rechecks the raid event when the
            // return lands on the visible world map.
            if (ui == mRegionViewGroup && !mRegionViewGroup.IsWorldMapHidden())
			{
				SocialBarUIController.GetInstance().SetTitle("ホーム");
				SocialBarUIController.GetInstance().ShowSubMenu(animated);
				if (IsNewsListViewHidden())
				{
					ShowNewsListView(animated);
				}
				LobbyUIController.GetInstance().CheckRaidEvent();
			}
		};
		
		ui = base.PopUI(true, otherDelegate, !(!mRegionViewGroup.IsHidden() && IsWorldMapHidden()));
        // A raid list still showing means the region view was moved aside by ShowRaidListView, so
        // it is shown again without animation. A raid list result keeps the back button hidden;
        // any other result shows it.
        if (ui == mRegionViewGroup)
		{
			if (!raidListView.IsHidden()) {
				mRegionViewGroup.Show (false, null);
			}
			if (!IsWorldMapHidden()) {
				HideTitle(animated);
			}
		}else if (ui == raidListView) {
			HideBackButton(true);
		} else {
			ShowBackButton(true);
		}
        return ui;
	}
	
	/// <summary>
	/// In the continent view, the stack is cleared without animation and the world map is brought
	/// back; the caller is notified after the map transition. Otherwise the leader-monster checks
	/// may stop the pop, the world map is shown, animated only if it was hidden, and the sub menu
	/// is shown in the base completion only when the map was not animated.
	/// </summary>
	public override void PopToRoot(bool animated, Action didFinishDelegate = null)
	{
		if (!mRegionViewGroup.IsHidden() && mRegionViewGroup.IsWorldMapHidden())
		{
			base.PopToRoot(false, null);
			ShowWorldMap(animated, delegate () {
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
			});
			return;
		}
		if (!mMapDetailViewGroup.IsHidden() && !CheckIsLeaderMonsterSet())
		{
			return;
		}
		if (!pvpEditDeckUI.IsHidden() && !pvpEditDeckUI.CheckIsLeaderMonsterSet())
		{
			return;
		}
		bool showsWorldMapWithAnimation = animated && IsWorldMapHidden();
		ShowWorldMap(showsWorldMapWithAnimation);
		
		base.PopToRoot(animated, delegate () {
            if (!showsWorldMapWithAnimation)
            {
			    SocialBarUIController.GetInstance().ShowSubMenu(animated);
            }
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}
	
	public override void SetTitle(string text)
	{
		// Splits at the first newline into at most two parts: "A\nB\nC" gives title "A" and
		// subtitle "B\nC". Text without a newline only replaces the subtitle and leaves the title
		// as it was.
		string[] texts = text.Split(new char[] {'\n'}, 2);
		
		if (texts.Length >= 2)
		{
			SocialBarUIController.GetInstance().SetTitle(texts[0]);
			SocialBarUIController.GetInstance().SetSubTitle(texts[1]);
		}
		else
		{
			SocialBarUIController.GetInstance().SetSubTitle(text);
		}
	}

	/// <summary>
	/// This controller's title is the social bar's subtitle, so ShowTitle and HideTitle act on the
	/// subtitle only.
	/// </summary>
	public override void ShowTitle(bool animated)
	{
		SocialBarUIController.GetInstance().ShowSubTitle(animated);
	}

	public override void HideTitle(bool animated)
	{
		SocialBarUIController.GetInstance().HideSubTitle(animated);
	}
	
	// 新着情報
	public void ShowNewsListView(bool animated, Action didFinishDelegate = null)
	{
		// Does nothing when the list is already showing or when the Lua flag
		// Flag.isGachaTutorialEnded is false, which is also the default when the flag is missing.
		if (!IsNewsListViewHidden())
		{
			return;
		}
        if (!PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded", false))
        {
            return;
        }
        // The view can end up hidden after Show; in that case control goes to HideNewsListView
        // instead of calling the delegate directly.
        newsListView.Show(animated, () =>
            {
                if (!newsListView.IsHidden())
                {
                    if (didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                }
                else
                {
                    HideNewsListView(animated, didFinishDelegate);
                }
            });

	}

	/// <summary>
	/// Returns without calling didFinishDelegate when the list is already hidden.
	/// </summary>
	public void HideNewsListView(bool animated, Action didFinishDelegate = null)
	{
		if (IsNewsListViewHidden())
		{
			return;
		}
		newsListView.Hide(animated, didFinishDelegate);
	}

	public bool IsNewsListViewHidden()
	{
		return newsListView.IsHidden();
	}

	/// <summary>
	/// Thin wrappers that forward to the region view, which owns the world map state.
	/// </summary>
	public void ShowWorldMap(bool animated, Action didFinishDelegate = null)
	{
		mRegionViewGroup.ShowWorldMap(animated, didFinishDelegate);
	}
	
	public void HideWorldMap(bool animated, Action didFinishDelegate = null)
	{
		mRegionViewGroup.HideWorldMap(animated, didFinishDelegate);
	}
	
	public bool IsWorldMapHidden()
	{
		return mRegionViewGroup.IsWorldMapHidden();
	}


	/// <summary>
	/// The sub menu and news list are hidden and the back button shown before the transition
	/// starts; OnEnterContinentView is raised only when the transition completes.
	/// </summary>
	public void ShowContinentView (string continentID, bool animated, Action didFinishDelegate = null)
	{
		SocialBarUIController.GetInstance().HideSubMenu(animated);
		HideNewsListView (animated);
		ShowBackButton(animated);

		mRegionViewGroup.TransitContinentTo (continentID, animated, () => {
            PLLuaManager.GetInstance().RaiseEvent("OnEnterContinentView");
			if (didFinishDelegate!=null)
			{
				didFinishDelegate();
			}
		});
	}
	
	/// <summary>
	/// Push pattern shared by the Show methods below: after the push, a view that is visible
	/// reports success to the caller, while a view that hid itself during its own show is popped
	/// straight away with the caller's delegate passed on.
	/// </summary>
	public void ShowEventListView(bool animated, Action didFinishDelegate = null)
	{
        SocialBarUIController.GetInstance().HideSubMenu(animated);
        HideNewsListView(animated);
		
		PushUI(eventListView, animated, () => {
			if (!eventListView.IsHidden()) {
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
			} else {
	            PopUI(animated, didFinishDelegate);
			}
		});
	}

    /// <summary>
    /// isBingoExec stays set while the bingo data is fetched and is cleared on both success and
    /// failure, so DidPressBingoInfoButton ignores presses in between. The view is started for the
    /// home context before it is pushed.
    /// </summary>
    public void ShowBingoInfoView(bool animated, Action didFinishDelegate = null)
    {
        isBingoExec = true;
        csBingoResult.GetBingoDataForHome(() =>
            {
                csBingoResult.InitStartFromHome();

                SocialBarUIController.GetInstance().HideSubMenu(animated);
                HideNewsListView(animated);

                PushUI(csBingoResult, animated, () => {
                    if (!csBingoResult.IsHidden()) {
                        if (didFinishDelegate!=null)
                        {
                            didFinishDelegate();
                        }
                    } else {
                        PopUI(animated, didFinishDelegate);
                    }
                });

                isBingoExec = false;
            },
            () =>
            {
                isBingoExec = false;
            });
    }
    
	/// <summary>
	/// The news list stays up only when the PvP view says it can be shown alongside it.
	/// </summary>
	public void ShowPvpView(bool animated, Action didFinishDelegate = null)
	{
		SocialBarUIController.GetInstance().HideSubMenu(animated);
		if (!pvpView.CanShowNewsListView())
		{
			HideNewsListView(animated);
		}
		
		PushUI(pvpView, animated, () => {
			if (!pvpView.IsHidden()) {
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
			} else {
				PopUI(animated, didFinishDelegate);
			}
		});
	}

	/// <summary>
	/// Refreshes only the PvP and map detail views, and only while they are showing.
	/// </summary>
	public void UpdateViews()
	{
		if (!pvpView.IsHidden()) {
			pvpView.UpdateView();
		}
		if (!mMapDetailViewGroup.IsHidden()) {
			mMapDetailViewGroup.UpdateView();
		}
	}




	
	/// <summary>
	/// Pushes nothing until the region request returns. The region is wrapped in a temporary
	/// SpotJSON carrying its name and a one-element region ID list, then handed to the detail view
	/// together with the region data.
	/// </summary>
	public void ShowEventDetailView(string regionID, bool animated = true, Action didFinishDelegate = null)
	{
		RegionManager.GetInstance().ShowRegionRequest (regionID, delegate(RegionJSON region) 
		{
			SpotJSON tmpSpot = new SpotJSON();
			tmpSpot.name = region.name;
			tmpSpot.region_ids = new string[] {regionID};
			eventDetailView.SetSpotData(tmpSpot);
			eventDetailView.SetRegionData(region);

			SocialBarUIController.GetInstance().HideSubMenu(animated);
			HideNewsListView(animated);
            
			PushUI(eventDetailView, animated, () => {
				if (!eventDetailView.IsHidden()) {
					if (didFinishDelegate!=null)
					{
						didFinishDelegate();
					}
				} else {
					PopUI(animated, didFinishDelegate);
				}
			});
		});
	}
	
	/// <summary>
	/// The region view is locked while the raid list is pushed and unlocked in the push callback.
	/// On success it is moved to the opposite side without animation; PopUI shows it again while
	/// the raid list is up.
	/// </summary>
	public void ShowRaidListView(string regionID, bool animated = true, Action didFinishDelegate = null)
	{
		RegionManager.GetInstance().ShowRegionRequest (regionID, delegate(RegionJSON region) 
		{
			mRegionViewGroup.Lock();
			SpotJSON tmpSpot = new SpotJSON();
			tmpSpot.name = region.name;
			tmpSpot.region_ids = new string[] {regionID};
			raidListView.SetSpotData(tmpSpot);
			raidListView.SetRegionData(region);

			SocialBarUIController.GetInstance().HideSubMenu(animated);
			HideNewsListView(animated);
			// The raid list has its own back handling, and ShowBackButton also refuses while it is
			// visible.
			HideBackButton(animated);

			PushUI(raidListView, animated, () => {
				mRegionViewGroup.Unlock();
				if (!raidListView.IsHidden()) {
					mRegionViewGroup.HideToOppositeSide(false);
					if (didFinishDelegate!=null)
					{
						didFinishDelegate();
					}
				} else {
					PopUI(animated, didFinishDelegate);
				}
			});
		});
	}
	
	public void ShowTraversalEventView(string continentID, bool animated, Action didFinishDelegate = null)
	{
        // A missing or non-attendable continent pops the current view instead of pushing, and the
        // caller's delegate goes to that pop.
        ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
        if (continent == null || continent.attendable == false)
        {
            PopUI(animated, didFinishDelegate);
            return;
        }
        else
        {
            traversalEventView.SetUp(continentID);
        }
        
        SocialBarUIController.GetInstance().HideSubMenu(animated);
        HideNewsListView(animated);
		
        PushUI(traversalEventView, animated, () => {
            if (!traversalEventView.IsHidden()) {
                // As with the raid list, the region view is moved aside once the traversal view is
                // confirmed visible.
                mRegionViewGroup.HideToOppositeSide(false);
                if (didFinishDelegate!=null)
                {
                    didFinishDelegate();
                }
            } else {
                PopUI(animated, didFinishDelegate);
            }
        });
	}


	/// <summary>
	/// The spot data comes from the continent manager's lookup by ID and is set on the view before
	/// the push.
	/// </summary>
	public void ShowSpotDetailView(string spotID, bool animated, Action didFinishDelegate = null)
	{
        SpotJSON spotJSON = ContinentManager.GetInstance().FindSpot(spotID);

        spotDetailView.SetSpotData(spotJSON);

        SocialBarUIController.GetInstance().HideSubMenu(animated);
        HideNewsListView(animated);


            PushUI(spotDetailView, animated, () => {
                if (!spotDetailView.IsHidden()) {
                    if (didFinishDelegate!=null)
                    {
                        didFinishDelegate();
                    }
                } else {
                    PopUI(animated, didFinishDelegate);
                }
            });
	}
	
	public void ShowBotListView(bool animated, Action didFinishDelegate = null)
	{
		// The back button is shown right after the push starts, not in its completion.
		PushUI(chooseBotListView, animated, () => {
			if (!chooseBotListView.IsHidden()) {
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
			} else {
				PopUI(animated, didFinishDelegate);
			}
		});
		
		ShowBackButton(animated);
	}
	
	/// <summary>
	/// The map detail, PvP deck editor and shop views use the same push pattern; the map detail
	/// view is where the labyrinth or raid entry buttons lead.
	/// </summary>
	public void ShowMapDetailView(bool animated, Action didFinishDelegate = null)
	{
		PushUI(mMapDetailViewGroup, animated, () => {
			if (!mMapDetailViewGroup.IsHidden()) {
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
			} else {
				PopUI(animated, didFinishDelegate);
			}
		});
	}

	public void ShowPvpEditDeckUI(bool animated, Action didFinishDelegate = null)
	{
		PushUI(pvpEditDeckUI, animated, () => {
			if (!pvpEditDeckUI.IsHidden()) {
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
			} else {
				PopUI(animated, didFinishDelegate);
			}
		});
	}
	
	public void ShowPremiumCurrencyShopView(bool animated, Action didFinishDelegate = null)
	{
		PushUI(premiumCurrencyShopView, animated, () => {
			if (!premiumCurrencyShopView.IsHidden()) {
				if (didFinishDelegate!=null)
				{
					didFinishDelegate();
				}
			} else {
				PopUI(animated, didFinishDelegate);
			}
		});
	}


	/// <summary>
	/// Clears every selection field so the next entry starts fresh; the enemy level keeps its last
	/// value.
	/// </summary>
	public void ResetSelection()
	{
		_selectedLabyrinthData = null;
		mSelectedLabyrinthID = string.Empty;
		mSelectedLabyrinthName = string.Empty;
		mStaminaCost = 0;
		selectedRaid = null;
		selectedPvpOpponent = null;
		raidTPAmount = 0;
		chosenBot = null;
	}

    /// <summary>
    /// Passes the ID through unchanged, including the default null.
    /// </summary>
    public ContinentUIController GetContinentUI(string contientID = null)
    {
        return mRegionViewGroup.GetContinentUI(contientID);
    }

	/// <summary>
	/// Exposes the spot detail view so other code can reach it without a serialized reference of
	/// its own.
	/// </summary>
	public SpotDetailViewController spotDetailViewController
	{
		get
		{
			return spotDetailView;
		}
	}


	#endregion


	#region ButtonCallBacks

	/// <summary>
	/// AudioManager.GetInstance() is tested as a Unity object, so here and in the other handlers
	/// the sound is skipped when no audio manager exists and the action still runs.
	/// </summary>
	private void DidPressEventButton()
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		ShowEventListView(true);
	}
	
	private void DidPressPvpButton()
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		ShowPvpView(true);
	}
	
	/// <summary>
	/// Choosing an opponent opens the map detail view, which is shared with normal labyrinth entry.
	/// </summary>
	private void DidPressPvpOpponentButton()
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		ShowMapDetailView(true);
	}
	
	/// <summary>
	/// Each monster type may appear only once in the PvP deck: null slots and empty master IDs are
	/// skipped, and the first repeat shows an alert and, after OK, opens the deck editor. For
	/// masters A, null, B, A the check stops at the fourth slot. A valid deck clears the labyrinth
	/// data, sets a fixed labyrinth ID and enters through the PvP branch of
	/// PrepareToEnterLabyrinth.
	/// </summary>
	private void DidPressPvpStartButton()
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		Profile profile = ProfileManager.GetInstance().currentProfile;
		
		List<string> existsMonsterIDs = new List<string>();
		for (var i = 0; i < profile.pvp.deck.monsters.Count; i++) {
			MonsterJSON tmpMonster = profile.pvp.deck.monsters[i];
			if (tmpMonster == null) {
				continue;
			}
			string masterID = tmpMonster.master_id;
			if (string.IsNullOrEmpty(masterID)) {
				continue;
			}
			if (existsMonsterIDs.Contains(masterID)) {
				ABGAlertView.Show(string.Empty, "同種のモンスターは\n1体しかセットできません。", "OK", delegate() {
					DidPressEditPvpDeckButton ();
				}, true, 0);
				return;
			}
			existsMonsterIDs.Add (masterID);
		}

		_selectedLabyrinthData = null;
		mSelectedLabyrinthID = "12021";
		PrepareToEnterLabyrinth();

		PvpDataMngr.GetInstance ().LoadingStart ();
	}

	/// <summary>
	/// Set while ShowBingoInfoView waits for bingo data; blocks further bingo presses until either
	/// of its callbacks clears it.
	/// </summary>
	bool isBingoExec = false;
    private void DidPressBingoInfoButton()
    {
        if(isBingoExec)
        {
            return;
        }

        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }
        ShowBingoInfoView(true);
    }
    
	/// <summary>
	/// Nothing beyond the sound happens when the lobby reports no current raid event.
	/// </summary>
	private void DidPressRaidButton()
	{
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		RaidEvent currentRaidEvent = LobbyUIController.GetInstance ().GetCurrentRaidEvent ();

		if (currentRaidEvent != null) {
			ShowRaidListView (currentRaidEvent.region_id, true);
		}
	}
	
	/// <summary>
	/// An item without a region ID is ignored before any sound plays. Regions that belong to a
	/// traversal-event continent open the traversal view, and DidShow is called once it has been
	/// pushed; all others open the event detail view.
	/// </summary>
	private void DidPressEventListItem(EventListItem sender)
	{
		string regionID = sender.GetRegionID();
		if (regionID == null) {
			return;
		}
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

        ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesRegion(regionID);
        if(continent != null && ContinentManager.GetInstance().IsContinentForTraversalEvent(continent.id))
        {
            ShowTraversalEventView(continent.id, true, () =>
            {
                this.traversalEventView.DidShow(true);
            });
        }
        else
        {
            ShowEventDetailView(regionID, true);
        }
	}


	public void DidPressEventDetailListItem(MapButtonUIController sender)
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
        // Copies the whole selection from the pressed button and writes the level and ID into the
        // Lua context for scripts. The raid and opponent are cleared so that a later entry takes
        // the labyrinth path.
        _selectedLabyrinthData = sender.labyrinthData;
		mSelectedLabyrinthID = sender.labyrinthID;
		mSelectedLabyrinthEnemryLevel = sender.labyrinthLevel;
		PLLuaManager.GetInstance().luaContext["selectedLabyrinthEnemryLevel"]  = mSelectedLabyrinthEnemryLevel; 
		PLLuaManager.GetInstance().luaContext["selectedLabyrinthID"]  = mSelectedLabyrinthID; 
		mSelectedLabyrinthName = sender.title;
		mStaminaCost = sender.staminaCost;
		selectedRaid = null;
		selectedPvpOpponent  = null;
		int currentStamina = ProfileManager.GetInstance().CalculateCurrentStaminaPoint();
		// With stamina 8 and a cost of 10, the restore suggestion appears. No continuation is
		// passed, so the bot list does not open by itself after restoring.
		if (currentStamina >= mStaminaCost) {
			ShowBotListView(true);
		} else {
			SuggestToRestoreStamina();
		}
	}
	
	/// <summary>
	/// The labyrinth ID becomes null and the raid is stored, so PrepareToEnterLabyrinth later
	/// routes to PrepareToEnterRaid. The raid list then shows its attendee list.
	/// </summary>
	public void DidPressRaidListItem(Raid raid)
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
        _selectedLabyrinthData = null;
        mSelectedLabyrinthID = null;
        selectedRaid = raid;
        selectedPvpOpponent  = null;

        raidListView.ShowAttendeeListView(raid, true);
	}
	
	/// <summary>
	/// raidTPAmount is stored only when affordable: with 2 points and a request of 3, the restore
	/// suggestion shows and the previous amount stays.
	/// </summary>
	public void DidPressRaidUseTPButton(int tpAmount)
	{
		int currentBattlePoint = ProfileManager.GetInstance().CalculateCurrentBattlePoint();
		if (currentBattlePoint >= tpAmount) {
			raidTPAmount = tpAmount;
			ShowBotListView(true);
		} else {
			SuggestToRestoreBP();
		}
	}
	
	public void DidPressEnterRaidButton()
	{
		PrepareToEnterRaid();
	}
	
	/// <summary>
	/// Re-checks battle points because they can change after the amount was chosen. Teams are
	/// uploaded first; the optional skill booster is applied next; EnterRaid runs last. When points
	/// fall short, restoring calls this method again with the same booster choice.
	/// </summary>
	public void PrepareToEnterRaid(bool withSkillBooster = false)
	{
		if (mbWaitingForLabyrinth) {
			return;
		}
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE ("MenuConfirm");
		}

		if (!CheckIsLeaderMonsterSet()) {
			return;
		}

		int currentBattlePoint = ProfileManager.GetInstance().CalculateCurrentBattlePoint();
		if (currentBattlePoint >= raidTPAmount) {
			StartCoroutine(UpdateMonsterTeam(() => {
				if (withSkillBooster) {
					UseSkillBooster (()=>{
						EnterRaid();
					});
				} else {
					EnterRaid();
				}
			}));
		} else {
			SuggestToRestoreBP(() => {
				PrepareToEnterRaid (withSkillBooster);
			});
		}
	}

	/// <summary>
	/// Sends the raid ID, helper bot IDs, active team number and chosen TP. On success preferences
	/// are saved and the fog starts. Its callback sets LoadLevelFromJSON, stores the labyrinth data
	/// and boss life values on the profile, saves, and enters the labyrinth directly rather than
	/// through the flags Update polls.
	/// </summary>
	private void EnterRaid()
	{
		Bot chosenBot = this.chosenBot;
		string botUserID = (chosenBot != null) ? chosenBot.user.id : null;
		string botLeaderMonsterID = (chosenBot != null) ? chosenBot.leader_monster.id : null;

		int teamNumber = ProfileManager.GetInstance().currentProfile.monsterDeck.number;

		int useTPAmount = raidTPAmount;

        RaidManager.GetInstance().EnterRaidRequest(selectedRaid.id, botUserID, botLeaderMonsterID, teamNumber, useTPAmount, delegate(string labyrinthData, int bossLife, int turnCount)
		{
			PreferencesManager.GetInstance().SavePreferences(null);
			AudioManager.GetInstance().FadeOutBGM(0.5f);
			AudioManager.GetInstance().PlayJingle("InToTheLabyrinth", false, 0.5f);
			LobbyUIController.GetInstance().ShowTransitionFog(delegate (SsSprite a) {
				PlayerPrefs.SetInt("LoadLevelFromJSON", 1);
				PlayerPrefs.Save();
				ProfileManager.GetInstance().mJSONToLoad = labyrinthData;
				ProfileManager.GetInstance().currentProfile.chosenBot = this.chosenBot;
				ProfileManager.GetInstance().raidBossLife = bossLife;
				ProfileManager.GetInstance().raidBossMaxLife = this.selectedRaid.boss.max_life;
				Debug.LogWarning ("bossLife:" + bossLife);
				ProfileManager.GetInstance().raidStartTurnCount = turnCount;
				ProfileManager.GetInstance ().Save ();
				LobbyUIController.GetInstance ().EnterLabyrinth ();
			});
		}, delegate() {
			// on failed
		}, delegate(string killed_message) {
			// The killed callback shows the message returned by the raid manager as the alert
			// title.
			ABGAlertView.Show(killed_message, string.Empty, "close", true, 0);
		});
	}


	/// <summary>
	/// Walks the inventories in profile order and, for items that restore battle points, adds one
	/// unit at a time until the current points plus the restored amount reach 1. For 0 points and
	/// an item restoring 1 with count 5, the result is that item ×1. If the total never gets there,
	/// the list is emptied and an empty array is returned.
	/// </summary>
	private InventoryJSON[] GetInventoriesToRestoreBP()
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		int bpAmount = ProfileManager.GetInstance().CalculateCurrentBattlePoint();
		List<InventoryJSON> targetInventories = new List<InventoryJSON>();
		int restoredBPAmount = 0;
		bool isRestorable = false;
		foreach (InventoryJSON inventory in profile.inventories) {
			if (InventoryManager.bpRestoration.ContainsKey (inventory.master_id)) {
				InventoryJSON targetInventory = new InventoryJSON ();
				targetInventory.master_id = inventory.master_id;
				targetInventory.count = 0;
				
				for (int i = 0; i < inventory.count; i++) {
					restoredBPAmount += InventoryManager.bpRestoration [targetInventory.master_id];
					targetInventory.count++;
					
					if (bpAmount + restoredBPAmount >= 1) {
						isRestorable = true;
						break;
					}
				}
				// Items that had no unit counted are left out of the result.
				if (targetInventory.count >= 1) {
					targetInventories.Add (targetInventory);
				}
			}
			
			if (isRestorable) {
				break;
			}
		}
		
		if (!isRestorable) {
			targetInventories.Clear ();
		}
		return targetInventories.ToArray ();
	}
	
	/// <summary>
	/// Offers a choice between items and premium currency when the item list is non-empty, goes
	/// straight to the currency confirmation when the player holds at least 1 premium currency, and
	/// otherwise offers the shop. The continuation runs only after the success or not-needed alert
	/// is dismissed, never from the shop path.
	/// </summary>
	private void SuggestToRestoreBP(Action didFinishDelegate = null)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		
		
		Action didRestoreBPDelegate = () => {
			SocialBarUIController.GetInstance().UpdateLabels(false);
			
			// Every BP counter in the scene is reset so displays pick up the restored value.
			BPCountController[] bpCountControllers = FindObjectsOfType(typeof(BPCountController)) as BPCountController[];
			foreach (BPCountController bpCountController in bpCountControllers)
			{
				bpCountController.InitCount();
			}
			
			ABGAlertView.Show(
				string.Empty,
				"TPを回復しました。",
				"OK", delegate() {
					if (AudioManager.GetInstance())
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					if (didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				},
				true, 0);
		};
		
		Action<string> didNotRestoreBPDelegate = delegate(string itemName) {

			ABGAlertView.Show(
				string.Empty,
				string.Format("TPが最大値のため、\n*{0}* を使いませんでした。", itemName),
				"OK", delegate() {
					if (AudioManager.GetInstance())
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					if (didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				},
				true, 0);
		};
		
		
		string title = "TPが足りません";
		InventoryJSON[] inventories = GetInventoriesToRestoreBP();
		if (inventories.Length >= 1)
		{
			LobbyUIController.GetInstance().ShowChooseRestorationView(title, "回復アイテムか賢者の石を使って\nTPを回復しますか？", delegate() {
				ConfirmToRestoreBPByUsingInventories(string.Empty, inventories, didRestoreBPDelegate, didNotRestoreBPDelegate);
			}, delegate() {
				ConfirmToRestoreBPByUsingPhilosophersStones(string.Empty, didRestoreBPDelegate, didNotRestoreBPDelegate);
			});
		}
		else if (profile.premiumCurrency >= 1)
		{
			ConfirmToRestoreBPByUsingPhilosophersStones(title, didRestoreBPDelegate, didNotRestoreBPDelegate);
		}
		else
		{
			ABGAlertView.Show(
				"TPが足りません",
				"*賢者の石*を購入しますか？",
				"購入", ABGAlertViewButtonColor.Default, delegate() {
					if (AudioManager.GetInstance())
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					ShowPremiumCurrencyShopView(true);
				},
				"キャンセル", ABGAlertViewButtonColor.Default, delegate() {
					if (AudioManager.GetInstance())
					{
						AudioManager.GetInstance().PlaySE("MenuCancel");
					}
				},
				true, 1);
		}
		
	}
	
	/// <summary>
	/// Builds a label of name×count entries joined with the Japanese comma, skipping items whose
	/// master data is missing. On confirm the item list is recalculated, since points may have
	/// changed while the dialog was open; an empty result reports not restoring with the old label.
	/// A failed use request calls none of the delegates.
	/// </summary>
	private void ConfirmToRestoreBPByUsingInventories(string title, InventoryJSON[] inventories, Action didRestoreDelegate = null, Action<string> didNotRestoreDelegate = null, Action didCancelDelegate = null)
	{
		List<string> inventoryNames = new List<string> ();
		foreach (InventoryJSON inventory in inventories) {
			InventoryMasterJSON masterJSON = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
			if (masterJSON != null) {
				inventoryNames.Add(string.Format("{0}×{1}", masterJSON.name, inventory.count));
			}
		}
		string itemName = string.Join("、", inventoryNames.ToArray());
		
		ABGAlertView.Show(title,
			string.Format("*{0}*\nを使って回復しますか？", itemName),
			"回復する", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				
				inventories = GetInventoriesToRestoreBP();
				
				if (inventories.Length <= 0)
				{
					if (didNotRestoreDelegate != null)
					{
						didNotRestoreDelegate(itemName);
					}
					return;
				}
				
				InventoryManager.GetInstance().UseInventoriesRequest(inventories, delegate() {
					
					if (didRestoreDelegate != null) {
						didRestoreDelegate();
					}
					
				}, delegate() {
					// on failed
				});
			},
			"キャンセル", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
				if (didCancelDelegate != null) {
					didCancelDelegate();
				}
			},
			true, 1);
	}
	
	/// <summary>
	/// On confirm, 3 or more current battle points count as no need to restore, so no currency is
	/// spent. Otherwise the server recovers battle points, an analytics event is tracked and the
	/// restore callback runs.
	/// </summary>
	private void ConfirmToRestoreBPByUsingPhilosophersStones(string title, Action didRestoreDelegate = null, Action<string> didNotRestoreDelegate = null, Action didCancelDelegate = null)
	{
		string itemName = "賢者の石 1個";
		ABGAlertView.Show(title,
			string.Format("*{0}*\nで回復しますか？", itemName),
			"回復する", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				
				if (ProfileManager.GetInstance().CalculateCurrentBattlePoint() >= 3)
				{
					didNotRestoreDelegate(itemName);
					return;
				}

				ProfileManager.GetInstance().RecoverBPRequest(delegate() {
					FiveRocksUnity.FiveRocks.TrackEvent("アセット", "使用・賢者の石", "TP回復", null, 0L);
					didRestoreDelegate();
				}, delegate() {
					// on failed
				});
			},
			"キャンセル", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
				if (didCancelDelegate != null) {
					didCancelDelegate();
				}
			},
			true, 1);
	}

	public void DidPressSpotButton(SpotButtonController sender)
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		ShowSpotDetailView(sender.spotData.id, true);
	}

	public void DidPressContinentButton(string continentID)
	{
		if (AudioManager.GetInstance())
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// The clear-spot effect is played only after the continent transition has finished.
		ShowContinentView(continentID, true, delegate() {
			mRegionViewGroup.PlayClearSpotEffectIfNecessary();
		});
	}

	/// <summary>
	/// Shows an alert and returns false when the active deck has no leader monster; callers just
	/// stop, so this alert is the only feedback.
	/// </summary>
	private bool CheckIsLeaderMonsterSet()
	{
		if (string.IsNullOrEmpty(ProfileManager.GetInstance().currentProfile.monsterDeck.leaderMonster)) {
			ABGAlertView.Show(string.Empty, "リーダーモンスターがセットされていません。", "OK", delegate {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
			}, true, 0);
			return false;
		}
		return true;
	}

		
	
	/// <summary>
	/// Same selection steps as DidPressEventDetailListItem, but on low stamina it passes itself
	/// with the same button as the continuation, so the bot list opens once restoring succeeds.
	/// </summary>
	public void OnPressMapButton(MapButtonUIController sender)
	{
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

        _selectedLabyrinthData = sender.labyrinthData;
        mSelectedLabyrinthID = sender.labyrinthID;
		mSelectedLabyrinthEnemryLevel = sender.labyrinthLevel;
		PLLuaManager.GetInstance().luaContext["selectedLabyrinthEnemryLevel"]  = mSelectedLabyrinthEnemryLevel; 
		PLLuaManager.GetInstance().luaContext["selectedLabyrinthID"]  = mSelectedLabyrinthID; 
		mSelectedLabyrinthName = sender.title;
		mStaminaCost = sender.staminaCost;
		int currentStamina = ProfileManager.GetInstance().CalculateCurrentStaminaPoint();
		if (currentStamina >= mStaminaCost) {
			ShowBotListView(true);
		} else {
			SuggestToRestoreStamina(()=>{
				OnPressMapButton(sender);
			});
		}
	}

	/// <summary>
	/// Stores the helper bot, which may be null, and moves on to the map detail view, where entry
	/// is started.
	/// </summary>
	public void DidChooseBot(Bot botData)
	{
		chosenBot = botData;
		ShowMapDetailView(true);
	}

	public void DidPressEditPvpDeckButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		ShowPvpEditDeckUI(true);
	}
		
	private void OnPressEnterMapButton()
	{
		PrepareToEnterLabyrinth();
	}
	
	/// <summary>
	/// Asks before using the skill booster. Confirming starts entry with the booster, and the
	/// confirm sound comes from PrepareToEnterLabyrinth. Cancelling only plays a sound.
	/// </summary>
	private void OnPressEnterMapWithSkillBoosterButton()
	{
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		string skillBoosterInventoryName = ApplicationManager.GetInstance().GetSkillBoosterInventoryName();
		int skillBoosterInventoryRequirement = ApplicationManager.GetInstance().GetSkillBoosterInventoryRequirement();
		string confirmationTitle = skillBoosterInventoryName;
		string confirmationMessage = string.Format("*スキルチャージ×1* & *スキルレベル+1*\nの状態でラビリンスに入れます。\n使用しますか？", skillBoosterInventoryName, skillBoosterInventoryRequirement);
		
		ABGAlertView.Show(confirmationTitle, confirmationMessage,
			"使用する", ABGAlertViewButtonColor.Default, delegate(){
				PrepareToEnterLabyrinth(true);
		},
			"使用しない", ABGAlertViewButtonColor.Default, delegate(){
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
				
			},
			true, 0);

	}
	
	
	private void PrepareToEnterLabyrinth(bool withSkillBooster = false)
	{
        // A pending resource unpack blocks entry. After the alert, opening and title objects are
        // destroyed, an asset update is forced, the flag is reset and saved, and the title scene
        // is loaded.
        if (PlayerPrefs.HasKey("UnpackResources") && PlayerPrefs.GetInt("UnpackResources") == 1) {
			ABGAlertView.Show(string.Empty, "更新データをダウンロードします。", "タイトルに戻る", delegate {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				if (FindObjectOfType<OpeningBookController>() != null)
				{
					FindObjectOfType<OpeningBookController>().DestroySelf();
				}
				if (FindObjectOfType<TitleScreen>() != null)
				{
					FindObjectOfType<TitleScreen>().DestroySelf();
				}
				AssetManager.GetInstance ().ForceUpdateAssets ();
                PlayerPrefs.SetInt("UnpackResources", 0);
                PlayerPrefs.Save();
                Application.LoadLevel("TitleScreen");
			}, true, 0);
			return;
		}

        // The raid check comes before the waiting guard and the leader check; PrepareToEnterRaid
        // performs both itself.
        if (selectedRaid != null)
        {
                PrepareToEnterRaid(withSkillBooster);
            return;
        }


        if (mbWaitingForLabyrinth) {
            return;
        }
        if (AudioManager.GetInstance()) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        if (!CheckIsLeaderMonsterSet()) {
            return;
        }
        
        // Both branches set the three entry flags before any async work, so Update waits for the
        // result and the fog and repeated presses are ignored.
        if (PvpDataMngr.GetInstance ().IsPvp ()) {
            mbWaitingForLabyrinth = true;
            mbFinishedQuery = false;
            mbFogFinished = false;

                StartCoroutine(UpdateMonsterTeam(() => {
                    EnterPvpLabyrinth ();
                }));
        }
        else
        {
            int currentStamina = ProfileManager.GetInstance ().CalculateCurrentStaminaPoint ();
            if (currentStamina >= mStaminaCost) {
                mbWaitingForLabyrinth = true;
                mbFinishedQuery = false;
                mbFogFinished = false;
                
                    GetLabyrinth (withSkillBooster);
            } else {
                // Retries this whole method after restoring, so all the checks above run again.
                SuggestToRestoreStamina(() => {
                        PrepareToEnterLabyrinth (withSkillBooster);
                });
            }
        }
		
	}

	/// <summary>
	/// Same walk as GetInventoriesToRestoreBP, but the target is the stamina cost. For stamina 3,
	/// cost 10 and one item restoring 5 with count 4, the totals are 8 and then 13, so the result
	/// is that item ×2. Earlier item types are used up before later ones, and any shortfall returns
	/// an empty array.
	/// </summary>
	private InventoryJSON[] GetInventoriesToRestoreStamina()
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		int staminaAmount = ProfileManager.GetInstance().CalculateCurrentStaminaPoint();
		List<InventoryJSON> targetInventories = new List<InventoryJSON>();
		int restoredStaminaAmount = 0;
		bool isRestorable = false;
		foreach (InventoryJSON inventory in profile.inventories) {
			if (InventoryManager.staminaRestoration.ContainsKey (inventory.master_id)) {
				InventoryJSON targetInventory = new InventoryJSON ();
				targetInventory.master_id = inventory.master_id;
				targetInventory.count = 0;
				
				for (int i = 0; i < inventory.count; i++) {
					restoredStaminaAmount += InventoryManager.staminaRestoration [targetInventory.master_id];
					targetInventory.count++;
					
					if (staminaAmount + restoredStaminaAmount >= mStaminaCost) {
						isRestorable = true;
						break;
					}
				}
				if (targetInventory.count >= 1) {
					targetInventories.Add (targetInventory);
				}
			}
			
			if (isRestorable) {
				break;
			}
		}
		
		if (!isRestorable) {
			targetInventories.Clear ();
		}
		return targetInventories.ToArray ();
	}
	
	private void SuggestToRestoreStamina(Action didFinishDelegate = null)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		
		// When the cost is above maximum stamina, no restoration can help, so only an alert is
		// shown and no continuation runs.
		if (mStaminaCost > profile.maxStamina) {
			ABGAlertView.Show(string.Empty, "ラビリンスに出発するためのスタミナが足りません。", "OK", delegate {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
			}, true, 0);
			return;
		}
		
		#region didRestoreStaminaDelegate
		
		Action didRestoreStaminaDelegate = () => {
			// The stamina display is refreshed and animated over 0.5 seconds before the success
			// alert; the continuation waits for that alert's OK.
			int originalStaminaAmount = ProfileManager.GetInstance().CalculateCurrentStaminaPoint();
			SocialBarUIController.GetInstance().UpdateLabels(false);
			SocialBarUIController.GetInstance().AnimateStamina(originalStaminaAmount, ProfileManager.GetInstance().CalculateCurrentStaminaPoint(), 0.5f, true);
            
			ABGAlertView.Show(
                string.Empty,
				"スタミナを回復しました。",
				"OK", delegate() {
					if (AudioManager.GetInstance())
					{
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					if (didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				},
				true, 0);
		};
		#endregion didRestoreStaminaDelegate
		
		#region didNotRestoreStaminaDelegate
		Action<string> didNotRestoreStaminaDelegate = delegate(string itemName) {
			
			ABGAlertView.Show(
                string.Empty,
				string.Format("スタミナが最大値のため、\n*{0}*\nを使いませんでした。", itemName),
				"OK", delegate() {
					if (AudioManager.GetInstance()) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					if (didFinishDelegate != null) {
						didFinishDelegate();
					}
				},
				true, 0);
		};
		#endregion didNotRestoreStaminaDelegate
		
		string title = "スタミナが足りません";
		InventoryJSON[] inventories = GetInventoriesToRestoreStamina ();
		// Same three branches as SuggestToRestoreBP: a choice between items and currency, currency
		// only, or the shop offer.
		if (inventories.Length >= 1) {
			LobbyUIController.GetInstance().ShowChooseRestorationView(title, "回復アイテムか賢者の石を使って\nスタミナを回復しますか？", delegate() {
				ConfirmToRestoreStaminaByUsingInventories(string.Empty, inventories, didRestoreStaminaDelegate, didNotRestoreStaminaDelegate);
			}, delegate() {
				ConfirmToRestoreStaminaByUsingPhilosophersStones(string.Empty, didRestoreStaminaDelegate, didNotRestoreStaminaDelegate);
			});
			
			
		} else if (profile.premiumCurrency >= 1) {
			ConfirmToRestoreStaminaByUsingPhilosophersStones (title, didRestoreStaminaDelegate, didNotRestoreStaminaDelegate);
		} else {
			ABGAlertView.Show (
				title,
				"*賢者の石*を購入しますか？",
				"購入", ABGAlertViewButtonColor.Default, delegate() {
					if (AudioManager.GetInstance()) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					ShowPremiumCurrencyShopView (true);
				},
				"キャンセル", ABGAlertViewButtonColor.Default, delegate() {
					if (AudioManager.GetInstance()) {
						AudioManager.GetInstance().PlaySE("MenuCancel");
					}
				}, true, 1);
		}
		
	}
	
	/// <summary>
	/// Builds the item label the same way as the BP version. On confirm the list is recalculated
	/// against the current stamina and cost, and an empty result reports not restoring instead of
	/// sending a request.
	/// </summary>
	private void ConfirmToRestoreStaminaByUsingInventories(string title, InventoryJSON[] inventories, Action didRestoreDelegate = null, Action<string> didNotRestoreDelegate = null, Action didCancelDelegate = null)
	{
		#region オーバーフローしない回復アイテムを抽出する
		List<string> inventoryNames = new List<string> ();
		foreach (InventoryJSON inventory in inventories) {
			InventoryMasterJSON masterJSON = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
			if (masterJSON != null) {
				inventoryNames.Add(string.Format("{0}×{1}", masterJSON.name, inventory.count));
			}
		}
		string itemName = string.Join("、", inventoryNames.ToArray());
		#endregion
		
		ABGAlertView.Show(title,
			string.Format("*{0}*\nを使って回復しますか？", itemName),
			"回復する", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}

                inventories = GetInventoriesToRestoreStamina();
                if (inventories.Length <= 0)
                {
                    if (didNotRestoreDelegate != null)
                    {
                        didNotRestoreDelegate(itemName);
                    }
                    return;
                }

                InventoryManager.GetInstance().UseInventoriesRequest(inventories, delegate() {
					
					if (didRestoreDelegate != null) {
						didRestoreDelegate();
					}
					
				}, delegate() {
					// on failed
				});
			},
			"キャンセル", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
				if (didCancelDelegate != null) {
					didCancelDelegate();
				}
			},
			true, 1);
	}
	
	/// <summary>
	/// Spends currency only when current stamina is still below the cost; a failed recovery request
	/// calls no delegate.
	/// </summary>
	private void ConfirmToRestoreStaminaByUsingPhilosophersStones(string title, Action didRestoreDelegate = null, Action<string> didNotRestoreDelegate = null, Action didCancelDelegate = null)
	{
		string itemName = "賢者の石 1個";
		ABGAlertView.Show(title,
			string.Format("*{0}*\nで回復しますか？", itemName),
			"回復する", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				
				if (ProfileManager.GetInstance().CalculateCurrentStaminaPoint() >= mStaminaCost) {
					if (didNotRestoreDelegate != null) {
						didNotRestoreDelegate(itemName);
					}
					return;
				}
				
				ProfileManager.GetInstance().RecoverStaminaRequest(delegate() {
					FiveRocksUnity.FiveRocks.TrackEvent("アセット", "使用・賢者の石", "スタミナ回復", null, 0L);
					if (didRestoreDelegate != null) {
						didRestoreDelegate();
					}
				}, delegate() {
					// on failed
				});
			},
			"キャンセル", ABGAlertViewButtonColor.Default, delegate() {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuCancel");
				}
				if (didCancelDelegate != null) {
					didCancelDelegate();
				}
			},
			true, 1);
	}
	
	/// <summary>
	/// Consumes the configured number of booster items in one request. On success the profile is
	/// marked skill-boosted and saved, the map detail count is refreshed, and an analytics event is
	/// tracked as ID:name. The continuation runs after the alert's OK; a failed request runs
	/// nothing.
	/// </summary>
	private void UseSkillBooster(Action didFinishDelegate = null)
	{
		InventoryJSON inventory = new InventoryJSON ();
		inventory.master_id = ApplicationManager.GetInstance().GetSkillBoosterInventoryID();
		inventory.count = ApplicationManager.GetInstance().GetSkillBoosterInventoryRequirement();
		InventoryJSON[] inventories = new InventoryJSON[] { inventory };
		
		InventoryManager.GetInstance().UseInventoriesRequest(inventories, delegate() {
			ProfileManager.GetInstance().currentProfile.skillBoosted = true;
			ProfileManager.GetInstance().Save();
			mMapDetailViewGroup.UpdateSkillBoosterCount(true);
			if (AudioManager.GetInstance())
			{
				AudioManager.GetInstance().PlaySE("SkillReady", 1.0f, 1.0f, 0.0f, 0.0f);
			}
			string skillBoosterInventoryName = ApplicationManager.GetInstance().GetSkillBoosterInventoryName();
			int skillBoosterInventoryRequirement = ApplicationManager.GetInstance().GetSkillBoosterInventoryRequirement();
			FiveRocksUnity.FiveRocks.TrackEvent("アセット", "スキルブースター使用", mSelectedLabyrinthID + ":" + mSelectedLabyrinthName, null, 0L);
			string message = string.Format("*{0}×{1}* を使用しました。\n*スキルチャージ×1* & *スキルレベル+1*\nの状態でラビリンスに入ります。", skillBoosterInventoryName, skillBoosterInventoryRequirement);
			
			ABGAlertView.Show(string.Empty, message, "OK", delegate {
				if (AudioManager.GetInstance()) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			}, true, 0);
			
		}, delegate() {
			// on failed
		});
	}
	
	
	/// <summary>
	/// Order for a normal entry: upload teams, apply the optional skill booster, then run the
	/// EnterLabyrinth coroutine.
	/// </summary>
	private void GetLabyrinth(bool withSkillBooster = false)
	{
		StartCoroutine(UpdateMonsterTeam(() => {
			if (withSkillBooster)
			{
				UseSkillBooster(() => {
					StartCoroutine(EnterLabyrinth());
				});
			}
			else
			{
				StartCoroutine(EnterLabyrinth());
			}
		}));
	}
	
	/// <summary>
	/// Converts every deck into a team record, serializes all of them to JSON, and sends them with
	/// the active team number behind a loading overlay. On OK the user logs in again and the
	/// continuation runs from its callback. On any other status the response is recorded, the wait
	/// flag is cleared and the error popup is shown.
	/// </summary>
	private System.Collections.IEnumerator UpdateMonsterTeam(Action didFinishDelegate = null)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		List<Deck> decks = profile.monsterDeckList;
		
		TeamJSON[] teams = new TeamJSON[decks.Count];
		for (int i = 0; i < decks.Count; i++) {
			TeamJSON team = new TeamJSON();
			Deck deck = decks[i];
			team.number = deck.number;
			team.monster_ids = deck.monsterIDs.ToArray();
			team.leader_monster_id = deck.leaderMonster;
			team.friend_index = deck.friendIndex;
			teams[i] = team;
		}
		
		string teamsData = LitJson.JsonMapper.ToJson(teams);
		int activeTeamNumber = profile.monsterDeck.number;
		NetworkRequest updateMonsterTeamRequest = PLNetworkManager.Instance.UpdateMonsterTeam(teamsData, activeTeamNumber);

		LoadingIndicator.Show (LoadingIndicatorType.Overlay, "通信中...", true, null, 1.0f);
		yield return StartCoroutine (updateMonsterTeamRequest.Send ());
		
		LoadingIndicator.Hide(true, 0f, false);
		switch(updateMonsterTeamRequest.response.meta.status){
		case (int)MetaJSON.StatusCode.STATUS_OK:
			yield return StartCoroutine (ProfileManager.GetInstance().LoginUser(() => {
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
                
			}, true));
			break;
		default:
			RecordLastEnterLabyrinthResponse(updateMonsterTeamRequest);

			mbWaitingForLabyrinth = false;
			ShowEnterErrorPopup(updateMonsterTeamRequest.response);
			yield break;
		}

	}
	
	private System.Collections.IEnumerator EnterLabyrinth()
    {
		Bot chosenBot = this.chosenBot;
		string botUserID = (chosenBot != null) ? chosenBot.user.id : null;
		string botLeaderMonsterID = (chosenBot != null) ? chosenBot.leader_monster.id : null;
		
		int teamNumber = ProfileManager.GetInstance().currentProfile.monsterDeck.number;
        NetworkRequest enterLabyrinthRequest = PLNetworkManager.Instance.EnterLabyrinth(mSelectedLabyrinthID, botUserID, botLeaderMonsterID, teamNumber);
		// Automatic error handling is turned off so this coroutine handles failures itself.
		enterLabyrinthRequest.hash ["autoErrorHandling"] = false;
		yield return StartCoroutine(enterLabyrinthRequest.Send());
		
		// Both a missing transport error and an OK status are needed before the entry is treated
		// as done.
		if (enterLabyrinthRequest.response.error == null && enterLabyrinthRequest.response.meta.status == (int)MetaJSON.StatusCode.STATUS_OK) {
			PreferencesManager.GetInstance().SavePreferences();
			int currentStamina = ProfileManager.GetInstance().CalculateCurrentStaminaPoint();
			// Animates stamina from the current value down by the cost; e.g. 25 with cost 10 goes
			// to 15 over 0.5 seconds.
			SocialBarUIController.GetInstance().AnimateStamina(currentStamina, currentStamina - mStaminaCost, 0.5f, false);

            PLLuaManager.GetInstance().RaiseEvent("OnEnterLabyrinth", mSelectedLabyrinthID);

            DialogController dialog = DialogController.GetInstance();

            // Waits in 0.1-second steps until no dialog is showing, so the fog does not start over
            // an open dialog.
            while (!dialog.IsDialogHidden())
            {
                yield return new WaitForSeconds(0.1f);
            }

            LobbyUIController.GetInstance().DestroyUnusedUIs();
            
            DestroyUnusedUIs();
            // The fog callback is FogFinished, which sets the second flag Update waits for.
            LobbyUIController.GetInstance().ShowTransitionFog(FogFinished);
            AudioManager.GetInstance().FadeOutBGM (0.5f);
            AudioManager.GetInstance().PlayJingle("InToTheLabyrinth", false, 0.5f);

            // Only the labyrinth node of the result is kept; missions from the selected map data
            // replace those in it before it is serialized for loading.
            LitJson.JsonData data = LitJson.JsonMapper.ToObject(enterLabyrinthRequest.response.result);
			JSONLabyrinthData labyrinthData = LitJson.JsonMapper.ToObject<JSONLabyrinthData>(data["labyrinth"].ToJson());
			if (this._selectedLabyrinthData != null) {
				labyrinthData.missions = this._selectedLabyrinthData.missions;
			}
			string mResultJSON = LitJson.JsonMapper.ToJson(labyrinthData);
			ProfileManager.GetInstance().mJSONToLoad = mResultJSON;
			ProfileManager.GetInstance().currentProfile.chosenBot = this.chosenBot;
			ProfileManager.GetInstance().Save();
			SerializeManager.GetInstance().SaveGame(true);
			
			// Set last, after the data is stored and saved, so Update cannot hand off before the
			// data is ready.
			mbFinishedQuery = true;

		} else {
			RecordLastEnterLabyrinthResponse(enterLabyrinthRequest);
			mbWaitingForLabyrinth = false;
			ShowEnterErrorPopup(enterLabyrinthRequest.response);

			// Clears the load-from-JSON flag so nothing tries to load labyrinth data that was
			// never received.
			PlayerPrefs.SetInt("LoadLevelFromJSON", 0);
		}
	}
	
	/// <summary>
	/// The retry sets the wait flag again and restarts only the enter request, not the team upload.
	/// </summary>
	private void ShowEnterErrorPopup(NetworkResponse response)
    {
		PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:005", response.error, () => {
			mbWaitingForLabyrinth = true;
			StartCoroutine(EnterLabyrinth());// retry 
		}, null);
	}
	
	private void EnterPvpLabyrinth()
	{
		// A positive NPC level marks an NPC opponent, and its level becomes the ID: level 3 sends
		// "3" with isNPC true, while 0 sends the opponent's user ID.
		bool isNPC = selectedPvpOpponent.npclv_id >= 1;
		string opponentUserID = isNPC ? selectedPvpOpponent.npclv_id.ToString () : selectedPvpOpponent.user_id;
		PvpManager.GetInstance().EnterLabyrinth(opponentUserID, isNPC, delegate(string progressID) {
            PLLuaManager.GetInstance().RaiseEvent("OnEnterLabyrinth", mSelectedLabyrinthID);
            // After dialogs close, UIs are cleaned up, the boss BGM starts and the labyrinth data
            // to load holds only the PvP progress ID and the opponent.
            StartCoroutine(WaitUntilDialogEnds(() =>
                {
                    PreferencesManager.GetInstance().SavePreferences();
                    
                    LobbyUIController.GetInstance().DestroyUnusedUIs();
                    DestroyUnusedUIs();

                    AudioManager.GetInstance().PlayBGM ("BGM_BossBattle02");
                    JSONLabyrinthData jsonLabyrinthData = new JSONLabyrinthData ();
                    jsonLabyrinthData.pvpProgressID = progressID;
                    jsonLabyrinthData.pvpOpponent = selectedPvpOpponent;
                    string result = LitJson.JsonMapper.ToJson(jsonLabyrinthData);
                    ProfileManager.GetInstance().mJSONToLoad = result;
                    ProfileManager.GetInstance ().currentProfile.chosenBot = this.chosenBot;
                    PlayerPrefs.SetInt("LoadLevelFromJSON", 1);
		            // No lobby fog is used for PvP; this object's fade to 0.001 over one second
		            // calls FogFinished, and after 0.5 seconds the lobby and social bar hide.
		            mbFinishedQuery = true;
                    MonsterCardStatusIndicator[] mscs = this.gameObject.GetComponentsInChildren<MonsterCardStatusIndicator>();
		            foreach (MonsterCardStatusIndicator msc in mscs)
		            {
			            msc.StopTogglingAnimation();
		            }

                    ABGActionDelay.Action(0.5f).Play(
                        () =>
                        {
                            LobbyUIController.GetInstance().Hide(true);
                            SocialBarUIController.GetInstance().Hide(true);
                        });

                    ABGActionNGUITweenColorAlphaRecursive.ActionTo(this.gameObject,1f,0.001f).Play(() => {
                        FogFinished(null);
                    });
                }));
		}, () => {
			// On failure the load flag and wait flag are cleared and the lobby returns to the PvP
			// view.
			PlayerPrefs.SetInt("LoadLevelFromJSON", 0);
			mbWaitingForLabyrinth = false;
			LobbyUIController.GetInstance().JumpToPvpView(true);
		});
	}
	
	/// <summary>
	/// Polls every 0.1 seconds and calls the delegate once when no dialog is showing.
	/// </summary>
	private System.Collections.IEnumerator WaitUntilDialogEnds(Action didFinishDelegate)
	{
		DialogController dialog = DialogController.GetInstance();
		
		while (!dialog.IsDialogHidden()) {
			yield return new WaitForSeconds(0.1f);
		}
		
		didFinishDelegate();
	}
	
	/// <summary>
	/// Matches the fog callback signature; the sprite is ignored, so the PvP path passes null.
	/// </summary>
	public void FogFinished(SsSprite sprite)
	{
        mbFogFinished = true;
	}
	
	/// <summary>
	/// Looks the objects up by name with GameObject.Find, which returns null when a name is not in
	/// the scene.
	/// </summary>
	private void AnimationComplete()
	{
		GameObject.Find("Map").GetComponent<UITexture>().alpha = 0;
		GameObject.Find("MapOverlay").GetComponent<UITexture>().alpha = 1;
		GameObject.Find("MainRootCamera").transform.localScale = new Vector3(1,1,1);
		
	}
	
	#endregion


	/// <summary>
	/// Builds a text log: local time, the request, then for each earlier retry a label Retry[i]
	/// with its text and error, and a final label Retry[count] before the last response's text and
	/// error. With two retries the labels are Retry[0], Retry[1] and Retry[2]. It is stored under
	/// lastEnterLabyrinthResponse, and the delegate runs whether that store succeeds or fails.
	/// </summary>
	public void RecordLastEnterLabyrinthResponse(NetworkRequest lastRequest, Action didFinishDelegate = null)
	{
		string enterLabyrinthRequestResult = string.Empty;
		DateTime currentTime = DateTime.Now;
		enterLabyrinthRequestResult = currentTime.ToString();
		enterLabyrinthRequestResult += "\nRequest = " + lastRequest.ToString();
		if (lastRequest.response.retryResponses != null) {
			for (int i = 0; i < lastRequest.response.retryResponses.Count; i++) {
				enterLabyrinthRequestResult += string.Concat("\nRetry[", i, "]");
				enterLabyrinthRequestResult += "\nResponse text = " + lastRequest.response.retryResponses[i].text;
				enterLabyrinthRequestResult += "\nResponse error = " + lastRequest.response.retryResponses[i].error;
			}
			enterLabyrinthRequestResult += string.Concat("\nRetry[", lastRequest.response.retryResponses.Count, "]");
		}
		enterLabyrinthRequestResult += "\nResponse text = " + lastRequest.response.text;
		enterLabyrinthRequestResult += "\nResponse error = " + lastRequest.response.error;
		
		NetworkRequest warehouseSetRequest = PLNetworkManager.Instance.WarehouseSetRequest("lastEnterLabyrinthResponse", enterLabyrinthRequestResult);
		warehouseSetRequest.hash ["autoErrorHandling"] = false;
		warehouseSetRequest.Send(successResponse => {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}, failureResponse => {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	
	private void DestroyUnusedUIs()
	{
		// With at least one content UI, the root view is destroyed, followed by every content UI
		// except the last entry in the list. With three entries, the root and indices 0 and 1 go
		// and index 2 stays.
		if (contentUIs.Count >= 1)
		{
			DestroyImmediate(rootUI.gameObject);
		}
		
		for (int i=0; i<(contentUIs.Count-1); i++)
		{
			DestroyImmediate(contentUIs[i].gameObject);
		}
	}
    
	/// <summary>
	/// The back button stays hidden while the raid list is showing, since that list handles back
	/// itself.
	/// </summary>
	public override void ShowBackButton(bool animated = true)
	{
		if (!raidListView.IsHidden()) {
			return;
		}

		base.ShowBackButton(animated);
	}

	public void OnClickBackButton()
	{
		if (AudioManager.GetInstance()) {
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}

		// In the continent view, back returns to the world map and shows the news list when the
		// map is in place.
		if (!mRegionViewGroup.IsHidden() && raidListView.IsHidden())
		{
			mRegionViewGroup.ShowWorldMap(true, () => {
				ShowNewsListView(true);
			});
			
			HideBackButton(true);
		}
		else
		{
			// Otherwise the most specific layer closes first: PvP opponent or ranking sub-views
			// pop inside the PvP view, the leader checks can stop the pop, and an open raid
			// attendee list is closed before the raid list itself.
			if (!pvpView.IsHidden()) {
				if (!pvpView.IsPvpOpponentViewHidden() || !pvpView.IsPvpRankingViewHidden()) {
					pvpView.PopUI(true, null);
					return;
				}
			}
			
			if (!mMapDetailViewGroup.IsHidden() && !CheckIsLeaderMonsterSet())
			{
                return;
			}
			if (!pvpEditDeckUI.IsHidden() && !pvpEditDeckUI.CheckIsLeaderMonsterSet())
			{
                return;
			}
			if(!raidListView.IsHidden() && !raidListView.IsAttendeeListViewHidden()){
				raidListView.HideAttendeeListView(true, null);
				return;
			}

			PopUI(true);
		}
	}
}
