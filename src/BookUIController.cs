/*
 * Runs a book-shaped panel whose cover and page turns are frame animations: each GameObject in
 * bookParts or pageParts is one frame, and an ABGActionSequential switches them on and off in
 * turn. Initialize stretches the frame sprites, centres the contents area between two marker
 * objects and closes the book at once. The book opens with the cover frames and then fades its
 * contents in; it closes in the reverse order. A page turn fades the contents out, moves the page
 * index (which refreshes the label and arrow buttons), plays the page frames and fades the
 * contents back in. The three animation fields are nulled when their sequences finish, and
 * IsAnimating reads them.
 */
using UnityEngine;
using System.Collections.Generic;

public class BookUIController				: GameUIController
{
	// ----------------------------------------------------------------------------
	// event
	// ----------------------------------------------------------------------------
	public System.Action willTurnPageDelegate;
	/// <summary>
	/// Next/prev button handlers pass willTurnPageDelegate, this and didFinishTurnPageDelegate into
	/// the WithContents turns: the first runs right after the index changes, this after the page
	/// frames finish, the last after the contents have faded back in.
	/// </summary>
	public System.Action didTurnPageDelegate;
	public System.Action didFinishTurnPageDelegate;
	public System.Action didPressSortButtonDelegate;
	/// <summary>
	/// Receives the tab index that bookmarkUI reports through DidPressBookmark, which Initialize
	/// wires up.
	/// </summary>
	public System.Action<int> didPressBookmarkDelegate;

	// ----------------------------------------------------------------------------
	// notes
	// ----------------------------------------------------------------------------

	// The size of a book part should be as following (in local coordinate):
	// Width: 640px
	// Height: 498 + x (x is from 0 to 230)

	// ----------------------------------------------------------------------------
	// serialized properties
	// ----------------------------------------------------------------------------

	[SerializeField]
	private float baseBookPartWidth = 640; //Default width of a book
	[SerializeField]
	private float baseBookPartHeight = 498; //Default height of a book

	/// <summary>
	/// Subtracted on both sides, so GetContentsWidth loses twice this value.
	/// </summary>
	[SerializeField]
	private float horizontalPadding = 94; //Padding between the content area and the left/right edge of the book
	/// <summary>
	/// Subtracted at top and bottom, so GetContentsHeight loses twice this value.
	/// </summary>
	[SerializeField]
	private float verticalPadding = 46; //Padding between the content area and the top/bottom edge of the book

	// for opening animation
	[SerializeField]
	private float openingAnimationDuration = 0.3F;
	// for turning page animation
	[SerializeField]
	private float turningPageAnimationDuration = 0.3F;
	// for showing contents animation
	[SerializeField]
	private float showingContentsAnimationDuration = 0.15F;

	/// <summary>
	/// Cover frames: only index 0 is active when the book is open and only the last index when it
	/// is closed; Open steps from the last frame down to 0, Close from 0 up to the last.
	/// </summary>
	[SerializeField]
	private GameObject[] bookParts;
	/// <summary>
	/// Matched to bookParts by index and read only when topControls is set; it needs at least as
	/// many entries as bookParts or Initialize indexes past its end.
	/// </summary>
	[SerializeField]
	private float[] bookPartHeights;
	/// <summary>
	/// Page-turn frames, all inactive between turns; a forward turn sweeps them from 0 to the last,
	/// a backward turn from the last to 0.
	/// </summary>
	[SerializeField]
	private GameObject[] pageParts;
	/// <summary>
	/// Matched to pageParts by index, under the same length rule as bookPartHeights.
	/// </summary>
	[SerializeField]
	private float[] pagePartHeights;

	// By calculating the vertical center of a content area, you can determine a Y-value of contents-grid.
	[SerializeField]
	private GameObject contentsTopLeft;
	/// <summary>
	/// Only the local positions of the two marker objects are read; they bound the contents area.
	/// </summary>
	[SerializeField]
	private GameObject contentsBottomRight;
	// bottomInset is optional. It is used in Quest Details.
	[SerializeField]
	private GameObject bottomInset;

	// topControls is optional. it is used to cover top parts of book pages.
	[SerializeField]
	private GameObject topControls;

	[SerializeField]
	private GameObject sortButton;	// optional
	[SerializeField]
	private UISysFontLabel pageLabel; // optional
	/// <summary>
	/// Chooses which of the branches in SetPageLabel builds the label text.
	/// </summary>
	[SerializeField]
	private BookUIPageLabelType pageLabelType;
	/// <summary>
	/// Read only when pageLabelType is Custom, passed to TextFormatter.Format along with the named
	/// page and content values.
	/// </summary>
	[SerializeField]
	private string pageLabelFormat;

