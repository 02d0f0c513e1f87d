/*
 * Pages through the bots in groups the size of botListContents. Initialize and the arrow handlers
 * first fade out the visible rows. In the callback they fill the rows for currentPageIndex, set
 * the arrows and fade the rows back in. maxPageCount is the bot count divided by the row count,
 * rounded up.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaidBotListController : MonoBehaviour {
	private Raid raid;

	public RaidBotListContent[] botListContents;
	public GameObject nextPageArrow;
	public GameObject beforePageArrow;

	private Bot[] bots;
	private int currentPageIndex;
	private int maxPageCount;
	/// <summary>
	/// Used only on the last page, where the remainder switch also assumes exactly three rows.
	/// </summary>
	private const int maxBotContnetsPage = 3;
	
	#region unity lifecycle

	private void Awake() {
		for (int i = 0; i < botListContents.Length; i++) {
			botListContents[i].gameObject.SetActive(false);
		}
	}
	#endregion

	#region public

	public void Initialize(Raid raid) {
		this.raid = raid;
		currentPageIndex = 0;
		bots = BotManager.GetInstance().GetBots();
		// Rounds up: 7 bots over 3 rows gives (7 + 2) / 3 = 3 pages, and 0 bots gives 0.
		maxPageCount = (bots.Length + botListContents.Length - 1) / botListContents.Length;
		// A zero duration still waits 0.1 s before running the callback.
		StartCoroutine(FadeOutBotContents(0.0f, () => {
			InitBotContents();
			InitArrowObject();
		}));
	}

	#endregion

	#region on press

	private void OnPressNextPageButton() {
		// A press on the last page is ignored.
		if (currentPageIndex + 1 >= maxPageCount) { return; }
		currentPageIndex++;
		StartCoroutine(FadeOutBotContents(0.2f, () => {
			InitBotContents();
			InitArrowObject();
		}));
	}

	private void OnPressBeforePageButton() {
		if (currentPageIndex - 1 < 0) { return; }
		currentPageIndex--;
		StartCoroutine(FadeOutBotContents(0.2f, () => {
			InitBotContents();
			InitArrowObject();
		}));
	}

	#endregion

	private void InitArrowObject() {
		nextPageArrow.SetActive(true);
		beforePageArrow.SetActive(true);
		if (currentPageIndex == 0) {
			beforePageArrow.SetActive(false);
		}
		// On a single page both arrows are hidden, since index 0 is both the first and the last
		// page.
		if (currentPageIndex == maxPageCount - 1) {
			nextPageArrow.SetActive(false);
		}
	}

	public void FadeInBotContents(float duration) {
		foreach (RaidBotListContent content in botListContents) {
			if (content.gameObject.activeSelf) {
				content.FadeIn (duration);
			}
		}
	}

	/// <summary>
	/// Waits duration plus 0.1 s so the fade-outs finish before action replaces the content.
	/// </summary>
	public IEnumerator FadeOutBotContents(float duration, Action action) {
		foreach (RaidBotListContent content in botListContents) {
			if (content.gameObject.activeSelf) {
				content.FadeOut(duration);
			}
		}
		yield return new WaitForSeconds(duration + 0.1f);
		if(action != null)
			action();
	}

	private void InitBotContents() {
		// active all contents
		for (int i = 0; i < botListContents.Length; i++) {
			botListContents[i].gameObject.SetActive(true);
		}
		// else max page
		if(currentPageIndex != maxPageCount - 1 && maxPageCount != 0) {
			for (int i = 0; i < botListContents.Length; i++) {
				botListContents[i].Initialize(bots[currentPageIndex * botListContents.Length + i], raid);
			}
		} else {
			// set content
			switch(bots.Length % maxBotContnetsPage) {
			case 1:
				botListContents[0].Initialize (bots[currentPageIndex * botListContents.Length], raid);
				botListContents[1].gameObject.SetActive(false);
				botListContents[2].gameObject.SetActive(false);
				break;
			case 2:
				botListContents[0].Initialize (bots[currentPageIndex * botListContents.Length], raid);
				botListContents[1].Initialize (bots[currentPageIndex * botListContents.Length + 1], raid);
				botListContents[2].gameObject.SetActive(false);
				break;
			case 0:
				// With no bots at all, every row is hidden.
				if (bots.Length == 0) {
					for (int i = 0; i < botListContents.Length; i++) {
						botListContents[i].gameObject.SetActive(false);
					}
					break;
				}
				botListContents[0].Initialize (bots[currentPageIndex * botListContents.Length], raid);
				botListContents[1].Initialize (bots[currentPageIndex * botListContents.Length + 1], raid);
				botListContents[2].Initialize (bots[currentPageIndex * botListContents.Length + 2], raid);
				break;
			}
		}
		FadeInBotContents(0.3f);
	}
}
