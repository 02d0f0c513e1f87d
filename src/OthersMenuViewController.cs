/*
 * Root menu of the others tab: a scrolling list of buttons that open friends, options,
 * out-migration, announcements, achievements, credits and external help pages. Show runs SetUp,
 * which decides which rows are active and re-lays out the list. It also refreshes the friend
 * request badge, hides the sub-title and resets the scroll before the base show. Layout sizes the
 * frame, background and scroll collider from active rows only, so any row toggle must be followed
 * by Layout. Navigation to sub-views goes through navigationUI, which the handlers cast to
 * OthersTabUIController.
 */
using System;
using UnityEngine;

public class OthersMenuViewController : GameUIScrollViewController
{
    /// <summary>
    /// Declared as the base navigation type, but the friend, option and migration handlers cast it
    /// to OthersTabUIController, so it must be assigned one.
    /// </summary>
    [SerializeField]
    private GameUINavigationController navigationUI;

    [SerializeField]
    private GameObject frame;

    [SerializeField]
    private GameObject background;

    [SerializeField]
    private float frameBorderWidth = 36f;

    [SerializeField]
    private float backgroundTopMargin;

    [SerializeField]
    private float backgroundBottomMargin;

    [SerializeField]
    private UIGrid contentsGrid;

    /// <summary>
    /// Shows the pending friend request count; it reads zero from Awake until an
    /// UpdateFriendRequests call succeeds.
    /// </summary>
    [SerializeField]
    private BadgeUIController friendRequestBadgeUI;

    [SerializeField]
    private GameUIButton achievementButton;

    /// <summary>
    /// Active only once either gacha tutorial flag is set; see SetUp.
    /// </summary>
    [SerializeField]
    private GameUIButton outMigrationButton;

