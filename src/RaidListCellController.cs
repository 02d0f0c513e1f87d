/*
 * Fills one raid list cell from a Raid and keeps its remaining-time text current. Initialize looks
 * up the boss archetype for the name, writes level and HP, and scales the HP bar against the full
 * width that Awake captured. It also sets the thumbnail, the finder line and the participant
 * button, then starts a countdown coroutine that rewrites the time label every half second.
 * OnPressCell hands the cell's raid to the lobby's labyrinth tab group. Awake has to run before
 * Initialize so that the full bar width is known.
 */
using System;
using System.Collections;
using UnityEngine;

public class RaidListCellController : MonoBehaviour
{
	public Raid raid;

	public UISysFontLabel bossName;

	public UISysFontLabel detectorName;

	public UISysFontLabel remainTime;

	public UILabel bossLevel;

	public UILabel bossHP;

	public UISprite monsterIcon;

	public UICustomSlicedSprite hpBar;

	private float defaultHPBarScale;

	[SerializeField]
	private GameObject participantListButton;

	[SerializeField]
	private UISysFontLabel participantCountLabel;

	private void Awake()
	{
		// The x scale is read once, at full width, so each Initialize scales from that value and
		// not from a bar that an earlier call already shrank.
		this.defaultHPBarScale = this.hpBar.transform.localScale.x;
	}

	public void Initialize(Raid raid)
	{
		this.raid = raid;
		// A null raid is stored, nothing is drawn and no countdown starts.
		if (raid == null)
		{
			return;
		}
		// An exception while filling the cell is logged, and the countdown below is still started.
		try
		{
			MonsterArchetype monsterArchetypeFromID = MonsterManager.GetInstance().GetMonsterArchetypeFromID(raid.boss.master_id);
			this.bossName.Text = monsterArchetypeFromID.mName;
			this.bossLevel.text = raid.boss.level.ToString();
			this.bossHP.text = raid.boss.life.ToString() + "/" + raid.boss.max_life.ToString();
			// Example: life 300 and max_life 1200 give 0.25, so the bar is drawn at a quarter of
			// its default width.
			float num = (float)raid.boss.life / (float)raid.boss.max_life;
			this.hpBar.transform.localScale = new Vector3(this.defaultHPBarScale * num, this.hpBar.transform.localScale.y, this.hpBar.transform.localScale.z);
			this.monsterIcon.atlas = MonsterManager.GetThumbnailAtlasForMonsterID(raid.boss.master_id);
			// The sprite name is the master id with "t" appended, so id 105 gives "105t" in the
			// atlas chosen for that id.
			this.monsterIcon.spriteName = raid.boss.master_id + "t";
			// The finder's nickname is shown only when a finder exists and its nickname is
			// non-empty; otherwise the fixed fallback text is used.
			if (raid.finder != null && !string.IsNullOrEmpty(raid.finder.user.user.nickname))
			{
				this.detectorName.Text = string.Format("発見者: {0}", raid.finder.user.user.nickname);
			}
			else
			{
				this.detectorName.Text = "未発見";
			}
			// With three history entries the button is shown and the label reads "3人参加"; a null or
			// empty history hides the button.
			if (raid.histories != null && raid.histories.Length >= 1)
			{
				this.participantListButton.SetActive(true);
				this.participantCountLabel.Text = string.Format("{0}人参加", raid.histories.Length);
			}
			else
			{
				this.participantListButton.SetActive(false);
			}
		}
		catch (Exception exception)
		{
			Debug.LogException(exception);
		}
		base.StartCoroutine(this.StartCountDown());
	}

	/// <summary>
	/// Loops for as long as the coroutine runs and shows only the largest unit: 1 d 5 h shows days,
	/// 3 h 40 m shows hours, and anything under an hour shows minutes. Once close_time has passed,
	/// Days and Hours are negative, so the minutes branch runs and clamps the value to 0.
	/// </summary>
	private IEnumerator StartCountDown()
	{
		for (;;)
		{
			TimeSpan remindTime = this.raid.close_time.Subtract(DateTime.Now);
			if (remindTime.Days >= 1)
			{
				this.remainTime.Text = string.Format("あと {0} 日", remindTime.Days);
			}
			else if (remindTime.Hours >= 1)
			{
				this.remainTime.Text = string.Format("あと {0} 時間", remindTime.Hours);
			}
			else
			{
				this.remainTime.Text = string.Format("あと {0} 分", Mathf.Max((float)remindTime.Minutes, 0f));
			}
			yield return new WaitForSeconds(0.5f);
		}
	}

	private void OnPressCell()
	{
		// The confirm sound plays only when an AudioManager instance exists; the raid is forwarded
		// in either case.
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
		}
		LobbyUIController.GetInstance().mLabyrinthTabGroup.DidPressRaidListItem(this.raid);
	}
}
