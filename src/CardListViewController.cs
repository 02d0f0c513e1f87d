/*
 * Drives a read-only card list shown inside a book UI. Show opens the book, then SetUp installs
 * two bookmarks and a handler that switches between two card sets, and only after the contents
 * finish appearing does it refresh card status, raise the Lua "OnEnterCardListView" event and call
 * the caller's callback. The base class builds the cards: CreateSortedMonsterData supplies the
 * ordering and DidCreateMonsterCard configures each one. Short presses do nothing, long presses
 * open the card info panel, and horizontal swipes on the book or on any card turn pages.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardListViewController : MonsterBoxUIController
{
    static System.Action didSwitchCallback = null;

    /// <summary>
    /// Wires the swipe detector found under the book so a swipe anywhere in the book turns pages;
    /// without a detector, swiping does nothing.
    /// </summary>
    void Start()
    {
        bookUI.Initialize();

        GameUISwipeDetector swipeDetector = bookUI.GetComponentInChildren<GameUISwipeDetector>();
        if (swipeDetector != null)
        {
            swipeDetector.didDetectDelegate = delegate (Vector2 delta)
            {
                DidDetectSwipe(delta);
            };
        }
    }

    void Update()
    {
    }

    //-------------------------------------
    // GameUIController
    //-------------------------------------
    public override void Show(bool animated, System.Action didFinishDelegate = null)
    {
        // initialize before animation starts.
        navigationUI.SetTitle("所持カード");
        navigationUI.ShowTitle(animated);

        this.gameObject.SetActive(true);
        bookUI.gameObject.SetActive(true);

        // The page label type is set before the book animates in, so the first frame already uses
        // the custom label.
        bookUI.SetPageLabelType(BookUIPageLabelType.Custom);
        bookUI.Show(animated, delegate () {
            // SetUp runs inside the book's completion callback, so the bookmarks and cards are
            // built only once the book itself is visible.
            this.SetUp(MonsterBoxType.Monster);
            bookUI.ShowBookmarks(animated);
            bookUI.ShowContents(animated, delegate () {
                this.ShowCardStatus(15, -1);
                PLLuaManager.GetInstance().RaiseEvent("OnEnterCardListView", new object[0]);
                if (didFinishDelegate != null) {
                    didFinishDelegate();
                }
            });
        });
    }

    public override void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        // The controller is deactivated at once, so IsHidden reports true while the book is still
        // animating out; the book object is only deactivated when its animation ends.
        this.gameObject.SetActive(false);

        bookUI.HideBookmarks(animated);
        bookUI.HideWithContents(animated, delegate () {
            bookUI.gameObject.SetActive(false);
            if (didFinishDelegate != null) {
                didFinishDelegate();
            }
        });
    }

    public override void HideToOppositeSide(bool animated, System.Action didFinishDelegate = null)
    {
        this.Hide(animated, didFinishDelegate);
    }

    public override bool IsHidden()
    {
        return !this.gameObject.activeSelf;
    }

    public override void SetUp(MonsterBoxType type)
    {
        bookUI.ClearBookmarks();
        bookUI.AddBookmark("モンスター");
        bookUI.AddBookmark("進化素材");
        // Bookmark 0 selects the monster set and every other index selects the second set; the
        // handler replaces any delegate from an earlier SetUp.
        bookUI.didPressBookmarkDelegate = delegate (int index) {

            mbShowingMonsters = (index == 0);

            UpdateContents(true, false, true);
        };

        base.SetUp(type);
    }

    protected override void CreateSortedMonsterData(MonsterSortOrder monsterSortOrder)
    {
        System.Comparison<MonsterData> comparison = MonsterManager.ComparisonMethodFromMonsterSortOrder(monsterSortOrder);

        // A new list is filled from the profile's box, so sorting reorders this copy and leaves
        // the profile's own list order unchanged.
        sortedMonsterData = new List<MonsterData>(ProfileManager.GetInstance().currentProfile.monsterBox);
        sortedMonsterData.Sort((MonsterData x, MonsterData y) => { return comparison(x, y); });
    }

    protected override void DidCreateMonsterCard(MonsterCard card)
    {
        Profile profile = ProfileManager.GetInstance().currentProfile;

        // A null card is skipped entirely and gets no status, handlers or swipe wiring.
        if (card != null) {
            card.CreateStatusIndicator();
            card.SetStatus(card.GetMonsterData());
            // Uses the same status arguments as Show and DidShowContents, so new cards match those
            // already on screen.
            card.ShowStatus(this.GetCurrentStatusIndicatorKeys(15), -1);
            card.SetHighlightable();

            card.didPressDelegate    = MonsterCardDidPress;
            card.didPressLongDelegate = MonsterCardDidPressLong;

            card.SetIsFavorite(profile.IsFavoriteMonster(card.GetMonsterUID()));
            card.SetIsNew(profile.IsMonsterNew(card.GetMonsterUID()));

            GameUISwipeDetector swipeDetector = card.GetComponent<GameUISwipeDetector>();
            if (swipeDetector != null) {
                // Cancels the card's own press handling before turning the page, so one swipe does
                // not also count as a press or long press.
                swipeDetector.didDetectDelegate = delegate (Vector2 delta) {
                    card.CancelInteractions();
                    DidDetectSwipe(delta);
                };
            }
        }
    }

    public override void DidShowContents()
    {
        ShowCardStatus(15, -1);
    }

    protected override CanEnableCardReason CanEnableCard(MonsterCard card, int cost = -1)
    {
        return CanEnableCardReason.AvailableToSet;
    }

    protected override void MonsterCardDidPress(MonsterCard sender)
    {
        // no action
    }

    protected override void MonsterCardDidPressLong(MonsterCard sender)
    {
        if (AudioManager.GetInstance() != null) {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }
        LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, true, true, true, true,
            delegate () {
                // didHideMonsterInfo
            },
            delegate (bool isFavorite) {
                // Exact runtime type comparison: a subclass of MonsterManagementUIController would
                // not receive the favorite update.
                if ((navigationUI != null) && navigationUI.GetType() == typeof(MonsterManagementUIController)) {
                    MonsterManagementUIController mmController = navigationUI as MonsterManagementUIController;
                    mmController.UpdateMonsterFavorites(sender.GetMonsterUID(), isFavorite);
                }
            }
        );
    }

    //-------------------
    // move to next/prev page
    //-------------------
    void DidDetectSwipe(Vector2 delta)
    {
        // Only horizontally dominant swipes count. For example, delta (-40, 10) goes to the next
        // page, (25, -5) to the previous one, and (5, 30) or a tie like (10, 10) is ignored.
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
        {
            if (delta.x < 0f)
            {   // next page
                bookUI.gameObject.SendMessage("DidPressNextPageButton");
            }
            else
            {   // prev page
                bookUI.gameObject.SendMessage("DidPressPrevPageButton");
            }
        }
    }
}