	[SerializeField]
	private GameObject nextPageButton;
	[SerializeField]
	private GameObject prevPageButton;

	// optional
	[SerializeField]
	private BookmarkUIController bookmarkUI;

	// To show bookBody, contents, bookmarkUI
	[SerializeField]
	private GameObject bookBody;
	/// <summary>
	/// Faded by alpha and deactivated by HideContents; ShowContents reactivates it and restores its
	/// alpha.
	/// </summary>
	[SerializeField]
	private GameObject contents;

	// Important:
	// You should manually set a configuration of this grid.
	[SerializeField]
	private UIGrid contentsGrid;
	// The contents-grid position will be moved to this offset after it is revaluated in run time
	[SerializeField]
	private Vector3 contentsGridOffset;

	// animations
	private ABGActionSequential openingAnimation;
	/// <summary>
	/// Each animation field is non-null only while its sequence runs; the completion callbacks
	/// reset it to null, and IsAnimating depends on that.
	/// </summary>
	private ABGActionSequential turningPageAnimation;
	private ABGActionSet showingContentsAnimation;

	// status
	private int currentPageIndex;
	/// <summary>
	/// Set to count - 1 by SetCountOfPages, so it is -1 when there are no pages; the label and
	/// arrow buttons compare currentPageIndex against it.
	/// </summary>
	private int maxPageIndex;

	// if you don't want to display a content count per page in the pageLabel,
	// don't set these variables to greater than 0.
	private int countOfContentsPerPage;
	/// <summary>
	/// Used with countOfContentsPerPage to work out the item range shown on the current page.
	/// </summary>
	private int totalCountOfContents;

	// ----------------------------------------------------------------------------
	// built-in events
	// ----------------------------------------------------------------------------

	void Start()
	{
	}

	void Update()
	{
	}

	// ----------------------------------------------------------------------------
	// methods for initializing
	// ----------------------------------------------------------------------------

	// This method is called for a generic configuration.
	public void Initialize()
	{
		// set local size of book parts
		if(topControls != null) // Top controls are optional
		{
			// Distance from the top of a base-height book up to topControls. Each sprite's Y scale
			// becomes its part's height plus this margin, so the artwork reaches under
			// topControls. Example: topControls y 300, bookBody y -220, base 498 gives 22, so a
			// part height of 600 becomes 622.
			float headerMargin = topControls.transform.localPosition.y - bookBody.transform.localPosition.y - baseBookPartHeight;

			for(int idx = 0; idx < bookParts.Length; ++idx)
			{
				foreach(UISprite sprite in bookParts[idx].GetComponentsInChildren<UISprite>(true))
				{
					sprite.transform.localScale = new Vector3(sprite.transform.localScale.x, bookPartHeights[idx] + headerMargin, sprite.transform.localScale.z);
				}
			}

			for(int idx = 0; idx < pageParts.Length; ++idx)
			{
				foreach(UISprite sprite in pageParts[idx].GetComponentsInChildren<UISprite>(true))
				{
					sprite.transform.localScale = new Vector3(sprite.transform.localScale.x, pagePartHeights[idx] + headerMargin, sprite.transform.localScale.z);
				}
				// Page frames start hidden; a turn shows them one at a time and ends by hiding the
				// last one it showed.
				pageParts[idx].SetActive(false);
			}
		}


		// calculate position of contents
		if(contentsTopLeft != null && contentsBottomRight != null)
		{
			// Y-value of contents area
			float bottomValue = contentsBottomRight.transform.localPosition.y;
			// A bottomInset above the bottom marker (a larger y) raises the bottom edge and
			// shrinks the area.
			if(bottomInset != null)
			{
				bottomValue = Mathf.Max(bottomValue, bottomInset.transform.localPosition.y);
			}

			// Centres contents vertically between the top edge and the bottom edge, rounded to a
			// whole unit. Example: top 200, bottom -300 gives -50.
			contents.transform.localPosition = new Vector3(
				contents.transform.localPosition.x,
				Mathf.RoundToInt((contentsTopLeft.transform.localPosition.y + bottomValue) / 2),
				contents.transform.localPosition.z
			);
		}

		// close book UI immediately
		CloseWithContents(false);

		if(bookmarkUI != null)
		{
			bookmarkUI.ClearTabs();
			// Tab presses go through DidPressBookmark to didPressBookmarkDelegate.
			bookmarkUI.didPressTabDelegate = DidPressBookmark;
		}
	}

	// ----------------------------------------------------------------------------
	// methods for contents grid
	// ----------------------------------------------------------------------------

