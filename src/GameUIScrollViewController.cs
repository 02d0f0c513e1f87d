/*
 * Drives a vertically scrolling panel whose visible area is set by two marker objects.
 * InitializeClipArea builds the clip rectangle and records the start position for ResetScroll.
 * Show keeps dragging off until the base show finishes. ScrollTo moves the panel along y with
 * dragging switched off and re-centres the clip. DisableScrolling also removes any SpringPanel on
 * the panel.
 */
using UnityEngine;
using System;
/**
 * GameUIScrollViewController
 */
public class GameUIScrollViewController : GameUIController {
	[SerializeField] protected UIPanel scrollView;
	[SerializeField] protected GameObject clipTopLeft;
	[SerializeField] protected GameObject clipBottomRight;
	[SerializeField] protected BoxCollider scrollCollider;
	[SerializeField] protected float colliderTopMargin;
	[SerializeField] protected float colliderBottomMargin;
	[SerializeField] protected GameObject scrollTopInset;
	[SerializeField] protected GameObject scrollBottomInset;

	Vector3 initialPosition;

	#region MonoBehaviour Methods
	// Use this for initialization
	void Start() {

	}
	
	// Update is called once per frame
	void Update() {

	}
	#endregion

	#region Protected Method
	/// <summary>
	/// Example: markers at y 400 and -400 with the panel at 0 give clip centre y 0 and height
	/// -(-400 - 400) = 800.
	/// </summary>
	protected void InitializeClipArea() {
		float x = (clipTopLeft.transform.localPosition.x + clipBottomRight.transform.localPosition.x) / 2
				- scrollView.transform.localPosition.x;
		float y = (clipTopLeft.transform.localPosition.y + clipBottomRight.transform.localPosition.y) / 2
				- scrollView.transform.localPosition.y;
		float width = clipBottomRight.transform.localPosition.x - clipTopLeft.transform.localPosition.x;
		float height = -(clipBottomRight.transform.localPosition.y - clipTopLeft.transform.localPosition.y);
		scrollView.clipRange = new Vector4(x, y, width, height);
		initialPosition = scrollView.transform.localPosition;
	}

	/// <summary>
	/// Puts the bottom inset at the collider's lower edge. Example: transform y 0, center.y -100
	/// and size.y 600 give -100 - 300 = -400.
	/// </summary>
	protected virtual void Layout() {
		scrollBottomInset.transform.localPosition = new Vector3(
			scrollBottomInset.transform.localPosition.x,
			scrollCollider.transform.localPosition.y + scrollCollider.center.y - scrollCollider.size.y / 2,
			scrollBottomInset.transform.localPosition.z);
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Dragging stays off while the base show runs and is re-enabled before the caller's callback.
	/// </summary>
	public override void Show(bool animated, Action didFinishDelegate = null) {
		DisableScrolling();
		base.Show(animated, ()=>{
			EnableScrolling();
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	public void EnableScrolling() {
		UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
		draggablePanel.enabled = true;
	}
	
	public void DisableScrolling() {
		UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
		draggablePanel.RestrictWithinBounds(true);
		draggablePanel.enabled = false;
		
		// NOTE DraggablePanel.RestrictWithinBounds is not working properly; therefore need to destroy RestrictOnAwake at this point.
		SpringPanel springPanel = scrollView.GetComponent<SpringPanel>();
		if(springPanel != null) {
			UnityEngine.Object.Destroy(springPanel);
		}
	}

	public void ScrollTo(float y) {
		DisableScrolling();
		scrollView.transform.localPosition = new Vector3(scrollView.transform.localPosition.x, y, scrollView.transform.localPosition.z);
		// The clip centre is the negated panel position. Example: panel y 250 gives centre y -250,
		// and width and height are kept.
		scrollView.clipRange = new Vector4(
			-scrollView.transform.localPosition.x,
			-scrollView.transform.localPosition.y,
			scrollView.clipRange.z,
			scrollView.clipRange.w);
		EnableScrolling();
	}

	public void ResetScroll() {
		ScrollTo(initialPosition.y);
	}
	#endregion
	
	#region GameUIController Methods
	#endregion
}
