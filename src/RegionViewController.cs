/*
 * Drives the lobby's map screen, which switches between a zoomed-out world map of continents and a
 * zoomed-in, scrollable view of one continent's spots. Transitions move and scale a shared content
 * root with tweens, and every one first stops the tween stored in showingContinentAnimation, so
 * only one zoom runs at a time. After a battle, the profile's last cleared region drives clear and
 * unlock effects on continent or spot buttons, and those profile fields are then cleared and
 * saved. Button presses are forwarded to public delegates that the owner assigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class RegionViewController : GameUIController
{
    /// <summary>
    /// Shown code calls SetTitle, ShowTitle and a cast to LabyrinthTabUIController's HideTitle on
    /// this, so the assigned object must be of that type for ShowWorldMap to work.
    /// </summary>
    [SerializeField] GameUINavigationController navigationUI;

    /// <summary>
    /// Callbacks the owner assigns; each DidPress* handler below invokes its delegate only when it
    /// is non-null.
    /// </summary>
    public Action<string> didPressContinentButtonDelegate;
    public Action<SpotButtonController> didPressSpotButtonDelegate;
    public Action didPressEventButtonDelegate;
    public Action didPressRaidButtonDelegate;
    public Action didPressPvpButtonDelegate;
    public Action didPressBingoInfoButtonDelegate;

    [SerializeField] UIPanel scrollView;
    [SerializeField] UIPanel scrollViewBackground;
    [SerializeField] GameObject clipTopLeft;
    [SerializeField] GameObject clipBottomRight;
    [SerializeField] BoxCollider scrollCollider;
    /// <summary>
    /// Added to continentHeight to size the scroll collider; see Layout.
    /// </summary>
    [SerializeField] float colliderTopMargin, colliderBottomMargin;
    [SerializeField] GameObject scrollTopInset;
    [SerializeField] GameObject background;
    [SerializeField] GameObject backgroundTop;
    /// <summary>
    /// Added to continentHeight to size the background; see Layout.
    /// </summary>
    [SerializeField] float backgroundTopMargin, backgroundBottomMargin;

    [SerializeField] UIPanel continentMapContainer;
    [SerializeField] GameObject continentMapContents;
    [SerializeField] GameObject continentMapOffsetContents;
    [SerializeField] GameObject continentMapFixedContents;
    /// <summary>
    /// Indexed by currentContinentIndex; array position is the index that TransitContinentTo(int)
    /// and ShowContinent(int) accept.
    /// </summary>
    [SerializeField] ContinentUIController[] continentMaps;
    /// <summary>
    /// Base content height used by Layout before margins are added.
    /// </summary>
    [SerializeField] float continentHeight = 2048f;

    [SerializeField] WorldMapOverlay worldMapOverlay;
    [SerializeField] WorldMapController worldMap;
    [SerializeField] GameObject worldMapOffsetContents;
    /// <summary>
    /// Local scale applied to the continent content roots when zoomed out to the world map;
    /// ShowContinent restores Vector3.one.
    /// </summary>
    [SerializeField] Vector3 worldMapScale;
    [SerializeField] GameObject worldMapAnimation;
    [SerializeField] GameObject fixedWorldMapAnimation;
    /// <summary>
    /// Tween handle for the obsolete world-map intro animation, stopped before a new one starts.
    /// </summary>
    ABGAction showingWorldMapAnimationAnimation;

    /// <summary>
    /// Primary per-continent effects; their continentIDs decide which continents
    /// ApplyClearedContinentEffects visits and in what order.
    /// </summary>
    [SerializeField] ClearedContinentEffect[] clearedContinentEffects;
    /// <summary>
    /// Fallback effects, looked up only for continents whose next continent Lua reports as
    /// unavailable.
    /// </summary>
    [SerializeField] ClearedContinentEffect[] alternateClearedContinentEffects;

    [Obsolete, SerializeField] NewsListViewController newsListView;

    public UIPanel currentScrollView {
        get { return scrollView; }
    }

    [SerializeField] GameObject prevContinentButton;
    [SerializeField] GameObject nextContinentButton;

    /// <summary>
    /// Index into continentMaps of the continent in focus; starts at 0 and changes only in
    /// ShowContinent.
    /// </summary>
    int currentContinentIndex = 0;
    /// <summary>
    /// Shared handle for world-map and continent zoom tweens; each transition stops it before
    /// starting, so two zooms never fight over the content transform.
    /// </summary>
    ABGAction showingContinentAnimation;

    [Obsolete, SerializeField] GameObject eventButton;
    [Obsolete, SerializeField] GameObject raidButton;
    [SerializeField] GameObject unlockEffectPrefab;
    [SerializeField] GameObject pvpButton;
    [SerializeField] PvpRankingBalloon pvpRankingBalloon;

    /// <summary>
    /// Created lazily by BeginUnlockEffect and destroyed by EndUnlockEffect once its hide animation
    /// ends.
    /// </summary>
    UnlockEffectController unlockEffect;

    /// <summary>
    /// While true, Hide and HideToOppositeSide skip the hide and only run their callback, keeping
    /// this view on screen.
    /// </summary>
    bool isLocked = false;
    /// <summary>
    /// One-shot action that OnEnable runs and then clears; lets ShowWorldMap defer its tween until
    /// the object is active.
    /// </summary>
    Action didBecomeActiveDelegate;

    void Start()
    {
    }

    void OnEnable()
    {
        // Clearing after the call keeps a deferred action from running again on later enables.
        if (didBecomeActiveDelegate != null) {
            didBecomeActiveDelegate();
            didBecomeActiveDelegate = null;
        }
        // Runs on every enable and also when ShowWorldMap calls OnEnable directly.
        pvpRankingBalloon.UpdateRanking();
    }

    /// <summary>
    /// Sets up world-map button routing, hides every continent without animation and locks
    /// scrolling.
    /// </summary>
    public void Init()
    {
        // A continent press on the world map goes through DidPressContinentButton to the public
        // delegate, so the owner decides what happens.
        worldMap.didPressContinentButtonDelegate = (continentID) => {
            DidPressContinentButton(continentID);
        };

        foreach (var continentMap in continentMaps) {
            continentMap.Hide(false);
        }

        DisableScrolling();
    }

    void LateUpdate()
    {
    }

    /// <summary>
    /// Activates the object before the base show so child setup and OnEnable run first.
    /// </summary>
    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        gameObject.SetActive(true);

        // In continent view the title is the continent name, while in world-map view the news list
        // is shown through the lobby tab group instead.
        if (worldMap.IsHidden()) {
            string continentID = GetCurrentContinentID();
            ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
            if (continent != null) {
                // Turns literal backslash-n pairs in the data into real line breaks; an empty name
                // falls back to the continent id.
                navigationUI.SetTitle(!string.IsNullOrEmpty(continent.name) ? continent.name.Replace("\\n", "\n") : continent.id);
            }
        } else {
            LobbyUIController.GetInstance().mLabyrinthTabGroup.ShowNewsListView(animated);
        }

        base.Show(animated, didFinishDelegate);
    }

    /// <summary>
    /// Hides through the base class unless locked; when locked the callback runs at once and the
    /// view stays visible.
    /// </summary>
    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
        if (isLocked) {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
            return;
        }

        base.Hide(animated, () => {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    /// <summary>
    /// Unlike Hide, deactivates the GameObject once the base animation finishes, so OnEnable runs
    /// again on the next Show.
    /// </summary>
    public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
    {
        if (isLocked) {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
            return;
        }

        base.HideToOppositeSide(animated, () => {
            gameObject.SetActive(false);
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    public void Lock()
    {
        isLocked = true;
    }

    public void Unlock()
    {
        isLocked = false;
    }

    /// <summary>
    /// Sizes the background and scroll collider from continentHeight. With a height of 2048 and
    /// collider margins of 100 and 50, colliderHeight is 2198, the collider center sits at y 1099
    /// so it spans 0 to 2198, and the top inset is placed 2198 above the collider.
    /// </summary>
    void Layout()
    {
        float height = continentHeight;
        float backgroundHeight = height + backgroundTopMargin + backgroundBottomMargin;
        float colliderHeight = height + colliderTopMargin + colliderBottomMargin;

        // The negative Y scale makes the background extend the other way from its pivot, with
        // backgroundTop then placed backgroundHeight above the background's position.
        background.transform.localScale = new Vector3(background.transform.localScale.x, -backgroundHeight, background.transform.localScale.z);
        backgroundTop.transform.localPosition = new Vector3(backgroundTop.transform.localPosition.x, background.transform.localPosition.y + backgroundHeight, backgroundTop.transform.localPosition.z);

        scrollCollider.center = new Vector2(0, colliderHeight / 2);
        scrollCollider.size = new Vector2(scrollCollider.size.x, colliderHeight);
        scrollTopInset.transform.localPosition = new Vector3(scrollTopInset.transform.localPosition.x, scrollCollider.transform.localPosition.y + colliderHeight, scrollTopInset.transform.localPosition.z);
    }

    public Color GetBackgroundColor()
    {
        return GameUIUtility.GetColor(background);
    }

    public void EnableScrolling()
    {
        UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
        draggablePanel.enabled = true;
    }

    public void DisableScrolling()
    {
        UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
        // Pulls content back inside the panel bounds immediately (true) before dragging is turned
        // off, so a view left overscrolled does not stay that way.
        draggablePanel.RestrictWithinBounds(true);
        draggablePanel.enabled = false;
    }

    /// <summary>
    /// Jumps the scroll view so content y ends at the top of the clip area. Dragging is off during
    /// the move so drag momentum does not act on the new position.
    /// </summary>
    public void ScrollTo(float y)
    {
        DisableScrolling();
        scrollView.transform.localPosition = new Vector3(scrollView.transform.localPosition.x, -y, scrollView.transform.localPosition.z);
        // NGUI panels clip in local space, so the clip offset is the negated panel position. For y
        // = 300 the panel moves to -300 and clipRange.y becomes 300, keeping the visible window
        // over the same screen area.
        scrollView.clipRange = new Vector4(-scrollView.transform.localPosition.x, -scrollView.transform.localPosition.y, scrollView.clipRange.z, scrollView.clipRange.w);
        EnableScrolling();
    }

    public bool IsWorldMapHidden()
    {
        return worldMap.IsHidden();
    }

    /// <summary>
    /// Zooms out from the current continent to the world map. The animated path waits until the
    /// object is active, then moves the content root to the origin, scales it to worldMapScale, and
    /// only after the tween shows the world map and raises the Lua map-entry event. The
    /// non-animated path snaps the transforms, raises no Lua event and calls the callback
    /// synchronously.
    /// </summary>
    public void ShowWorldMap(bool animated, Action didFinishDelegate = null)
    {
        if (showingContinentAnimation != null) {
            showingContinentAnimation.Stop();
        }

        // Sets the social bar title to a fixed string and hides the continent title from the
        // navigation bar.
        SocialBarUIController.GetInstance().SetTitle("ホーム");
        ((LabyrinthTabUIController)navigationUI).HideTitle(animated);

        worldMap.SetUp();
        ContinentUIController continentUI = GetCurrentContinentUI();
        // Target is the content origin; the current z is kept so draw depth does not change.
        Vector3 pos = new Vector3(0, 0, continentMapContents.transform.localPosition.z);
        if (animated) {
            // Stored instead of played at once so the tween only starts when OnEnable runs, either
            // now if already active or later when the object is enabled.
            didBecomeActiveDelegate = () => {
                showingContinentAnimation = ABGActionSet
                    .Action(
                        ABGActioniTween.Action(continentMapContents,      "MoveTo",  "position", pos, "islocal", true, "easetype", iTween.EaseType.easeInOutSine),
                        ABGActioniTween.Action(continentMapContents,      "ScaleTo", "scale", worldMapScale, "islocal", true, "easetype", iTween.EaseType.easeInOutSine),
                        ABGActioniTween.Action(continentMapFixedContents, "ScaleTo", "scale", worldMapScale, "islocal", true, "easetype", iTween.EaseType.easeInOutSine)
                    )
                    .Play(() => {
                        // Shared tail of both branches below: raise the Lua event, then notify the
                        // caller.
                        System.Action showWorldMapDidFinishDelegate = () => {
                            PLLuaManager.GetInstance().RaiseEvent("OnEnterLabyrinthMap");

                            if (didFinishDelegate != null) {
                                didFinishDelegate();
                            }
                        };
                        SocialBarUIController.GetInstance().ShowSubMenu(true);
                        // When the world map is already active it is not shown again, and the tail
                        // runs right away.
                        if (!worldMap.gameObject.activeSelf) {
                            worldMapOverlay.Show(animated);
                            worldMap.Show(animated, showWorldMapDidFinishDelegate);
                        } else {
                            showWorldMapDidFinishDelegate();
                        }
                    });
                // Runs right after the zoom tween starts, so the continent hides while the camera
                // pulls out.
                if (continentUI != null) {
                    worldMapOverlay.Hide(animated);
                    continentUI.Hide(animated);
                } 
            };

            // When inactive, the delegate stays pending until Unity enables the object and calls
            // OnEnable itself.
            if (gameObject.activeInHierarchy) {
                OnEnable();
            }
        } else {
            continentMapContents.transform.localPosition = pos;
            continentMapContents.transform.localScale = worldMapScale;
            continentMapFixedContents.transform.localScale = worldMapScale;
            worldMapOverlay.Show(false);
            worldMap.Show(false);
            if (continentUI != null) {
                continentUI.Hide(animated);
            }
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    /// <summary>
    /// The callback is handed to the world map's Hide, so it fires when that hide is done.
    /// </summary>
    public void HideWorldMap(bool animated, Action didFinishDelegate = null)
    {
        if (showingContinentAnimation != null) {
            showingContinentAnimation.Stop();
        }

        worldMapOverlay.Hide(animated);
        worldMap.Hide(animated, didFinishDelegate);
    }

    [Obsolete]
    public void ShowWorldMapAnimation(bool animated, float delay = 0f)
    {
        if (showingWorldMapAnimationAnimation != null) {
            showingWorldMapAnimationAnimation.Stop();
        }

        worldMapAnimation.SetActive(true);
        fixedWorldMapAnimation.SetActive(true);

        if (animated) {
            float duration = 0.6f;
            showingWorldMapAnimationAnimation = ABGActionSequential
                .Action(
                    ABGActionDelay.Action(delay),
                    ABGActionSet.Action(
                        ABGActioniTween.Action(worldMapAnimation, "ScaleTo", "time", duration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint),
                        ABGActioniTween.Action(fixedWorldMapAnimation, "ScaleTo", "time", duration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
                    )
                )
                .Play();
        } else {
            worldMapAnimation.transform.localScale = Vector3.one;
            fixedWorldMapAnimation.transform.localScale = Vector3.one;
        }
    }

    [Obsolete]
    public void HideWorldMapAnimation(bool animated, float delay = 0f)
    {
        if (showingWorldMapAnimationAnimation != null) {
            showingWorldMapAnimationAnimation.Stop();
        }

        if (animated) {
            float duration = 0.6f;
            showingWorldMapAnimationAnimation = ABGActionSequential
                .Action(
                    ABGActionDelay.Action(delay),
                    ABGActionSet.Action(
                        ABGActioniTween.Action(worldMapAnimation, "ScaleTo", "time", duration, "scale", new Vector3(100, 100, 1), "islocal", true, "easetype", iTween.EaseType.easeInQuint),
                        ABGActioniTween.Action(fixedWorldMapAnimation, "ScaleTo", "time", duration, "scale", new Vector3(100, 100, 1), "islocal", true, "easetype", iTween.EaseType.easeInQuint)
                    )
                )
                .Play(() => {
                    worldMapAnimation.SetActive(false);
                    fixedWorldMapAnimation.SetActive(false);
                });
        } else {
            worldMapAnimation.transform.localScale = new Vector3(100, 100, 1);
            worldMapAnimation.SetActive(false);
            fixedWorldMapAnimation.transform.localScale = new Vector3(100, 100, 1);
            fixedWorldMapAnimation.SetActive(false);
        }
    }

    /// <summary>
    /// Asks Lua whether the continent after continentID is open. A null or empty result means
    /// false; a first result that is not a boxed bool makes the cast throw.
    /// </summary>
    bool IsNextContinentAvailable(string continentID)
    {
        object[] callRes = PLLuaManager.GetInstance().CallFunction("IsNextContinentAvailable", continentID);
        if (callRes != null && callRes.Length >= 1) {
            return (bool)callRes[0];
        }
        return false;
    }

    public void ShowClearedContinentEffect(string continentID)
    {
        ApplyClearedContinentEffects(continentID);
    }

    ClearedContinentEffect GetClearedContinentEffect(string continentID)
    {
        foreach (ClearedContinentEffect clearedContinentEffect in clearedContinentEffects) {
            if (clearedContinentEffect.continentID == continentID) {
                return clearedContinentEffect;
            }
        }
        return null;
    }

    ClearedContinentEffect GetAlternateClearedContinentEffect(string continentID)
    {
        foreach (ClearedContinentEffect clearedContinentEffect in alternateClearedContinentEffects) {
            if (clearedContinentEffect.continentID == continentID) {
                return clearedContinentEffect;
            }
        }
        return null;
    }

    /// <summary>
    /// Sets each continent's cleared decorations and the world-map offset. With no argument every
    /// continent is synced to its cleared state, except that the continent just cleared stays
    /// uncleared until its unlock animation plays. With an id only that continent's cleared objects
    /// are applied and the rest stay as they are.
    /// </summary>
    public void ApplyClearedContinentEffects(string specifiedContinentID = null)
    {
        bool isForSpecifiedContinent = !string.IsNullOrEmpty(specifiedContinentID);

        List<GameObject> objectsToHideGlobal = new List<GameObject>();
        // In the general pass this continent is treated as not cleared yet, so its decorations can
        // be revealed later by ShowClearedContinentEffect.
        string continentIDJustBeenCleared = GetLastClearedContinentIDToUnlock();
        // The last cleared continent in array order sets the offset; if none qualify, both roots
        // go back to zero.
        Vector3 worldMapOffset = Vector3.zero;

        List<string> allContinentIDs = new List<string>();
        foreach (ClearedContinentEffect clearedContinentEffect in clearedContinentEffects) {
            allContinentIDs.Add(clearedContinentEffect.continentID);
        }

        foreach (string continentID in allContinentIDs) {
            ClearedContinentEffect clearedContinentEffect = null;
            // Picks the primary effect when Lua reports the next continent open, otherwise the
            // alternate one; a continent with no matching effect is skipped entirely.
            if (IsNextContinentAvailable(continentID)) {
                clearedContinentEffect = GetClearedContinentEffect(continentID);
            } else {
                clearedContinentEffect = GetAlternateClearedContinentEffect(continentID);
            }
            if (clearedContinentEffect == null) {
                continue;
            }

            bool isClearedContinent = false;
            // With an id given, Lobby cleared state is ignored and only the named continent counts
            // as cleared.
            if (isForSpecifiedContinent) {
                isClearedContinent = continentID == specifiedContinentID;
            } else if (LobbyUIController.GetInstance().IsContinentCleared(continentID)) {
                isClearedContinent = continentID != continentIDJustBeenCleared;
            }

            if (isClearedContinent) {
                foreach (GameObject objectToShow in clearedContinentEffect.objectsToShow) {
                    if (objectToShow != null) {
                        objectToShow.SetActive(true);
                    }
                }
                foreach (GameObject objectToHide in clearedContinentEffect.objectsToHide) {
                    if (objectToHide != null) {
                        objectToHide.SetActive(false);
                    }
                }
                worldMapOffset = clearedContinentEffect.worldMapOffset;
                // The specified continent has been handled, so later entries are not touched.
                if (isForSpecifiedContinent) {
                    break;
                }
            } else {
                // In specified mode uncleared continents are left exactly as they are.
                if (isForSpecifiedContinent) {
                    continue;
                }
                foreach (GameObject objectToShow in clearedContinentEffect.objectsToShow) {
                    if (objectToShow != null) {
                        objectToShow.SetActive(false);
                        // Recorded so a later continent's objectsToHide cannot turn this object
                        // back on. Only earlier continents are recorded, so the result depends on
                        // array order when lists share objects.
                        objectsToHideGlobal.Add(objectToShow);
                    }
                }
                foreach (GameObject objectToHide in clearedContinentEffect.objectsToHide) {
                    if (objectToHide != null && !objectsToHideGlobal.Contains(objectToHide)) {
                        objectToHide.SetActive(true);
                    }
                }
            }
        }

        // Both map roots take the same offset so the continent and world-map layers stay aligned.
        continentMapOffsetContents.transform.localPosition = worldMapOffset;
        worldMapOffsetContents.transform.localPosition = worldMapOffset;
        worldMapOverlay.SetUp();
    }

    /// <summary>
    /// Returns the continent whose clearing opened a new continent, or null when there is no
    /// pending cleared region, the data lookups fail, or the cleared spot leads to a continent
    /// equal to its own, meaning nothing new was unlocked.
    /// </summary>
    string GetLastClearedContinentIDToUnlock()
    {
        string regionID = ProfileManager.GetInstance().currentProfile.lastClearedRegionID;
        if (string.IsNullOrEmpty(regionID)) {
            return null;
        }

        SpotJSON spot = ContinentManager.GetInstance().FindSpotIncludesRegion(regionID);
        if (spot == null) {
            return null;
        }

        ContinentJSON currentContinent = ContinentManager.GetInstance().FindContinentIncludesSpot(spot.id);
        if (currentContinent == null) {
            return null;
        }
	    if (currentContinent.id == spot.to_continent_id) {
		    return null;
	    }
	    return currentContinent.id;
    }

    /// <summary>
    /// Returns true once the continent clear and unlock effect has started; false means nothing was
    /// pending or data was missing, and the caller should not wait for the callback.
    /// </summary>
    public bool PlayClearContinentEffectIfNecessary(Action didFinishDelegate = null)
    {
        Debug.Log("PlayClearContinentEffectIfNecessary");
        string continentID = GetLastClearedContinentIDToUnlock();
        if (string.IsNullOrEmpty(continentID)) {
            return false;
        }

        // Looked up again because GetLastClearedContinentIDToUnlock returns only the id.
        string regionID = ProfileManager.GetInstance().currentProfile.lastClearedRegionID;
        SpotJSON spot = ContinentManager.GetInstance().FindSpotIncludesRegion(regionID);
        ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
        if (spot == null || continent == null) {
            return false;
        }

        FiveRocksUnity.FiveRocks.TrackEvent("進行度", "章アンロック", continent.id);

        float delay = 0.3F;
        PlayClearContinentEffect(continent, spot, delay, didFinishDelegate);

        // Cleared and saved straight after starting the effect, so a restart or a second call does
        // not replay it even if the animation is cut short.
        ProfileManager.GetInstance().currentProfile.lastClearedRegionID = null;
        ProfileManager.GetInstance().currentProfile.lastTraversalEventRewards = null;
        ProfileManager.GetInstance().Save();

        return true;
    }

    /// <summary>
    /// On the first clear of the spot (region_cleared_count of 1) marks the continent button
    /// cleared and then runs the next-continent unlock; on later clears only refreshes the star
    /// count and finishes at once.
    /// </summary>
    void PlayClearContinentEffect(ContinentJSON continent, SpotJSON spot, float delay, Action didFinishDelegate = null)
    {
        ContinentButtonController continentButton = worldMap.GetContinentButton(continent.id);
        if (continentButton == null) {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
            return;
        }

        // Only this branch shows the unlock overlay; repeat clears skip it.
        if (spot.region_cleared_count == 1) {
            BeginUnlockEffect();
            continentButton.SetIsCleared(true, delay, () => {
                PlayUnlockNextContinentEffect(continent, spot, 0.5f, didFinishDelegate);
        	});
        } else {
            continentButton.SetStars(continent.region_cleared_count, continent.region_count);
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        }
    }

    /// <summary>
    /// Plays the unlock on the button of spot.to_continent_id, then shows the overlay banner at its
    /// lock icon and finishes after the banner's own finish callback. Without that button the
    /// overlay is closed straight away.
    /// </summary>
    void PlayUnlockNextContinentEffect(ContinentJSON continent, SpotJSON spot, float delay, Action didFinishDelegate = null)
    {
        ContinentButtonController nextContinentButton = worldMap.GetContinentButton(spot.to_continent_id);
        if (nextContinentButton == null) {
            EndUnlockEffect(didFinishDelegate);
            return;
        }

        nextContinentButton.SetIsUnlocked(true, delay, () => {
            if (unlockEffect != null) {
                unlockEffect.didFinishDelegate = () => {
                    EndUnlockEffect(didFinishDelegate);
                };
                // Literal backslash-n pairs in the name become spaces so the banner stays on one
                // line.
                unlockEffect.PlayEffect(nextContinentButton.GetLockPosition(), string.Format("「*{0}*」", nextContinentButton.continentData.name.Replace("\\n", " ")), "への道が開かれた！");
            }
        });
    }

    /// <summary>
    /// Creates the overlay on first use under the lobby's nearest UIAnchor parent, then shows it.
    /// </summary>
    void BeginUnlockEffect()
    {
        if (unlockEffect == null) {
            GameObject unlockEffectObject = Instantiate(unlockEffectPrefab) as GameObject;
            unlockEffectObject.transform.parent = GameUIUtility.FindComponentInParents<UIAnchor>(LobbyUIController.GetInstance().gameObject).transform;

            // Setting transform.parent keeps the world transform, so the prefab's local scale and
            // position are copied back to place it as authored within the anchor.
            unlockEffectObject.transform.localScale = unlockEffectPrefab.transform.localScale;
            unlockEffectObject.transform.localPosition = unlockEffectPrefab.transform.localPosition;

            unlockEffect = unlockEffectObject.GetComponent<UnlockEffectController>();
        }
        unlockEffect.Show(true);
    }

    /// <summary>
    /// Hides the overlay, destroys it and then runs the callback. Once the destroy takes effect,
    /// Unity's null comparison makes unlockEffect read as null, so the next BeginUnlockEffect
    /// builds a new one.
    /// </summary>
    void EndUnlockEffect(Action didFinishDelegate = null)
    {
        if (unlockEffect != null) {
            unlockEffect.Hide(true, () => {
                Destroy(unlockEffect.gameObject);
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });
        }
    }

    [Obsolete]
    public void ShowNewsListView(bool animated, Action didFinishDelegate = null)
    {
        NewsManager newsManager = NewsManager.GetInstance();
        newsManager.UpdateNewsListRequest(
            () => { // success
                newsListView.SetUp(newsManager.GetNewsList(DateTime.Now));
                newsListView.Show(animated, didFinishDelegate);
            },
            () => { // failure
                // On a failed news request the news list view is hidden, animated.
                HideNewsListView(true);
            }
        );
    }

    [Obsolete]
    public void HideNewsListView(bool animated, Action didFinishDelegate = null)
    {
        newsListView.Hide(animated, didFinishDelegate);
    }

    /// <summary>
    /// Ignores an out-of-range index and the index already in focus, then continues by continent
    /// id.
    /// </summary>
    public void TransitContinentTo(int index, bool animated = true, Action didFinishDelegate = null)
    {
        if (index == currentContinentIndex || index < 0 || index > continentMaps.Length -1) {
            return;
        }
        TransitContinentTo(GetContinentIDAtIndex(index), animated, didFinishDelegate);
    }

    /// <summary>
    /// Moves focus to a continent. From the world map it first hides the map and then adds the back
    /// button; from another continent it first hides that continent. Either way ShowContinent does
    /// the zoom in.
    /// </summary>
    public void TransitContinentTo(string continentID, bool animated = true, Action didFinishDelegate = null)
    {
        if (showingContinentAnimation != null) {
            showingContinentAnimation.Stop();
        }

        if (!worldMap.IsHidden()) {
            HideWorldMap(animated, () => {
                ShowContinent(continentID, animated, didFinishDelegate);
                LobbyUIController.GetInstance().mLabyrinthTabGroup.ShowBackButton(animated);
            });
        } else {
            ContinentUIController continentUI = GetCurrentContinentUI();
            if (continentUI != null) {
                worldMapOverlay.Hide(animated);
                continentUI.Hide(animated, () => {
                    ShowContinent(continentID, animated, didFinishDelegate);
                });
            } else {
                ShowContinent(continentID, animated, didFinishDelegate);
            }
        }
    }

    /// <summary>
    /// Builds the spot buttons of the continent (current one when continentID is null or empty) and
    /// records its id as the last selected continent before finishing.
    /// </summary>
    void SetUpSpotsForContinent(string continentID = null, Action didFinishDelegate = null)
    {
        ContinentUIController continent = GetContinentUI(continentID);
        LabyrinthManager.lastSelectContinentID = continent.GetContinentID();
        if (continent != null) {
            continent.SetupSpotUI(gameObject, didFinishDelegate);
        } else if (didFinishDelegate != null) {
            didFinishDelegate();
        }
    }

    public void ShowContinent(string continentID, bool animated = true, Action didFinishDelegate = null)
    {
        ShowContinent(GetIndexForContinent(continentID), animated, didFinishDelegate);
    }

    /// <summary>
    /// Zooms into the continent at index; -1 (also what an unknown id maps to) means the current
    /// one. If that continent is already visible only the callback runs.
    /// </summary>
    public void ShowContinent(int index = -1, bool animated = true, Action didFinishDelegate = null)
    {
        if (index < 0) {
            index = currentContinentIndex;
        }

        if (index == currentContinentIndex && !continentMaps[index].IsHidden()) {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
            return;
        }

        // Updated before the async spot setup, so GetCurrentContinentUI already returns the new
        // continent while it loads.
        currentContinentIndex = index;
        string continentID = GetContinentIDAtIndex(index);
        ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
        if (continent != null) {
            navigationUI.SetTitle(!string.IsNullOrEmpty(continent.name) ? continent.name.Replace("\\n", "\n") : continent.id);
        }

        SetUpSpotsForContinent(continentID, () => {
            if (showingContinentAnimation != null) {
                showingContinentAnimation.Stop();
            }

            navigationUI.ShowTitle(animated);

            float duration = 0.6f;
            // Negates the map's local position so it lands at the content origin. A map at local
            // (0, 4096) moves the contents to (0, -4096).
            Vector3 pos = new Vector3(-continentMaps[index].transform.localPosition.x, -continentMaps[index].transform.localPosition.y, continentMapContents.transform.localPosition.z);
            if (animated) {
                showingContinentAnimation = ABGActionSet
                    .Action(
                        ABGActioniTween.Action(continentMapContents, "MoveTo", "time", duration, "position", pos, "islocal", true, "easetype", iTween.EaseType.easeInOutSine),
                        ABGActioniTween.Action(continentMapContents, "ScaleTo", "time", duration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeInOutSine),
                        ABGActioniTween.Action(continentMapFixedContents, "ScaleTo", "time", duration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeInOutSine),
                        ABGActionSequential.Action(
                            ABGActionDelay.Action(duration / 2.0F),
                            ABGActionMethod.Action(() => {
                                worldMapOverlay.Show(animated);
                                continentMaps[index].Show(true, () => {
                                    DidShowContinent();
                                    if (didFinishDelegate != null) {
                                        didFinishDelegate();
                                    }
                                });
                            })
                        )
                    )
                    .Play();
            } else {
                continentMapContents.transform.localPosition = pos;
                continentMapContents.transform.localScale = Vector3.one;
                continentMapFixedContents.transform.localScale = Vector3.one;
                worldMapOverlay.Show(false);
                continentMaps[index].Show(false);
                DidShowContinent();
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            }
        });
    }

    /// <summary>
    /// If no continent contains the spot, a null id is passed on; GetIndexForContinent then gives
    /// -1 unless a map has a null id, and -1 shows the current continent.
    /// </summary>
    public void ShowContinentIncludesSpot(string spotID, bool animated = true, Action didFinishDelegate = null)
    {
        string continentID = null;
        ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesSpot(spotID);
        if (continent != null) {
            continentID = continent.id;
        }
        ShowContinent(continentID, animated, didFinishDelegate);
    }

    public void ShowContinentIncludesRegion(string regionID, bool animated = true, Action didFinishDelegate = null)
    {
        string continentID = null;
        ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesRegion(regionID);
        if (continent != null) {
            continentID = continent.id;
        }
        ShowContinent(continentID, animated, didFinishDelegate);
    }

    /// <summary>
    /// Scrolls so the spot's pivot is at the top, measured from the map container; it returns
    /// quietly if the continent, its UI or the pivot is missing.
    /// </summary>
    public void ScrollToSpot(string spotID)
    {
        ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesSpot(spotID);
        if (continent == null) {
            return;
        }

        ContinentUIController continentUI = GetContinentUI(continent.id);
        if (continentUI == null) {
            return;
        }

        GameObject pivot = continentUI.GetSpotPivot(spotID);
        if (pivot == null) {
            return;
        }

        float posY = pivot.transform.localPosition.y - continentMapContainer.transform.localPosition.y;
        ScrollTo(posY);
    }

    void DidShowContinent()
    {
    }

    [Obsolete]
    public void ShowEventButton()
    {
        eventButton.SetActive(true);
    }

    [Obsolete]
    public void HideEventButton()
    {
        eventButton.SetActive(false);
    }

    [Obsolete]
    public void ShowPvpButton()
    {
        SocialBarUIController.GetInstance().ShowPvPButton();
    }

    [Obsolete]
    public void HidePvpButton()
    {
        SocialBarUIController.GetInstance().HidePvPButton();
    }

    [Obsolete]
    public void ShowRaidButton()
    {
        SocialBarUIController.GetInstance().ShowRaidButton();
    }

    [Obsolete]
    public void HideRaidButton()
    {
        SocialBarUIController.GetInstance().HideRaidButton();
    }

    /// <summary>
    /// Like PlayClearContinentEffectIfNecessary but for the spot: it requests placement content,
    /// unlocks a chapter achievement, plays the spot effect and clears the pending region from the
    /// saved profile.
    /// </summary>
    public bool PlayClearSpotEffectIfNecessary(Action didFinishDelegate = null)
    {
        string regionID = ProfileManager.GetInstance().currentProfile.lastClearedRegionID;
        if (string.IsNullOrEmpty(regionID)) {
            return false;
        }

        SpotJSON spot = ContinentManager.GetInstance().FindSpotIncludesRegion(regionID);
        if (spot == null) {
            return false;
        }

        ContinentJSON continent = ContinentManager.GetInstance().FindContinentIncludesSpot(spot.id);
		int continentId = ProfileManager.GetInstance().currentProfile.latestChapterUnlocked;
		int stageNumber = 0;
		// Counts attendable spots in the continent for the placement key.
		for (int i=0;i < continent.spots.Length; ++i)
		{
			if(continent.spots[i].attendable)
				++stageNumber;
		}
		// With latestChapterUnlocked 3 and five attendable spots the key is "3_5", and the
		// achievement call below gets 2.
		string adContentKey = continentId.ToString() + "_" + stageNumber;
		FiveRocksUnity.FiveRocks.RequestPlacementContent("unlock@chapter" + adContentKey);
		AchievementManager.UnlockChapterAchievement ((continentId - 1));

        float delay = 0.3F;
        PlayClearSpotEffect(spot, delay, didFinishDelegate);

        // Cleared and saved right away, as for the continent effect, so the effect is not
        // repeated.
        ProfileManager.GetInstance().currentProfile.lastClearedRegionID = null;
        ProfileManager.GetInstance().currentProfile.lastTraversalEventRewards = null;
        ProfileManager.GetInstance().Save();

        return true;
    }

    void OnDestroy()
    {

    }

    /// <summary>
    /// First clear marks the spot cleared under the unlock overlay and then opens the next spot if
    /// it is in this same continent; otherwise the overlay just closes. Repeat clears animate the
    /// star count after delay and then finish.
    /// </summary>
    void PlayClearSpotEffect(SpotJSON spot, float delay, Action didFinishDelegate = null)
    {
        ContinentUIController continentUI = GetCurrentContinentUI();
        if (continentUI == null) {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
            return;
        }

        SpotButtonController spotButton = continentUI.GetSpotButton(spot.id);
        if (spotButton == null) {
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
            return;
        }

        if (spot.region_cleared_count == 1) {
            BeginUnlockEffect();
            spotButton.SetIsCleared(true, delay, () => {
                // The next spot is only animated when it exists and its continent equals the one
                // on screen, because PlayUnlockNextSpotEffect looks it up in the current
                // continent.
                if (!string.IsNullOrEmpty(spot.to_spot_id) && spot.to_continent_id == continentUI.GetContinentID()) {
        	        PlayUnlockNextSpotEffect(spot, 0.5f, didFinishDelegate);
		        } else {
                    EndUnlockEffect(didFinishDelegate);
                }
        	});
        } else {
            spotButton.SetStars(spot.region_cleared_count, true, delay, () => {
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });
        }
    }

    /// <summary>
    /// Unlocks spot.to_spot_id inside the current continent and shows the banner at its lock icon;
    /// if either is missing the overlay is closed at once.
    /// </summary>
    void PlayUnlockNextSpotEffect(SpotJSON spot, float delay, Action didFinishDelegate = null)
    {
        ContinentUIController nextContinentUI = GetCurrentContinentUI();
        if (nextContinentUI == null) {
            EndUnlockEffect(didFinishDelegate);
            return;
        }

        SpotButtonController nextSpotButton = nextContinentUI.GetSpotButton(spot.to_spot_id);
        if (nextSpotButton == null) {
            EndUnlockEffect(didFinishDelegate);
            return;
        }

        nextSpotButton.SetIsUnlocked(true, delay, () => {
            if (unlockEffect != null) {
                unlockEffect.didFinishDelegate = () => {
                    EndUnlockEffect(didFinishDelegate);
                };
                // Unlike the continent banner, literal backslash-n pairs are removed here, not
                // turned into spaces.
                unlockEffect.PlayEffect(nextSpotButton.GetLockPosition(), string.Format("「*{0}*」", nextSpotButton.spotData.name.Replace("\\n", string.Empty)), "への道が開かれた！");
            }
        });
    }

    /// <summary>
    /// Linear scan of continentMaps; -1 means not found, which ShowContinent treats as the current
    /// continent.
    /// </summary>
    public int GetIndexForContinent(string continentID)
    {
        for (int i = 0; i < continentMaps.Length; i++) {
            if (continentID == GetContinentIDAtIndex(i)) {
                return i;
            }
        }
        return -1;
    }

    public string GetCurrentContinentID()
    {
        ContinentUIController continentUI = GetCurrentContinentUI();
        if (continentUI != null) {
            return continentUI.GetContinentID();
        }
        return null;
    }

    public string GetContinentIDAtIndex(int index)
    {
        // Out-of-range indexes and empty slots both give null.
        if (index < 0 || index > continentMaps.Length - 1) {
            return null;
        }

        ContinentUIController continent = continentMaps[index];
        if (continent != null) {
            return continent.GetContinentID();
        }
        return null;
    }

    public ContinentUIController GetCurrentContinentUI()
    {
        return GetContinentUI();
    }

    /// <summary>
    /// A null or empty id gives the continent at currentContinentIndex. Otherwise every child
    /// controller is searched, inactive ones included, so a match can come from outside
    /// continentMaps.
    /// </summary>
    public ContinentUIController GetContinentUI(string continentID = null)
    {
        if (string.IsNullOrEmpty(continentID)) {
            if (currentContinentIndex >= 0 && currentContinentIndex <= continentMaps.Length - 1) {
                return continentMaps[currentContinentIndex];
            }
            return null;
        }

        ContinentUIController[] continents = GetComponentsInChildren<ContinentUIController>(true);
        foreach (ContinentUIController continent in continents) {
            if (continent.GetContinentID() == continentID) {
                return continent;
            }
        }
        return null;
    }

    void DidPressEventButton()
    {
        if (didPressEventButtonDelegate != null) {
            didPressEventButtonDelegate();
        }
    }

    void DidPressRaidButton()
    {
        if (didPressRaidButtonDelegate != null) {
            didPressRaidButtonDelegate();
        }
    }

    void DidPressPvpButton()
    {
        if (didPressPvpButtonDelegate != null) {
            didPressPvpButtonDelegate();
        }
    }

    void DidPressBingoInfoButton()
    {
        if (didPressBingoInfoButtonDelegate != null) {
            didPressBingoInfoButtonDelegate();
        }
    }

    /// <summary>
    /// Target of the world map's continent button delegate set in Init.
    /// </summary>
    void DidPressContinentButton(string continentID)
    {
        if (didPressContinentButtonDelegate != null) {
            didPressContinentButtonDelegate(continentID);
        }
    }

    void DidPressSpotButton(GameObject sender)
    {
        if (didPressSpotButtonDelegate != null) {
            // The sender must carry a SpotButtonController; the delegate receives null otherwise.
            didPressSpotButtonDelegate(sender.GetComponent<SpotButtonController>());
        }
    }
}
