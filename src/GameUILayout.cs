/*
 * Anchors a UI object to one of nine screen points under the nearest UIRoot and scales it from a
 * 640x960 design size to the reference screen size. Initialize finds the UIRoot and records the
 * starting scale and collider size as bases. By default it also turns the current position into an
 * offset from the chosen pivot, then calls Layout. Show and Hide move the object between the
 * laid-out position and that position plus hideOffset, optionally tweened, and stop any tween
 * already running first. isHidden decides which of the two positions Layout uses.
 */
using UnityEngine;
using System;

public class GameUILayout : MonoBehaviour {
	
	// MARK: Member Variables
	[SerializeField] bool initializeOnAwake = true;
	/// <summary>
	/// Offset from the pivot point in design units; replaced during Initialize when
	/// calculateRelativeOrigin is set.
	/// </summary>
	[SerializeField] Vector3 relativeOrigin = Vector3.zero;
	[SerializeField] bool calculateRelativeOrigin = true;
	/// <summary>
	/// Design resolution that every scaled size and offset is divided by.
	/// </summary>
	Vector2 baseScreenSize = new Vector2(640.0f, 960.0f);
	/// <summary>
	/// Added to the shown position to get the hidden one.
	/// </summary>
	public Vector3 hideOffset = new Vector3(0.0f, 0.0f, 0.0f);

	UIRoot uiRoot;
	UIPanel uiPanel;
	
	/// <summary>
	/// With Undefined, Layout never moves the object, and CalculateRelativeOrigin treats the pivot
	/// as the origin.
	/// </summary>
	public enum Pivot {
		Undefined = 0,
		TopLeft = 1,
		Top = 2,
		TopRight = 3,
		Left = 4,
		Center = 5,
		Right = 6,
		BottomLeft = 7,
		Bottom = 8,
		BottomRight = 9
	}
	
	[SerializeField] bool fitWidth;
	[SerializeField] bool fitHeight;
	[SerializeField] bool scaleWidth;
	[SerializeField] bool scaleHeight;
	/// <summary>
	/// localScale x and y captured at Initialize, the base that scaleWidth and scaleHeight
	/// multiply.
	/// </summary>
	Vector2 baseSize;
	Vector2 colliderBaseSize;
	[SerializeField] bool resizeCollider;
	
	[SerializeField] Pivot pivot;
	[SerializeField] bool scaleXPosition;
	[SerializeField] bool scaleYPosition;
	
	[SerializeField] float showingAnimationDuration = 0.3f;
	[SerializeField] iTween.EaseType showingAnimationEasing = iTween.EaseType.easeOutQuint;
	[SerializeField] float showingAnimationDelay;
	[SerializeField] float hidingAnimationDuration = 0.3f;
	[SerializeField] iTween.EaseType hidingAnimationEasing = iTween.EaseType.easeInQuint;
	[SerializeField] float hidingAnimationDelay;

	/// <summary>
	/// Non-null only while a show tween runs; cleared when it completes or when any new Show or
	/// Hide starts.
	/// </summary>
	QUABERENAction showingAnimation;
	QUABERENAction hidingAnimation;
	bool isHidden;
	

	// MARK: MonoBehaviour Methods
	void Awake() {
		if(initializeOnAwake) {
			Initialize();
		}
	}

	/// <summary>
	/// If no UIRoot is found above this object, it returns false without marking itself
	/// initialized, so a later call tries again.
	/// </summary>
	public bool Initialize() {
		if(isInitialized) {
			return true;
		}
		
		uiRoot = GameUIUtility.FindComponentInParents<UIRoot>(gameObject);
		if(uiRoot == null) {
			return false;
		}

		baseSize = new Vector2(transform.localScale.x, transform.localScale.y);
		BoxCollider collider = GetComponent<BoxCollider>();
		if(collider != null) {
			colliderBaseSize = collider.size;
		}

		isHidden = false;

		if(calculateRelativeOrigin) {
			relativeOrigin = CalculateRelativeOrigin();
		}

		Layout();
		isInitialized = true;
		return true;
	}

	private bool isInitialized;
	public bool IsInitialized() {
		return isInitialized;
	}

