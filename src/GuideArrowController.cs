/*
 * Shows one directional guide arrow and hides it again. The arrow is picked by the integer value
 * of a GuideArrowDirection, from either the normal or the tutorial arrow set depending on
 * isTutorial. Show and Hide share one fade action: each stops any fade still running before
 * starting its own. The fade callback clears the field and then fires the caller's delegate, and
 * without animation the delegate runs immediately.
 */
using UnityEngine;
using System;

public class GuideArrowController : MonoBehaviour
{
	[SerializeField]
	GameObject container;
	[SerializeField]
	GameObject[] arrows;
	[SerializeField]
	GameObject[] tutorialArrows;
	[SerializeField]
	float bounceInterval;
	[SerializeField]
	float bounceDistance;

	private GuideArrowDirection direction;
	private QUABERENAction showingAnimation;
	private QUABERENAction bounceAnimation;
	
	public bool isTutorial = false;
	
	private void OnDestroy()
	{
		if (showingAnimation != null) {
						showingAnimation.Stop ();
						showingAnimation = null;
				}
	}
	
	public void Show(GuideArrowDirection direction, bool animated, float duration = 0.3f, Action didFinishDelegate = null)
	{
		// only one arrow
		container.SetActive (true);
		this.direction = direction;
		
		// Both arrow arrays are indexed by the enum's integer value; every other arrow, and the
		// whole set that isTutorial does not select, is switched off.
		for (int i = 0; i < arrows.Length; ++i) {
			if(!isTutorial && i == (int)this.direction){
				arrows[i].SetActive(true);
			}
			else{
				arrows[i].SetActive(false);
			}
		}
		
		for (int i = 0; i < tutorialArrows.Length; ++i) {
			if(isTutorial && i == (int)this.direction){
				tutorialArrows[i].SetActive(true);
			}
			else{
				tutorialArrows[i].SetActive(false);
			}
		}
		
				if (showingAnimation != null) {
						showingAnimation.Stop ();
						showingAnimation = null;
				}
		
		gameObject.SetActive(true);
		
		if (animated) {
			// Fades the container's alpha from 0.001 to 1 over duration seconds.
			showingAnimation = QUABERENActionNGUITweenColorAlphaRecursive.Action(container, duration, 0.001f, 1f).Play(() =>
			{
				showingAnimation = null;
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			GameUIUtility.SetAlphaRecursively(container, 1f);
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}

	public void Show(string directionString, bool animated, float duration = 0.3f, Action didFinishDelegate = null)
	{
		// Normalizes casing so the text can match an enum member before Enum.Parse, e.g. "lEFT"
		// becomes "Left".
		directionString = directionString.Substring(0, 1).ToUpper() + directionString.Substring(1).ToLower();
		Show ((GuideArrowDirection)Enum.Parse(typeof(GuideArrowDirection), directionString), animated, duration, didFinishDelegate);
	}

	// animates arrow from on to off
	public void Hide(bool animated, float duration = 0.3f, Action didFinishDelegate = null)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		if (animated) {
			// The container and this object are deactivated only after the fade to 0.001
			// completes.
			showingAnimation = QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(container, duration, 0.001f).Play(() =>
			{
				showingAnimation = null;
				container.SetActive(false);
				gameObject.SetActive(false);
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		} else {
			container.SetActive(false);
			gameObject.SetActive(false);
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}
}
