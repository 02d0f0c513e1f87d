/*
 * Shows the remaining raid turn count and colours it by how close it is to running out. In a raid,
 * InitUI starts a coroutine that polls the player's counts every half second and passes them to
 * InitTurn. InitTurn picks a band by threshold, raises a Lua event naming its colour, and starts
 * or stops a looping pulse on the label container.
 */
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;

public class RemainingTurnsController : MonoBehaviour {
	public UISysFontLabel label;
	[SerializeField]
	private GameObject labelContainer;
	[SerializeField]
	private Color normalColor;
	[SerializeField]
	private Color mediumColor;
	[SerializeField]
	private Color lowColor;
	[SerializeField]
	private Color dangerColor;
	[SerializeField]
	private iTween.EaseType[] dangerAnimationEaseTypes;
	private ABGAction dangerAnimation;
	[SerializeField]
	private float dangerAnimationScale = 1.5f;
	[SerializeField]
	private float dangerAnimationDuration = 1f;
	[SerializeField]
	private string mediumThreshold = "50%";
	[SerializeField]
	private string lowThreshold = "25%";
	[SerializeField]
	private string dangerThreshold = "10";

	private void Awake() {
		gameObject.SetActive(true);
	}

	public void InitUI() {
		if(Labyrinth.GetInstance().IsRaid()) {
			Show();
			StartCoroutine(UpdateTurn());
		}else {
			Hide();
		}
	}
	
	/// <summary>
	/// Loops without end; Unity ends it when the object is deactivated, for example by Hide.
	/// </summary>
	private IEnumerator UpdateTurn() {
		while(true) {
			yield return new WaitForSeconds(0.5f);
			InitTurn(Player.GetInstance().currentRaidTurnCount, Player.GetInstance().startRaidTurnCount);
		}
	}
	
	public void Show() {
		gameObject.SetActive(true);
	}
	
	public void Hide() {
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// A value ending in % is a share of maxCount rounded to an integer, so maxCount 40 with "25%"
	/// gives 10. Any other value is an absolute count, and an unparsable one leaves the threshold
	/// at 0. The check passes when count is at or below the threshold.
	/// </summary>
	private bool CheckThreshold(int count, int maxCount, string thresholdString) {
		int threshold = 0;
		var match = Regex.Match(thresholdString, @"(\d+)%");
		if (match.Success) {
			threshold = Mathf.RoundToInt(maxCount * int.Parse(match.Groups[1].Value) / 100f);
		} else {
			int.TryParse(thresholdString, out threshold);
		}
		return count <= threshold;
	}

	public void InitTurn(int count, int maxCount) {
		// Returning when the text is unchanged keeps the pulse from restarting on every poll; a
		// change in maxCount alone does not reapply the colours.
		if (label.Text == count.ToString()) {
			return;
		}
		label.Text = count.ToString();
		// At the final boss only the number changes; colour, pulse and event stay as they were.
		var atFinalBoss = PLLuaManager.GetInstance().IsLastStage() && !Labyrinth.GetInstance().HasOtherBosses();
		if (!atFinalBoss) {
			// Bands are tested from tightest to loosest and the first hit wins. With maxCount 100
			// and the default thresholds, 8 is red, 20 orange, 40 yellow and 60 green.
			if (CheckThreshold(count, maxCount, dangerThreshold)) {
				label.FillColor = dangerColor;
				StopDangerAnimation();
				StartDangerAnimation(dangerAnimationDuration);
                PLLuaManager.GetInstance().RaiseEvent("OnRaidRemainingTurnCountChanged", count, "Red");
			} else if (CheckThreshold(count, maxCount, lowThreshold)) {
				label.FillColor = lowColor;
				StopDangerAnimation();
				// The low band pulses with each cycle twice as long as in the danger band.
				StartDangerAnimation(dangerAnimationDuration * 2);
                PLLuaManager.GetInstance().RaiseEvent("OnRaidRemainingTurnCountChanged", count, "Orange");
			} else if (CheckThreshold(count, maxCount, mediumThreshold)) {
				label.FillColor = mediumColor;
				StopDangerAnimation();
                PLLuaManager.GetInstance().RaiseEvent("OnRaidRemainingTurnCountChanged", count, "Yellow");
			} else {
				label.FillColor = normalColor;
				StopDangerAnimation();
                PLLuaManager.GetInstance().RaiseEvent("OnRaidRemainingTurnCountChanged", count, "Green");
			}
		}
	}

	/// <summary>
	/// Each cycle scales up to dangerAnimationScale while fading grey to white, then returns to
	/// scale 1 and grey, each half taking duration / 2; the completion callback starts the next
	/// cycle. dangerAnimationEaseTypes needs at least two entries.
	/// </summary>
	private void StartDangerAnimation(float duration) {
		if (dangerAnimation != null) {
			dangerAnimation.Stop();
		}
		GameUIUtility.SetColorRecursively(labelContainer, Color.gray);
		dangerAnimation = ABGActionSequential.Action(
			ABGActionSet.Action(
				ABGActioniTween.Action(labelContainer, "ScaleTo", "time", duration / 2, "scale", Vector3.one * dangerAnimationScale, "islocal", true, "easetype", dangerAnimationEaseTypes[0]),
				ABGActionNGUITweenColorRecursive.ActionTo(labelContainer, duration / 2, Color.white)
			),
			ABGActionSet.Action(
				ABGActioniTween.Action(labelContainer, "ScaleTo", "time", duration / 2, "scale", Vector3.one, "islocal", true, "easetype", dangerAnimationEaseTypes[1]),
				ABGActionNGUITweenColorRecursive.ActionTo(labelContainer, duration / 2, Color.gray)
			)
		).Play(() => {
			StartDangerAnimation(duration);
		});
	}

	/// <summary>
	/// Leaves the container at scale 1 and white whether or not a pulse was running.
	/// </summary>
	private void StopDangerAnimation() {
		if (dangerAnimation != null) {
			dangerAnimation.Stop();
		}
		labelContainer.transform.localScale = Vector3.one;
		GameUIUtility.SetColorRecursively(labelContainer, Color.white);
	}
}
