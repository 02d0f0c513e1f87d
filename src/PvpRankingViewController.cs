/*
 * Loads the daily top ranking list, fills a table view with its opponents as non-tappable items,
 * and shows a navigation subtitle built from the list's aggregation time. Show fetches the list
 * first. On success it sets the titles, copies the entries into tableData through SetUp and
 * animates in. On failure it shows an alert and runs the caller's callback after OK.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PvpRankingViewController : GameUITableViewController
{
	[SerializeField]
	private GameUINavigationController navigationUI;
	/// <summary>
	/// Filled by Show from the list date and read back through GetSubtitle.
	/// </summary>
	private string subtitle;

	public string GetSubtitle()
	{
		return subtitle;
	}

	private void Start()
	{
	}

	protected override void UpdateCell(GameUITableViewCell cell)
	{
		base.UpdateCell(cell);

		// Only cells that are in range and active are bound; disabling the collider keeps ranking
		// rows from being pressed.
		if (cell.index >= 0 && cell.index <= tableData.Count-1 && cell.gameObject.activeSelf)
		{
			((OpponentListItem)cell).SetData(cell.index, (PvpOpponentJSON)tableData[cell.index], false);
			if (cell.collider != null)
			{
				cell.collider.enabled = false; // タップできないように
			}
		}
	}

	private void SetUp(List<PvpOpponentJSON> pvpOpponents)
	{
		tableData.Clear();
		foreach (var pvpOpponent in pvpOpponents)
		{
			tableData.Add(pvpOpponent);
		}

		ResetScroll();
		
		needsToLayout = true;
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		base.gameObject.SetActive(true);
		
		PvpManager.GetInstance().GetDailyRankingList(true, delegate(PvpDailyRankingListJSON result)
		{
			SocialBarUIController.GetInstance().SetTitle("トップ100");
			
			DateTime listDate = ApplicationManager.GetInstance().GetLocalDateTime(result.list_dr_dt);
			// M/d and H:m are not zero-padded, so a time of 21:05 appears as 21:5, and month 7 day
			// 3 as 7/3.
			subtitle = string.Format(
				"{0}{1} {2}集計",
				listDate.ToString("M/d"),
				Utility.StringFromDayOfWeek(listDate.DayOfWeek),
				listDate.ToString("H:m"));
			
			navigationUI.SetTitle(subtitle);
			navigationUI.ShowTitle(animated);

			SetUp(result.list_dr);
			
			base.Show(animated, delegate {
				PLLuaManager.GetInstance().RaiseEvent("OnEnterViewPvPRanking");

				if (didFinishDelegate != null)
					{
				        didFinishDelegate();
				    }
			});
		}, () =>
		{
			ABGAlertView.Show(string.Empty, "ランキングがありません。", "OK", () =>
			{
				if (AudioManager.GetInstance())
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		});
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		base.Hide(animated, delegate
		{
			base.gameObject.SetActive(false);
			
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		base.HideToOppositeSide(animated, delegate
		{
			base.gameObject.SetActive(false);

			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}
}
