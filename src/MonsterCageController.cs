/*
 * Tracks the monster cards shown in battle as two ordered lists: a ready list of cards placed on
 * ready pivots that attack, and a deck queue placed on deck pivots. Initialize fills the deck from
 * the cages that hold a card. ReadyNextCard moves the deck head to the ready tail,
 * RemoveCardFromDeck moves the ready tail back to the deck head, and ReturnFirstCard moves the
 * ready head to the deck tail. After a move, RefreshDeckPosition, UpdateUI, UpdateDeck and
 * UpdateAttack re-lay the cards, the per-card background panels (bgs, indexed like the ready
 * list), the deck background width and the attack values. Index-based lookups treat ready cards
 * first and deck cards after them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MonsterCageController : MonoBehaviour
{
	/// <summary>
	/// Pool of cages indexed by CreateMonsterCardAtIndex; Initialize moves those holding a card
	/// into the deck in array order.
	/// </summary>
	[SerializeField]private MonsterCage[] cages;
	/// <summary>
	/// bgs[i] shows the attack value of readyArray[i]; entries past the ready count are hidden by
	/// UpdateUI and UpdateAttack.
	/// </summary>
	[SerializeField]private CageBGController[] bgs;
	/// <summary>
	/// Indexed by ready position, so ReadyNextCard needs a pivot for every card that can be ready
	/// at once.
	/// </summary>
	[SerializeField]private Transform[] readyPivot;
	/// <summary>
	/// Deck cards fill these pivots from the last pivot backwards, so there must be at least as
	/// many pivots as deck cards.
	/// </summary>
	[SerializeField]private Transform[] deckPivot;
	[SerializeField]private GameObject deckContainer;
	/// <summary>
	/// Target for deckContainer while the deck has at least one card; deckContainerPivot2 is used
	/// when it is empty.
	/// </summary>
	[SerializeField]private GameObject deckContainerPivot;
	[SerializeField]private GameObject deckContainerPivot2;
	[SerializeField]private GameObject deckBG;
	[SerializeField]private GameObject overComboAttackRatioIndicator;
	[SerializeField]private UILabel overComboAttackRatioLabel;
	/// <summary>
	/// Kept so UpdateDeck can stop a running resize before starting the next one.
	/// </summary>
	ABGAction deckTransformingAnimation;
	[SerializeField]private GameObject attackRatioEffect;
	[SerializeField]private UILabel attackRatioEffectLabel;
	/// <summary>
	/// Stopped by ShowAttackRatioEffect before a new popup starts.
	/// </summary>
	ABGAction attackRatioEffectAnimation;
	/// <summary>
	/// Kept so UpdateAttack can stop the previous staggered update before scheduling a new one.
	/// </summary>
	ABGActionSequential updateAttackAnimation;
	[SerializeField]private GameObject buffIndicatorPrefab;
	[SerializeField]private UIGrid buffIndicatorGrid;
	
	List<MonsterCage> readyArray = new List<MonsterCage>(); // set of ready monsters in a single stage (currently 2 monsters per stage)
	/// <summary>
	/// Index 0 is the next card ReadyNextCard takes.
	/// </summary>
	List<MonsterCage> deckArray = new List<MonsterCage>(); // remaining monsters (deck)

	[SerializeField]private float overComboAttackRatioIndicatorLeftMargin = 42;
	[SerializeField]private float deckBGMinWidth = 145; // minimum deckBG width (when it just doesn't have any card in it)
	[SerializeField]private float deckBGLeftMargin = 67; // border between deckBG left edge and left edge of the first pivot
	[SerializeField]private float deckBGRightMargin = 11; // border between deckBG right edge and right edge of the first pivot
	[SerializeField]private float deckPivotInterval = 90; // Distance between each pivot
	[SerializeField]private float deckContentWidth = 80; // Width of the card to be moved there
	/// <summary>
	/// Delay before a newly readied card moves; ReadyNextCard also offsets its UI, deck and attack
	/// updates from it.
	/// </summary>
	public float InitCardPositionDelay = 0.5f;
	[SerializeField]private float attackRatioEffectAnimationAppearDuration = 0.1f; // Duration in seconds of the attack ratio's appearing animation
	[SerializeField]private float attackRatioEffectAnimationMoveDelay = 0.15f; // Interval in seconds from the attack ratio's start appearing until the label starts moving
	[SerializeField]private float attackRatioEffectAnimationMoveDuration = 0.3f; // Duration in seconds of the label's moving animation
	[SerializeField]private iTween.EaseType attackRatioEffectAnimationMoveEaseType = iTween.EaseType.easeInQuint;
	/// <summary>
	/// bg i is updated after attackRatioAnimationDelay + attackRatioAnimationInterval * i, e.g.
	/// 0.3s, 0.4s, 0.5s with the defaults.
	/// </summary>
	[SerializeField]private float attackRatioAnimationDelay = 0.3f;
	[SerializeField]private float attackRatioAnimationInterval = 0.1f;
	/// <summary>
	/// UpdateBuffIcons stops adding icons once the grid holds this many children.
	/// </summary>
	[SerializeField]private int maxBuffIndicatorCount = 3;

	public int NumReady
	{
		get
		{
			return readyArray.Count;
		}
	}
	
	public int NumDeck
	{
		get
		{
			return deckArray.Count;
		}
	}

	#region Monobehaviour Methods

	void Awake ()
	{

	}

	#endregion

	/// <summary>
	/// Returns the readyArray list itself, so changes made by callers change the controller's
	/// state.
	/// </summary>
	public List<MonsterCage> MonsterCageArray
	{
		get
		{
			return readyArray;
		}
	}
	
	public List<MonsterCage> MonsterDeckArray
	{
		get
		{
			return deckArray;
		}
	}
	
	public CageBGController[] MonsterCageBG
	{
		get
		{
			return bgs;
		}
	}

	/// <summary>
	/// Total of ready and deck cards.
	/// </summary>
	public int CardCount()
	{
		return deckArray.Count + readyArray.Count;
	}

	/// <summary>
	/// Must run before ReadyNextCard, since only this fills deckArray; cages whose GetMonsterCard
	/// is null are destroyed instead of queued.
	/// </summary>
	public void Initialize()
	{
		foreach (MonsterCage cage in cages)
		{
			if (cage != null)
			{
				if (cage.GetMonsterCard() != null)
				{
					deckArray.Add(cage);
				}
				else
				{
					Destroy(cage.gameObject);
				}
			}
		}
		
		// naming bgs
		for (int i = 0; i < bgs.Length; i++)
		{
			// Names are numbered from 1, e.g. bgs[0] gets "MonsterAttackIndicator_1".
			bgs[i].valueDisplay.name = string.Format("MonsterAttackIndicator_{0}", i+1);
		}
	}

	/// <summary>
	/// Indexes the cages array, not the ready or deck lists; returns null outside
	/// 0..cages.Length-1. Initialize keeps only cages that already hold a card, so cards made after
	/// it are not queued.
	/// </summary>
	public MonsterCard CreateMonsterCardAtIndex(int index, MonsterData monsterData)
	{
		if (index < 0 || index > cages.Length-1)
		{
			return null;
		}
		
		cages[index].Initialize(monsterData);
		
		return cages[index].GetMonsterCard();
	}
	
	/// <summary>
	/// Combined index: ready cards first, then deck cards. With 2 ready cards, index 3 maps to
	/// deckArray[1].
	/// </summary>
	public MonsterCard GetMonsterCardByIndex(int index)
	{
		if (index > readyArray.Count-1)
		{
			index -= readyArray.Count;
			return deckArray[index].GetMonsterCard();
		}
		else
		{
			return readyArray[index].GetMonsterCard();
		}
	}

	/// <summary>
	/// Attack values are cleared at once; the zero-delay action then readies the next card if none
	/// are ready, or else re-lays cards and UI with staggered delays and refreshes attack values
	/// without the effect.
	/// </summary>
	public void EndAttack()
	{
		ResetAttack(false);
		
		// move the decks
		ABGActionDelay.Action(0).Play(() => {
			if (readyArray.Count == 0)
			{
				ReadyNextCard(true);
			}
			else
			{
				RefreshDeckPosition(0.3f);
				RefreshReadyPosition();
				UpdateUI(true);
				UpdateDeck(true, 0.15f);
				UpdateAttack(true, false);
			}
		});
	}
	
	/// <summary>
	/// Invokes action immediately if it is non-null.
	/// </summary>
	public void CalculateAttack(System.Action action)
	{
		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// Does nothing when the deck is empty. The new ready card goes to the ready pivot of its new
	/// index; the animated path tweens it after InitCardPositionDelay, while the instant path snaps
	/// it into place.
	/// </summary>
	public void ReadyNextCard(bool animated = true, bool inbPlayPassiveSkillBonus = true)
	{
		if (deckArray.Count == 0)
		{
			return;
		}
		
		// add it to the ready list
		readyArray.Add(deckArray[0]);
		
		// remove it from the deck
		deckArray.RemoveAt(0);
		
		// Position of the new card in readyArray, which also selects its readyPivot.
		int index = readyArray.Count - 1;
		if (animated)
		{
			float duration = 0.2f;

			readyArray[index].MoveTo(readyPivot[index].transform.localPosition, true, duration, InitCardPositionDelay);
			readyArray[index].ScaleTo(readyPivot[index].transform.localScale, true, duration, InitCardPositionDelay);
			// The ability popup waits until the fade-in finishes.
			ABGActionNGUITweenColorAlphaRecursive.ActionTo(readyArray[index].gameObject, duration, 1.0f).Play(() => {
				ShowPopupForAbilityIfNecessary(index);
			});

		}
		else
		{
			// for the first monster where we skip the initial moving animation
			readyArray[index].transform.localPosition = readyPivot[index].transform.localPosition;
			readyArray[index].transform.localScale = readyPivot[index].transform.localScale;
			GameUIUtility.SetAlphaRecursively(readyArray[index].gameObject, 1.0f);
			// With no tween to wait for, the popup is passed a delay of 2 instead.
			ShowPopupForAbilityIfNecessary(index, 2);
		}

		// to refresh cards in the deck to their new positions
		RefreshDeckPosition(InitCardPositionDelay, animated);
		RefreshDeckPosition(InitCardPositionDelay, animated);
		
		// refresh ui
		UpdateUI(animated, InitCardPositionDelay + 0.25f);
		// Staggered after the card starts moving: deck background at +0.075s, attack values at
		// +0.1s, panels at +0.25s.
		UpdateDeck(animated, InitCardPositionDelay + 0.075f);

		// withAnimation is false while only one card is ready, so the first ready card shows its
		// value without the ratio effect.
		UpdateAttackIndicator(animated, readyArray.Count > 1, InitCardPositionDelay + 0.1f, 0f, inbPlayPassiveSkillBonus);
	}
	
	/// <summary>
	/// Forwards to UpdateAttack: animated stays animated, withAnimation becomes withEffect, and
	/// element is always Element.None.
	/// </summary>
	public void UpdateAttackIndicator(bool animated, bool withAnimation, float delay = 0f, float ratio = 0, bool inbPlayPassiveSkillBonus = true)
	{
		UpdateAttack(animated, withAnimation, delay, ratio, Element.None, inbPlayPassiveSkillBonus);
    }

	/// <summary>
	/// Waits 0.1s, then shows the ready effect at the world position of readyPivot[index].
	/// </summary>
	IEnumerator ShowReadyEffect(int index)
	{
		yield return new WaitForSeconds(0.1f);
		
		TopUIEffectController.GetInstance().ShowMonsterReadyEffect(readyPivot[index].transform.position);
	}
	
	/// <summary>
	/// Pairs cards and pivots from the end: with 3 deck cards and 5 pivots, deckArray[2] goes to
	/// pivot 4, deckArray[1] to pivot 3 and deckArray[0] to pivot 2. Cards tween over 0.2s after
	/// delay, or snap when animated is false.
	/// </summary>
	public void RefreshDeckPosition(float delay = 0, bool animated = true)
	{
		for (int i = 0; i < deckArray.Count; i++)
		{
			int readyArrayIndex = deckArray.Count - 1 - i;
			int deckPivotIndex = deckPivot.Length - 1 - i;
			if (animated)
			{
				float duration = 0.2f;
				deckArray[readyArrayIndex].MoveTo(deckPivot[deckPivotIndex].transform.localPosition, true, duration, delay);
				deckArray[readyArrayIndex].ScaleTo(deckPivot[deckPivotIndex].transform.localScale, true, duration, delay);
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(deckArray[readyArrayIndex].gameObject, duration, 1.0f).Play();
			}
			else
			{
				deckArray[readyArrayIndex].transform.localPosition = deckPivot[deckPivotIndex].transform.localPosition;
				deckArray[readyArrayIndex].transform.localScale = deckPivot[deckPivotIndex].transform.localScale;
				GameUIUtility.SetAlphaRecursively(deckArray[readyArrayIndex].gameObject, 1.0f);
			}
		
			Monster m = deckArray[i].GetMonsterCard().GetComponent<Monster>();
			m.mActivatedPassiveBonuses = new List<PassiveSkillType>(); // Temporary solution to make the activated bonus on ready cards show again if they swap from ready to deck and vice versa
		}
	}
	
	/// <summary>
	/// Moves each ready card to its pivot over 0.2s with no delay; scale is set to one at once
	/// instead of the pivot's scale.
	/// </summary>
	public void RefreshReadyPosition()
	{
		for (int i = 0; i < readyArray.Count; i++)
		{
			readyArray[i].MoveTo(readyPivot[i].transform.localPosition, true, 0.2f, 0);
			readyArray[i].transform.localScale = Vector3.one;
		}
	}
	
	/// <summary>
	/// Moves the last ready card to the head of the deck, so it is the next card readied; index is
	/// not read. Skipped while the player has a "GBBuffDisableRemoveCard" buff or at most one card
	/// is ready.
	/// </summary>
	public void RemoveCardFromDeck(int index = -1)
	{
		// Check to see if the player has the nothanks nellie active, if so then do not remove the card

		List<Buff> buffs = Player.GetInstance().buffs;
		foreach (Buff b in buffs)
		{
			if(b.buffType == "GBBuffDisableRemoveCard")
			{
				return;	
			}

		}
		// removes from the tail of the ready card queue
		if (readyArray.Count <= 1)
		{
			return; // we don't want to remove it if it results in having 0 monster
		}

		deckArray.Insert(0, readyArray[readyArray.Count-1]);
		readyArray.RemoveAt(readyArray.Count-1);

		// Deck cards are re-laid at once, the panels after 0.15s, and attack values without the
		// ratio effect.
		RefreshDeckPosition();

		UpdateUI(true, 0.15f);
		UpdateDeck(true);
		UpdateAttack(true, false);
	}

	/// <summary>
	/// Moves the first ready card to the deck tail and snaps it one and a third pivot intervals
	/// right of the last pivot, e.g. 90 * 1.33 = 119.7 units. It does not re-lay the deck or the
	/// remaining ready cards; callers do that.
	/// </summary>
	public void ReturnFirstCard()
	{
		// push the card back to the deck
		if (readyArray.Count > 0 && readyArray[0] != null)
		{
			deckArray.Add(readyArray[0]);
			readyArray.RemoveAt(0);

			// update the new card's position
			int newIndex = deckArray.Count-1;
			int pivotIndex = deckPivot.Length-1;
			deckArray[newIndex].transform.localPosition = deckPivot[pivotIndex].transform.localPosition + new Vector3(deckPivotInterval*1.33f, 0, 0);
			deckArray[newIndex].transform.localScale = deckPivot[pivotIndex].transform.localScale;
			
			if (!Player.GetInstance().mute)
			{
				// The boost indicator is enabled only when the player is not muted.
				deckArray[newIndex].EnableBoostIndicator();
			}
		}
		else
		{
	   		Debug.Log("Returning first card prematurely");
		}
	}

	/// <summary>
	/// Returns null for any index outside the ready list.
	/// </summary>
	public MonsterCage GetReadyMonsterCageAtIndex(int index)
	{
		if (index >= 0 && index <= readyArray.Count-1)
			return readyArray[index];
		else
			return null;
	}
	
	/// <summary>
	/// Returns null for any index outside the deck.
	/// </summary>
	public MonsterCage GetDeckMonsterCageAtIndex(int index)
	{
		if (index >= 0 && index <= deckArray.Count-1)
			return deckArray[index];
		else
			return null;
	}
	
	/// <summary>
	/// Restores a saved arrangement by card names. All ready cards are first returned to the deck
	/// tail, so order is kept as one rotation of the queue.
	/// </summary>
	public void LoadMonsterCage(List<string> inReadyArray, List<string> inDeckarray)
	{
		while(readyArray.Count >= 1)
		{
			ReturnFirstCard();
		}

		// Make sure we have something in ready array
		if (deckArray.Count >= 1 && inReadyArray.Count >= 1)
		{
			// Make sure we have it in the correct place
			int rotations = 0;
			// Each pass moves the deck head to the tail through ReadyNextCard and ReturnFirstCard
			// until the head's name matches the first saved ready name; the count bound stops
			// after one full cycle if no name matches.
			while(rotations < deckArray.Count && deckArray[0].GetMonsterCard().name != inReadyArray[0])
			{
				ReadyNextCard(false);
				ReturnFirstCard();
				rotations++;
			}
		}
		
		// Readies as many cards as were saved; only the first is matched by name, the rest follow
		// deck order.
		for(int i=0; i<inReadyArray.Count; i++)
		{
			ReadyNextCard(false);
		}

	}

	/// <summary>
	/// Same combined index as GetMonsterCardByIndex, but returns null instead of indexing past
	/// either list.
	/// </summary>
	public MonsterCage GetMonsterCageAtIndex(int index)
	{
		MonsterCage cage = GetReadyMonsterCageAtIndex(index);
		if (cage != null)
		{
			return cage;
		}
		else
		{
			index -= readyArray.Count;
			if (index >= 0 && index <= deckArray.Count-1)
				return deckArray[index];
			else
				return null;
		}
	}

	/// <summary>
	/// Returns null for any index outside bgs.
	/// </summary>
	public CageBGController GetMonsterCageBGAtIndex(int index)
	{
		if (index >= 0 && index <= MonsterCageBG.Length-1)
			return MonsterCageBG[index];
		else
			return null;
	}

	/// <summary>
	/// Panels with a ready card are shown with their attack ratio hidden; the rest are hidden.
	/// </summary>
	public void UpdateUI(bool animated, float delay = 0)
	{
		for (int i = 0; i < bgs.Length; i++)
		{
			if (i <= readyArray.Count - 1)
			{
				bgs[i].Show(animated, delay);
				bgs[i].HideAttackRatio(animated, delay);
			}
			else
			{
				bgs[i].Hide(animated, delay);
			}
		
		}
	}

	/// <summary>
	/// Resizes the deck background to fit the deck and moves deckContainer to one of its two pivots
	/// depending on whether the deck is empty.
	/// </summary>
	public void UpdateDeck(bool animated, float delay = 0)
	{
		if (deckTransformingAnimation != null)
		{
			deckTransformingAnimation.Stop();
		}
		
		// With 3 deck cards: 90 * 2 + 80 + 67 + 11 = 338. With an empty deck the sum is 68, so the
		// minimum of 145 applies. The over-combo indicator then sits at x = -width + 42.
		float width = Mathf.Max(deckPivotInterval * (deckArray.Count-1) + deckContentWidth + deckBGLeftMargin + deckBGRightMargin, deckBGMinWidth);
		if (animated)
		{
			float duration = 0.15f;


			ABGActionSet set = ABGActionSet.Action (new ABGAction[]
			{
				ABGActioniTween.Action(deckBG, "ScaleTo", "time", duration, "x", width, "islocal", true, "easetype", iTween.EaseType.easeOutQuint),
				ABGActioniTween.Action(overComboAttackRatioIndicator, "MoveTo", "time", duration, "x", -width + overComboAttackRatioIndicatorLeftMargin, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
			});
			
			if (deckArray.Count >= 1)
			{
				set.AddAction(ABGActioniTween.Action(deckContainer, "MoveTo", "time", duration, "position", deckContainerPivot.transform.localPosition, "islocal", true, "easetype", iTween.EaseType.easeOutQuint));
			}
			else
			{
				set.AddAction(ABGActioniTween.Action(deckContainer, "MoveTo", "time", duration, "position", deckContainerPivot2.transform.localPosition, "islocal", true, "easetype", iTween.EaseType.easeOutQuint));
			}
			deckTransformingAnimation = ABGActionSequential.Action (new ABGAction[] { 
				ABGActionDelay.Action(delay), 
				set 
			}).Play();
		}
		else
		{
			// Width is applied as the background's x scale, not as a size.
			deckBG.transform.localScale = new Vector3(width, deckBG.transform.localScale.y, deckBG.transform.localScale.z);
			overComboAttackRatioIndicator.transform.localPosition = new Vector3(-width + overComboAttackRatioIndicatorLeftMargin, overComboAttackRatioIndicator.transform.localPosition.y, overComboAttackRatioIndicator.transform.localPosition.z);
			if (deckArray.Count >= 1)
			{
				deckContainer.transform.localPosition = deckContainerPivot.transform.localPosition;
			}
			else
			{
				deckContainer.transform.localPosition = deckContainerPivot2.transform.localPosition;
			}
		}
	}

	public void ResetAttack(bool animated)
	{
		for (int i = 0; i < bgs.Length; i++)
		{
			ResetAttackAtIndex(i, animated);
		}
	}

	/// <summary>
	/// Out-of-range indices are ignored. When animated, the value is cleared only after the hide
	/// completes.
	/// </summary>
	public void ResetAttackAtIndex(int index, bool animated = true)
	{
		if (index < 0 || index > bgs.Length - 1)
		{
			return;
		}

		if (animated)
		{
			bgs[index].HideValue(true, delegate() {
				bgs[index].ClearValue();
			});
		}
		else
		{
			bgs[index].ClearValue();
		}
	}

	/// <summary>
	/// Sets the over-combo label from the player's current combo, then refreshes each ready card's
	/// attack value. When animated, the updates are staggered inside updateAttackAnimation after
	/// delay; otherwise they run immediately.
	/// </summary>
	public void UpdateAttack(bool animated = true, bool withEffect = true, float delay = 0, float ratioValue = 0, Element element = Element.None, bool inbPlayPassiveSkillBonus = true)
	{
		if (updateAttackAnimation != null)
		{
			updateAttackAnimation.Stop();
		}

		if (Player.GetInstance().attackCalculator != null)
		{
			int combo = Player.GetInstance().currentCombo;
			float ratio = PlayerAttackCalculator.GetShowAttackRatio(combo);

			SetOverComboAttackRatio(ratio, withEffect, delay);
		}
		
		// Stays null when animated is false; every later use of actions sits behind an animated
		// check.
		ABGActionSet actions = null;
		if (animated)
		{
			updateAttackAnimation = ABGActionSequential.Action (new ABGAction[]{ABGActionDelay.Action(delay)});
			actions = ABGActionSet.Action ();
		}
		
		float interval = attackRatioAnimationInterval;

		for (int i = 0; i < bgs.Length; i++)
		{
			if (i > readyArray.Count - 1)
			{
				// hide donor
				bgs[i].HideValue(animated);
			}
			else
			{
				// Reversed: bg 0 updates the last ready card, so values refresh from the last
				// ready card to the first.
				var index = readyArray.Count - 1 - i;
				
				if (animated)
				{
					actions.AddAction (
						ABGActionSequential.Action (
							ABGActionDelay.Action(withEffect ? attackRatioAnimationDelay + interval * i : 0),
							ABGActionMethod.Action(() => {
							UpdateAttackAtIndex(index, animated, withEffect, element, inbPlayPassiveSkillBonus);
						})));
				}
				else
				{
					UpdateAttackAtIndex(index, animated, withEffect, Element.None, inbPlayPassiveSkillBonus);
				}
			}
		}
		
		if (animated && withEffect)
		{
			if (Player.GetInstance().attackCalculator != null)
			{
				int combo = Player.GetInstance().currentCombo;
				float ratio = PlayerAttackCalculator.GetShowAttackRatio(combo);
				// The ratio popup appears only when the shown combo ratio is above 1.
				if (ratio > 1)
				{
					Vector3 pos = overComboAttackRatioIndicator.transform.position;
					actions.AddAction(ABGActionMethod.Action(() => {
						// A positive ratioValue replaces the combo ratio shown in the popup.
						if (ratioValue <= 0)
						{
							ShowAttackRatioEffect(pos, ratio, 0, element);
						}
						else
						{
							ShowAttackRatioEffect(pos, ratioValue, 0, element);
						}
					}));
				}
			}
		}
		
		if (animated)
		{
			updateAttackAnimation.AddAction(actions);
			updateAttackAnimation.Play();
		}
	}

	/// <summary>
	/// Ignores indices outside the ready list. Assumes the player's attackCalculator is set.
	/// </summary>
	public void UpdateAttackAtIndex(int index, bool animated, bool withEffect = true, Element targetElement = Element.None, bool inbPlayPassiveSkillBonus = true)
	{
		if (index < 0 || index > readyArray.Count - 1)
		{
			return;
		}
		
		MonsterCard card = readyArray[index].GetMonsterCard();
		MonsterData data = card.GetMonsterData();
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(data.mID);
		Monster monster = card.GetComponent<Monster>();
		if (monster != null)
		{
			float ratio = 1;
			// A stored lastAttackRatio above 1 wins over a fresh calculation.
			if (monster.lastAttackRatio > 1)
			{
				ratio = monster.lastAttackRatio;
			}
			else
			{
				ratio = Player.GetInstance().attackCalculator.CalculateDamageRatio(index, inbPlayPassiveSkillBonus);
			}
			// Rounded up, e.g. attack 105 at ratio 1.5 gives 157.5, which becomes 158.
			int attack = Mathf.CeilToInt(monster.attack * ratio);
		
			// The value effect is suppressed while the current attack ratio is exactly 1.
			if (Player.GetInstance().attackCalculator.GetCurrentAttackRatio() == 1)
			{
				withEffect = false;
			}
		
			Element attackElement = Player.GetInstance().GetAttackElement(archetype.mElement);
			bgs[index].ShowValueForElement(attackElement, animated, null);
			bgs[index].SetValueForElement(attack, attackElement, animated, withEffect);
		}
	}
	
	public void SetOverComboAttackRatio(float value, bool animated, float delay = 0)
	{
		// One decimal place, e.g. 2 shows as "2.0".
		overComboAttackRatioLabel.text = string.Format("{0:0.0}", value);

		// A 0.4s pulse: the first half scales to 1.5 while fading almost out, the second half
		// scales back to 1 and fades in.
		if (animated)
		{
			float duration = 0.4f;
			
			ABGActionSequential.Action(
				ABGActionDelay.Action(delay),
				ABGActionSet.Action(
					ABGActioniTween.Action(overComboAttackRatioIndicator, "ScaleTo", "time", duration/2.0f, "x", 1.5f, "y", 1.5f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint),
					ABGActionNGUITweenColorAlphaRecursive.ActionTo(overComboAttackRatioIndicator, duration/2.0f, 0.001f)
					),
				ABGActionSet.Action(
					ABGActioniTween.Action(overComboAttackRatioIndicator, "ScaleTo", "time", duration/2.0f, "x", 1.0f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
					ABGActionNGUITweenColorAlphaRecursive.ActionTo(overComboAttackRatioIndicator, duration/2.0f, 1.0f)
					)
				).Play();
		}
		else
		{
			overComboAttackRatioIndicator.transform.localScale = Vector3.one;
			GameUIUtility.SetAlphaRecursively(overComboAttackRatioIndicator, 1.0f);
		}
	}

	/// <summary>
	/// Shows a floating "x2.0"-style multiplier coloured by element at pos.x, then slides it to
	/// local x = -width/2 and deactivates it when done.
	/// </summary>
	public void ShowAttackRatioEffect(Vector3 pos, float attackRatio, float delay = 0, Element element = Element.None)
	{
		if (attackRatioEffectAnimation != null)
		{
			attackRatioEffectAnimation.Stop();
		}

		attackRatioEffect.SetActive(true);
		attackRatioEffectLabel.text = string.Format("x{0:0.0}", attackRatio);
		switch (element)
		{
		case Element.Dark:
			attackRatioEffectLabel.color = new Color32(188, 0, 255, 255);
			break;
		case Element.Fire:
			attackRatioEffectLabel.color = Color.red;
			break;
		case Element.Green:
			attackRatioEffectLabel.color = Color.green;
			break;
		case Element.Light:
			attackRatioEffectLabel.color = Color.yellow;
			break;
		case Element.Water:
			attackRatioEffectLabel.color = Color.blue;
			break;
		case Element.None:
		default:
			attackRatioEffectLabel.color = Color.white;
			break;
		}
		// On-screen label width, used for the right-edge clamp and the final slide position.
		float width = attackRatioEffectLabel.relativeSize.x * attackRatioEffectLabel.transform.localScale.x;
		attackRatioEffect.transform.position = new Vector3(pos.x, attackRatioEffect.transform.position.y, attackRatioEffect.transform.position.z);

		// If the label's right half would pass Screen.width, it is pulled back so its right edge
		// sits at Screen.width.
		if ((attackRatioEffect.transform.localPosition.x + width/2) > Screen.width)
		{
			attackRatioEffect.transform.localPosition = new Vector3(Screen.width - width/2, attackRatioEffect.transform.localPosition.y, attackRatioEffect.transform.localPosition.z);
		}
		
		GameUIUtility.SetAlphaRecursively(attackRatioEffect, 0.001f);
		// The label appears over attackRatioEffectAnimationAppearDuration (scales up to 1.5 while
		// fading in, then back to 1). In parallel, it starts sliding after
		// attackRatioEffectAnimationMoveDelay: with the defaults, it appears by 0.1s and moves
		// from 0.15s to 0.45s.
		attackRatioEffectAnimation = ABGActionSequential.Action (
			ABGActionDelay.Action(delay),
			ABGActionSet.Action(
				ABGActionSequential.Action(
					ABGActionSet.Action(
						ABGActioniTween.Action(attackRatioEffect, "ScaleTo", "time", attackRatioEffectAnimationAppearDuration/2.0f, "x", 1.5f, "y", 1.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
						ABGActionNGUITweenColorAlphaRecursive.ActionTo(attackRatioEffect, attackRatioEffectAnimationAppearDuration/2.0f, 1.0f)
					),
					ABGActioniTween.Action(attackRatioEffect, "ScaleTo", "time", attackRatioEffectAnimationAppearDuration/2.0f, "x", 1.0f, "y", 1.0f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint)
				),
				ABGActionSequential.Action(
					ABGActionDelay.Action(attackRatioEffectAnimationMoveDelay),
					ABGActioniTween.Action(attackRatioEffect, "MoveTo", "time", attackRatioEffectAnimationMoveDuration, "x", -width/2, "islocal", true, "easetype", attackRatioEffectAnimationMoveEaseType))
		)).Play(() => {
			attackRatioEffect.SetActive(false);
		});
	}
	public void ClearBuffs()
	{
		List<GameObject> destroyObjects = new List<GameObject>(); // this is to keep track of objects that will be destroyed since children count is affected by Destroy
		foreach (Transform child in buffIndicatorGrid.transform)
		{
			destroyObjects.Add(child.gameObject);
		}
		// Detaching before DestroyImmediate leaves the grid with zero children, which
		// UpdateBuffIcons counts against maxBuffIndicatorCount.
		buffIndicatorGrid.transform.DetachChildren();
		foreach (GameObject destroyObject in destroyObjects)
		{
			DestroyImmediate(destroyObject);
		}
	}

	/// <summary>
	/// Rebuilds the icons from scratch; buffs flagged mIsHideStateIcon get no icon and do not count
	/// toward the cap.
	/// </summary>
	public void UpdateBuffIcons(List<Buff> buffs)
	{
		ClearBuffs();
		foreach (Buff buff in buffs)
		{
			if (buffIndicatorGrid.transform.childCount >= maxBuffIndicatorCount)
			{
				break;
			}
			if (buff.mIsHideStateIcon == false)
			{
				GameObject go = Instantiate(buffIndicatorPrefab) as GameObject;
				go.transform.parent = buffIndicatorGrid.transform;
				go.transform.localScale = buffIndicatorPrefab.transform.localScale;
				go.transform.localPosition = Vector3.zero;
				DeckBuffIndicator buffIndicator = go.GetComponent<DeckBuffIndicator>();
				buffIndicator.SetBuffIcon(buff);
			}
		}
		// Makes the grid re-lay out the new icons.
		buffIndicatorGrid.repositionNow = true;
	}

	/// <summary>
	/// A BehindElementCritBonus skill pops up only when the previous ready card has the skill's
	/// element, so never for index 0. The two enemy debuff skills always pop up, and other skills
	/// never do.
	/// </summary>
	private void ShowPopupForAbilityIfNecessary(int index, float delay = 0)
	{
		if (index > readyArray.Count - 1)
		{
			return;
		}
		Monster currentMonster = readyArray[index].GetMonsterCard().GetComponent<Monster>();
		PassiveSkill skill = currentMonster.mPassiveSkill;
		if (skill == null)
		{
			return;
		}
		Monster previousMonster = null;
		if (index >= 1)
		{
			previousMonster = readyArray[index-1].GetMonsterCard().GetComponent<Monster>();
		}
		if (skill.skillType == PassiveSkillType.BehindElementCritBonus)
		{
			if (previousMonster != null && previousMonster.mElement == ((PSBehindElementCritBonus)skill).element)
			{
				currentMonster.ShowPopupForAbility(delay);
			}
		}
		else if (skill.skillType == PassiveSkillType.EnemyElementAttackDebuff)
		{
			currentMonster.ShowPopupForAbility(delay);
		}
		else if (skill.skillType == PassiveSkillType.EnemyAttackDebuff)
		{
			currentMonster.ShowPopupForAbility(delay);
		}
	}
}
