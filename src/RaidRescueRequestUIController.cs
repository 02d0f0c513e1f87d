/*
 * Shows a scrollable list of raid players fetched from RaidManager, lets the user send them a
 * rescue request, and then closes. Show asks RaidManager for the players. In its callback it
 * either hides at once when the list is null or empty, or calls SetUp to rebuild the grid rows and
 * then fades the overlay in and shows the content panel. SetUp records the current raid id and
 * fills playerList, which DidPressSendButton turns into an array of user ids for RaidHelpRequest.
 * Every closing path passes didCloseDelegate to Hide, so the owner hears when the panel goes away.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RaidRescueRequestUIController : GameUIScrollViewController
{
    // Serialized
    #region Serialized
    [SerializeField]
    private GameObject overlay;
    [SerializeField]
    private GameUIController content;
    [SerializeField]
    private UIGrid contentsGrid;
    [SerializeField]
    private RaidRescueRequestListItem listItemPrefab;
    [SerializeField]
    private GameObject backButton;
	#endregion

    // Self
    #region Self
    private ABGAction showingAnimation;
	private List<RaidPlayer> playerList = new List<RaidPlayer> ();
	public string raid_id = string.Empty;
    #endregion
	public Action didCloseDelegate;

    #region Unity
    private void Start()
    {
    }
    #endregion

    #region Public
    /// <summary>
    /// Must run before the view is used: it prepares the scroll layout and clip area, sizes the
    /// collider for the current grid, then hides without animation so the panel starts inactive.
    /// </summary>
    public void Init()
    {
        InitializeLayout();
        InitializeClipArea();

        Layout();

        Hide(false);
    }

    /// <summary>
    /// Sizes the scroll collider to hold every grid row plus the top and bottom margins, but never
    /// smaller than the clip height. For example, 5 rows of height 100 with margins 10 and 10 give
    /// 520; with a clip height of 600 the collider becomes 600.
    /// </summary>
    protected override void Layout()
    {
        // Abs keeps the total positive whatever sign the grid's cell height has.
        float contentsHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;

        float viewHeight = Mathf.Max(contentsHeight + colliderTopMargin + colliderBottomMargin, scrollView.clipRange.w);

        scrollCollider.center = new Vector2(0.0f, 0.0f);
        scrollCollider.size = new Vector2(scrollCollider.size.x, viewHeight);

        base.Layout();
    }


    /// <summary>
    /// Children are copied to a list and detached first, so the transform is not changed while it
    /// is enumerated and the grid stops counting them before they are destroyed.
    /// </summary>
    public void ClearContents()
    {
        var children = new List<GameObject>();

        foreach (Transform child in contentsGrid.transform)
        {
            children.Add(child.gameObject);
        }

        contentsGrid.transform.DetachChildren();

        foreach (var child in children)
        {
            GameObject.DestroyImmediate(child);
        }
    }

    /// <summary>
    /// Rebuilds the list: it clears old rows and the scroll position, then makes one row per player
    /// showing nickname and rank and records that player in playerList. A null array leaves the
    /// grid empty.
    /// </summary>
    public void SetUp(RaidPlayer[] raidPlayers) 
    {
		raid_id = Labyrinth.GetInstance().mJSONLabyrinthData.raid_id;
        playerList.Clear();

        ClearContents();
        ResetScroll();

        if (raidPlayers != null)
        {
            int count = 0;
            foreach (var raidPlayer in raidPlayers)
            {
                var item = Instantiate(listItemPrefab) as RaidRescueRequestListItem;
                // Parenting first and then copying the prefab's scale and position keeps each row
                // at the prefab's local placement under the grid.
                item.transform.parent = contentsGrid.transform;
                item.transform.localScale = listItemPrefab.transform.localScale;
                item.transform.localPosition = listItemPrefab.transform.localPosition;
                ABGActionDelay.Action(0f).Play(()=>{});
                item.SetUp(raidPlayer.user.user.nickname, raidPlayer.user.user.rank);

				AddBot (raidPlayer);

                count++;

            }

        }
        // The grid repositions its rows, and Layout resizes the collider to the new row count.
        contentsGrid.repositionNow = true;
        Layout();
    }

    /// <summary>
    /// Nothing is shown until the server responds; the view becomes active only after RaidManager
    /// returns at least one player.
    /// </summary>
    public override void Show(bool animated, System.Action didFinishDelegate = null)
    {

		RaidManager.GetInstance ().ShowRaidHelpListRequest (
			(RaidPlayer[] raidPlayers) => {
				if (raidPlayers == null || raidPlayers.Length < 1) {
					Hide(false, didCloseDelegate);
					// 助けを求める人がいなかったらこのレスポンスがくる
				} else {
					SetUp(raidPlayers);
					// Stops any running overlay fade so the new one does not overlap an older one.
					if (showingAnimation != null)
					{
						showingAnimation.Stop();
					}

					gameObject.SetActive(true);

					if (animated)
					{
						float duration = 0.3f;
						showingAnimation = ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 1.0f).Play();
						content.Show(true, didFinishDelegate);
					}
					else
					{
						GameUIUtility.SetAlpha(overlay, 1.0f);
						content.Show(false, didFinishDelegate);
					}
					
				}
		});
    }
    
    /// <summary>
    /// Animated hides fade the overlay to 0.001 rather than 0, deactivate the object only after the
    /// content has hidden, and then call didFinishDelegate. The unanimated path passes
    /// didFinishDelegate straight to content.Hide and deactivates at once.
    /// </summary>
    public override void Hide(bool animated, System.Action didFinishDelegate = null)
    {
        if (showingAnimation != null)
        {
            showingAnimation.Stop();
        }

        if (animated)
        {
            float duration = 0.3f;
            showingAnimation = ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f).Play();

            content.Hide(true, delegate()
            {
                gameObject.SetActive(false);

                if (didFinishDelegate != null)
                {
                    didFinishDelegate();
                }
            });
        }
        else
        {
            GameUIUtility.SetAlpha(overlay, 0.001f);
            content.Hide(false, didFinishDelegate);
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hidden state follows the content panel, not this game object.
    /// </summary>
    public override bool IsHidden()
    {
        return content.IsHidden();
    }

    #endregion

    #region Event handler
    private void DidPressBackButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuCancel");
        }
												
        Hide(true, didCloseDelegate);
    }

	/// <summary>
	/// Keeps playerList free of duplicates, so each player's id is sent at most once.
	/// </summary>
	public void AddBot (RaidPlayer bot)
	{

		if (!playerList.Contains (bot)) {
			playerList.Add (bot);
		}
	}

    /// <summary>
    /// Players not in the list are ignored.
    /// </summary>
    public void RemoveBot (RaidPlayer bot)
    {
        if (playerList.Contains(bot))
        {
            playerList.Remove(bot);
        }

    }

    /// <summary>
    /// Sends the ids of every player in playerList together with the raid id stored by SetUp. On
    /// success an alert appears, and its OK button plays a sound and hides the panel; on failure
    /// the panel hides directly.
    /// </summary>
    private void DidPressSendButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        List<string> ids = new List<string>();

        foreach(RaidPlayer rp in playerList)
		{
            ids.Add( rp.user.user.id );
        }

		RaidManager.GetInstance().RaidHelpRequest(raid_id, ids.ToArray(), delegate(){
            ABGAlertView.Show(string.Empty, "救援要請を送信しました。", "OK", delegate() {

					
                if (AudioManager.GetInstance() != null)
                {
                    AudioManager.GetInstance().PlaySE("MenuConfirm");
                } 

                Hide(true, didCloseDelegate);
                
			});
		}, 
		delegate()
		{
            Hide(true, didCloseDelegate);

		}
		);

    }

    private void DidPressReloadButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        // Reloads by calling Show without animation on the instance held by InGameUIController,
        // which fetches the list again and rebuilds the rows through SetUp.
        InGameUIController.GetInstance().GetRaidRescueRequestUI().Show(false);

    }
    #endregion

}
