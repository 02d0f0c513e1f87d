/*
 * Drives a deck panel whose slots are built once from inspector pivots, then refilled with cards
 * from either the current profile's deck or server team data. Show and Hide animate the left and
 * right halves through their GameUILayout components and block all buttons while animated. Card
 * lookups, cost checks and status totals all walk the same slots list in index order, so a slot's
 * list position matches its pivot index. Deck switching rotates the profile's deck index, slides
 * both content halves out, rebuilds the cards at the midpoint and slides them back in.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterDeck : GameUIController
{
	#region events:
	/// <summary>
	/// Raised by DidPressPrevDeckButton after its sound plays; the listener decides whether to call
	/// SwitchToPrevDeck.
	/// </summary>
	public System.Action didPressPrevDeckButtonDelegate = null;
	public System.Action didPressNextDeckButtonDelegate = null;
	#endregion


	#region public members: exposure to inspector
	[SerializeField] protected GameObject leftPart = null;
	/// <summary>
	/// Each half needs a GameUILayout for the show and hide methods to act on it; without one those
	/// calls do nothing and their finish callback is never invoked.
	/// </summary>
	[SerializeField] protected GameObject rightPart = null;
	[SerializeField] protected string slotPrefix = "Slot";
	/// <summary>
	/// Init instantiates one slot per pivot in array order, so this array fixes both the slot count
	/// and each slot's index.
	/// </summary>
	[SerializeField] protected GameObject[] slotPivots = new GameObject[0];
	[SerializeField] protected MonsterDeckStatusIndicator statusIndicator = null;
	[SerializeField] protected GameObject slotPrefab = null;
	[SerializeField] protected string cardPrefix = "Card";
	[SerializeField] protected GameObject cardPrefab = null;
	[SerializeField] protected GameObject leaderMonsterMarkerPrefab = null;
	[SerializeField] protected Vector3 slotInterval = new Vector3(96.0F, 0.0F, 0.0F);
	[SerializeField] protected UILabel deckIndexLabel = null;
	[SerializeField] protected GameObject leftContent = null;
	[SerializeField] protected GameObject rightContent = null;
	/// <summary>
	/// Slide distance for one switch, multiplied by the direction: the next deck moves content to
	/// (0,-60,0) and the previous deck to (0,60,0).
	/// </summary>
	[SerializeField] protected Vector3 switchDeckOffset = new Vector3(0.0F, -60.0F, 0.0F);
	/// <summary>
	/// Covers the whole switch; each of the two slide phases takes half, so 0.5 gives 0.25s out and
	/// 0.25s in.
	/// </summary>
	[SerializeField] protected float switchDeckAnimationDuration = 0.5F;
	[SerializeField] protected GameObject prevDeckButton = null;
	[SerializeField] protected GameObject nextDeckButton = null;
	#endregion


	#region public members
	/// <summary>
	/// Given in local units; GetSlotInterspaceIndexAtPosition scales it by the deck's lossyScale.x
	/// before comparing with world positions.
	/// </summary>
	public float slotInterspaceWidth = 20.0F;  // card間に配置された空間を判定するために使用する
	#endregion


	#region protected members
	protected List<MonsterSlot> slots = new List<MonsterSlot>();
	/// <summary>
	/// Held so a running switch can be stopped when a new one starts or when this object is
	/// destroyed.
	/// </summary>
	protected ABGAction switchDeckAnimation = null;
	#endregion


	#region mono behaviour implementation
	/// <summary>
	/// Slots are created here, so slot and card queries find nothing before Awake has run.
	/// </summary>
	void Awake()
	{
		Init();
	}

	/// <summary>
	/// Stops any deck slide still playing when this object goes away.
	/// </summary>
	void OnDestroy()
	{
		if(switchDeckAnimation != null)
		{
			switchDeckAnimation.Stop();
		}
	}
	#endregion


	#region protected methods
	/// <summary>
	/// Reads the current profile during Awake, so a profile must already be loaded; the deck count
	/// decides once whether the switch buttons and swipe detection are active.
	/// </summary>
	protected void Init()
	{
		// プロフィールに記録されているデッキが２つ以上ある場合のみ、スワイプ演出を有効にする
		bool switchDeckEnabled = (ProfileManager.GetInstance().currentProfile.monsterDeckList.Count > 1);
		this.EnableSwitchDeckButtons(switchDeckEnabled);
		GameUISwipeDetector swipeDetector = base.GetComponentInChildren<GameUISwipeDetector>();
		if(swipeDetector != null)
		{
			swipeDetector.enabled = switchDeckEnabled;
		}

		for(int i=0; i<this.slotPivots.Length; i++)
		{
			this.CreateSlotAtIndex(i);
		}

		// The status indicator stays hidden until UpdateMonsterCards calls ShowStatus.
		if(this.statusIndicator != null)
		{
			this.statusIndicator.didPressDetailButtonDelegate = this.DidPressMonsterStatusDetailButton;
			this.HideStatus(false);
		}
	}

	/// <summary>
	/// Parents a new slot under its pivot and zeroes its local transform so it sits exactly on the
	/// pivot. Names are 1-based: index 0 with prefix Slot gives Slot_1. The slot is appended to the
	/// list, so calls must run in index order for list position to match SetIndex.
	/// </summary>
	protected virtual MonsterSlot CreateSlotAtIndex(int index)
	{
		GameObject slot = GameObject.Instantiate(this.slotPrefab) as GameObject;
		slot.name = string.Format("{0}_{1}", this.slotPrefix, index+1);
		slot.transform.parent = this.slotPivots[index].transform;
		slot.transform.localScale = Vector3.one;
		slot.transform.localPosition = Vector3.zero;
		slot.transform.localEulerAngles = Vector3.zero;
		MonsterSlot slotComponent = slot.GetComponent<MonsterSlot>();
		slotComponent.SetIndex(index);
		this.slots.Add(slotComponent);

		return slotComponent;
	}
	#endregion


	#region GameUIController implementation
	/// <summary>
	/// Both halves start together, but only the right half's completion plays the buckle sound,
	/// unblocks buttons and calls didFinishDelegate, so the right half's layout timing decides when
	/// Show is done.
	/// </summary>
	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		if(animated)
		{
			GameUIButton.BlockAllButtons();
		}

		this.ShowLeftPart(animated, null);
		this.ShowRightPart(animated,
			delegate
			{
				#region overwrite SE 
				if(animated && AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("Buckle");
				}
				#endregion

				if(animated)
				{
					GameUIButton.UnblockAllButtons();
				}

				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
		);
	}
	#endregion


	#region public methods
	public void ShowLeftPart(bool animated, System.Action didFinishDelegate = null)
	{
		// Hide leaves the whole deck inactive, so it is reactivated before the layout animates.
		base.gameObject.SetActive(true);

		GameUILayout rightLayout = this.leftPart.GetComponent<GameUILayout>();
		if(rightLayout != null)
		{
			rightLayout.Show(animated, didFinishDelegate);
		}
	}

	/// <summary>
	/// Fades the right half from alpha 0.001 to 1 over 0.3s, or sets alpha 1 at once; the callback
	/// runs after the fade in either case.
	/// </summary>
	public void SetRightPart(bool animated, System.Action didFinishDelegate = null)
	{
		float duration = 0.3F;
		if(animated)
		{
			ABGAction alphaAction = ABGActionNGUITweenColorAlphaRecursive.Action(this.rightPart.gameObject, duration, 0.001F, 1.0F);
			ABGActionSet actionSet = ABGActionSet.Action(alphaAction);
			actionSet.Play(delegate
			{
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}
		else
		{
			this.rightPart.gameObject.SetAlphaRecursively(1.0F);
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}
	}

	/// <summary>
	/// Counterpart of SetRightPart: fades to alpha 0.001 rather than 0 and leaves the game object
	/// active.
	/// </summary>
	public void ResetRightPart(bool animated, System.Action didFinishDelegate = null)
	{
		if(animated)
		{
			float duration = 0.3F;
			ABGAction alphaAction = ABGActionNGUITweenColorAlphaRecursive.Action(this.rightPart.gameObject, duration, 1F, 0.001F);
			ABGActionSet actionSet = ABGActionSet.Action(alphaAction);
			actionSet.Play(delegate
			{
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}
		else
		{
			this.rightPart.gameObject.SetAlphaRecursively(0.001F);
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}
	}

	public void ShowRightPart(bool animated, System.Action didFinishDelegate = null)
	{
		base.gameObject.SetActive(true);

		GameUILayout rightLayout = this.rightPart.GetComponent<GameUILayout>();
		if(rightLayout != null)
		{
			rightLayout.Show(animated, didFinishDelegate);
		}
	}

	/// <summary>
	/// The deck is deactivated only after the right half has finished hiding, and didFinishDelegate
	/// is then delayed by a further 0.02s.
	/// </summary>
	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		if(animated)
		{
			#region overwrite SE 
			if(AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("BuckleRemove");
			}
			#endregion

			GameUIButton.BlockAllButtons();
		}

		this.HideLeftPart(animated, null);
		this.HideRightPart(animated,
			delegate
			{
				base.gameObject.SetActive(false);

				if(animated)
				{
					GameUIButton.UnblockAllButtons();
				}

				if(didFinishDelegate != null)
				{
					ABGAction action = ABGActionDelay.Action(0.02F);
					action.Play(delegate
					{
						didFinishDelegate();
					});
				}
			}
		);
	}
	
	/// <summary>
	/// Defaults to animated; when leftPart has no GameUILayout nothing happens and the callback is
	/// not called.
	/// </summary>
	public void HideLeftPart(bool animated = true, System.Action didFinishDelegate = null)
	{
		GameUILayout leftLayout = this.leftPart.GetComponent<GameUILayout>();
		if(leftLayout != null)
		{
			leftLayout.Hide(animated, didFinishDelegate);
		}
	}

	public void HideRightPart(bool animated = true, System.Action didFinishDelegate = null)
	{
		GameUILayout rightLayout = this.rightPart.GetComponent<GameUILayout>();
		if(rightLayout != null)
		{
			rightLayout.Hide(animated, didFinishDelegate);
		}
	}

	public void ShowStatus(bool animated = true)
	{
		if(this.statusIndicator != null)
		{
			this.statusIndicator.gameObject.SetActive(true);
		}
	}

	public void HideStatus(bool animated = true)
	{
		if(this.statusIndicator != null)
		{
			this.statusIndicator.gameObject.SetActive(false);
		}
	}

	public void SetStatus(int totalHealth, int totalCost, int maxCost = 0)
	{
		if(this.statusIndicator != null)
		{
			this.statusIndicator.SetStatus(totalHealth, totalCost, maxCost);
		}
	}

	/// <summary>
	/// Skips slots with no card and slots holding an empty placeholder; bot cards are included.
	/// </summary>
	public void EnableCardStatusIndicator(bool isEnabled)
	{
		for(int i=0; i<slots.Count; i++)
		{
			MonsterCard card = slots[i].GetCard();
			if((card != null) && (!card.IsEmpty()))
			{
				card.EnableStatusIndicator(isEnabled);
			}
		}
	}

	public void ShowCardStatus(int keys=15, int startIndex=-1)
	{
		for(int i=0; i<slots.Count; i++)
		{
			MonsterCard card = slots[i].GetCard();
			if((card != null) && (!card.IsEmpty()))
			{
				card.ShowStatus(keys, startIndex);
			}
		}
	}

	/// <summary>
	/// An out-of-range index returns null without instantiating anything. Otherwise the slot is
	/// cleared before the new card is attached, so any previous card is replaced; index 2 yields a
	/// card named Card_3.
	/// </summary>
	public MonsterCard CreateMonsterCardAtIndex(MonsterData monsterData, int index)
	{
		MonsterCard card = null;
		if(index >= 0 && index <= slots.Count-1)
		{
			GameObject cardObj = GameObject.Instantiate(this.cardPrefab) as GameObject;
			cardObj.name = string.Format("{0}_{1}", this.cardPrefix, index+1);
			card = cardObj.GetComponent<MonsterCard>();
			card.SetMonsterData(monsterData);
			card.HideOverlayLabel();
			this.slots[index].Clear();
			this.slots[index].AttachCard(card);
			return card;
		}

		return null;
	}

	/// <summary>
	/// Same flow as CreateMonsterCardAtIndex, but the card is filled from material data.
	/// </summary>
	public MonsterCard CreateMaterialCardAtIndex(MaterialData materialData, int index)
	{
		MonsterCard card = null;
		if(index >= 0 && index <= slots.Count-1)
		{
			GameObject cardObj = GameObject.Instantiate(this.cardPrefab) as GameObject;
			cardObj.name = string.Format("{0}_{1}", this.cardPrefix, index+1);
			card = cardObj.GetComponent<MonsterCard>();
			card.SetMaterialData(materialData);
			card.HideOverlayLabel();
			this.slots[index].Clear();
			this.slots[index].AttachCard(card);
			return card;
		}

		return null;
	}

	/// <summary>
	/// Bot cards show the overlay label with fixed supporter text, whereas the other card kinds
	/// hide it.
	/// </summary>
	public MonsterCard CreateBotCardAtIndex(int index)
	{
		MonsterCard card = null;
		if(index >= 0 && index <= slots.Count-1)
		{
			GameObject cardObj = GameObject.Instantiate(this.cardPrefab) as GameObject;
			cardObj.name = string.Format("{0}_{1}", this.cardPrefix, index+1);
			card = cardObj.GetComponent<MonsterCard>();
			card.SetAsBotCard();
			card.ShowOverlayLabel();
			card.SetOverlayLabel("サポーター");
			this.slots[index].Clear();
			this.slots[index].AttachCard(card);
			return card;
		}

		return null;
	}

	/// <summary>
	/// Placeholder for an unfilled position; status and cost totals skip it through IsEmpty.
	/// </summary>
	public MonsterCard CreateEmptyCardAtIndex(int index)
	{
		MonsterCard card = null;
		if(index >= 0 && index <= slots.Count-1)
		{
			GameObject cardObj = GameObject.Instantiate(this.cardPrefab) as GameObject;
			cardObj.name = string.Format("{0}_{1}", this.cardPrefix, index+1);
			card = cardObj.GetComponent<MonsterCard>();
			card.SetIsEmpty();
			card.HideOverlayLabel();
			this.slots[index].Clear();
			this.slots[index].AttachCard(card);
			return card;
		}

		return null;
	}

	/// <summary>
	/// Also returns null when no marker prefab is set. The slot is not cleared, so the marker is
	/// added alongside whatever card the slot already holds.
	/// </summary>
	public LeaderMonsterMarker CreateLeaderMonsterMarkerAtIndex(int index)
	{
		LeaderMonsterMarker marker = null;
		if(index >= 0 && index <= slots.Count-1 && this.leaderMonsterMarkerPrefab != null)
		{
			GameObject slotObj = GameObject.Instantiate(this.leaderMonsterMarkerPrefab) as GameObject;
			marker = slotObj.GetComponent<LeaderMonsterMarker>();
			this.slots[index].AttachLeaderMonsterMarker(marker);
			return marker;
		}

		return null;
	}

	/// <summary>
	/// Empties each slot but keeps the slots themselves, so GetSlotCount is unchanged.
	/// </summary>
	public void Clear()
	{
		foreach(MonsterSlot slot in this.slots)
		{
			slot.Clear();
		}
	}

	public int GetSlotCount()
	{
		return this.slots.Count;
	}

	public MonsterSlot GetSlotAtIndex(int index)
	{
		if(index >= 0 && index < this.slots.Count)
		{
			return this.slots[index];
		}

		return null;
	}

	/// <summary>
	/// Returns the first slot, in list order, whose box collider bounds contain the point; slots
	/// without a BoxCollider are skipped.
	/// </summary>
	public MonsterSlot GetSlotAtPosition(Vector3 worldPos)
	{
		for(int i=0; i<this.slots.Count; i++)
		{
			BoxCollider collider = this.slots[i].collider as BoxCollider;
			if(collider != null)
			{
				// Using the slot's own z makes the test depend on x and y only; worldPos is a
				// struct copy, so the caller's vector is not changed.
				worldPos.z = this.slots[i].transform.position.z;
				if(collider.bounds.Contains(worldPos))
				{
					return this.slots[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Finds an insertion index for a point near a slot edge: i near slot i's left edge, i+1 near
	/// its right edge, -1 otherwise. Example at unit scale with collider width 80 and interspace
	/// 20: a slot at x=0 has edges at -40 and 40, so x=-55 is 15 from the left edge and returns i,
	/// and x=50 is 10 from the right edge and returns i+1.
	/// </summary>
	public int GetSlotInterspaceIndexAtPosition(Vector3 worldPos)
	{
		for(int i=0; i<this.slots.Count; i++)
		{
			BoxCollider collider = this.slots[i].collider as BoxCollider;
			if(collider != null)
			{
				// Collider size is local, so it is scaled by the deck's lossy scale before being
				// compared with world coordinates.
				float slotHeight = collider.size.y * base.transform.lossyScale.y;
				if(Mathf.Abs(worldPos.y - this.slots[i].transform.position.y) > slotHeight/2.0F)
				{
					continue;  // スロットの高さ範囲から外れているので次のスロットへ
				}
				
				float slotHalfWidth = collider.size.x * base.transform.lossyScale.x/2.0F;
				float interspaceWidth = this.slotInterspaceWidth * base.transform.lossyScale.x;
				// A gap's two bordering edges, slot i's right and slot i+1's left, both map to
				// index i+1, so it does not matter which slot is tested first.
				if(Mathf.Abs(worldPos.x - (this.slots[i].transform.position.x-slotHalfWidth)) <= interspaceWidth)
				{
					return i;
				}
				else if(Mathf.Abs(worldPos.x - (this.slots[i].transform.position.x+slotHalfWidth)) <= interspaceWidth)
				{
					return i+1;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Counts every slot holding a card object, including bot cards and empty placeholders.
	/// </summary>
	public int GetCardCount()
	{
		int cardCount = 0;
		for(int i=0; i<this.slots.Count; i++)
		{
			MonsterCard card = this.GetCardAtIndex(i);
			if(card != null)
			{
				cardCount++;
			}
		}
		return cardCount;
	}

	public MonsterCard GetCardAtIndex(int index)
	{
		if(index >= 0 && index < this.slots.Count)
		{
			return this.slots[index].GetCard();
		}

		return null;
	}

	/// <summary>
	/// Linear search in slot order; returns the first card with a matching UID, or null.
	/// </summary>
	public MonsterCard GetCard(string uid)
	{
		for(int i=0; i<this.slots.Count; i++)
		{
			MonsterCard card = this.GetCardAtIndex(i);
			if(card != null && card.GetUID() == uid)
			{
				return card;
			}
		}

		return null;
	}

	public MonsterCard GetMonsterCard(string monsterUID)
	{
		for(int i=0; i<this.slots.Count; i++)
		{
			MonsterCard card = this.GetCardAtIndex(i);
			if(card != null && card.GetMonsterUID() == monsterUID)
			{
				return card;
			}
		}
		return null;
	}

	/// <summary>
	/// IsMaterial is checked before the UID comparison, so a non-material card never matches a
	/// material UID.
	/// </summary>
	public MonsterCard GetMaterialCard(string materialUID)
	{
		for(int i=0; i<this.slots.Count; i++)
		{
			MonsterCard card = this.GetCardAtIndex(i);
			if(card != null && card.IsMaterial() && card.GetMaterialUID() == materialUID)
			{
				return card;
			}
		}
		return null;
	}

	public bool IsCardSet(string uid)
	{
		return (this.GetCard(uid) != null);
	}

	public bool IsMonsterCardSet(string monsterUID)
	{
		return (this.GetMonsterCard(monsterUID) != null);
	}

	public bool IsMaterialCardSet(string materialUID)
	{
		return (this.GetMaterialCard(materialUID) != null);
	}

	/// <summary>
	/// One entry per slot, in slot order, with null where a slot holds no card; list positions
	/// therefore match slot indices.
	/// </summary>
	public List<string> GetMonsterUIDs()
	{
		List<string> monsterUIDs = new List<string>();

		for(int i=0; i<this.slots.Count; i++)
		{
			MonsterCard card = this.slots[i].GetCard();
			if(card != null)
			{
				monsterUIDs.Add(card.GetMonsterUID());
			}
			else
			{
				monsterUIDs.Add(null);
			}
		}

		return monsterUIDs;
	}

	/// <summary>
	/// Returns the monster UID of the first leader slot that holds a card; a leader slot without a
	/// card is passed over.
	/// </summary>
	public string GetLeaderMonsterUID()
	{
		for(int i = 0; i < slots.Count; ++i)
		{
			if(slots[i].IsLeader())
			{
				MonsterCard card = slots[i].GetCard();
				if(card != null)
				{
					return card.GetMonsterUID();
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the index of the first slot holding a bot card, or 0 when no slot holds one.
	/// </summary>
	public int GetBotMonsterIndex()
	{
		for(int i = 0; i < this.slots.Count; ++i)
		{
			MonsterCard card = this.slots[i].GetCard();
			if(card != null && card.IsBot())
			{
				return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Rebuilds every slot from UIDs aligned with slot indices. Outside PvP, the profile's friend
	/// index always becomes a bot card and the leader marker follows the profile's leader UID; in
	/// PvP the friend index is ignored and slot 0 gets the marker if it holds a monster. UIDs
	/// beyond the slot count are ignored, and slots past the end of the list get no new card.
	/// </summary>
	public void UpdateMonsterCards(List<string> monsterUIDs, System.Action<MonsterCard> didCreateCardDelegate=null, bool isPvp=false)
	{
		this.Clear();

		Profile profile = ProfileManager.GetInstance().currentProfile;

		bool didSetLeaderMonsterMarker = false;

		for(int i=0; i<this.slots.Count; i++)
		{
			// Detached before any card is placed so the marker can be recreated below for the new
			// leader.
			this.slots[i].DetachLeaderMonsterMarker();

			if(i >= monsterUIDs.Count)
			{
				break;
			}

			MonsterCard card = null;
			string monsterUID = monsterUIDs[i];
			// The friend check comes first, so that slot becomes a bot card even when a UID is
			// stored for it.
			if(!isPvp && i == profile.monsterDeck.friendIndex)
			{
				card = this.CreateBotCardAtIndex(i);
			}
			else if(string.IsNullOrEmpty(monsterUID))
			{
				card = this.CreateEmptyCardAtIndex(i);
			}
			else
			{
				MonsterData monsterData = profile.GetMonsterDataForUID(monsterUID);
				card = this.CreateMonsterCardAtIndex(monsterData, i);

				if(!isPvp)
				{
					if(monsterUID == profile.monsterDeck.leaderMonster)
					{
						this.CreateLeaderMonsterMarkerAtIndex(i);
						didSetLeaderMonsterMarker = true;
					}
				}
				else
				{
					if(i == 0)
					{
						this.CreateLeaderMonsterMarkerAtIndex(i);
						didSetLeaderMonsterMarker = true;
					}
				}
			}

			// Refreshed after the card and any marker are attached, so the slot sees its final
			// contents.
			this.slots[i].UpdateStatus();

			if(didCreateCardDelegate != null)
			{
				didCreateCardDelegate(card);
			}
		}

		// Passing the profile makes its team cost the limit, so the indicator prints current/max
		// cost.
		this.UpdateStatus(profile);
		this.ShowStatus();
	}

	/// <summary>
	/// Same rebuild, driven by server team data: friend_index and leader_monster_id come from the
	/// team, and monsters[i] is read by position, so monster_ids and monsters must be aligned. The
	/// loop stops at the shortest of the slot count and the two arrays.
	/// </summary>
	public void UpdateMonsterCards(TeamJSON team, MonsterJSON[] monsters, System.Action<MonsterCard> didCreateCardDelegate = null)
	{
		this.Clear();

		bool didSetLeaderMonsterMarker = false;

		for(int i = 0; i < this.slots.Count; ++i)
		{
			this.slots[i].DetachLeaderMonsterMarker();

			if(i >= team.monster_ids.Length || i >= monsters.Length)
			{
				break;
			}

			MonsterCard card = null;
			string monsterUID = team.monster_ids[i];
			if( i == team.friend_index )
			{
				card = this.CreateBotCardAtIndex(i);
			}
			else if(string.IsNullOrEmpty(monsterUID))
			{
				card = this.CreateEmptyCardAtIndex(i);	
			}
			else
			{
				// Monster data is built from the JSON rather than looked up in the local profile.
				MonsterData monsterData = new MonsterData(monsters[i]);
				card = this.CreateMonsterCardAtIndex(monsterData, i);

				if( monsterUID == team.leader_monster_id )
				{
					this.CreateLeaderMonsterMarkerAtIndex(i);
					didSetLeaderMonsterMarker = true;
				}
			}

			this.slots[i].UpdateStatus();

			if(didCreateCardDelegate != null)
			{
				didCreateCardDelegate(card);
			}
		}

		// With no profile the limit is 0, so the indicator shows only the current cost, in white.
		this.UpdateStatus();
		this.ShowStatus();
	}


	/// <summary>
	/// Returns the first marker in slot order, or null when no slot has one.
	/// </summary>
	public LeaderMonsterMarker GetLeaderMonsterMarker()
	{
		for(int i=0; i<this.slots.Count; i++)
		{
			LeaderMonsterMarker marker = this.slots[i].GetLeaderMonsterMarker();
			if(marker != null)
			{
				return marker;
			}
		}
		return null;
	}

	public MonsterSlot GetSlotIncludesMarkerPivotAtPosition(Vector3 worldPos)
	{
		for(int i=0; i<this.slots.Count; i++)
		{
			if(this.slots[i].CanAttachLeaderMonsterMarkerAtPoint(worldPos))
			{
				return this.slots[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Sums health and card cost over every non-empty card, using the profile's teamCost as the
	/// limit, or 0 when no profile is given.
	/// </summary>
	public void UpdateStatus(Profile profile = null)
	{
		int teamTotalCost = 0;
		if(profile != null)
		{
			teamTotalCost = profile.teamCost;
		}

		int totalHealth = 0;
		int totalAttack = 0;
		int totalCost = 0;
		for(int i=0; i<this.slots.Count; i++)
		{
			// 固定サポータもチームコストに含める
			MonsterCard card = this.GetCardAtIndex(i);
			if(card != null && !card.IsEmpty())
			{
				MonsterData monsterData = card.GetMonsterData();
				totalHealth += monsterData.GetHealth();
				totalAttack += monsterData.GetAttack();
				totalCost += card.GetCost();
			}
		}

		this.SetStatus(totalHealth, totalCost, teamTotalCost);
	}

	/// <summary>
	/// Unlike UpdateStatus, skips bot cards and non-monster cards, and reads each cost from the
	/// monster archetype instead of the card.
	/// </summary>
	public int CalculateTotalCost()
	{
		int teamTotalCost = 0;
		for(int i=0; i<this.slots.Count; i++)
		{
			MonsterCard card = this.slots[i].GetCard();
			if(card != null && !card.IsEmpty() && !card.IsBot())
			{
				if(card.IsMonster())
				{
					MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(card.GetMonsterID());
					teamTotalCost += archetype.mCost;
				}
			}
		}
		return teamTotalCost;
	}

	/// <summary>
	/// Allows only a swap onto a slot that already holds a card. The new total is the current total
	/// plus the dragged card's cost minus the slot card's cost, checked against the profile's team
	/// cost. Example: limit 50, current 45, dragged 8, slot 5 gives 48 and returns true; with slot
	/// 2 it gives 51 and returns false. An empty slot always returns false.
	/// </summary>
	public bool CanSetCardToSlot(MonsterCard card, MonsterSlot slot)
	{
		int cost = ProfileManager.GetInstance().currentProfile.teamCost;

		int currentTotalCost = this.CalculateTotalCost();

		int targetCost = card.GetCost();

		currentTotalCost += targetCost;


		#region calculate cost for replacing
		MonsterCard monsterAtSlot = slot.GetCard();
		if(monsterAtSlot != null)
		{
			int slotCost = monsterAtSlot.GetCost();
			currentTotalCost -= slotCost;

			if(currentTotalCost <= cost)
			{
				return true;
			}
		}
		#endregion

		return false;
	}

	/// <summary>
	/// With a null card, every filled non-bot slot is simply enabled. Otherwise slots where the
	/// swap stays within the cost limit are enabled, and the rest are enabled with the CostExceeds
	/// reason.
	/// </summary>
	public void EnableSlotsAvailableToSetCard(MonsterCard card)
	{
		foreach(MonsterSlot slot in this.slots)
		{
			MonsterCard monsterAtSlot = slot.GetCard();

			#region BOT のカードは操作不可なので除外する
			if(monsterAtSlot == null || monsterAtSlot.IsBot())
			{
				continue;
			}
			#endregion

			if(card != null)
			{
				if(this.CanSetCardToSlot(card, slot))
				{
					monsterAtSlot.Enable();
				}
				else
				{
					monsterAtSlot.Enable(CanEnableCardReason.CostExceeds);
				}
			}
			else
			{
				monsterAtSlot.Enable();
			}
		}
	}

	private void DidPressMonsterStatusDetailButton()
	{
	}

	/// <summary>
	/// Displays a 1-based position: deckIndex 0 of 3 shows 1/3.
	/// </summary>
	public void SetDeckIndex(int deckIndex, int deckCount)
	{
		this.deckIndexLabel.text = string.Format("{0}/{1}", deckIndex+1, deckCount);
	}

	public void SwitchToPrevDeck
	(
		System.Action<MonsterCard> didCreateCardDelegate = null,
		System.Action willSwitchDelegate = null,
		System.Action didFinishDelegate = null
	)
	{
		this.SwitchDeck(-1, didCreateCardDelegate, willSwitchDelegate, didFinishDelegate);
	}

	public void SwitchToNextDeck
	(
		System.Action<MonsterCard> didCreateCardDelegate = null,
		System.Action willSwitchDelegate = null,
		System.Action didFinishDelegate = null
	)
	{
		this.SwitchDeck(1, didCreateCardDelegate, willSwitchDelegate, didFinishDelegate);
	}

	/// <summary>
	/// Wraps the profile's deck index in either direction and writes it back before any animation,
	/// so the profile already points at the new deck when callbacks run. Adding deckCount keeps the
	/// sum non-negative, because C# % keeps the sign: with 3 decks, index 0 and direction -1 give
	/// (0-1+3)%3 = 2, and index 2 with direction 1 gives 0.
	/// </summary>
	private void SwitchDeck
	(
		int direction,
		System.Action<MonsterCard> didCreateCardDelegate = null,
		System.Action willSwitchDelegate = null,
		System.Action didFinishDelegate = null
	)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		List<Deck> decks = profile.monsterDeckList;

		int deckCount = decks.Count;
		if(deckCount < 2)
		{
			return;  // デッキが2つ以上ない場合は終了
		}

		int currDeckIndex = profile.monsterDeckIndex;
		int nextDeckIndex = (currDeckIndex + direction + deckCount) % deckCount;
		profile.monsterDeckIndex = nextDeckIndex;

		List<string> monsterUIDs = decks[nextDeckIndex].monsterIDs;

		// 左右どちらかが undefined だった場合はアニメーションせずに処理を返す
		if(this.leftContent == null || this.rightContent == null)
		{
			this.SetDeckIndex(nextDeckIndex, deckCount);
			this.UpdateMonsterCards(monsterUIDs, didCreateCardDelegate);
			if(willSwitchDelegate != null)
			{
				willSwitchDelegate();
			}
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}

			return;
		}

		// アニメーション再生
		if(this.switchDeckAnimation != null)
		{
			// Stops the previous sequence so only the newest one keeps moving the content.
			this.switchDeckAnimation.Stop();
		}
		// Three steps run in order: both halves slide out by offset*direction with ease-in, then
		// the cards are rebuilt while the halves are displaced, then both slide back to zero with
		// ease-out.
		this.switchDeckAnimation = ABGActionSequential.Action
		(
			ABGActionSet.Action
			(
				ABGActioniTween.Action(this.leftContent, "MoveTo",
					"time", this.switchDeckAnimationDuration/2.0F,
					"position", this.switchDeckOffset*direction,
					"islocal", true,
					"easetype", iTween.EaseType.easeInQuint
				),
				ABGActioniTween.Action(this.rightContent, "MoveTo",
					"time", this.switchDeckAnimationDuration/2.0F,
					"position", this.switchDeckOffset*direction,
					"islocal", true,
					"easetype", iTween.EaseType.easeInQuint
				)
			),
			ABGActionMethod.Action
			(
				delegate
				{
					// Jumping to the opposite offset makes the new deck enter from the side
					// opposite to where the old one left.
					this.leftContent.transform.localPosition = (-this.switchDeckOffset * direction);
					this.rightContent.transform.localPosition = (-this.switchDeckOffset * direction);

					this.SetDeckIndex(nextDeckIndex, deckCount);

					this.UpdateMonsterCards(monsterUIDs, delegate(MonsterCard card) {
						if(didCreateCardDelegate != null)
						{
							didCreateCardDelegate(card);
						}
					});

					if(willSwitchDelegate != null)
					{
						willSwitchDelegate();
					}
				}
			),
			ABGActionSet.Action
			(
				ABGActioniTween.Action(this.leftContent, "MoveTo",
					"time", this.switchDeckAnimationDuration/2.0F,
					"position", Vector3.zero,
					"islocal", true,
					"easetype", iTween.EaseType.easeOutQuint
				),
				ABGActioniTween.Action(this.rightContent, "MoveTo",
					"time", this.switchDeckAnimationDuration/2.0F,
					"position", Vector3.zero,
					"islocal", true,
					"easetype", iTween.EaseType.easeOutQuint
				)
			)
		);
		// willSwitchDelegate fires at the midpoint, while the change-deck sound and
		// didFinishDelegate wait for the whole sequence to finish.
		this.switchDeckAnimation.Play
		(
			delegate
			{
				#region overwrite SE
				if(AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("ChangeDeck");
				}
				#endregion

				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
		);
	}

	/// <summary>
	/// Only toggles the buttons' active state; ShowSwitchDeckButtons and HideSwitchDeckButtons
	/// animate them through their layouts instead.
	/// </summary>
	public void EnableSwitchDeckButtons(bool isEnabled)
	{
		if(this.prevDeckButton != null)
		{
			this.prevDeckButton.SetActive(isEnabled);
		}
		if(this.nextDeckButton != null)
		{
			this.nextDeckButton.SetActive(isEnabled);
		}
	}

	public void ShowSwitchDeckButtons(bool animated)
	{
		if(this.prevDeckButton != null)
		{
			GameUILayout layout = this.prevDeckButton.GetComponent<GameUILayout>();
			if(layout != null)
			{
				layout.Show(animated);
			}
		}
		if(this.nextDeckButton != null)
		{
			GameUILayout layout = this.nextDeckButton.GetComponent<GameUILayout>();
			if(layout != null)
			{
				layout.Show(animated);
			}
		}
	}
	
	public void HideSwitchDeckButtons(bool animated)
	{
		if(this.prevDeckButton != null)
		{
			GameUILayout layout = this.prevDeckButton.GetComponent<GameUILayout>();
			if(layout != null)
			{
				layout.Hide(animated);
			}
		}
		if(this.nextDeckButton != null)
		{
			GameUILayout layout = this.nextDeckButton.GetComponent<GameUILayout>();
			if(layout != null)
			{
				layout.Hide(animated);
			}
		}
	}

	/// <summary>
	/// Plays the confirm sound, then leaves the actual switch to whoever listens on
	/// didPressPrevDeckButtonDelegate.
	/// </summary>
	private void DidPressPrevDeckButton()
	{
		#region overwrite SE
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		#endregion

		if(this.didPressPrevDeckButtonDelegate != null)
		{
			this.didPressPrevDeckButtonDelegate();
		}
	}

	private void DidPressNextDeckButton()
	{
		#region overwrite SE
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		#endregion

		if(this.didPressNextDeckButtonDelegate != null)
		{
			this.didPressNextDeckButtonDelegate();
		}
	}
	#endregion
}
