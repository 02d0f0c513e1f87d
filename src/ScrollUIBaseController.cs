/*
 * Shows a grid of items in a scroll view, keeping only the rows near the visible area under the
 * grid and moving the rest to a holder object that is switched off. SetNumContents sizes a slot
 * array in row-major order. AddItem fills the slots in order and places each item by its index.
 * Layout sizes the drag collider and computes the clipTop and clipBottom bounds. Each frame,
 * Update turns the scroll position into a visible row range and moves items between the grid and
 * the holder. It does a full pass after new items are added, and otherwise touches only rows that
 * entered or left since the last frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScrollUIBaseController : GameUIScrollNewController
{
	[SerializeField]
	private GameUINavigationController navigationUI;

	[SerializeField]
	private UIGrid contentsGrid;

	[SerializeField]
	private GameObject inactiveObjects;

	[SerializeField]
	private GameObject bg;

	public UIGrid GetContentsGrid()
	{
		return contentsGrid;
	}

	public void Init()
	{
		InitializeClipArea();
		InitializeLayout(); 
		Show(false);
	}

	/// <summary>
	/// Init already runs the clip and layout setup, and Reset runs it again after zeroing the item
	/// count.
	/// </summary>
	private void Start()
	{
		Init();
		Reset();
	}
	
	/// <summary>
	/// activeChildCount is the next free slot in objectArray, and a slot's index is row *
	/// maxPerLine + column.
	/// </summary>
	private int activeChildCount;
	private int numLine;
	private int numContents;
	private GameObject[] objectArray;

	/// <summary>
	/// These remember the previous frame so Update can touch only the rows that changed; isInit
	/// asks for one full pass.
	/// </summary>
	private float lastPosition;
	private int lastTopLine;
	private int lastBottomLine;
	private bool isInit;

	public void Reset()
	{
		activeChildCount = 0;
		InitializeClipArea();
		InitializeLayout();
	}

	public void RedrawContents()
	{
		Layout();
	}

	/// <summary>
	/// Rounds up to whole rows: 10 items with maxPerLine 4 gives (10 - 1) / 4 + 1 = 3 rows and a
	/// 12-slot array, while zero items gives 0 rows and an empty array.
	/// </summary>
	public void SetNumContents(int num)
	{
		lastTopLine = lastBottomLine = 0;
		numContents = num;
		numLine = (numContents == 0) ? 0 : (numContents - 1)/contentsGrid.maxPerLine + 1;

		objectArray = new GameObject[numLine * contentsGrid.maxPerLine];
		lastTopLine = lastBottomLine = 0;
	}

	public void Reposition()
	{
		contentsGrid.Reposition();
	}
	
	protected override void Layout()
	{
		contentsGrid.Reposition();
		numLine = (numContents == 0) ? 0 : (numContents - 1)/contentsGrid.maxPerLine + 1;
		float contentHeight = Mathf.Abs(contentsGrid.cellHeight) * numLine;
		float scrollHeight = colliderTopMargin + contentHeight + colliderBottomMargin;
		
		// overSize
		float scrollTopBottom = scrollView.clipRange.w;
		isOverSize = (scrollHeight >= (scrollTopBottom - (scrollTopInit.y - scrollBottomInit.y)));
		
		// The collider is at least as tall as the clip area, so the whole view stays draggable
		// with few rows; centring it at minus half its height makes it extend downward from the
		// origin.
		scrollHeight = Mathf.Max(scrollHeight, scrollTopBottom);
		gameObject.transform.localPosition = centerPosition;
		
		scrollCollider.center = new Vector2(0f, -scrollHeight/2f);
		scrollCollider.size = new Vector2(scrollView.clipRange.z, scrollHeight);

		float cellHeight = contentsGrid.cellHeight/2f;
		// These are the row bounds Update uses: half the clip height widened by half a cell on
		// each side, shifted by the grid's local y.
		clipTop = scrollView.clipRange.w/2 + cellHeight - contentsGrid.transform.localPosition.y ;
		clipBottom = -scrollView.clipRange.w/2 - cellHeight - contentsGrid.transform.localPosition.y;

		// Switching off the holder hides every parked item while objectArray still references it.
		inactiveObjects.SetActive(false);

		base.Layout();
	}
	
	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		ResetScroll();
		base.Show(animated, () => {
			if (!navigationUI.IsHidden())
			{
			}
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}


	public void AddItem(GameObject item)
	{
		// Needs SetNumContents first, and activeChildCount must be below the array length. The
		// divide and modulo are integer operations done before the float conversion: with 4
		// columns, index 5 lands at column 1, row 1, which is (cellWidth, -cellHeight).
		objectArray[activeChildCount] = item;
		int numColumn = contentsGrid.maxPerLine;
		float y = activeChildCount/numColumn;
		float x = activeChildCount%numColumn;
		item.transform.parent = contentsGrid.transform;
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = new Vector3(x * contentsGrid.cellWidth, - y * contentsGrid.cellHeight, 0f);

		activeChildCount++;
		isInit = true;
	}

	public void ClearItemAll()
	{
		// Children are gathered first and destroyed only after both parents are detached, so no
		// enumeration runs while the hierarchy changes.
		List<GameObject> destroyObject = new List<GameObject>();

		// やっつける
		foreach(Transform child in contentsGrid.transform)
		{
			destroyObject.Add(child.gameObject);
		}
		contentsGrid.transform.DetachChildren();

		// やっつける
		foreach(Transform child in inactiveObjects.transform)
		{
			destroyObject.Add(child.gameObject);
		}
		inactiveObjects.transform.DetachChildren();

		foreach(GameObject destroy in destroyObject)
		{
			GameObject.DestroyImmediate(destroy);
		}
		// With the array dropped, SetNumContents must run again before the next AddItem, and
		// Update stays idle while activeChildCount is zero.
		objectArray = null;
		activeChildCount = 0;
		lastTopLine = lastBottomLine = 0;
		InitializeClipArea();
	}

	private void Update()
	{
		if(activeChildCount <= 0)
		{
			return;
		}

		float position = ScrollView().transform.localPosition.y;

	
		int top, bottom;
		// Converts a clip edge into a row: for position 250, clipTop 100 and cellHeight 100, the
		// result is floor(1.5) + 1 = 2. Both top and bottom are clamped to 0..numLine.
		top = Mathf.FloorToInt((position - clipTop)/contentsGrid.cellHeight) + 1;
		if(top < 0)
			top = 0;
		if(top > numLine)
			top = numLine;

		bottom = Mathf.FloorToInt((position - clipBottom)/contentsGrid.cellHeight) + 1;
		if(bottom < 0)
			bottom = 0;
		if(bottom > numLine)
			bottom = numLine;


		int numColumn = contentsGrid.maxPerLine;
		if(isInit)
		{
			// In the full pass, each filled slot whose row lies in top..bottom inclusive goes
			// under the grid, and the others go to the holder. Local scale and position are reset
			// because setting a parent keeps world values.
			for(int i = 0; i < numLine*numColumn; i++)
			{
				if(null == objectArray[i])
					continue;
				int x = i%numColumn;
				int y = i/numColumn;

				if((y >= top) && (y <= bottom))
				{
					if((objectArray[i].transform.parent != contentsGrid.transform))
					{
						objectArray[i].transform.parent = contentsGrid.transform;
					}
				}
				else
				{
					if((objectArray[i].transform.parent != inactiveObjects.transform))
					{
						objectArray[i].transform.parent = inactiveObjects.transform;
					}
				}

				objectArray[i].transform.localScale = Vector3.one;
				objectArray[i].transform.localPosition = new Vector3(x * contentsGrid.cellWidth, - y * contentsGrid.cellHeight, 0f);
			}
			isInit = false;

		}
		else if((lastPosition - position) > 0)
		{
			// 上へ移動中

			if(top < lastTopLine)
			{
				// When the position has dropped, rows from top up to the old top row are
				// reattached and re-placed, and rows from bottom up to the old bottom row are
				// parked.
				for(int i = top* numColumn ; i < lastTopLine* numColumn; i++)
				{
					if(null == objectArray[i])
						continue;

					objectArray[i].transform.parent = contentsGrid.transform;
					
					int x = i%numColumn;
					int y = i/numColumn;

					objectArray[i].transform.localScale = Vector3.one;
					objectArray[i].transform.localPosition = new Vector3(x * contentsGrid.cellWidth, - y * contentsGrid.cellHeight, 0f);
				}
			}
			
			if(bottom < lastBottomLine)
			{
				for(int i = bottom * numColumn ; i < lastBottomLine* numColumn; i++)
				{
					if(null == objectArray[i])
						continue;
					objectArray[i].transform.parent = inactiveObjects.transform;
					objectArray[i].transform.localScale = Vector3.one;
				}
			}

		}
		else
		{
			// 下移動中
			if(bottom > lastBottomLine)
			{
				// When the position has grown, rows from the old bottom up to bottom return to the
				// grid, and rows from the old top up to top are parked; parked items get only
				// their scale reset.
				for(int i = lastBottomLine*numColumn; i < bottom*numColumn; i++)
				{
					if(null == objectArray[i])
						continue;
					objectArray[i].transform.parent = contentsGrid.transform;

					int x = i%numColumn;
					int y = i/numColumn;
					
					objectArray[i].transform.localScale = Vector3.one;
					objectArray[i].transform.localPosition = new Vector3(x * contentsGrid.cellWidth, - y * contentsGrid.cellHeight, 0f);
				}
			}
			
			if(top > lastTopLine)
			{
				for(int i = lastTopLine*numColumn; i < (top*numColumn); i++)
				{
					if(null == objectArray[i])
						continue;
					objectArray[i].transform.parent = inactiveObjects.transform;
					objectArray[i].transform.localScale = Vector3.one;
				}
			}

		}

		lastPosition = position;
		lastTopLine = top;
		lastBottomLine = bottom;
	}
}