	public void SetContentsGridOffset(Vector3 offset)
	{
		// The offset both shifts the grid and, as an absolute value, shrinks the usable width and
		// height, so set it before SetContentsGridGeometry.
		contentsGridOffset = offset;
	}

	// If a height of content area is ths same height of content(s), an item height is the same value of the content height.
	public void SetContentsGridGeometry(
		float itemWidth, float itemHeight,
		int horizontalItemCount, int verticalItemCount,
		float maxHorizontalMargin = -1, float maxVerticalMargin = -1,
		float minHorizontalMargin = -1, float minVerticalMargin = -1
	)
	{
		float contentsWidth = GetContentsWidth();
		float contentsHeight = GetContentsHeight();

		// Leftover width is shared evenly between the gaps. Example: width 452, items 100 wide, 4
		// per row gives (452 - 400) / 3 ≈ 17.33. A single column gets 0, and items wider than the
		// area give a negative margin unless a minimum is set.
		float hMargin =
			(horizontalItemCount > 1 ? (contentsWidth - itemWidth * horizontalItemCount) / (horizontalItemCount - 1) : 0);

		// -1 turns a clamp off; the max is applied before the min, so the min wins if they
		// conflict.
		hMargin = (maxHorizontalMargin >= 0 ? Mathf.Min(hMargin, maxHorizontalMargin) : hMargin);
		hMargin = (minHorizontalMargin >= 0 ? Mathf.Max(hMargin, minHorizontalMargin) : hMargin);

		float vMargin =
			(verticalItemCount > 1 ? (contentsHeight - itemHeight * verticalItemCount) / (verticalItemCount - 1) : 0);

		vMargin = (maxVerticalMargin >= 0 ? Mathf.Min(vMargin, maxVerticalMargin) : vMargin);
		vMargin = (minVerticalMargin >= 0 ? Mathf.Max(vMargin, minVerticalMargin) : vMargin);

		// maxPerLine makes each grid row hold horizontalItemCount items.
		contentsGrid.maxPerLine = horizontalItemCount;
		contentsGrid.cellWidth = itemWidth + hMargin;
		contentsGrid.cellHeight = itemHeight + vMargin;

		// Puts the first cell at the upper left so the whole block of cells is centred on
		// contents, then adds the offset. Example: cellWidth 117.33 with 4 columns gives x -176.
		contentsGrid.transform.localPosition = new Vector3(
			-contentsGrid.cellWidth*(horizontalItemCount - 1)/2.0F,
			contentsGrid.cellHeight*(verticalItemCount - 1)/2.0F,
			contentsGrid.transform.localPosition.z
		) + contentsGridOffset;


		// Lays out the grid now and again on the grid's next update.
		contentsGrid.Reposition();
		// make sure to reposition the grid immediately
		contentsGrid.repositionNow = true;
	}

	public UIGrid GetContentsGrid()
	{
		return contentsGrid;
	}

	public float GetContentsWidth()
	{
		// Horizontal gap between the markers, minus both paddings and the offset. Example: markers
		// at x -320 and 320 with no offset give 640 - 188 = 452.
		return
			contentsBottomRight.transform.localPosition.x - contentsTopLeft.transform.localPosition.x - horizontalPadding * 2 -
			Mathf.Abs(contentsGridOffset.x);
	}

	public float GetContentsHeight()
	{
		// Same bottom-edge rule as Initialize: a higher bottomInset replaces the bottom marker.
		float bottomValue = contentsBottomRight.transform.localPosition.y;
		if(bottomInset != null)
		{
			bottomValue = Mathf.Max(bottomValue, bottomInset.transform.localPosition.y);
		}

		return
			contentsTopLeft.transform.localPosition.y - bottomValue - verticalPadding * 2 -
			Mathf.Abs(contentsGridOffset.y);
	}

	public void AddContents(List<GameObject> items)
	{
		foreach(GameObject item in items)
		{
			// Unit scale and zero position let the grid's layout alone place each item; an empty
			// list still triggers a reposition.
			item.transform.parent = contentsGrid.transform;
			item.transform.localScale = Vector3.one;
			item.transform.localPosition = Vector3.zero;
		}

		contentsGrid.Reposition();
		// make sure to reposition the grid immediately
		contentsGrid.repositionNow = true;
	}

	public void AddContent(GameObject item)
	{
		item.transform.parent = contentsGrid.transform;
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;

		contentsGrid.Reposition();
		// make sure to reposition the grid immediately
		contentsGrid.repositionNow = true;
	}

	public void ClearContents()
	{
		List<GameObject> items = new List<GameObject>();
		// Children are collected into a list first so the loop does not walk the transform while
		// its children are detached and destroyed.
		foreach(Transform item in contentsGrid.transform)
		{
			items.Add(item.gameObject);
		}
		// Detaching empties the grid at once, before the objects are destroyed.
		contentsGrid.transform.DetachChildren();
		foreach(GameObject item in items)
		{
			DestroyImmediate(item);
		}
	}