	/// <summary>
	/// Converts the current position into an offset from the pivot in design space. Example:
	/// TopLeft pivot gives point (-320, 480), so localPosition (-300, 460, 0) yields origin (20,
	/// -20, 0).
	/// </summary>
	Vector3 CalculateRelativeOrigin() {
		Vector3 pivotPosition = Vector3.zero;

		switch(pivot) {
		case Pivot.TopLeft:
			pivotPosition = new Vector3(-baseScreenSize.x * 0.5f, baseScreenSize.y * 0.5f, 0.0f);
			break;
		case Pivot.Top:
			pivotPosition = new Vector3(0.0f, baseScreenSize.y * 0.5f, 0.0f);
			break;
		case Pivot.TopRight:
			pivotPosition = new Vector3(baseScreenSize.x * 0.5f, baseScreenSize.y * 0.5f, 0.0f);
			break;
		case Pivot.Left:
			pivotPosition = new Vector3(-baseScreenSize.x * 0.5f, 0.0f, 0.0f);
			break;
		case Pivot.Center:
			pivotPosition = new Vector3(0.0f, 0.0f, 0.0f);
			break;
		case Pivot.Right:
			pivotPosition = new Vector3(baseScreenSize.x * 0.5f, 0.0f, 0.0f);
			break;
		case Pivot.BottomLeft:
			pivotPosition = new Vector3(-baseScreenSize.x * 0.5f, -baseScreenSize.y * 0.5f, 0.0f);
			break;
		case Pivot.Bottom:
			pivotPosition = new Vector3(0.0f, -baseScreenSize.y * 0.5f, 0.0f);
			break;
		case Pivot.BottomRight:
			pivotPosition = new Vector3(baseScreenSize.x * 0.5f, -baseScreenSize.y * 0.5f, 0.0f);
			break;
		}

		return transform.localPosition - pivotPosition;
	}

	/// <summary>
	/// Adds the stored offset to the live anchor point; scaled axes rescale the offset first.
	/// Example: origin.x 20 and reference width 768 give round(20 * 768 / 640) = 24.
	/// </summary>
	Vector3 CalculatePosition(bool isHidden) {
		Vector3 position = Vector3.zero;
		switch(pivot) {
		case Pivot.TopLeft:
			position = GameUIUtility.TopLeftPointInUI(uiRoot);
			break;
		case Pivot.Top:
			position = GameUIUtility.TopPointInUI(uiRoot);
			break;
		case Pivot.TopRight:
			position = GameUIUtility.TopRightPointInUI(uiRoot);
			break;
		case Pivot.Left:
			position = GameUIUtility.LeftPointInUI(uiRoot);
			break;
		case Pivot.Center:
			position = GameUIUtility.CenterPointInUI(uiRoot);
			break;
		case Pivot.Right:
			position = GameUIUtility.RightPointInUI(uiRoot);
			break;
		case Pivot.BottomLeft:
			position = GameUIUtility.BottomLeftPointInUI(uiRoot);
			break;
		case Pivot.Bottom:
			position = GameUIUtility.BottomPointInUI(uiRoot);
			break;
		case Pivot.BottomRight:
			position = GameUIUtility.BottomRightPointInUI(uiRoot);
			break;
		}

		if(scaleXPosition) {
			position.x += Mathf.Round(relativeOrigin.x * ScreenUtility.ReferenceWidth() / baseScreenSize.x);
		}
		else {
			position.x += relativeOrigin.x;
		}

		if(scaleYPosition) {
			position.y += Mathf.Round(relativeOrigin.y * ScreenUtility.ReferenceHeight() / baseScreenSize.y);
		}
		else {
			position.y += relativeOrigin.y;
		}

		position.z += relativeOrigin.z;

		if(isHidden) {
			position += hideOffset;
		}

		return position;
	}

