using UnityEngine;

/// <summary>
/// The combo banner in the top UI. It slides to the height of the tapped tile, shows the combo
/// count and the attack rate, and destroys itself when done. A rate of 0 shows the count alone.
/// </summary>
public class ComboDisplayEffectController : MonoBehaviour
{
	[SerializeField] GameObject content;
	[SerializeField] UISprite countSprite;
	[SerializeField] UILabel rateLabel;
	[SerializeField] float movingDuration = 0.2f;
	[SerializeField] float showingDuration = 0.5f;
	[SerializeField] float fadingDuration = 0.2f;

	QUABERENAction showingAnimation;

	void OnDestroy()
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
	}

	public void ShowAt(int comboCount, float attackRate, float targetY)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}

		countSprite.spriteName = string.Format("combo_{0}", comboCount);
		rateLabel.gameObject.SetActive(attackRate > 0.0f);
		rateLabel.text = string.Format("x{0:0.0}", attackRate);

		GameUIUtility.SetAlphaRecursively(content, 1.0f);
		showingAnimation = QUABERENActionSequential.Action(
			QUABERENActioniTween.Action(gameObject, "MoveTo", "time", movingDuration, "y", targetY, "islocal", true, "easetype", iTween.EaseType.easeOutQuint),
			QUABERENActionDelay.Action(showingDuration),
			QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(content, fadingDuration, 0.001f)
		).Play(() => {
			showingAnimation = null;
			Destroy(gameObject);
		});
	}
}
