/*
 * Screen for the current raid event. CreateContents requests the event and rejects a missing or
 * already closed one. It then fills the defeated-count and next-reward header, requests the
 * event's region and builds one RaidListContainer from it. Layout is deferred to the next Update
 * through needsToLayout. Show and Hide fade the content pivot's alpha over 0.3 s while all buttons
 * are blocked, keeping the running tween in showingAnimation so a new call stops the previous one.
 * The attendee sub-view is driven through raidAttendeeListView and is hidden together with this
 * view.
 */
using UnityEngine;
using System;

public class RaidListViewController : EventDetailViewController {
    /// <summary>
    /// Where the defeated-count block is placed while the next-reward line is visible; otherwise it
    /// sits at the origin.
    /// </summary>
    [SerializeField]
    Vector3 nextSpecialRewardOffset = new Vector3(0f, 14f, 0f);
    [SerializeField]
    GameObject defeatedCountContainer;
    [SerializeField]
    UISysFontLabel defeatedCountLabel;
    [SerializeField]
    GameObject nextSpecialRewardContainer;
    [SerializeField]
    UISysFontLabel nextSpecialRewardLabel;
    [SerializeField]
    RaidAttendeeListViewController raidAttendeeListView;

    RaidEvent raidEvent;
    /// <summary>
    /// Set by CreateRaidListContainer and consumed once by the next Update.
    /// </summary>
    bool needsToLayout = false;
    QUABERENAction showingAnimation;

    void Awake()
    {
        enterEventName = "OnEnterRaidListView";
    }

    void Start()
    {
    }

    void Update()
    {
        // The flag is cleared before Layout runs, so one request produces exactly one layout pass.
        if (needsToLayout == true)
        {
            needsToLayout = false;

            Layout();
        }
    }

    protected override void Layout()
    {
        // Sums the heights of children carrying a LabyrinthListContainer, adding contentsMargin
        // before each one once the total is above zero. Heights 100 and 80 with margin 10 give
        // 190.
        float totalHeight = 0f;

        foreach (Transform child in contentsPivot.transform)
        {
            LabyrinthListContainer listContainer = child.GetComponent<LabyrinthListContainer>();

            if (listContainer == null)
            {
                continue;
            }

            if (totalHeight > 0f)
            {
                totalHeight += contentsMargin;
            }

            totalHeight += listContainer.GetHeight();
        }

        // Centering the collider half the height below the pivot puts its top edge at the pivot,
        // and it spans the content downward.
        scrollCollider.center = new Vector2(0f, -totalHeight / 2f);
        scrollCollider.size = new Vector2(scrollCollider.size.x, totalHeight);

        // Calculate the content margin
        colliderTopMargin = scrollTopInset.transform.localPosition.y - contentsPivot.transform.localPosition.y;

        // The scroll extent is at least the visible clip height, so short content still fills the
        // view. With total 190, margins 20 and 10 and clip 400 the extent is 400, and the bottom
        // inset lands 400 below the top inset.
        float scrollableHeightMargin = Mathf.Max(totalHeight + colliderTopMargin + colliderBottomMargin, scrollView.clipRange.w);

        float bottomOffset = scrollTopInset.transform.localPosition.y - scrollableHeightMargin;
        scrollBottomInset.transform.localPosition = new Vector3(scrollBottomInset.transform.localPosition.x, bottomOffset, scrollBottomInset.transform.localPosition.z);
    }

    protected override void SetTitle(string title, bool animated)
    {
        // The title argument is ignored: the social bar always gets the fixed raid title, and the
        // navigation's own title is hidden.
        SocialBarUIController.GetInstance().SetTitle("レイド");
        navigationUI.HideTitle(animated);
    }

    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        // Stopping the previous fade keeps two tweens from driving the same alpha at once.
        if (showingAnimation != null)
        {
            showingAnimation.Stop();
        }

        SetTitle("レイド", animated);

        GameObject contentsContainerPivot = scrollView.transform.parent.gameObject;

        // An active view is left to the base class. An inactive one is activated and shown by the
        // base without animation, then this class applies its own fade.
        if (gameObject.activeSelf == true)
        {
            base.Show(animated, didFinishDelegate);
        }
        else
        {
            gameObject.SetActive(true);
            base.Show(false);

            if (animated == true) 
            {
                GameUIButton.BlockAllButtons();

                float animationDuraion = 0.3f;

                // Starts nearly transparent and fades to 1. Buttons stay blocked until the
                // completion callback unblocks them and calls didFinishDelegate.
                GameUIUtility.SetAlphaRecursively(contentsContainerPivot, 0.001f);

                showingAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(contentsContainerPivot, animationDuraion, 1f).Play(delegate()
                {
                    GameUIButton.UnblockAllButtons();

                    if (didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                });
            }
            else
            {
                GameUIUtility.SetAlphaRecursively(contentsContainerPivot, 1f);

                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            }
        }

        ((LabyrinthTabUIController)navigationUI).ResetSelection();
    }

    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
        if (showingAnimation != null)
        {
            showingAnimation.Stop();
        }

