/*
 * Shows a vertically scrolling list by reusing a small pool of cell objects rather than one object
 * per data row. Layout sizes the frame, background and scroll collider to the total row height,
 * but never shorter than the clip area. It then grows or shrinks the pool to fill the view plus a
 * margin of extra rows. Each frame, Update lays out again when the clip height changes and moves
 * cells when the scroll position crosses into a new row. LateUpdate runs any layout requested
 * through needsToLayout.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameUITableViewController : GameUIScrollViewController {

	[SerializeField]
	private GameObject frame;
	[SerializeField]
	private GameObject background;
	[SerializeField]
	private float backgroundTopMargin = 0.0f;
	[SerializeField]
	private float backgroundBottomMargin = 0.0f;
	[SerializeField]
	private UIGrid contentsGrid;
	[SerializeField]
	private float frameBorderWidth = 36.0f;
	[SerializeField]
	protected GameUITableViewCell cellPrefab;
	[SerializeField]
	private int visibleCellMargin = 1;
	protected List<object> tableData = new List<object>();
	private List<GameUITableViewCell> visibleCells = new List<GameUITableViewCell>();
	protected bool needsToLayout = false;
	/// <summary>
	/// First row index the pool covered after the last UpdateCells; Update compares it with
	/// visibleCellIndex to detect scrolling.
	/// </summary>
	private int currentVisibleCellIndex = 0;
	private float currentViewHeight = 0.0f;

	void Start () {
	}
	
	void Update() {
		if(viewHeight != currentViewHeight) {
			Layout();
		}
		if(visibleCellIndex != currentVisibleCellIndex) {
			UpdateCells();
		}
	}
	
	void LateUpdate() {
		if(needsToLayout) {
			needsToLayout = false;
			Layout();
		}
	}
	
	float viewHeight {
		get {
			return scrollView.clipRange.w;
		}
	}
	
	int visibleCellIndex {
		get {
			// Scroll offset minus the top margins, in rows, rounded and then moved back by the
			// margin; e.g. y 250, margins 50, cellHeight 100 gives 2 - 1 = 1. Near the top it can
			// be negative.
			float viewY = scrollView.transform.localPosition.y - (colliderTopMargin + frameBorderWidth + backgroundTopMargin);
			return Mathf.RoundToInt(viewY / contentsGrid.cellHeight) - visibleCellMargin;
		}
	}
	
	public void Init() {
		InitializeClipArea();
		Layout();
	}
	
	public void ClearContents() {
		// Children are gathered into a list first so the hierarchy is not changed while it is
		// being enumerated.
		List<GameObject> goToDestroy = new List<GameObject>();
		foreach (Transform t in contentsGrid.transform) {
			goToDestroy.Add( t.gameObject ) ;
		}

		contentsGrid.transform.DetachChildren();

		foreach (GameObject go in goToDestroy) {
			GameObject.DestroyImmediate( go ) ;
		}
		visibleCells.Clear();
	}
	
	private float CellPositionAtIndex(int index) {
		// Rows run downward from the origin: with cellHeight 100, index 3 sits at y -300.
		return (float)-(contentsGrid.cellHeight * (float)index);
	}
	
	protected virtual void UpdateCell(GameUITableViewCell cell) {
		float pos = CellPositionAtIndex(cell.index);
		cell.transform.localPosition = new Vector3(0, pos, 0);
		// Cells outside the data range keep their position but are hidden, so the pool can be
		// larger than the data.
		if(cell.index < 0 || cell.index > tableData.Count - 1) {
			cell.gameObject.SetActive(false);
		} else {
			cell.gameObject.SetActive(true);
		}
	}
	
	protected void UpdateCells() {
		// Scrolling down: the top cell is moved to one row below the bottom cell until the top
		// cell reaches the new first index; tableData.Count caps the number of moves.
		if(visibleCellIndex > currentVisibleCellIndex) {
			for(int i=0; i<tableData.Count; i++) {
				GameUITableViewCell cell = visibleCells[0];
				if(cell.index >= visibleCellIndex) {
					break;	
				}
				GameUITableViewCell lastCell = visibleCells[visibleCells.Count-1];
				cell.index = lastCell.index + 1;
				cell.transform.SetAsLastSibling();
				UpdateCell(cell);
				visibleCells.Add(cell);
				visibleCells.RemoveAt(0);
			}
		} else if(visibleCellIndex < currentVisibleCellIndex) {
			// Scrolling up: the bottom cell is moved to one row above the top cell while its index
			// is past the last row the pool should cover.
			int lastCellIndex = visibleCellIndex + visibleCells.Count - 1;
			for(int i=0; i<tableData.Count; i++) {
				GameUITableViewCell cell = visibleCells[visibleCells.Count-1];
				if(cell.index <= lastCellIndex) {
					break;	
				}
				GameUITableViewCell firstCell = visibleCells[0];
				cell.index = firstCell.index - 1;
				cell.transform.SetSiblingIndex(1);
				UpdateCell(cell);
				visibleCells.Insert(0, cell);
				visibleCells.RemoveAt(visibleCells.Count-1);
			}
		} else {
			foreach (GameUITableViewCell cell in visibleCells) {
				UpdateCell(cell);
			}
		}
		currentVisibleCellIndex = visibleCellIndex;
	}

	override protected void Layout() {
		// Height of all rows; e.g. 10 rows of 100 give 1000.
		float offset = -CellPositionAtIndex(tableData.Count);
		float totalHeight = colliderTopMargin + frameBorderWidth + backgroundTopMargin + offset + backgroundBottomMargin + frameBorderWidth + colliderBottomMargin;
		// Never shorter than the clip height, so a short list still fills the view.
		totalHeight = Mathf.Max(totalHeight, scrollView.clipRange.w);
		float frameHeight = totalHeight - colliderTopMargin - colliderBottomMargin;
		float backgroundHeight = frameHeight - frameBorderWidth * 2;

		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		if(background != null) {
			background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);
		}

		// The collider is centred half its height below the origin, so it extends downward from
		// the top.
		scrollCollider.center = new Vector2(0, -totalHeight/2);
		scrollCollider.size = new Vector2(scrollCollider.size.x, totalHeight);
		
		base.Layout();
		
		// View height 400, cellHeight 100 and margin 1 give ceil(4) + 2 = 6 cells.
		int visibleCellCount = Mathf.CeilToInt(viewHeight / contentsGrid.cellHeight) + visibleCellMargin * 2;
		
		if(visibleCells.Count < visibleCellCount) {
			for(int i=visibleCells.Count; i<visibleCellCount; i++) {
				GameUITableViewCell cell = Instantiate(cellPrefab) as GameUITableViewCell;
				// Removes UIPanel components from the cell's descendants and keeps any on the cell
				// root itself.
				foreach ( UIPanel child in cell.GetComponentsInChildren<UIPanel>(true)) {
					if(child.gameObject != cell.gameObject ) {
						Destroy(child) ;
					}
				}
				cell.gameObject.transform.parent = contentsGrid.transform;
				cell.transform.localScale = Vector3.one;
				cell.index = currentVisibleCellIndex + i;
				UpdateCell(cell);
				visibleCells.Add(cell);
			}
		} else if(visibleCells.Count > visibleCellCount) {
			for(int i=visibleCells.Count-1; i>=visibleCellCount; i--) {
				Destroy(visibleCells[i].gameObject);
				visibleCells.RemoveAt(i);
			}
		}
		
		// Places the resized pool at the current scroll position.
		UpdateCells();
		
		currentViewHeight = viewHeight;
	}
}
