/*
 * Controls one grid cell. StartShow activates the cell, fades it in when its colour is visible,
 * and after openDuration opens its four neighbours, so the grid fills outward one step per
 * interval. StartFlushAnimation replays a fade-down-and-up blink on touchable cells. Hide stops
 * both and deactivates the cell.
 */
using UnityEngine;
using System.Collections;

public class GridUIUnitController : MonoBehaviour
{
	public int h;
	public int w;
	public bool touchable;
	private UISprite sprite;
	public System.Collections.ArrayList relatedGridArray = new System.Collections.ArrayList();
	public Color col;
	public float openDuration = 0.05f;

	ABGAction showingAnimation;

	ABGAction blinkingAnimation;
		
	public float blinkDuration = 1.0f;						//Animation's speed for the Flushing action
	public float blinkAlpha = 0.3f;							//Flushing's Alpha value

	// Use this for initialization
	void Awake ()
	{
		sprite = GetComponent<UISprite>();
	}
	
	void Start ()
	{
		
	}

	public void StartShow()
	{
		// This guard ends the spread: every cell opens once, so the neighbour calls stop when all
		// are active.
		if (gameObject.activeSelf) return;

		gameObject.SetActive(true);

		if (showingAnimation != null) showingAnimation.Stop();

		// A cell whose col alpha is zero still spreads the open but is given no fade-in.
		if (!Mathf.Approximately (col.a, 0.0f)) {
			showingAnimation = ABGActionNGUITweenColorAlpha.Action(gameObject, 0.1f, 0.001f, 1.0f).Play();
		}

		// A cell d steps from the start opens after d × openDuration; with 0.05 s, a cell 4 steps
		// away opens after 0.2 s.
		Invoke("ShowNext", this.openDuration); // Spreads the Show animation to the neighbouring units
	}

	public void StartFlushAnimation()
	{
		if (touchable) 
		{
			if (blinkingAnimation != null) blinkingAnimation.Stop();			
			if (!Mathf.Approximately (col.a, 0.0f)) {
				blinkingAnimation = ABGActionSequential.Action(new ABGAction[] {
					ABGActionDelay.Action (1.0f),
					ABGActionNGUITweenColorAlpha.Action(gameObject, blinkDuration, 1.0f, blinkAlpha),
					ABGActionNGUITweenColorAlpha.Action(gameObject, blinkDuration, blinkAlpha, 1.0f)
				}).Play(StartFlushAnimation);
			}
		}
	}
	
	private void FlushColor(float val)
	{
		sprite.alpha = val * col.a;
		this.transform.localPosition += Vector3.zero;
	}
	
	//Culmulative Recursive Function
	private  void ShowNext()
	{
		// Assumes the unit is a child of PlaneGroup under the GridUIManager object.
		GridUIManager manager = this.transform.parent.parent.GetComponent<GridUIManager>();
		if (h != 0) {
			manager.gridUnitControllerArray[h - 1][w].StartShow();
		}
		if (h != (6 - 1)) {
			manager.gridUnitControllerArray[h + 1][w].StartShow();
		}
		if (w != 0) {
			manager.gridUnitControllerArray[h][w - 1].StartShow();
		}
		if (w != (5 - 1)) {
			manager.gridUnitControllerArray[h][w + 1].StartShow();
		}
	}
	
	public void Hide(bool isAnimation)
	{		
		if (blinkingAnimation != null) blinkingAnimation.Stop();
		if (showingAnimation != null) showingAnimation.Stop();
		// Cancels a pending ShowNext so a hidden cell doesn't reopen its neighbours.
		CancelInvoke();
		if (isAnimation) {
		    showingAnimation = ABGActionNGUITweenColorAlpha.ActionTo(gameObject, 0.1f, 0.001f).Play(DidHide);
		} else {
			DidHide();
		}
	}
	
	private void UpdateColor(float val)
	{
		sprite.alpha = val * col.a;
		this.transform.localPosition += Vector3.zero;
	}

	private void DidHide()
	{
		gameObject.SetActive(false);
	}
}
