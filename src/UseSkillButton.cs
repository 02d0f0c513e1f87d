/*
 * A skill button that, while glowing, pulses a glow object. A pulse starts in each whole game
 * second divisible by the interval: the glow fades in and scales up, then fades out and scales
 * back. Enabling starts glowing only after the base enable finishes. Disabling or destruction
 * hides the glow and stops any running pulse.
 */
using UnityEngine;

public class UseSkillButton : GameUIController {
	[SerializeField]
	private GameObject glow;
	private QUABERENAction glowingAnimation = null;
	private bool isGlowing = false;
	private int glowingTime = 0;
	[SerializeField]
	private float glowingAnimationInterval = 2f;

	// Methods

	private void Start() {
	}

	private void Update() {
		if (isGlowing) {
			int t = (int)Mathf.Floor(Time.time);
			// glowingTime stops repeat pulses on later frames within the same second; with
			// interval 2, pulses start at seconds 2, 4, 6.
			if (t != glowingTime && t % glowingAnimationInterval == 0) {
				PlayGlowingAnimation();
				glowingTime = t;
			}
		}
	}

	private void OnDestroy() {
		StopGlowing();
	}

	public override void Enable(bool isEnabled, bool animated = true, System.Action didFinishDelegate = null) {
		if (!isEnabled) {
			StopGlowing();
		}

		// Glowing starts in the completion callback, so it begins after the base enable finishes.
		base.Enable(isEnabled, animated, delegate () {
			if (isEnabled) {
				StartGlowing();
			}
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}

	public void StartGlowing() {
		glow.SetActive(true);
		isGlowing = true;
		// Zero alpha keeps the glow invisible until the first pulse.
		GameUIUtility.SetAlphaRecursively(glow, 0f);
	}

	private void PlayGlowingAnimation() {
		// A running pulse is stopped so that two tweens don't drive the glow at once.
		if (glowingAnimation != null) {
			glowingAnimation.Stop();
			glowingAnimation = null;
		}

		// A pulse spans one interval: 0.25 s in, then interval minus 0.25 out, for example 1.75 s
		// when the interval is 2.
		float fadeDuration = 1.0f / 4.0f;
		float scale = 1.05f;
		glowingAnimation = QUABERENActionSequential.Action(new QUABERENAction[] {
			QUABERENActionSet.Action(new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(glow, fadeDuration, 1f, UITweener.Method.EaseIn),
				QUABERENActioniTween.Action(glow, "ScaleTo", new object[] {
					"time", fadeDuration, "x", scale, "y", scale, "islocal", true, "easetype", iTween.EaseType.easeInSine
				})
			}),
			QUABERENActionSet.Action(new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(glow, glowingAnimationInterval - fadeDuration, 0f, UITweener.Method.EaseOut),
				QUABERENActioniTween.Action(glow, "ScaleTo", new object[] {
					"time", glowingAnimationInterval - fadeDuration, "x", 1.0f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeOutSine
				})
			})
		});
		glowingAnimation.Play(delegate () {
			glowingAnimation = null;
		});
	}

	public void StopGlowing() {
		glow.SetActive(false);
		isGlowing = false;
		if (glowingAnimation != null) {
			glowingAnimation.Stop();
			glowingAnimation = null;
		}
	}
}
