using UnityEngine;

/// <summary>
/// Counts the hits of one attack turn. The count shows from the second hit on, pops at every hit
/// and hides a moment after the last one.
/// </summary>
public class ComboCountIndicator : MonoBehaviour
{
	[SerializeField] GameObject content;
	[SerializeField] UILabel countLabel;
	// 最後のヒットから消えるまでの時間
	[SerializeField] float showingDuration = 1.0f;
	[SerializeField] float popScale = 1.5f;
	[SerializeField] float popDuration = 0.2f;

	int count = 0;
	QUABERENAction showingAnimation;

	void Start()
	{
		content.SetActive(false);
	}

	void Update()
	{
	}

	void OnDestroy()
	{
		StopAnimation();
	}

	public void BeginCounting()
	{
		StopAnimation();
		count = 0;
		content.SetActive(false);
	}

	public void CountUp()
	{
		count++;
		if (count < 2) {
			return;
		}

		StopAnimation();
		countLabel.text = string.Format("{0} HIT", count);
		content.SetActive(true);
		GameUIUtility.SetAlphaRecursively(content, 1.0f);
		content.transform.localScale = Vector3.one * popScale;
		showingAnimation = QUABERENActionSequential.Action(
			QUABERENActioniTween.Action(content, "ScaleTo", "time", popDuration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutBack),
			QUABERENActionDelay.Action(showingDuration),
			QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(content, popDuration, 0.001f)
		).Play(() => {
			showingAnimation = null;
			content.SetActive(false);
		});
	}

	private void StopAnimation()
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
	}
}
