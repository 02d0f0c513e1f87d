/*
 * Shows and hides a UI object, optionally fading alpha and bounce-scaling it, and keeps at most
 * one running animation so each new Show or Hide stops the previous one first. The isHiding flag
 * lets Show interrupt a fade-out that is still playing, and each completion callback clears the
 * stored animation.
 */
using UnityEngine;

public class AdditionalAttackIndicator : MonoBehaviour
{
	ABGAction showingAnimation;
	/// <summary>
	/// True only during an animated hide, while the object is still active.
	/// </summary>
	bool isHiding;

	void OnDestroy()
	{
		if( showingAnimation != null ) {
			showingAnimation.Stop();
		}
	}

	public void Show(bool animated, float delay = 0f)
	{
		// Already visible and not fading out, so there is nothing to do.
		if( gameObject.activeSelf && !isHiding ) {
			return;
		}

		if( showingAnimation != null ) {
			showingAnimation.Stop();
			showingAnimation = null;
		}

		isHiding = false;
		gameObject.SetActive( true );

		if( animated ) {
			float time = 0.3f;

			// Starts almost transparent at half scale, then after the delay fades to full alpha
			// and bounces to full size together over 0.3 s.
			GameUIUtility.SetAlphaRecursively( gameObject, 0.001f );
			transform.localScale = Vector3.one * 0.5f;

			showingAnimation =
				ABGActionSequential.Action(
					ABGActionDelay.Action( delay ),
					ABGActionSet.Action(
						ABGActionNGUITweenColorAlphaRecursive.ActionTo( gameObject, time, 1f ),
						ABGActioniTween.Action( gameObject, "ScaleTo",
											"time", time,
											"scale", Vector3.one,
											"islocal", true,
											"easetype", iTween.EaseType.easeOutBounce
											)
					)
				)
				.Play( () => { showingAnimation = null;  } )
				;
		}
		else {
			GameUIUtility.SetAlphaRecursively( gameObject, 1f );
			transform.localScale = Vector3.one;
		}
	}
	
	public void Hide(bool animated, float delay = 0f)
	{
		if( !gameObject.activeSelf ) {
			return;
		}

		if( showingAnimation != null ) {
			showingAnimation.Stop();
			showingAnimation = null;
		}

		isHiding = animated;
		if( animated ) {
			float time = 0.15f;

			showingAnimation =
				ABGActionSequential.Action(
					ABGActionDelay.Action( delay ),
					ABGActionNGUITweenColorAlphaRecursive.ActionTo( gameObject, time, 0.001f )
				)
				.Play(
					() => {
						showingAnimation = null;
						isHiding = false;
						// Deactivation waits until the fade ends, so an interrupting Show can
						// reverse it.
						gameObject.SetActive( false );
					}
				)
				;
		}
		else {
			gameObject.SetActive( false );
		}
	}
}