        // The attendee list is hidden first, with the same animated flag and no callback.
        raidAttendeeListView.Hide(animated);

        GameObject contentsContainerPivot = scrollView.transform.parent.gameObject;

        if (animated == true)
        {
            GameUIButton.BlockAllButtons();

            float animationDuraion = 0.3f;

            // The object is deactivated only when the fade finishes, so IsHidden reports visible
            // during the fade unless the base class says otherwise.
            showingAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(contentsContainerPivot, animationDuraion, 0.001f).Play(delegate()
            {
                GameUIButton.UnblockAllButtons();

                gameObject.SetActive(false);

                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        }
        else
        {
            gameObject.SetActive(false);

            GameUIButton.UnblockAllButtons();

            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        }
    }

    public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
    {
        base.HideToOppositeSide(animated, didFinishDelegate);
    }

    /// <summary>
    /// An inactive object counts as hidden whatever the base state is.
    /// </summary>
    public override bool IsHidden()
    {
        if (gameObject.activeSelf == false)
        {
            return true;
        }

        return base.IsHidden();
    }

    public override void CreateContents(Action didSucceedDelegate = null, Action didFailDelegate = null)
    {
        // The old list is cleared and the scroll reset before the request, so the screen is empty
        // while it waits.
        ClearContents();
        ResetScroll();

        RaidManager.GetInstance().ShowRaidEventRequest(
            delegate(RaidEvent raidEvent)
            {
                // The event is accepted only if it exists and its close_time is still later than
                // the local clock. Otherwise, or when the request fails, only didFailDelegate
                // runs.
                if (raidEvent != null &&
                    raidEvent.close_time > System.DateTime.Now)
                {
                    SetRaidEvent(raidEvent);

                    // The region request is chained after the header is filled, and success is
                    // reported only after the container exists.
                    RegionManager.GetInstance().ShowRegionRequest(
                        raidEvent.region_id,
                        delegate(RegionJSON regionJSON)
                        {
                            CreateRaidListContainer(raidEvent, regionJSON);

                            if (didSucceedDelegate != null)
                            {
                                didSucceedDelegate();
                            }
                        }
                    );
                }
                else
                {
                    if (didFailDelegate != null)
                    {
                        didFailDelegate();
                    }
                }
            },
            delegate()
            {
                if (didFailDelegate != null)
                {
                    didFailDelegate();
                }
            }
        );
    }

    RaidListContainer CreateRaidListContainer(RaidEvent raidEvent, RegionJSON region)
    {
        GameObject listContainerObject = Instantiate(labyrinthListContainerPrefab) as GameObject;
        listContainerObject.transform.parent = contentsPivot.transform;
        listContainerObject.transform.localScale = labyrinthListContainerPrefab.transform.localScale;
        listContainerObject.transform.localPosition = Vector3.zero;

        RaidListContainer listContainer = listContainerObject.GetComponent<RaidListContainer>();
        listContainer.parent = this;
        listContainer.SetRaidData(raidEvent, region);

        // We can't call Layout from here because the list item may not be done
        // testing whether or not it is supposed to be showing.
        needsToLayout = true;

        return listContainer;
    }

    void SetRaidEvent(RaidEvent raidEvent)
    {
        this.raidEvent = raidEvent;
        defeatedCountLabel.Text = string.Format("*11:{0}*", raidEvent.raidLevel);

        // When a next special reward exists, the count block moves to nextSpecialRewardOffset and
        // the reward line shows its min_level. Otherwise the block returns to the origin and the
        // line is hidden.
        RaidRewardJSON nextReward = raidEvent.NextSpecialReward();

        if (nextReward != null)
        {
            defeatedCountContainer.transform.localPosition = nextSpecialRewardOffset;
            nextSpecialRewardContainer.SetActive(true);
            nextSpecialRewardLabel.Text = string.Format("*11:{0}*体で報酬獲得!!", nextReward.min_level);
        }
        else
        {
            defeatedCountContainer.transform.localPosition = Vector3.zero;
            nextSpecialRewardContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Uses the event stored by SetRaidEvent, so it depends on CreateContents having accepted an
    /// event.
    /// </summary>
    public void ShowAttendeeListView(Raid raid, bool animated, Action didFinishDelegate = null)
    {
        raidAttendeeListView.SetUp(raidEvent, raid);
        raidAttendeeListView.Show(animated, didFinishDelegate);
    }

    public void HideAttendeeListView(bool animated, Action didFinishDelegate = null)
    {
        raidAttendeeListView.Hide(animated, didFinishDelegate);
    }

    public bool IsAttendeeListViewHidden()
    {
        return raidAttendeeListView.IsHidden();
    }

    public void DidPressCloseButton()
    {
        // Closing is routed to the tab group's back-button handler by message, the same path as
        // pressing back.
        LobbyUIController.GetInstance().mLabyrinthTabGroup.gameObject.SendMessage("OnClickBackButton");
    }
}
