/*
 * Shows raid history a page at a time through the fixed array of row widgets in contents.
 * Initialize stores the history, works out the page count and draws the first page. The next and
 * previous handlers move the page index and redraw. InitPage sets button visibility from the
 * index, reactivates every row, then fills the rows or hides those that have no entry.
 */
using System;
using UnityEngine;

public class RaidParticipantListController : MonoBehaviour
{
	public RaidParticipantContents content;

	public GameObject grid;

	public GameObject nextButton;

	public GameObject beforeButton;

	public RaidParticipantContents[] contents;

	private int currentPageIndex;

	private RaidHistory[] history;

	private int maxPageCount;

	public void Initialize(RaidHistory[] history)
	{
		this.history = history;
		if (history != null)
		{
			// Ceiling division: 7 entries over 3 rows gives (7 + 2) / 3 = 3 pages. An empty array
			// gives 0 pages.
			this.maxPageCount = (history.Length + this.contents.Length - 1) / this.contents.Length;
		}
		else
		{
			this.maxPageCount = 0;
		}
		// Each Initialize starts again from the first page.
		this.currentPageIndex = 0;
		this.InitPage();
	}

	private void Start()
	{
		UIPanel component = base.GetComponent<UIPanel>();
		if (component != null)
		{
			UnityEngine.Object.Destroy(component);
		}
	}

	private void OnPressNextPageButton()
	{
		// The index stays in range only because InitPage hides the next button on the last page.
		this.currentPageIndex++;
		this.InitPage();
	}

	private void OnPressBeforePageButton()
	{
		this.currentPageIndex--;
		if (this.currentPageIndex == 0)
		{
			this.beforeButton.SetActive(false);
		}
		this.InitPage();
	}

	private void InitPage()
	{
		// Both buttons are turned on first and then switched off where needed: no pages, the first
		// page, or the last page.
		this.beforeButton.SetActive(true);
		this.nextButton.SetActive(true);
		if (this.maxPageCount == 0)
		{
			this.beforeButton.SetActive(false);
			this.nextButton.SetActive(false);
		}
		else
		{
			if (this.currentPageIndex == 0)
			{
				this.beforeButton.SetActive(false);
			}
			if (this.currentPageIndex == this.maxPageCount - 1)
			{
				this.nextButton.SetActive(false);
			}
		}
		// Every row is reactivated before filling so that rows hidden on a short last page come
		// back on fuller pages.
		for (int i = 0; i < this.contents.Length; i++)
		{
			this.contents[i].gameObject.SetActive(true);
		}
		// A null history hides every row.
		if (this.history == null)
		{
			for (int j = 0; j < this.contents.Length; j++)
			{
				this.contents[j].gameObject.SetActive(false);
			}
		}
		else if (this.currentPageIndex != this.maxPageCount - 1 && this.maxPageCount != 0)
		{
			// Full pages fill every row, starting at entry currentPageIndex × rows.
			for (int k = 0; k < this.contents.Length; k++)
			{
				this.contents[k].Initialize(this.history[this.currentPageIndex * this.contents.Length + k].player.user.user.nickname, this.history[this.currentPageIndex * this.contents.Length + k].damage);
			}
		}
		else
		{
			// Entries left for the last page: with 7 entries, 3 rows and page index 2, this is 7 −
			// 6 = 1, so row 0 is filled and rows 1 and 2 are hidden. An empty history also lands
			// here, with 0 left, and all rows are hidden.
			int num = this.history.Length - this.currentPageIndex * this.contents.Length;
			for (int l = 0; l < this.contents.Length; l++)
			{
				if (l < num)
				{
					this.contents[l].Initialize(this.history[this.currentPageIndex * this.contents.Length + l].player.user.user.nickname, this.history[this.currentPageIndex * this.contents.Length + l].damage);
				}
				else
				{
					this.contents[l].gameObject.SetActive(false);
				}
			}
		}
	}
}
