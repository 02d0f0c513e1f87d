/*
 * Scrollable list of mission windows. CreateDummyMissionWindow adds one prefab per mission id to a
 * UIGrid and flags a relayout. LateUpdate then runs Layout, which stretches the frame, background
 * and scroll collider to the rows' total height. Init must run first to set up the clip area.
 * Hiding through Hide or the return button destroys the rows, while HideToOppositeSide keeps them.
 */
using UnityEngine;
using System.Collections.Generic;

public class DummyMissionListController : GameUIScrollViewController {
	[SerializeField]
	private GameObject frame;
	[SerializeField]
	private GameObject background;
	[SerializeField]
	private float frameBorderWidth = 36.0f;
	[SerializeField]
	private float backgroundTopMargin;
	[SerializeField]
	private float backgroundBottomMargin;
	[SerializeField]
	private UIGrid contentsGrid;
	[SerializeField]
	private GameObject dummyMissionWindowPrefab;

	/// <summary>
	/// Lets several content changes in one frame share a single Layout in LateUpdate.
	/// </summary>
	private bool needsToLayout;

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	private void Update () {
	}

	private void LateUpdate() {
		if(needsToLayout) {
			needsToLayout = false;
			this.Layout();
		}
	}

	public void Init() {
		this.InitializeClipArea();
		this.Layout();
	}

	public void ClearContents() {
		var children = new List<GameObject>();

		// Children are collected first so the transform is not modified while it is being
		// enumerated.
		foreach (Transform c in contentsGrid.transform) {
			children.Add(c.gameObject);
		}

		contentsGrid.transform.DetachChildren();
		foreach(var c in children) {
			DestroyImmediate(c);
		}
	}

	protected override void Layout () {
		// Height per row times row count; e.g. a cellHeight of -100 with 3 children gives 300.
		float contentsHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;

		// With collider margins of 10, border 36, background margins of 5 and contents 300, this
		// gives 10+36+5+300+5+36+10 = 402.
		float dummyEventMissionListHeight
			= this.colliderTopMargin
			+ this.frameBorderWidth
			+ this.backgroundTopMargin
			+ contentsHeight
			+ this.backgroundBottomMargin
			+ this.frameBorderWidth
			+ this.colliderBottomMargin;

		// Never shorter than the clip height; with a clip of 500 the height becomes 500, the mid
		// height 480 and the background 480 - 72 = 408.
		dummyEventMissionListHeight = Mathf.Max(dummyEventMissionListHeight, scrollView.clipRange.w);

		float dummyEventMissionListMidHeight = dummyEventMissionListHeight - this.colliderTopMargin - this.colliderBottomMargin;
		float backgroundHeight = dummyEventMissionListMidHeight - this.frameBorderWidth * 2.0f;

		// Update body sizes.
		frame.transform.localScale = new Vector3(frame.transform.localScale.x, dummyEventMissionListMidHeight, frame.transform.localScale.z);
		background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);

		// Update collider.
		scrollCollider.center = new Vector2(0f, -dummyEventMissionListHeight / 2);
		// Centering at minus half the height makes the collider span from 0 down to -height,
		// matching a list that grows downward.
		scrollCollider.size = new Vector2(scrollCollider.size.x, dummyEventMissionListHeight);

		base.Layout();
	}

	public override void Hide (bool animated, System.Action didFinishDelegate = null) {
		// Rows are destroyed only after the base hide animation finishes, so they stay visible
		// while it plays.
		base.Hide(animated, () => {
			this.gameObject.SetActive(false);
			ClearContents();

			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public override void HideToOppositeSide(bool animated, System.Action didFinishDelegate = null)
	{
		base.HideToOppositeSide (animated, ()=>{
			this.gameObject.SetActive(false);

			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	private void DidPressListItem(EventListItem sender){
	}

	public void CreateDummyMissionWindow(List<int> listMissionId) {
		foreach(var nMissionId in listMissionId) {
			GameObject objMission = Instantiate(dummyMissionWindowPrefab) as GameObject;
			objMission.SetActive(true);
			objMission.transform.parent = contentsGrid.transform;
			objMission.transform.localScale = dummyMissionWindowPrefab.transform.localScale;
			objMission.transform.localPosition = Vector3.zero;
			DummyMissionWindowController window = objMission.GetComponent<DummyMissionWindowController>();
			window.SetMissionData(nMissionId);
		}
		// Asks the grid to re-arrange the new rows and schedules Layout for this frame's
		// LateUpdate.
		contentsGrid.repositionNow = true;
		needsToLayout = true;
	}

	/// <summary>
	/// Closes at once without animation, unlike Hide.
	/// </summary>
	private void DidPressButtonReturn() {
		this.gameObject.SetActive(false);
		ClearContents();
	}
}
