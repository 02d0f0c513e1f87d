/*
 * Drives a horizontally scrolling panel whose visible area is set by two marker objects.
 * InitializeClipArea turns the markers into the panel's clip rectangle and records the panel's
 * starting position. ScrollTo moves the panel along x with dragging switched off, re-centres the
 * clip on the markers, then switches dragging back on. ResetScroll returns to the recorded
 * position, so InitializeClipArea must run first; until then initialPosition is the zero vector.
 */
using UnityEngine;
/**
 * GameUIHorizontalScrollViewController
 */
public class GameUIHorizontalScrollViewController : GameUIController {
	[SerializeField] protected UIPanel scrollView;
	[SerializeField] protected GameObject clipTopLeft;
	[SerializeField] protected GameObject clipBottomRight;
	[SerializeField] protected BoxCollider scrollCollider;
	[SerializeField] protected float colliderLeftMargin;
	[SerializeField] protected float colliderRightMargin;
	[SerializeField] protected GameObject scrollRightInset;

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
	/// clipRange is in the panel's own space, so the marker midpoint is offset by the panel
	/// position. Example: markers at x -300 and 300 with the panel at x 0 give centre 0 and width
	/// 600. Height is negated because the top-left marker sits above the bottom-right one, e.g. y
	/// 400 and -400 give -(-400 - 400) = 800.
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
	/// Places the right inset at the collider's transform x plus the collider width, keeping its
	/// own y and z.
	/// </summary>
	protected virtual void Layout() {
		scrollRightInset.transform.localPosition = new Vector3(
			scrollCollider.transform.localPosition.x + scrollCollider.size.x,
			scrollRightInset.transform.localPosition.y,
			scrollRightInset.transform.localPosition.z);
	}
	#endregion

	#region Public Methods
	public void EnableScrolling() {
		UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
		draggablePanel.enabled = true;
	}
	
	/// <summary>
	/// Bounds are restricted while the draggable component is still enabled, and only then is it
	/// disabled.
	/// </summary>
	public void DisableScrolling() {
		UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
		draggablePanel.RestrictWithinBounds(true);
		draggablePanel.enabled = false;
	}

	public void ScrollTo(float x) {
		DisableScrolling();
		// Only x changes. The clip centre below moves by the opposite amount, e.g. panel x -200
		// puts the centre at 0 - (-200) = 200 when the markers are centred on 0.
		scrollView.transform.localPosition = new Vector3(x, scrollView.transform.localPosition.y, scrollView.transform.localPosition.z);
		// The clip center is set to the marker midpoint relative to the panel, while width and height are kept.
		scrollView.clipRange = new Vector4(
			(clipTopLeft.transform.localPosition.x + clipBottomRight.transform.localPosition.x) / 2 - scrollView.transform.localPosition.x,
			(clipTopLeft.transform.localPosition.y + clipBottomRight.transform.localPosition.y) / 2 - scrollView.transform.localPosition.y,
			scrollView.clipRange.z,
			scrollView.clipRange.w);
		EnableScrolling();
	}

	public void ResetScroll() {
		ScrollTo(initialPosition.x);
	}
	#endregion
	
	#region GameUIController Methods
	#endregion
}