    private void Awake()
    {
        this.friendRequestBadgeUI.SetValue(0);
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// The clip area must exist before Layout reads scrollView.clipRange.w.
    /// </summary>
    public void Init()
    {
        this.InitializeClipArea();
        this.Layout();
    }

    /// <summary>
    /// Uses the same height stacking as the options view, but counts a row only if it is active: 8
    /// children with the migration row hidden give 7 × cellHeight.
    /// </summary>
    protected override void Layout()
    {
        int activeRowCount = 0;
        foreach (Transform transform in this.contentsGrid.transform)
        {
            if (transform.gameObject.activeSelf)
            {
                activeRowCount++;
            }
        }
        float contentsHeight = Mathf.Abs(this.contentsGrid.cellHeight) * (float)activeRowCount;
        float colliderHeight = this.colliderTopMargin + this.frameBorderWidth + this.backgroundTopMargin + contentsHeight + this.backgroundBottomMargin + this.frameBorderWidth + this.colliderBottomMargin;
        colliderHeight = Mathf.Max(colliderHeight, this.scrollView.clipRange.w);
        float frameHeight = colliderHeight - this.colliderTopMargin - this.colliderBottomMargin;
        float backgroundHeight = frameHeight - this.frameBorderWidth * 2f;
        this.frame.transform.localScale = new Vector3(this.frame.transform.localScale.x, frameHeight, this.frame.transform.localScale.z);
        this.background.transform.localScale = new Vector3(this.background.transform.localScale.x, backgroundHeight, this.background.transform.localScale.z);
        this.scrollCollider.center = new Vector2(0f, -colliderHeight / 2f);
        this.scrollCollider.size = new Vector2(this.scrollCollider.size.x, colliderHeight);
        base.Layout();
    }

    /// <summary>
    /// SetUp runs first, so the row set and the layout are current before the scroll is reset and
    /// the view animates in.
    /// </summary>
    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        this.SetUp();
        this.UpdateFriendRequests();
        this.navigationUI.HideTitle(animated);
        this.ResetScroll();
        base.Show(animated, delegate
        {
            // The Lua event is raised only while the navigation controller itself is visible, so
            // showing this root inside a hidden tab raises nothing.
            if (!this.navigationUI.IsHidden())
            {
                PLLuaManager.GetInstance().RaiseEvent("OnEnterOthersMenu", new object[0]);
            }
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    /// <summary>
    /// The migration row is enabled when either Lua flag is true; the achievement row is always
    /// active.
    /// </summary>
    public void SetUp()
    {
        bool gachaTutorialEnded = PLLuaManager.GetInstance().GetBoolValue("Flag.isPresentStoneForGachaTutorialEnded", false);
        gachaTutorialEnded = gachaTutorialEnded || PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded", false);
        this.achievementButton.gameObject.SetActive(true);
        this.outMigrationButton.gameObject.SetActive(gachaTutorialEnded);
        // repositionNow asks the grid to re-arrange around the changed active rows, and Layout
        // then resizes using the new active count.
        this.contentsGrid.repositionNow = true;
        this.Layout();
    }

    /// <summary>
    /// Asynchronous: the badge changes only in the request callbacks, to the pending count on
    /// success and to 0 on failure, so a failed request clears any earlier count.
    /// </summary>
    public void UpdateFriendRequests()
    {
        FriendManager friendManager = FriendManager.GetInstance();
        friendManager.UpdatePendingIdsRequest(delegate
        {
            this.friendRequestBadgeUI.SetValue(friendManager.GetPendingCount());
        }, delegate
        {
            this.friendRequestBadgeUI.SetValue(0);
        });
    }

    /// <summary>
    /// Fetches the announcement list before every display and opens the first entry returned for
    /// the current time in the lobby web view. An empty list and a failed request both show the
    /// same OK alert.
    /// </summary>
    private void DidPressAnnouncementButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        AnnouncementManager announcementManager = AnnouncementManager.GetInstance();
        announcementManager.UpdateAnnouncementListRequest(delegate
        {
            Announcement[] announcementList = announcementManager.GetAnnouncementList(DateTime.Now);
            if (announcementList.Length >= 1)
            {
                LobbyUIController.GetInstance().ShowWebViewWithURL(announcementList[0].url, null);
            }
            else
            {
                // The alert's OK callback only plays the confirm sound.
                QUABERENAlertView.Show(string.Empty, "表示できるおしらせがありません。", "OK", delegate
                {
                    if (AudioManager.GetInstance())
                    {
                        AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
                    }
                }, true, 0);
            }
        }, delegate
        {
            QUABERENAlertView.Show(string.Empty, "表示できるおしらせがありません。", "OK", delegate
            {
                if (AudioManager.GetInstance())
                {
                    AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
                }
            }, true, 0);
        });
    }

    /// <summary>
    /// Pushes the friend menu through the tab controller; the cast below requires navigationUI to
    /// be an OthersTabUIController.
    /// </summary>
    private void DidPressFriendButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        ((OthersTabUIController)this.navigationUI).ShowFriendMenuView(true, null);
    }

    /// <summary>
    /// Plays no sound here and forwards the press by SendMessage to the social bar's
    /// DidPressProfileButton, so that handler decides what opens.
    /// </summary>
    private void DidPressProfileButton()
    {
        SocialBarUIController.GetInstance().gameObject.SendMessage("DidPressProfileButton");
    }

    /// <summary>
    /// An unauthenticated player has the GPGinterface service activated and is signed in. The
    /// sign-in callback unlocks achievements already earned, the tutorial one by flag and chapters
    /// 1 to 4 by cleared continent, then shows the list. An authenticated player goes straight to
    /// the list with no unlock calls.
    /// </summary>
    private void DidPressAchievementButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        bool isAuthenticated = GPGinterface.authenticatedCheck();
        if (!isAuthenticated)
        {
            GPGinterface.GooglePlayGamesActivate();
        }
        if (!isAuthenticated)
        {
            GPGinterface.GooglePlayGamesSignIn(delegate(bool ret)
            {
                if (PLLuaManager.GetInstance().GetBoolValue("Flag.isGachaTutorialEnded", false))
                {
                    AchievementManager.UnlockTutorialAchievement();
                }
                // Continent names map to chapter numbers in order: Normal is 1, Chapter2 to
                // Chapter4 are 2 to 4.
                if (LobbyUIController.GetInstance().IsContinentCleared("Normal"))
                {
                    AchievementManager.UnlockChapterAchievement(1);
                }
                if (LobbyUIController.GetInstance().IsContinentCleared("Chapter2"))
                {
                    AchievementManager.UnlockChapterAchievement(2);
                }
                if (LobbyUIController.GetInstance().IsContinentCleared("Chapter3"))
                {
                    AchievementManager.UnlockChapterAchievement(3);
                }
                if (LobbyUIController.GetInstance().IsContinentCleared("Chapter4"))
                {
                    AchievementManager.UnlockChapterAchievement(4);
                }
                GPGinterface.GooglePlayGamesShowAchievement();
            });
        }
        else
        {
            GPGinterface.GooglePlayGamesShowAchievement();
        }
    }

    /// <summary>
    /// Pushes the options view through the tab controller, which calls the options view's Show and
    /// so its settings request.
    /// </summary>
    private void DidPressOptionButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        ((OthersTabUIController)this.navigationUI).ShowOptionsView(true);
    }

    /// <summary>
    /// Pushes the out-migration view; its row is visible only after SetUp has enabled it.
    /// </summary>
    private void DidPressMigrateButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        ((OthersTabUIController)this.navigationUI).ShowOutMigrationView(true);
    }

    /// <summary>
    /// Opens the address outside the app with Application.OpenURL, unlike the credit button, which
    /// uses the in-app web view.
    /// </summary>
    private void DidPressBugInfoButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        string url = "http://www.game-operations.example/operation/bug/700";
        Application.OpenURL(url);
    }

    /// <summary>
    /// Also opens its page outside the app through Application.OpenURL.
    /// </summary>
    private void DidPressHelpButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        string url = "http://support-desk.example/?site_domain=game";
        Application.OpenURL(url);
    }

    /// <summary>
    /// Shows the credits inside the app through the lobby web view.
    /// </summary>
    private void DidPressCreditButton()
    {
        if (AudioManager.GetInstance())
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
        }
        LobbyUIController.GetInstance().ShowWebViewWithURL("http://img.game-assets.example/prod/pl/credit/index.html", null);
    }
}
