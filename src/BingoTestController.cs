/*
 * Provides a debug panel of four IMGUI buttons that call BingoManager operations and log each
 * success or failure. A successful GetBingoCardList stores the returned cards in the cards field.
 * The select, get and open commands all act on the id of the first stored card, so they do nothing
 * until a list fetch has returned at least one card.
 */
using UnityEngine;
using System.Collections.Generic;

public class BingoTestController : MonoBehaviour
{
	/// <summary>
	/// Stays null until a list fetch succeeds, and is read by every command that needs a card id.
	/// </summary>
	private BingoCardData[] cards = null;

	/* Mono messages
	*/

	/** Called after all objects are initialized. */
	private void Start()
	{
	}

	/** Called per one frame. */
	private void Update()
	{
	}

	/** Called when rendering GUI. */
	private void OnGUI()
	{
		// Buttons sit in one row, 128 wide with 4-pixel gaps, so each x is 4 + 132 * i, for
		// example 136, 268 and 400.
		if (GUI.Button(new Rect(4.0f, 4.0f, 128.0f, 32.0f), "GetBingoCardList"))
		{
			this.GetBingoCardList();
		}

		if (GUI.Button(new Rect(136.0f, 4.0f, 128.0f, 32.0f), "SelectBingoCard"))
		{
			this.SelectBingoCard();
		}

		if (GUI.Button(new Rect(268.0f, 4.0f, 128.0f, 32.0f), "GetBingoCard"))
		{
			this.GetBingoCard();
		}

		if (GUI.Button(new Rect(400.0f, 4.0f, 128.0f, 32.0f), "OpenBingoCells"))
		{
			this.OpenBingoCells();
		}
	}

	/* Commands
	*/

	/** Gets bingo card list. */
	private void GetBingoCardList()
	{
		BingoManager.GetInstance().GetBingoCardList(
				(BingoCardData[] cards) =>
				{
					Debug.LogWarning("Succeeded.");

					// Replaces any earlier list, while a failed fetch leaves the previous list in
					// place.
					this.cards = cards;

					foreach (BingoCardData card in cards)
					{
						Debug.Log(card.ToString());
					}
				},
				() =>
				{
					Debug.LogWarning("Failed.");
				});
	}
	
	/** Selects bingo card at index 0. */
	private void SelectBingoCard()
	{
		// Skips the request when no list has been fetched or the list is empty, since cards[0]
		// would otherwise throw.
		if ((this.cards == null) || (this.cards.Length < 1))
		{
			return;
		}

		BingoManager.GetInstance().SelectBingoCard(
				this.cards[0].id,
				(BingoCardData card) =>
				{
					Debug.LogWarning("Succeeded.");
					Debug.Log(card.ToString());
				},
				() =>
				{
					Debug.LogWarning("Failed.");
				},
				false);
	}

	/** Gets bingo card at index 0. */
	private void GetBingoCard()
	{
		if ((this.cards == null) || (this.cards.Length < 1))
		{
			return;
		}

		BingoManager.GetInstance().GetBingoCard(
				this.cards[0].id,
				(BingoCardData card) =>
				{
					Debug.LogWarning("Succeeded.");
					Debug.Log(card.ToString());
				},
				() =>
				{
					Debug.LogWarning("Failed.");
				},
				false);
	}

	/** Opens bingo cells at index 0. */
	private void OpenBingoCells()
	{
		if ((this.cards == null) || (this.cards.Length < 1))
		{
			return;
		}

		// Opens the fixed cells (1, 1) and (1, 2) on the first card.
		List<BingoCellCoordinate> coordinates = new List<BingoCellCoordinate>();
		coordinates.Add(new BingoCellCoordinate(1, 1));
		coordinates.Add(new BingoCellCoordinate(1, 2));

		BingoManager.GetInstance().OpenBingoCells(
				this.cards[0].id,
				coordinates.ToArray(),
				(BingoCardData prevCard, BingoCardData newCard, BingoLineRewardJSON[] receivedRewards) =>
				{
					Debug.LogWarning("Succeeded.");
					Debug.Log("prevCard = " + prevCard.ToString());
					Debug.Log("newCard = " + newCard.ToString());

					Debug.Log("receivedRewards = ");
					foreach (BingoLineRewardJSON reward in receivedRewards)
					{
						Debug.Log(reward.ToString());
					}

					// Compares the new card with the previous one so the log shows what the open
					// call changed.
					BingoCellData[] changedCells = newCard.CompareCellsTo(prevCard);
					Debug.Log("changedCells = ");
					foreach (BingoCellData cell in changedCells)
					{
						Debug.Log(cell.ToString());
					}
				},
				() =>
				{
					Debug.LogWarning("Failed.");
				});
	}
}
