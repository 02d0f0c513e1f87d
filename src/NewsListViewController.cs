/*
 * Shows news as a horizontally paged list. Show asks NewsManager for an update and builds one item
 * per news entry only when the request succeeds; on failure it calls didFinishDelegate without
 * showing. BeginDragging and EndDragging bracket a drag. Update turns a detected drag into a real
 * one once it passes a threshold and steps any deceleration. Every snap ends at a cell boundary,
 * sets currentIndex from the resting position, and brings the arrows back.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class NewsListViewController : GameUIHorizontalScrollViewController
{
    [SerializeField] private UIGrid contentsGrid;
    [SerializeField] private GameObject listItemPrefab;
    /// <summary>
    /// ShowContentAtIndex moves by this width per page, while drag snapping uses
    /// contentsGrid.cellWidth.
    /// </summary>
    [SerializeField] private float contentWidth = 640;
    [SerializeField] private float draggingThresholdDistance = 4.0f;
    /// <summary>
    /// Distance the panel moves per frame while gliding to its snap point.
    /// </summary>
    [SerializeField] private float draggingDecelerateSpeed = 8.0f;
    private ABGAction showingContentAnimation;

    private bool isDetectingDrag = false;
    private bool isDragging = false;
    private bool isDecelerating = false;
    private Vector3 initialDragPosition;
    /// <summary>
    /// Sign of the glide, +1 or -1, compared each frame to detect passing the target.
    /// </summary>
    private int draggingDecelerateDirection = 0;
    private int currentIndex = 0;

    [SerializeField] private GameObject nextArrow;
    [SerializeField] private GameObject prevArrow;
    private ABGAction showingArrowAnimation;

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
        // A drag counts as real only after the view moves more than the threshold horizontally
        // from where it started, so IsDragging stays false for small touches.
        if (!isDragging && isDetectingDrag)
        {
            if (Mathf.Abs(scrollView.transform.localPosition.x - initialDragPosition.x) > draggingThresholdDistance)
            {
                isDragging = true;
            }
        }
        
        if (isDecelerating)
        {
            DecelerateView();
        }
	}

    public void Init()
    {
        InitializeClipArea();
        Layout();
    }

    protected override void Layout()
    {
        // The collider spans every item plus margins, but never less than the clip width. For
        // example, cellWidth 640 with 3 items and no margins gives width 1920 and center 960, so
        // the collider starts at x = 0.
        float contentsWidth = Mathf.Abs(contentsGrid.cellWidth) * contentsGrid.transform.childCount;
        float colliderWidth = colliderLeftMargin + contentsWidth + colliderRightMargin;
        colliderWidth = Mathf.Max(colliderWidth, scrollView.clipRange.z);
        scrollCollider.center = new Vector2(colliderWidth / 2, 0);
        scrollCollider.size = new Vector2(colliderWidth, scrollCollider.size.y);

        base.Layout();
    }

    //オーバーライド
    public override void Show(bool animated, Action didFinishDelegate = null)
    {
        gameObject.SetActive(true);

        NewsManager newsManager = NewsManager.GetInstance();
        newsManager.UpdateNewsListRequest(() => {
            // The list is built only once the update request succeeds, and it is built before the
            // base show animation.
            SetUp(newsManager.GetNewsList(DateTime.Now));
            base.Show(animated, didFinishDelegate);
        }, () => {
            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

    //オーバーライド
    public override void Hide(bool animated, Action didFinishDelegate = null)
    {
        base.Hide(animated, () => {
            gameObject.SetActive(false);
            // Contents are destroyed after hiding, so the next Show rebuilds them from fresh data.
            ClearContents();

            if (didFinishDelegate != null)
            {
                didFinishDelegate();
            }
        });
    }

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
            DestroyImmediate(child);
        }
    }

    public void SetUp(News[] newsList)
    {
        ClearContents();

        foreach (var news in newsList)
        {
            GameObject listItemObject = Instantiate(listItemPrefab) as GameObject;
            listItemObject.transform.parent = contentsGrid.transform;
            listItemObject.transform.localScale = listItemPrefab.transform.localScale;
            listItemObject.transform.localPosition = Vector3.zero;
            NewsListItem newsListItem = listItemObject.GetComponent<NewsListItem>();
            newsListItem.SetNewsData(news);
        }

        // ClearContents detached the old items, so childCount now counts only the new ones when
        // the arrows are evaluated.
        currentIndex = 0;
        EnableArrows();

        contentsGrid.repositionNow = true;
        Layout();
    }

    public void ShowContentAtIndex(int index, bool animated)
    {
        if (showingContentAnimation != null)
        {
            showingContentAnimation.Stop();
        }

        // Pages sit at negative x. For example, index 2 with contentWidth 640 targets x = -1280.
        Vector3 position = new Vector3(-contentWidth * index, contentsGrid.transform.localPosition.y, contentsGrid.transform.localPosition.z);

        if (animated)
        {
            float animationTime = 0.3f;
            // Any running page animation is stopped first so two tweens don't move the grid at
            // once.
            showingContentAnimation = ABGActioniTween.Action(contentsGrid.gameObject, "MoveTo", new object[] {
                "time", animationTime,
                "position", position,
                "islocal", true,
                "easetype", iTween.EaseType.easeInOutQuint
            }).Play();
        }
        else
        {
            contentsGrid.transform.localPosition = position;
        }

        // The index updates immediately, even while the animation is still running.
        currentIndex = index;
    }

    public void BeginDragging()
    {
        isDetectingDrag = true;

        initialDragPosition = scrollView.transform.localPosition;

        HideArrows(true);
    }

    public void EndDragging()
    {
        isDetectingDrag = false;
        isDragging = false;

        // Snaps to the nearest cell. For example, x = -700 with cellWidth 640 rounds -1.09 to -1,
        // giving a target of -640 and an index of 1. If the view is already there, finish now;
        // otherwise glide in the direction of the target (+1 here).
        float targetX = Mathf.Round(scrollView.transform.localPosition.x / contentsGrid.cellWidth) * contentsGrid.cellWidth;
        if (Mathf.Approximately(scrollView.transform.localPosition.x, targetX))
        {
            isDecelerating = false;
            currentIndex = Mathf.RoundToInt(-targetX / contentsGrid.cellWidth);
            EnableArrows();
            ShowArrows(true);
        }
        else
        {
            isDecelerating = true;
            draggingDecelerateDirection = (int)Mathf.Sign(targetX - scrollView.transform.localPosition.x);
        }
    }

    public bool IsDragging()
    {
        return isDragging;
    }

    private void DecelerateView()
    {
        UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();

        // The target is recomputed from the current position each frame. If the next step would
        // cross it, the step is cut to the remaining distance and the glide ends. For example, x =
        // -644, target -640, speed 8: -640 + 644 - 8 = -4, whose sign differs from +1, so the step
        // becomes 4.
        float targetX = Mathf.Round(scrollView.transform.localPosition.x / contentsGrid.cellWidth) * contentsGrid.cellWidth;
        float delta = draggingDecelerateDirection * draggingDecelerateSpeed;
        if ((int)Mathf.Sign(targetX - scrollView.transform.localPosition.x - delta) != draggingDecelerateDirection)
        {
            delta = targetX - scrollView.transform.localPosition.x;
            // Zeroing the momentum stops the panel from drifting past the snapped position.
            draggablePanel.currentMomentum = Vector3.zero;
            isDecelerating = false;
            currentIndex = Mathf.RoundToInt(-targetX / contentsGrid.cellWidth);
            EnableArrows();
            ShowArrows(true);
        }

        draggablePanel.MoveRelative(new Vector3(delta, 0.0f, 0.0f));
    }

    private void EnableArrows()
    {
        // The next arrow shows unless the last item is current, and the previous arrow shows
        // unless the first is. With no items both are hidden.
        nextArrow.SetActive(currentIndex < contentsGrid.transform.childCount - 1);
        prevArrow.SetActive(currentIndex > 0);
    }

    private void ShowArrows(bool animated)
    {
        if (showingArrowAnimation != null)
        {
            showingArrowAnimation.Stop();
        }

        if (animated)
        {
            float animationTime = 0.15f;
            showingArrowAnimation = ABGActionSet.Action(new ABGAction[] {
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(nextArrow, animationTime, 1.0f),
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(prevArrow, animationTime, 1.0f)
            }).Play(() => {});
        }
        else
        {
            GameUIUtility.SetAlphaRecursively(nextArrow, 1.0f);
            GameUIUtility.SetAlphaRecursively(prevArrow, 1.0f);
        }
    }

    private void HideArrows(bool animated)
    {
        if (showingArrowAnimation != null)
        {
            showingArrowAnimation.Stop();
        }

        if (animated)
        {
            float animationTime = 0.15f;
            // Arrows fade to a near-zero alpha rather than being deactivated, so EnableArrows'
            // active state is left intact.
            showingArrowAnimation = ABGActionSet.Action(new ABGAction[] {
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(nextArrow, animationTime, 0.001f),
                ABGActionNGUITweenColorAlphaRecursive.ActionTo(prevArrow, animationTime, 0.001f)
            }).Play(() => {});
        }
        else
        {
            GameUIUtility.SetAlphaRecursively(nextArrow, 0.001f);
            GameUIUtility.SetAlphaRecursively(prevArrow, 0.001f);
        }
    }
}