	// ----------------------------------------------------------------------------
	// methods for open/close book UI by animation
	// ----------------------------------------------------------------------------

	// This method is used to check the progress of animation. if the animation is running, this method returns true.
	public bool IsAnimating()
	{
		// True while any sequence runs; each field is cleared by its completion callback or when
		// Open, Close, ShowContents or HideContents stop it.
		return (openingAnimation != null || turningPageAnimation != null || showingContentsAnimation != null);
	}

	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		// The base show finishes first, then the cover opens; contents stay as they were.
		base.Show(animated, () => {
			Open(animated, didFinishDelegate);
		});
	}

	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		Close(animated);

		// I should play the delay action because it is important to wait closing animation.
		if(animated)
		{
			// With the default duration of 0.3 s the base hide starts 0.15 s after the cover
			// starts closing.
			ABGActionDelay.Action(openingAnimationDuration / 2f).Play(() => {
				base.Hide(animated, didFinishDelegate);
			});
		}
		else
		{
			base.Hide(animated, didFinishDelegate);
		}
	}

	public void Open(bool animated = true, System.Action didFinishDelegate = null)
	{
		// stop animation
		if(openingAnimation != null)
		{
			// Open and Close share openingAnimation, so a running cover sequence is stopped before
			// a new one is built.
			openingAnimation.Stop();
			openingAnimation = null;
		}

		if(animated)
		{
			openingAnimation = ABGActionSequential.Action();
			// Each step lasts duration / frame count. Example: 0.3 s over 4 frames gives 0.075 s,
			// and the 3 steps take 0.225 s.
			float bookPartDuration = openingAnimationDuration / bookParts.Length;
			for(int idx = bookParts.Length - 1; idx > 0; --idx)
			{
				// The next frame is switched on before the current one is switched off.
				openingAnimation.AddAction(
					ABGActionActivate.Action(bookParts[idx - 1], true),
					ABGActionDelay.Action(0.0F),
					ABGActionActivate.Action(bookParts[idx], false),
					ABGActionDelay.Action(bookPartDuration)
				);
			}

			openingAnimation.Play(() => {
				openingAnimation = null;
				if(didFinishDelegate != null) didFinishDelegate();
			});

			if(AudioManager.GetInstance())
			{
				AudioManager.GetInstance().PlaySE("BookClose", 1.0F, 1.0F, 0.0F, 0.0F);
			}
		}
		else
		{
			for(int idx = 0; idx < bookParts.Length; ++idx)
			{
				// Without animation only frame 0 (the open cover) is left active.
				bookParts[idx].SetActive(idx == 0);
			}

			if(didFinishDelegate != null) didFinishDelegate();
		}
	}

	public void Close(bool animated = true, System.Action didFinishDelegate = null)
	{
		// stop animation
		if(openingAnimation != null)
		{
			openingAnimation.Stop();
			openingAnimation = null;
		}

		if(animated)
		{
			openingAnimation = ABGActionSequential.Action();
			float bookPartDuration = openingAnimationDuration / bookParts.Length;
			// The reverse of Open: steps from frame 0 toward the last frame.
			for(int idx = 1; idx < bookParts.Length; ++idx)
			{
				openingAnimation.AddAction(
					ABGActionActivate.Action(bookParts[idx], true),
					ABGActionDelay.Action(0.0F),
					ABGActionActivate.Action(bookParts[idx - 1], false),
					ABGActionDelay.Action(bookPartDuration)
				);
			}

			openingAnimation.Play(() => {
				openingAnimation = null;
				if(didFinishDelegate != null) didFinishDelegate();
			});

			if(AudioManager.GetInstance())
			{
				AudioManager.GetInstance().PlaySE("BookClose", 1.0F, 1.0F, 0.0F, 0.0F);
			}
		}
		else
		{
			for(int idx = 0; idx < bookParts.Length; ++idx)
			{
				// Without animation only the last frame (the closed cover) is left active.
				bookParts[idx].SetActive(idx == (bookParts.Length - 1));
			}

			if(didFinishDelegate != null) didFinishDelegate();
		}
	}

	// ----------------------------------------------------------------------------
	// methods for turning page by animation
	// ----------------------------------------------------------------------------

	private void PlayTurnPageSE(int count = 1, float delay = -1)
	{
		// Plays count sounds spaced delay seconds apart, with a negative delay meaning
		// turningPageAnimationDuration. Example: count 3 and delay 0.3 start them at 0, 0.3 and
		// 0.6 s, each with a random pitch between 0.85 and 1.1.
		AudioManager audioManager = AudioManager.GetInstance();
		if(audioManager != null)
		{
			if(delay < 0) delay = turningPageAnimationDuration;
			for(int idx = 0; idx < count; ++idx)
			{
				float pitch = Random.Range(0.85f, 1.1f);
				audioManager.PlaySE("PageTurn", 1.0F, pitch, 0.0F, delay * idx);
			}
		}
	}

	// ----
	// methods for "to next page"
	// ----

	public void TurnToNextPage(int count = 1, float duration = -1, System.Action didTurnDelegate = null)
	{
		// When hidden nothing plays and didTurnDelegate never runs.
		if(IsHidden())
		{
			return;
		}

		// stop animation
		if(turningPageAnimation != null)
		{
			turningPageAnimation.Stop();
		}

		// All buttons stay blocked until the completion callback unblocks them.
		GameUIButton.BlockAllButtons();

		turningPageAnimation = ABGActionSequential.Action();
		// duration covers one whole page sweep. Example: 0.3 s over 5 frames gives 0.06 s per
		// frame, so count 2 takes 0.6 s.
		float pageDuration = (duration < 0 ? turningPageAnimationDuration : duration) / pageParts.Length;

		for(int c = 0; c < count; ++c)
		{
			for(int idx = 0; idx < pageParts.Length; ++idx)
			{
				turningPageAnimation.AddAction(
					ABGActionActivate.Action(pageParts[idx], true)
				);

				// From the second frame on, the previous frame is hidden once the new one is
				// visible.
				if(idx > 0)
				{
					turningPageAnimation.AddAction(
						ABGActionDelay.Action(0.0F),
						ABGActionActivate.Action(pageParts[idx-1], false)
					);
				}

				turningPageAnimation.AddAction(
					ABGActionDelay.Action(pageDuration)
				);
			}

			// Hiding the last frame leaves no page frame showing between sweeps.
			turningPageAnimation.AddAction(
				ABGActionActivate.Action(pageParts[pageParts.Length-1], false)
			);
		}

		turningPageAnimation.Play(() => {
			turningPageAnimation = null;
			GameUIButton.UnblockAllButtons();
			if(didTurnDelegate != null) didTurnDelegate();
		});

		// Passing the same duration spaces the sounds one page sweep apart.
		PlayTurnPageSE(count, duration);
	}

	// ----
	// methods for "to prev pages"
	// ----

	public void TurnToPrevPage(int count = 1, float duration = -1, System.Action didTurnDelegate = null)
	{
		if(IsHidden())
		{
			return;
		}

		// stop animation
		if(turningPageAnimation != null)
		{
			turningPageAnimation.Stop();
		}

		GameUIButton.BlockAllButtons();

		turningPageAnimation = ABGActionSequential.Action();
		float pageDuration = (duration < 0 ? turningPageAnimationDuration : duration) / pageParts.Length;

		for(int c = 0; c < count; ++c)
		{
			// Same sweep in reverse order, hiding frame idx + 1, and ending by hiding frame 0.
			for(int idx = pageParts.Length - 1; idx >= 0; --idx)
			{
				turningPageAnimation.AddAction(
					ABGActionActivate.Action(pageParts[idx], true)
				);

				if(idx < pageParts.Length - 1)
				{
					turningPageAnimation.AddAction(
						ABGActionDelay.Action(0.0F),
						ABGActionActivate.Action(pageParts[idx+1], false)
					);
				}

				turningPageAnimation.AddAction(
					ABGActionDelay.Action(pageDuration)
				);
			}

			turningPageAnimation.AddAction(
				ABGActionActivate.Action(pageParts[0], false)
			);
		}

		turningPageAnimation.Play(() => {
			turningPageAnimation = null;
			GameUIButton.UnblockAllButtons();
			if(didTurnDelegate != null) didTurnDelegate();
		});

		PlayTurnPageSE(count, duration);
	}

	// ----------------------------------------------------------------------------
	// methods for open/close book UI by animation + contents
	// ----------------------------------------------------------------------------

	// ----
	// methods for showing/hiding book
	// ----

	public void ShowWithContents(bool animated = true, System.Action didFinishDelegate = null)
	{
		// The base show finishes, then the cover opens and the contents fade in.
		base.Show(animated, () => {
			OpenWithContents(animated, didFinishDelegate);
		});
	}

	public void HideWithContents(bool animated = true, System.Action didFinishDelegate = null)
	{
		CloseWithContents(animated);

		// I should play the delay action because it is important to wait closing animation.
		if(animated)
		{
			// Waits for the fade plus half the cover time: 0.15 + 0.15 = 0.3 s with the defaults.
			ABGActionDelay.Action(showingContentsAnimationDuration + openingAnimationDuration / 2f).Play(() => {
				base.Hide(animated, didFinishDelegate);
			});
		}
		else
		{
			base.Hide(animated, didFinishDelegate);
		}
	}

	// ----
	// methods for opening/closing book
	// ----

	public void OpenWithContents(bool animated = true, System.Action didFinishDelegate = null)
	{
		// The contents fade starts only after the cover sequence finishes.
		Open(animated, () => {
			ShowContents(animated, didFinishDelegate);
		});
	}

	public void CloseWithContents(bool animated = true, System.Action didFinishDelegate = null)
	{
		// Bookmarks hide alongside the fade, and the cover closes only after the contents are
		// faded out.
		HideBookmarks(animated);
		HideContents(animated, () => {
			Close(animated, didFinishDelegate);
		});
	}

	// ----
	// methods for turning page + contents
	// ----

	// ----
	// methods for "to next page"
	// ----

	public void TurnToNextPageWithContents(
		int count = 1, float duration = -1,
		System.Action willTurnPageDelegate = null,
		System.Action didTurnDelegate = null,
		System.Action didFinishDelegate = null
	)
	{
		if(IsHidden())
		{
			return;
		}

		// The order is: fade out (always animated), index + 1 (label and arrows refresh),
		// willTurnPageDelegate, page frames, didTurnDelegate, fade in, then didFinishDelegate. The
		// index moves by one; count only sets how many sweeps are animated.
		HideContents(true, () => {
			SetCurrentPageIndex(currentPageIndex + 1);

			if(willTurnPageDelegate != null)
			{
				willTurnPageDelegate();
			}

			TurnToNextPage(count, duration, () => {
				if(didTurnDelegate != null)
				{
					didTurnDelegate();
				}

				ShowContents(true, didFinishDelegate);
			});
		});
	}

	// ----
	// methods for "to prev pages"
	// ----

	public void TurnToPrevPageWithContents(
		int count = 1, float duration = -1,
		System.Action willTurnPageDelegate = null,
		System.Action didTurnDelegate = null,
		System.Action didFinishDelegate = null
	)
	{
		if(IsHidden())
		{
			return;
		}

		// Mirrors the next-page chain with index - 1 and the reverse sweep.
		HideContents(true, () => {
			SetCurrentPageIndex(currentPageIndex - 1);

			if(willTurnPageDelegate != null)
			{
				willTurnPageDelegate();
			}

			TurnToPrevPage(count, duration, () => {
				if(didTurnDelegate != null)
				{
					didTurnDelegate();
				}

				ShowContents(true, didFinishDelegate);
			});
		});
	}

	// ----------------------------------------------------------------------------
	// methods for show contents
	// ----------------------------------------------------------------------------

	public void ShowContents(bool animated = true, System.Action didFinishDelegate = null)
	{
		// stop current animation
		if(showingContentsAnimation != null)
		{
			// ShowContents and HideContents share this field, so a fade in either direction is
			// stopped first.
			showingContentsAnimation.Stop();
			showingContentsAnimation = null;
		}

		if(topControls != null)
		{
			topControls.SetActive(true);
		}
		// Reactivated before the fade because HideContents left it inactive.
		contents.SetActive(true);

		if(animated)
		{
			float duration = showingContentsAnimationDuration;
			// Alpha is tweened from 0.001 to 1 on contents and all its children.
			showingContentsAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlphaRecursive.Action(contents, duration, 0.001F, 1.0F),
				// normally not required, but do here just in case
				ABGActionDelay.Action(duration)
			);

			if(topControls != null)
			{
				showingContentsAnimation.AddAction(
					ABGActionNGUITweenColorAlphaRecursive.Action(topControls, duration, 0.001F, 1.0F)
				);
			}

			showingContentsAnimation.Play(() => {
				showingContentsAnimation = null;
				if(didFinishDelegate != null) didFinishDelegate();
			});
		}
		else
		{
			if(topControls != null)
			{
				// Without animation alpha is set straight to 1, undoing an earlier fade-out.
				GameUIUtility.SetAlphaRecursively(topControls, 1.0F);
			}
			GameUIUtility.SetAlphaRecursively(contents, 1.0F);
			if(didFinishDelegate != null) didFinishDelegate();
		}
	}

	public void HideContents(bool animated = true, System.Action didFinishDelegate = null)
	{
		// stop showing contents animation
		if(showingContentsAnimation != null)
		{
			showingContentsAnimation.Stop();
			showingContentsAnimation = null;
		}

		if(animated)
		{
			float duration = showingContentsAnimationDuration;
			// Fades to 0.001; the objects are deactivated only in the completion callback.
			showingContentsAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(contents, duration, 0.001F),
				// normally not required, but do here just in case
				ABGActionDelay.Action(duration)
			);

			if(topControls != null) {
				showingContentsAnimation.AddAction(
					ABGActionNGUITweenColorAlphaRecursive.ActionTo(topControls, duration, 0.001F)
				);
			}

			showingContentsAnimation.Play(() => {
				if(topControls != null) {
					topControls.SetActive(false);
				}
				contents.SetActive(false);
				showingContentsAnimation = null;
				if(didFinishDelegate != null) didFinishDelegate();
			});
		}
		else
		{
			// Without animation the objects are deactivated and their alpha is left as it was;
			// ShowContents restores it later.
			if(topControls != null) {
				topControls.SetActive(false);
			}
			contents.SetActive(false);
			if(didFinishDelegate != null) didFinishDelegate();
		}
	}

	// ----------------------------------------------------------------------------
	// methods for next/prev page buttons
	// ----------------------------------------------------------------------------

	private void DidPressNextPageButton()
	{
		// Ignored on the last page; otherwise turns one page using the controller's public
		// delegates.
		if(currentPageIndex < maxPageIndex)
		{
			TurnToNextPageWithContents(1, -1, willTurnPageDelegate, didTurnPageDelegate, didFinishTurnPageDelegate);
		}
	}

	private void DidPressPrevPageButton()
	{
		if(currentPageIndex > 0)
		{
			TurnToPrevPageWithContents(1, -1, willTurnPageDelegate, didTurnPageDelegate, didFinishTurnPageDelegate);
		}
	}


	public void EnableNextPageButton(bool isEnabled)
	{
		if(isEnabled)
		{
			// Acts only on a state change, so repeated calls do not replay the layout show.
			if(!nextPageButton.activeSelf)
			{
				nextPageButton.SetActive(true);

				// play animation in next/prev page button
				GameUILayout nextPageButtonLayout = nextPageButton.GetComponent<GameUILayout>();
				if(nextPageButtonLayout != null)
				{
					nextPageButtonLayout.Show(false);
				}

				// Copies the previous arrow's animation frame so both arrows animate in step.
				SsSprite nextSprite = nextPageButton.GetComponentInChildren<SsSprite>();
				SsSprite prevSprite = prevPageButton.GetComponentInChildren<SsSprite>();
				if(nextSprite != null && prevSprite != null)
				{
					nextSprite.Pause();
					nextSprite.AnimFrame = prevSprite.AnimFrame;
					nextSprite.Play();

				}
			}
		}
		else
		{
			if(nextPageButton.activeSelf)
			{
				// play animation in next/prev page button
				GameUILayout nextPageButtonLayout = nextPageButton.GetComponent<GameUILayout>();
				if(nextPageButtonLayout != null)
				{
					nextPageButtonLayout.Hide(false);
				}

				nextPageButton.SetActive(false);
			}
		}
	}

	public void EnablePrevPageButton(bool isEnabled)
	{
		if(isEnabled)
		{
			if(!prevPageButton.activeSelf)
			{
				prevPageButton.SetActive(true);

				// play animation in next/prev page button
				GameUILayout prevPageButtonLayout = prevPageButton.GetComponent<GameUILayout>();
				if(prevPageButtonLayout != null)
				{
					prevPageButtonLayout.Show(false);
				}

				// Same frame sync, with the previous arrow following the next one.
				SsSprite nextSprite = nextPageButton.GetComponentInChildren<SsSprite>();
				SsSprite prevSprite = prevPageButton.GetComponentInChildren<SsSprite>();
				if(nextSprite != null && prevSprite != null)
				{
					prevSprite.Pause();
					prevSprite.AnimFrame = nextSprite.AnimFrame;
					prevSprite.Play();
				}
			}
		}
		else
		{
			if(prevPageButton.activeSelf)
			{
				// play animation in next/prev page button
				GameUILayout prevPageButtonLayout = prevPageButton.GetComponent<GameUILayout>();
				if(prevPageButtonLayout != null)
				{
					prevPageButtonLayout.Hide(false);
				}
				prevPageButton.SetActive(false);
			}
		}
	}

	public void EnableSortButton(bool isEnabled)
	{
		sortButton.SetActive(isEnabled);
	}

	public void SetSortButtonLabel(string text)
	{
		// Includes inactive labels, so every label under the sort button gets the text.
		List<UISysFontLabel> labels = new List<UISysFontLabel>(sortButton.GetComponentsInChildren<UISysFontLabel>(true));
		if(labels != null)
		{
			foreach(UISysFontLabel label in labels)
			{
				label.Text = text;
			}
		}
	}

	private void DidPressSortButton()
	{
		if(didPressSortButtonDelegate != null)
		{
			didPressSortButtonDelegate();
		}
	}

	public void EnablePageLabel(bool isEnabled)
	{
		pageLabel.gameObject.SetActive(isEnabled);
	}

	// This method is only used to change the format of the page label. If you want to setup the information of
	// the page book, you should use SetInformation method.
	public void SetPageLabelFormat(string pageLabelFormat)
	{
		this.pageLabelFormat = pageLabelFormat;
	}

	private void SetPageLabel()
	{
		// Page numbers are 1-based and never below 1, even when maxPageIndex is -1.
		int currentPageNumber = Mathf.Max(currentPageIndex + 1, 1);
		int maxPageNumber = Mathf.Max(maxPageIndex + 1, 1);

		// Example: 10 per page and 25 in total over 3 pages; index 1 gives 11-20, and index 2 (the
		// last page) ends at the total, giving 21-25.
		int startContentNumber = countOfContentsPerPage * currentPageIndex + 1;
		int endContentNumber = currentPageIndex < maxPageIndex
			? startContentNumber + countOfContentsPerPage - 1: totalCountOfContents;

		// PageNumber and ContentNumber show only when there is more than one page, for example
		// "2/3" or "11-20/25"; with a single page they fall through to an empty label, while
		// Custom always formats.
		if(pageLabelType == BookUIPageLabelType.PageNumber && maxPageIndex > 0)
		{
			pageLabel.Text = string.Format("{0}/{1}", currentPageNumber, maxPageNumber);
		}
		else if(pageLabelType == BookUIPageLabelType.ContentNumber && maxPageIndex > 0)
		{
			pageLabel.Text = string.Format("{0}-{1}/{2}", startContentNumber, endContentNumber, totalCountOfContents);
		}
		else if(pageLabelType == BookUIPageLabelType.Custom)
		{
			pageLabel.Text = TextFormatter.Format(pageLabelFormat,
				"CurrentPage", currentPageNumber, "MaxPage", maxPageNumber,
				"StartNumber", startContentNumber, "EndNumber", endContentNumber,
				"TotalCount", totalCountOfContents
			);
		}
		else
		{
			pageLabel.Text = string.Empty;
		}
	}

	public void SetPageLabelType(BookUIPageLabelType pageLabelType)
	{
		this.pageLabelType = pageLabelType;
	}

	public void SetCountOfPages(int count, int countOfContentsPerPage = 0, int totalCountOfContents = 0)
	{
		// A count of 0 gives -1, which disables both arrows; currentPageIndex is kept as it is.
		maxPageIndex = count - 1;
		this.countOfContentsPerPage = countOfContentsPerPage;
		this.totalCountOfContents = totalCountOfContents;
		SetPageLabel();
		// Next is enabled only before the last page, and Prev only after the first page.
		EnableNextPageButton(maxPageIndex >= 0 && currentPageIndex < maxPageIndex);
		EnablePrevPageButton(maxPageIndex >= 0 && currentPageIndex > 0);
	}

	public void SetCurrentPageIndex(int index)
	{
		// No clamping here; the button handlers check the bounds before a turn changes the index.
		currentPageIndex = index;
		SetPageLabel();
		EnableNextPageButton(maxPageIndex >= 0 && currentPageIndex < maxPageIndex);
		EnablePrevPageButton(maxPageIndex >= 0 && currentPageIndex > 0);
	}

	public int GetCurrentPageIndex()
	{
		return currentPageIndex;
	}

	public void ShowBookmarks(bool animated)
	{
		if(bookmarkUI != null)
		{
			bookmarkUI.Show(animated);
		}
	}

	public void HideBookmarks(bool animated = true)
	{
		if(bookmarkUI != null)
		{
			// Once hidden, the tabs go back to the default selection.
			bookmarkUI.Hide(animated, () => {
				ResetBookmarks();
			});
		}
	}

	public void AddBookmark(string text)
	{
		if(bookmarkUI != null)
		{
			bookmarkUI.AddTab(text);
		}
	}

	public void ClearBookmarks()
	{
		if(bookmarkUI != null)
		{
			bookmarkUI.ClearTabs();
		}
	}

	public void ResetBookmarks()
	{
		if(bookmarkUI != null)
		{
			bookmarkUI.ResetTabs();
		}
	}

	/// <summary>
	/// Public because Initialize assigns it as bookmarkUI's tab delegate.
	/// </summary>
	public void DidPressBookmark(int index)
	{
		if(didPressBookmarkDelegate != null)
		{
			didPressBookmarkDelegate(index);
		}
	}
}
