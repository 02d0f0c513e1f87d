/*
 * One row of the raid bot list. It fills its labels and a monster card from a Bot, and fades all
 * of its child widgets by animating their alpha through UpdateAlpha.
 */
using UnityEngine;
using System.Collections.Generic;

public class RaidBotListContent : MonoBehaviour {
	public MonsterCard card;

	public UISysFontLabel nameLabel;
	public UISysFontLabel rankLabel;
	public UISysFontLabel descriptionLabel;
	public UISysFontLabel lastPlayDay;

	private List<UIWidget> widgets = new List<UIWidget>();

	#region public

	public void Initialize(Bot bot, Raid raid) {
		nameLabel.Text = bot.user.nickname;
		rankLabel.Text = bot.user.rank.ToString();
		descriptionLabel.Text = bot.user.bio;

		MonsterData leaderMonster = new MonsterData(bot.leader_monster.master_id, bot.leader_monster.level);
		card.SetMonsterData(leaderMonster, null);

		// UpdateAlpha works only on this list, so fades change nothing until Initialize has run.
		foreach(UIWidget widget in GetComponentsInChildren<UIWidget>()) {
			widgets.Add(widget);
		}

	}

	public void FadeOut(float duration) {
		iTween.ValueTo(
			gameObject,
			iTween.Hash("from", 1.0f,
			            "to", 0.0f,
			            "time", duration,
			            "onupdate", "UpdateAlpha"));
	}

	public void FadeIn(float duration) {
		iTween.ValueTo(
			gameObject,
			iTween.Hash("from", 0.0f,
			            "to", 1.0f,
			            "time", duration,
			            "onupdate", "UpdateAlpha"));
	}

	#endregion

	#region private

	/// <summary>
	/// val runs from 1 to 0 during FadeOut and from 0 to 1 during FadeIn.
	/// </summary>
	private void UpdateAlpha(float val) {
		foreach (UIWidget widget in widgets) {
			widget.alpha = val;
			widget.transform.localPosition += Vector3.zero;
		}
	}

	private void OnPressFriend() {

	}
	#endregion
}
