using System;
using UnityEngine;

/// <summary>
/// The status plate on a monster card. It shows one status at a time and, when more than one key
/// is given, flips through them in bit order (level, health, attack, cost, status text).
/// </summary>
public class MonsterCardStatusIndicator : MonoBehaviour
{
	// ステータスごとの表示物（MonsterCard.StatusKeyのビット順）
	[SerializeField] GameObject[] statusContents;

	[SerializeField] UILabel levelLabel;
	[SerializeField] UILabel healthLabel;
	[SerializeField] UILabel attackLabel;
	[SerializeField] UILabel costLabel;
	[SerializeField] UISysFontLabel textLabel;

	// ひとつのステータスを表示し続ける時間
	[SerializeField] float displayDuration = 2.0f;
	// 切り替えアニメーションの時間
	[SerializeField] float toggleDuration = 0.2f;

	int keys = (int)MonsterCard.StatusIndicatorKeys.All;
	int currentIndex = 0;
	QUABERENAction togglingAnimation;

	void Start()
	{
	}

	void Update()
	{
	}

	void OnDestroy()
	{
		StopTogglingAnimation();
	}

	public void SetStatus(int level, int maxLevel, int health, int attack, int cost)
	{
		levelLabel.text = string.Format("LV {0}", level < maxLevel ? level.ToString() : "MAX");
		healthLabel.text = string.Format("{0}", health);
		attackLabel.text = string.Format("{0}", attack);
		costLabel.text = string.Format("{0}", cost);
	}

	public void SetStatus(MonsterData monsterData)
	{
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
		SetStatus(monsterData.mLevel, monsterArchetype.mMaxLevel, monsterData.GetHealth(-1, true), monsterData.GetAttack(-1, true), monsterArchetype.mCost);
	}

	public void SetText(string text)
	{
		textLabel.Text = text;
	}

	/// <summary>
	/// Shows the status at startIndex, or the next one present in keys after it, wrapping round.
	/// A negative startIndex starts from the first key.
	/// </summary>
	public void ShowStatus(int keys, int startIndex)
	{
		this.keys = keys;
		currentIndex = FindIndex(startIndex < 0 ? 0 : startIndex);
		for (int i = 0; i < statusContents.Length; i++) {
			statusContents[i].transform.localScale = Vector3.one;
			statusContents[i].SetActive(i == currentIndex);
		}
	}

	public int GetCurrentShowingStatusIndex()
	{
		return currentIndex;
	}

	public void StartTogglingAnimation()
	{
		StopTogglingAnimation();

		// 表示するステータスがひとつなら切り替えない
		if (FindIndex(currentIndex + 1) == currentIndex) {
			return;
		}

		GameObject current = statusContents[currentIndex];
		int nextIndex = FindIndex(currentIndex + 1);
		GameObject next = statusContents[nextIndex];
		togglingAnimation = QUABERENActionSequential.Action(
			QUABERENActionDelay.Action(displayDuration),
			QUABERENActioniTween.Action(current, "ScaleTo", "time", toggleDuration, "x", 0f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
			QUABERENActionMethod.Action(() => {
				current.SetActive(false);
				current.transform.localScale = Vector3.one;
				next.transform.localScale = new Vector3(0f, 1f, 1f);
				next.SetActive(true);
				currentIndex = nextIndex;
			}),
			QUABERENActioniTween.Action(next, "ScaleTo", "time", toggleDuration, "x", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
		);
		togglingAnimation.Play(() => {
			togglingAnimation = null;
			StartTogglingAnimation();
		});
	}

	public void StopTogglingAnimation()
	{
		if (togglingAnimation != null) {
			togglingAnimation.Stop();
			togglingAnimation = null;
		}
	}

	private int FindIndex(int index)
	{
		for (int i = 0; i < statusContents.Length; i++) {
			int j = (index + i) % statusContents.Length;
			if ((keys & (1 << j)) != 0) {
				return j;
			}
		}
		return index % statusContents.Length;
	}
}
