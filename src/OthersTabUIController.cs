/*
 * Navigation controller for the others tab. othersMenuView is its root, and the options,
 * out-migration, friend, search and invite views are pushed on top of it. Init sets the root,
 * initialises the child views and hides the tab; Update polls the back button every frame, and
 * back pops one screen. Titles set by screens go to the social bar's sub-title, while Show sets
 * its main title. Hide closes the tab, then every child view without animation, so the next Show
 * starts with those screens closed.
 */
using System;
using UnityEngine;

public class OthersTabUIController : GameUINavigationController
{
    [SerializeField]
    private OthersMenuViewController othersMenuView;

    [SerializeField]
    private OptionsViewController optionsView;

    [SerializeField]
    private OutMigrationViewController migrationView;

    [SerializeField]
    private BookUIController bookUI;

    [SerializeField]
    private FriendMenuViewController mFriendMenuViewGroup;

    [SerializeField]
    private FriendListViewController mFriendListViewGroup;

    [SerializeField]
    private FriendNewMenuUIController mFriendNewMenuUIGroup;

    [SerializeField]
    private FriendNewListUIController mFriendNewListUIGroup;

    [SerializeField]
    private FriendNewRequestUIController mFriendNewRequestUIGroup;

    [SerializeField]
    private SearchUserViewController mIDSearchGroup;

    [SerializeField]
    private FriendRequestListViewController mRequestViewGroup;

    [SerializeField]
    private InviteFriendViewController inviteFriendView;

    /// <summary>
    /// Any running animation is stopped and cleared at the start of both Show and Hide.
    /// </summary>
    private QUABERENAction showingAnimation;

    private void Start()
    {
    }

    public void Init()
    {
        // The menu, options, migration and search views are laid out by their Init calls before
        // first use, and the closing Hide without animation leaves the tab closed at start.
        this.rootUI = this.othersMenuView;
        this.InitializeLayout();
        this.othersMenuView.Init();
        this.optionsView.Init();
        this.migrationView.Init();
        this.mIDSearchGroup.Init();
        this.bookUI.Initialize();
        this.Hide(false, null);
    }

    private void Update()
    {
        // Runs only while this component is enabled, since Unity calls Update only then.
        this.CheckIfBackButtonIsPressed();
    }

    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
            this.showingAnimation = null;
        }
        SocialBarUIController.GetInstance().SetTitle("メニュー");
        base.Show(animated, delegate
        {
            PLLuaManager.GetInstance().RaiseEvent("OnEnterOthersMenu", new object[0]);
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
        if (this.showingAnimation != null)
        {
            this.showingAnimation.Stop();
            this.showingAnimation = null;
        }
        this.HideBackButton(animated);
        // Child views are hidden only after the tab's own hide animation finishes, and before the
        // caller's callback runs.
        base.Hide(animated, delegate
        {
            this.othersMenuView.Hide(false, null);
            this.mFriendMenuViewGroup.Hide(false, null);
            this.mFriendListViewGroup.Hide(false, null);
            this.mFriendNewMenuUIGroup.Hide(false, null);
            this.mFriendNewListUIGroup.Hide(false, null);
            this.mFriendNewRequestUIGroup.Hide(false, null);
            this.mIDSearchGroup.Hide(false, null);
            this.mRequestViewGroup.Hide(false, null);
            this.inviteFriendView.Hide(false, null);
            this.optionsView.Hide(false, null);
            this.migrationView.Hide(false, null);
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    public override void PopToRoot(bool animated, Action didFinishDelegate = null)
    {
        base.PopToRoot(animated, didFinishDelegate);
    }

    /// <summary>
    /// Screens call SetTitle on their navigation controller, so a screen's title, such as the
    /// options view's, lands in the social bar's sub-title.
    /// </summary>
    public override void SetTitle(string text)
    {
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
    /// Pushes mFriendNewMenuUIGroup; mFriendMenuViewGroup is not pushed here.
    /// </summary>
    public void ShowFriendMenuView(bool animated, Action didFinishDelegate = null)
    {
        base.PushUI(this.mFriendNewMenuUIGroup, animated, delegate
        {
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    public void ShowFriendListView(bool animated = true, Action didFinishDelegate = null)
    {
        // If the pushed view has hidden itself by the time the push completes, it is popped back
        // off and the caller's callback is skipped.
        base.PushUI(this.mFriendNewListUIGroup, animated, delegate
        {
            if (!this.mFriendNewListUIGroup.IsHidden())
            {
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            }
            else
            {
                base.PopUI(animated, null, true);
            }
        });
    }

    public void ShowFriendRequestListView(bool animated = true, Action didFinishDelegate = null)
    {
        // Same push-then-check pattern as the friend list.
        base.PushUI(this.mFriendNewRequestUIGroup, animated, delegate
        {
            if (!this.mFriendNewRequestUIGroup.IsHidden())
            {
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            }
            else
            {
                base.PopUI(animated, null, true);
            }
        });
    }

    public void ShowSearchUserView(bool animated = true, Action didFinishDelegate = null)
    {
        // mFriendMenuViewGroup is hidden first, and the search view is pushed only in that hide
        // callback, so the two never show together.
        this.mFriendMenuViewGroup.Hide(animated, delegate
        {
            base.PushUI(this.mIDSearchGroup, animated, delegate
            {
                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        });
    }

    public void ShowInviteFriendView(bool animated = true, Action didFinishDelegate = null)
    {
        // Hides mFriendMenuViewGroup before pushing, then uses the same push-then-check pattern as
        // the friend list.
        this.mFriendMenuViewGroup.Hide(animated, delegate
        {
            base.PushUI(this.inviteFriendView, animated, delegate
            {
                if (!this.inviteFriendView.IsHidden())
                {
                    if (didFinishDelegate != null)
                    {
                        didFinishDelegate();
                    }
                }
                else
                {
                    base.PopUI(animated, null, true);
                }
            });
        });
    }

    public void ShowOptionsView(bool animated)
    {
        // Takes no callback; a view that ended hidden after the push is popped again.
        base.PushUI(this.optionsView, animated, delegate
        {
            if (!this.optionsView.IsHidden())
            {
            }
            else
            {
                base.PopUI(animated, null, true);
            }
        });
    }

    public void ShowOutMigrationView(bool animated)
    {
        base.PushUI(this.migrationView, animated, delegate
        {
            if (!this.migrationView.IsHidden())
            {
            }
            else
            {
                base.PopUI(animated, null, true);
            }
        });
    }

    /// <summary>
    /// Plays the cancel sound when an AudioManager exists, then pops the top screen with animation.
    /// </summary>
    private void DidPressBackButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuCancel", 1f, 1f, 0f, 0f);
        }
        base.PopUI(true, null, true);
    }
}
