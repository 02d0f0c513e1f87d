/*
 * Shows the player's battle points as a row of sprites, one active per point, after setting each
 * sprite's depth to 6. When remainTimeLabel is assigned, a coroutine refreshes a mm:ss recovery
 * countdown every half second. It also keeps the sprites in step with ProfileManager until the
 * count reaches 3, then hides the timer and its title and stops.
 */
using UnityEngine;
using System.Collections;

public class BPCountController : MonoBehaviour {

	public GameObject[] countSprites;

	public UILabel remainTimeLabel;
	public UISysFontLabel remainTimeTitle;

	void Start() {
		InitCount();
		// set depth
		foreach (GameObject countSprite in countSprites) {
			countSprite.GetComponent<UISprite>().depth = 6;
		}
		if (remainTimeLabel != null) {
			StartCoroutine(StartCountRemainTime());
		}
	}

	/// <summary>
	/// Has exactly one exit: the break when the count reaches 3. After that this coroutine no
	/// longer refreshes the timer.
	/// </summary>
	private IEnumerator StartCountRemainTime() {
		while (true) {
			// hide when bp is max
			if (ProfileManager.GetInstance().CalculateCurrentBattlePoint() == 3) {
				remainTimeLabel.enabled = false;
				remainTimeTitle.enabled = false;
				UpdateCount();
				break;
			} else {
				int seconds =  ProfileManager.GetInstance().CalculateRecoveryBattleInterval();
				// A value of 125 seconds formats as "02:05".
				string remainTimeString = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
				remainTimeLabel.text = remainTimeString;
				UpdateCount();
				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	private void UpdateCount() {
		// Only turns sprites on, so a lower count leaves extra sprites active; InitCount is what
		// clears them.
		for (int i=0; i < ProfileManager.GetInstance().CalculateCurrentBattlePoint(); i++) {
			countSprites[i].SetActive(true);
		}
	}

	/// <summary>
	/// Hides every sprite, then activates the first N, where N is the current battle point count. N
	/// must not exceed countSprites.Length.
	/// </summary>
	public void InitCount() {
		foreach (GameObject countSprite in countSprites) {
			countSprite.SetActive(false);
		}
		for (int i=0; i < ProfileManager.GetInstance().CalculateCurrentBattlePoint(); i++) {
			countSprites[i].SetActive(true);
		}
	}
}