	/// <summary>
	/// Fitting takes precedence over scaling on each axis. Example: base width 320 at reference
	/// width 768 becomes round(320 * 768 / 640) = 384. An axis that is neither fitted nor scaled
	/// keeps its current scale.
	/// </summary>
	public void Layout() {
		float width = transform.localScale.x;
		float height = transform.localScale.y;
		float colliderWidth = 0.0f;
		float colliderHeight = 0.0f;

		if(fitWidth) {
			width = ScreenUtility.ReferenceWidth();
			colliderWidth = ScreenUtility.ReferenceWidth();
		}
		else if(scaleWidth) {
			width = Mathf.Round(baseSize.x * ScreenUtility.ReferenceWidth() / baseScreenSize.x);
			colliderWidth = Mathf.Round(colliderBaseSize.x * ScreenUtility.ReferenceWidth() / baseScreenSize.x);
		}

		if(fitHeight) {
			height = ScreenUtility.ReferenceHeight();
			colliderHeight = ScreenUtility.ReferenceHeight();
		}
		else if(scaleHeight) {
			height = Mathf.Round(baseSize.y * ScreenUtility.ReferenceHeight() / baseScreenSize.y);
			colliderHeight = Mathf.Round(colliderBaseSize.y * ScreenUtility.ReferenceHeight() / baseScreenSize.y);
		}

		transform.localScale = new Vector3(width, height, transform.localScale.z);
		BoxCollider collider = GetComponent<BoxCollider>();
		// Only fitted or scaled axes take the computed size; on other axes the zero placeholder is
		// ignored and the current size is kept.
		if(collider != null && resizeCollider) {
			collider.size = new Vector3((fitWidth || scaleWidth) ? colliderWidth : collider.size.x, (fitHeight || scaleHeight) ? colliderHeight : collider.size.y, collider.size.z);
		}

		if(pivot != Pivot.Undefined) {
			transform.localPosition = CalculatePosition(isHidden);
		}
	}

	#region Public Methods
	/// <summary>
	/// Negative duration or delay means the inspector values are used. isHidden changes at once, so
	/// IsHidden reports the target state even while the tween runs.
	/// </summary>
	public void Show(bool animated, float duration = -1, float delay = -1, Action didFinishDelegate = null) {
		if(isInitialized == false) {
			Initialize();
		}
		
		isHidden = false;

		if(duration < 0.0f) {
			duration = showingAnimationDuration;
		}
		if(delay < 0.0f) {
			delay = showingAnimationDelay;
		}
		
		// Both tweens are stopped, so only the new one drives the position.
		if(showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
		if(hidingAnimation != null) {
			hidingAnimation.Stop();
			hidingAnimation = null;
		}
		
		Vector3 pos = CalculatePosition(false);
		if(animated) {
			showingAnimation = QUABERENActioniTween.Action(gameObject, "MoveTo",
				"time", duration,
				"delay", delay,
				"position", pos,
				"islocal", true,
				"easetype", showingAnimationEasing);
			showingAnimation.Play(()=>{
				showingAnimation = null;
				// The final position is set exactly once the tween completes.
				transform.localPosition = pos;
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
		else {
			transform.localPosition = pos;
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	/// <summary>
	/// Always uses the inspector duration and delay.
	/// </summary>
	public void Show(bool animated, Action didFinishDelegate) {
		Show(animated, showingAnimationDuration, showingAnimationDelay, didFinishDelegate);
	}
	
	public void Hide(bool animated, float duration = -1, float delay = -1, Action didFinishDelegate = null) {
		if(isInitialized == false) {
			Initialize();
		}

		// With no UIRoot, it returns before changing any state, and didFinishDelegate is never
		// called.
		if(uiRoot == false) {
			return;
		}

		isHidden = true;

		if(duration < 0.0f) {
			duration = hidingAnimationDuration;
		}
		if(delay < 0.0f) {
			delay = hidingAnimationDelay;
		}
		
		if(showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
		if(hidingAnimation != null) {
			hidingAnimation.Stop();
			hidingAnimation = null;
		}
		
		Vector3 pos = CalculatePosition(true);
		if(animated) {
			hidingAnimation = QUABERENActioniTween.Action(gameObject, "MoveTo",
				"time", duration,
				"delay", delay,
				"position", pos,
				"islocal", true,
				"easetype", hidingAnimationEasing);
			hidingAnimation.Play(()=>{
				hidingAnimation = null;
				transform.localPosition = pos;
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
		else {
			transform.localPosition = pos;
			if(didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}
	
	public void Hide(bool animated, Action didFinishDelegate) {
		Hide(animated, hidingAnimationDuration, hidingAnimationDelay, didFinishDelegate);
	}

	public bool IsShown() {
		return IsHidden() == false;
	}

	public bool IsHidden() {
		return isHidden;
	}
	
	/// <summary>
	/// True only while a show tween is running; IsHidden already reflects the target.
	/// </summary>
	public bool IsShowing() {
		return showingAnimation != null;
	}
	
	public bool IsHiding() {
		return hidingAnimation != null;
	}

	/// <summary>
	/// Computed from the current screen, not read from the transform, so it is valid even
	/// mid-animation.
	/// </summary>
	public Vector3 GetShownPosition() {
		return CalculatePosition(false);
	}

	public Vector3 GetHiddenPosition() {
		return CalculatePosition(true);
	}
	#endregion
}
