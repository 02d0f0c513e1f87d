/*
 * Shows the player's current daily rank in one of several labels, chosen by digit count, and
 * drives a countdown to the next ranking deadline. When the profile has no daily ranking,
 * UpdateRanking hides the whole balloon.
 */
using UnityEngine;
using System;

public class PvpRankingBalloon : MonoBehaviour
{
	[SerializeField]
	private UISysFontLabel[] rankingLabels;

	[SerializeField]
	private RemainingTimeIndicator remainingTimeIndicator;

	private void Awake()
	{
		remainingTimeIndicator.timeLimitDelegate = () =>
		{
			// The deadline defaults to 22:30 today in local time; if pvpLastRanked is set, its
			// parsed value plus one day is used instead.
			DateTime timeLimit = DateTime.Now;
			timeLimit = new DateTime(timeLimit.Year, timeLimit.Month, timeLimit.Day, 22, 30, 0); // デフォは2230
			
			Profile currentProfile = ProfileManager.GetInstance().currentProfile;
			if (string.IsNullOrEmpty(currentProfile.preferences.pvpLastRanked) == false)
			{
				DateTime.TryParse(currentProfile.preferences.pvpLastRanked, out timeLimit);
			
				// 日付は次日の時刻
				timeLimit = timeLimit.AddDays(1);
			}
			
			return timeLimit;
		};
	}

	private void Update()
	{
	}

	public void UpdateRanking()
	{
		// ランキング更新
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		if (currentProfile.pvp != null && currentProfile.pvp.dailyranking != null)
		{
			int currentRank = currentProfile.pvp.dailyranking.rank_tmp;
			// The digit count picks the label: rank 57 gives floor(1.76) + 1 = 2, so label index 1
			// is shown; rank 12345 gives 5, capped to 4, so label index 3.
			int digitCount = Mathf.Min(Mathf.FloorToInt(Mathf.Log10(currentRank)) + 1, 4);
			for (int i=0; i<rankingLabels.Length; i++)
			{
				if (i == digitCount - 1)
				{
					rankingLabels[i].gameObject.SetActive(true);
					rankingLabels[i].Text = currentRank.ToString();
				}
				else
				{
					rankingLabels[i].gameObject.SetActive(false);
				}
			}
			
			remainingTimeIndicator.SetIsEnabled(true, string.Empty, string.Empty);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
	}

	void DidBecomeTimeLimit()
	{
		remainingTimeIndicator.SetIsEnabled(false, "-", string.Empty);
	}
}
