/*
 * Show fills both labels, puts the content back at its local origin with near-zero alpha, and
 * builds one animation from a fade-in, hold and fade-out sequence plus a move to showingEndOffset.
 * Its completion callback clears the handle and destroys the GameObject. A second Show stops the
 * running animation before starting again, and OnDestroy stops it too.
 */
using UnityEngine;

/// <summary>
/// A one-shot label over a tile that shows the combo count and the attack ratio it gives, floats
/// up, fades and destroys its own GameObject.
/// </summary>
public class ComboIndicator : MonoBehaviour
{
	[SerializeField] GameObject content;
	[SerializeField] UILabel comboLabel;
	[SerializeField] UILabel ratioLabel;
	[SerializeField] Vector3 showingEndOffset = new Vector3(0.0f, 40.0f, 0.0f);
	[SerializeField] float showingAnimationDuration = 0.2f;
	[SerializeField] float showingDuration = 0.8f;

	QUABERENAction showingAnimation;

	void OnDestroy()
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
	}

	public void Show(int comboCount, float attackRatio)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}

		comboLabel.text = string.Format("{0} COMBO", comboCount);
		ratioLabel.text = string.Format("x{0:0.0}", attackRatio);

		content.transform.localPosition = Vector3.zero;
		GameUIUtility.SetAlphaRecursively(content, 0.001f);

		// The move's time, 0.2 * 2 + 0.8 = 1.2 seconds with the defaults, equals the summed length
		// of the fade-in, hold and fade-out steps.
		showingAnimation = QUABERENActionSet.Action(
			QUABERENActionSequential.Action(
				QUABERENActionNGUITweenColorAlphaRecursive.Action(content, showingAnimationDuration, 0.001f, 1.0f),
				QUABERENActionDelay.Action(showingDuration),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(content, showingAnimationDuration, 0.001f)
			),
			QUABERENActioniTween.Action(content, "MoveTo",
				"time", showingAnimationDuration * 2 + showingDuration,
				"position", showingEndOffset,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutQuint)
		).Play(() => {
			showingAnimation = null;
			Destroy(gameObject);
		});
	}
}
