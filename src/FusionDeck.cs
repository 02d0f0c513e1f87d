/*
 * Drives the fusion and evolution deck UI: slot 0 holds the base monster card, slots 1 onward hold
 * the cards to be fused, and two status indicators show the base monster and its predicted result.
 * SetBaseMonsterData or SetEvolutionMonsterData first fixes the current range and exp bar through
 * SetFusionResultCurrentExp or SetEvolutionResultCurrentEvo, and the matching delta method then
 * projects a gain onto that same range. The fields currentExp, currentLevelExp and nextLevelExp
 * are shared by the bar, the digit counters and Update, which redraws the delta bar every frame
 * while the exp counter runs. The show and hide methods fade the message, status and fusee slot
 * objects, stopping any earlier fade first.
 */
using System;
using UnityEngine;

/// <summary>
/// 合成用のデッキクラス
/// </summary>
//=========================================================================================
public class FusionDeck : MonsterDeck {
	// EVENT
	public Action didPressRemoveButtonDelegate = null;

	// PROPERTIES
	//
	// SERIALIZABLE
	[SerializeField] protected GameObject baseSlotPrefab = null;
	/// <summary>
	/// Used as localScale.x rather than a position: a rate of 0.25 with the default 100 gives an x
	/// scale of 25.
	/// </summary>
	[SerializeField] protected float expBarLength = 100; // 0〜１経験値をこの長さで表示する。
	[SerializeField] protected FusionMonsterStatusIndicator baseMosnterStatusIndicator = null;
	[SerializeField] protected FusionMonsterStatusIndicator resultMosnterStatusIndicator = null;
	[SerializeField] protected GameObject fusionSlotBefore = null;
	[SerializeField] protected GameObject baseMonsterMessage = null;
	[SerializeField] protected GameObject removeButton = null;
	[SerializeField] protected GameObject fuseeContainer = null;
	[SerializeField] protected UISysFontLabel fuseeTextLabel = null;
	[SerializeField] protected GameObject fuseeMonsterMessage = null;
	[SerializeField] protected GameObject fuseeSlots = null;
	[SerializeField] protected GameObject fuseeSlotBGs = null;
	[SerializeField] protected UISysFontLabel	expCaptionLabel = null;
	[SerializeField] protected GameUIDigitIndicatorController expIndicator = null;
	[SerializeField] protected GameUIDigitIndicatorController expDeltaIndicator = null;
	[SerializeField] protected GameObject expBar = null;
	[SerializeField] protected GameObject expDeltaBar = null;
	[SerializeField] protected GameUIDigitIndicatorController requiredGoldIndicator = null;
	[SerializeField] protected GameUIDigitIndicatorController fusePointIndicator = null; // 合成ポイント
	[SerializeField] protected Color requiredGoldColor = Color.white;
	[SerializeField] protected Color notEnoughGoldColor = Color.red;

	// NON SERIALIZABLE
	protected string tableID = null;
	/// <summary>
	/// Level state derived by SetFusionResultCurrentExp from the base card's archetype; maxLevel
	/// caps the level walk in both fusion exp methods.
	/// </summary>
	protected int currentLevel = 1;
	protected int maxLevel = 1;
	/// <summary>
	/// currentExp is the value before fusion and newExp the projected value after the delta; the
	/// evolution methods reuse both for evolution points.
	/// </summary>
	protected int currentExp = 0;
	protected int newExp = 0;
	/// <summary>
	/// In evolution mode this is 0 and nextLevelExp holds the required evolution points, so the bar
	/// spans 0 to that requirement.
	/// </summary>
	protected int currentLevelExp = 0; // 現在のレベルを取得するのに必要だった経験値
	protected int nextLevelExp = 0; // 次のレベルを取得するのに必要な経験値

	/// <summary>
	/// Kept so a new show or hide call can stop the fade still running from the previous one.
	/// </summary>
	protected QUABERENAction showingBaseMonsterStatusAnimation = null;
	protected QUABERENAction showingFuseeSlotsAnimation = null;
	
	protected QUABERENAction gaugeAnimation = null;

	/// <summary>
	/// True between ShowBaseMonsterStatus and the next hide; HideFuseeSlots reads it to decide
	/// whether the fusee message stays visible.
	/// </summary>
	protected bool isShowBaseMonsterIndicator = false;

	//-------------------------------------------------------------------------------------
	/**
	 * 使用しているプロパティが初期化されたときに呼ばれるイベント関数
	*/
	protected void Start() {
		// Starts with both the fusee slots and the base status hidden, without animation.
		HideFuseeSlots(false);
		HideBaseMonsterStatus(false);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 毎フレーム呼ばれるイベント関数
	*/
	protected void Update() {
		// expIndicator shows exp remaining to the next level, so nextLevelExp minus its displayed
		// value is the exp it currently implies; e.g. 300 − 120 = 180, which the delta bar tracks
		// while the counter runs.
		if (expIndicator.IsInProgress()) { SetExpDeltaBarLength(nextLevelExp - (int)expIndicator.GetCurrentValue(), true); }
		// Recolours every frame during the gold count so the colour switches as soon as the
		// displayed amount passes the player's money.
		if (requiredGoldIndicator.IsInProgress()) { UpdateRequiredGoldColor(); }
	}

	// METHODS
	//-------------------------------------------------------------------------------------
	/**
	 * デッキを隠す
	 * @params	animated		アニメーション表示するかどうか
				didFinishDelegate	アニメーションが終わった後に呼ばれるコールバック関数
	*/
	public override void Hide(bool animated, Action didFinishDelegate = null) {
		// Cleared before the base hide so the HideFuseeSlots call in the callback fades the fusee
		// message out instead of restoring it.
		isShowBaseMonsterIndicator = false;

		base.Hide(
			animated, 
			delegate() {
				// Resets both panels instantly once the deck itself has hidden, then forwards to
				// the caller's callback.
				HideFuseeSlots(false);
				HideBaseMonsterStatus(false);
				if (didFinishDelegate != null) { didFinishDelegate(); }
			}
		);
	}

	//-------------------------------------------------------------------------------------
	/**
	 * slotに作る時のオーバーライド
	*/
	protected override MonsterSlot CreateSlotAtIndex(int index) {
		// Index 0 is the base slot and uses its own prefab; every other index uses the inherited
		// slotPrefab.
		GameObject slotPrefab = (index == 0 ? baseSlotPrefab : this.slotPrefab);
		GameObject item = Instantiate(slotPrefab) as GameObject;
		// The name suffix is 1-based: index 0 becomes prefix_1.
		item.name = string.Format("{0}_{1}", slotPrefix, index + 1);
		// Parented under the pivot for this index and reset to unit scale and zero offset so it
		// sits exactly on the pivot.
		item.transform.parent = slotPivots[index].transform;
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;
		
		MonsterSlot monsterSlot = item.GetComponent<MonsterSlot>();
		monsterSlot.SetIndex(index);
		// Appended to slots; the methods below treat slots[0] as the base card slot and slots[1..]
		// as fusee slots.
		slots.Add(monsterSlot);

		return monsterSlot;
	}

	//-------------------------------------------------------------------------------------
	/**
	 * ベースカードがセットされているかどうか
	*/
	public bool IsBaseCardSet(string monsterUID) {
		// Guards the slots[0] access when there are no slots; true only if the base card's UID
		// equals the given one.
		if (slots.Count >= 1) {
			MonsterCard card = slots[0].GetCard();
			if (card != null && card.GetMonsterUID() == monsterUID) { return true; }
		}
		return false;
	}

	//-------------------------------------------------------------------------------------
	/**
	 * ベースカードがセットされているかどうか
	 */
	public bool IsBaseCardSet() {
		if (slots.Count >= 1) {
			return (slots[0].GetCard() != null);
		}
		return false;
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * モンスターカードがセットされているかどうか
	*/
	public bool IsMonsterCardSet() {
		// Starts at 1 to skip the base slot and answers from the first occupied fusee slot alone;
		// later slots are not looked at once a filled one is found.
		for (int i = 1, iMax = slots.Count; i < iMax; i++) {
			MonsterCard card = slots[i].GetCard();
			if (card != null) {
				return card.IsMonster();
			}
		}
		return false;
	}

	//-------------------------------------------------------------------------------------
	/**
	 * 素材カードがセットされているかどうか
	*/
	public bool IsMaterialCardSet() {
		// Same scan as IsMonsterCardSet: the first non-empty slot after the base decides the
		// result.
		for (int i = 1, iMax = slots.Count; i < iMax; i++) {
			MonsterCard card = slots[i].GetCard();
			if (card != null) {
				return card.IsMaterial();
			}
		}
		return false;
	}

	//-------------------------------------------------------------------------------------
	/**
	 * ベースモンスターのデータをセットする
	*/
	public void SetBaseMonsterData(MonsterData monsterData) {
		// Both indicators start from the base monster's data and the result side gets its own
		// card; SetFusionResultCurrentExp then takes the level range from the card in slot 0, so
		// that card must already be set for the bar to have a range.
		baseMosnterStatusIndicator.SetMonsterData(monsterData);
		resultMosnterStatusIndicator.SetMonsterData(monsterData);
		resultMosnterStatusIndicator.CreateMonsterCard(monsterData);
		SetFusionResultCurrentExp(monsterData.mExperience);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * ベースモンスターのデータをセットする
	*/
	public void SetEvolutionMonsterData(MonsterData monsterData) {
		baseMosnterStatusIndicator.SetMonsterData(monsterData);
		// The result preview is a fresh MonsterData for the archetype's next evolution ID,
		// carrying over only the active skill level.
		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
		MonsterData resultMonsterData = new MonsterData(archetype.mNextEvolutionID);
		resultMonsterData.mActiveSkillLevel = monsterData.mActiveSkillLevel;
		resultMosnterStatusIndicator.SetMonsterData(resultMonsterData);
		resultMosnterStatusIndicator.CreateMonsterCard(resultMonsterData);
		// Evolution points are fed through the same bar and counter as experience.
		SetEvolutionResultCurrentEvo(monsterData.mEvolutionPoints);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 現在の経験値インジケータをセットする
	*/
	public void SetFusionResultCurrentExp(int value) {
		// Resets the level state so that with no base card the range stays 0..0 at level 1.
		currentExp = value;
		currentLevel = 1;
		maxLevel = currentLevel;
		currentLevelExp = 0;
		nextLevelExp = 0;
		// The archetype is looked up from the card in slot 0, not from the value passed in.
		MonsterCard card = GetCardAtIndex(0);
		if (card != null) {
			string cardMonsterID = card.GetMonsterID();
			MonsterArchetype monsterData = MonsterManager.GetInstance().GetMonsterArchetypeFromID(cardMonsterID);
			maxLevel = monsterData.mMaxLevel;
			tableID = monsterData.mTNLTableID;
			
			// Walks levels upward while exp reaches the next threshold, assigning nextLevelExp
			// inside the condition. Example: thresholds 100 for level 2 and 300 for level 3 with
			// exp 150 end at level 2, currentLevelExp 100, nextLevelExp 300. If the walk stops at
			// maxLevel the assignment is skipped, leaving nextLevelExp equal to currentLevelExp.
			while (currentLevel < maxLevel &&
				   currentExp >= (nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(tableID, currentLevel + 1))) {
				currentLevel++;
				currentLevelExp = nextLevelExp;
			}
		}

		// Caption and format are set here because the evolution mode rewrites the same label and
		// counter; the format adds thousands separators.
		expCaptionLabel.Text = "経験値";
		expIndicator.labelFormat = "{0:#,0}";
		// The counter shows exp still needed, floored at 0; at max level nextLevelExp equals
		// currentLevelExp, so it shows 0.
		expIndicator.SetValue((float)Mathf.Max(nextLevelExp - currentExp, 0));
		// alignsMin true makes an empty range draw an empty bar; in the example exp 150 gives rate
		// 0.25. The bar must be set before the delta bar, which reads expBar's scale, and giving
		// both the same exp leaves the delta bar at zero width.
		SetExpBarLength(currentExp, true);
		SetExpDeltaBarLength(currentExp, true);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 経験値インジケータをインクリメントさせる
	*/
	public void SetFusionResultDeltaExp(int value, bool animated) {
		// Stops both counters so the new targets start from a settled value.
		if (expIndicator.IsInProgress()) { expIndicator.StopProgress(); }
		if (expDeltaIndicator.IsInProgress()) { expDeltaIndicator.StopProgress(); }

		// newLevel only feeds the preview stats; currentLevel, currentLevelExp and nextLevelExp
		// are left unchanged, so the bar and counter stay on the current level's range.
		newExp = currentExp + value;
		int newLevel = currentLevel;
		while (newLevel < maxLevel &&
			   newExp >= MonsterManager.GetInstance().GetExpForLevel(tableID, newLevel + 1)) {
			newLevel++;
		}

		// Remaining exp to the current threshold, floored at 0 when the gain crosses it; e.g. 150
		// + 200 = 350 against 300 gives 0.
		int deltaToNextLevel = Mathf.Max(nextLevelExp - newExp, 0);

		if (animated) {
			StartExpIncreasing(deltaToNextLevel);
			StartExpDeltaIncreasing(value);
		} else {
			// The delta bar jumps to newExp, clipped at nextLevelExp inside SetExpDeltaBarLength,
			// and both counters jump to their targets.
			SetExpDeltaBarLength(newExp, true);
			expIndicator.SetValue(deltaToNextLevel);
			expDeltaIndicator.SetValue(value);
		}
		
		// The result indicator shows health and attack at the projected level and is animated
		// whatever the animated argument is.
		MonsterCard card = GetCardAtIndex(0);
		if (card != null) {
			MonsterData monsterData = card.GetMonsterData();
			int newHealth = monsterData.GetHealth(newLevel, true);
			int newAttack = monsterData.GetAttack(newLevel, true);
			resultMosnterStatusIndicator.UpdateMonsterData(newLevel, newExp, newHealth, newAttack, true);
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 現在の進化ポイントインジケータをセットする
	*/
	public void SetEvolutionResultCurrentEvo(int value) {
		// currentLevel and maxLevel are left as they were; only the bar range becomes 0 to the
		// required evolution points.
		currentExp = value;
		currentLevelExp = 0;
		nextLevelExp = 0;
		MonsterCard card = GetCardAtIndex(0);
		if (card != null) {
			string cardMonsterID = card.GetMonsterID();
			MonsterArchetype monsterData = MonsterManager.GetInstance().GetMonsterArchetypeFromID(cardMonsterID);
			// With no card in slot 0 the requirement stays 0 and the bar draws empty.
			nextLevelExp = monsterData.mEvolutionPointsRequired;
		}

		expCaptionLabel.Text = "進化ポイント";
		expIndicator.labelFormat = "{0:#,0}";
		expIndicator.SetValue((float)Mathf.Max(nextLevelExp - currentExp, 0));
		SetExpBarLength(currentExp, true);
		SetExpDeltaBarLength(currentExp, true);
	}

	//-------------------------------------------------------------------------------------
	/**
	 * 進化ポイントインジケータをインクリメントさせる
	*/
	public void SetEvolutionResultDeltaEvo(int value, bool animated) {
		if (expIndicator.IsInProgress()) { expIndicator.StopProgress(); }
		if (expDeltaIndicator.IsInProgress()) { expDeltaIndicator.StopProgress(); }
		
		newExp = currentExp + value;
		// Same projection as the fusion delta, without any level walk.
		int deltaToNextLevel = Mathf.Max(nextLevelExp - newExp, 0);
		
		if (animated) {
			StartExpIncreasing(deltaToNextLevel);
			StartExpDeltaIncreasing(value);
		} else {
			SetExpDeltaBarLength(newExp, true);
			expIndicator.SetValue(deltaToNextLevel);
			expDeltaIndicator.SetValue(value);
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * インジケータをインクリメントさせる
	*/
	protected void StartExpIncreasing(int toValue) {
		// Replaces any earlier finish callback on the counter, then counts toward toValue over 0.3
		// s.
		float duration = 0.3f;
		expIndicator.didFinishDelegate = delegate() { DidFinishExpIncreasing(); };
		expIndicator.StartProgress(duration, toValue);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	* インジケータのインクリメントが終了した時に呼ばれるイベント関数
	*/
	protected void DidFinishExpIncreasing() {
		//expDeltaBarの位置を更新
		SetExpDeltaBarLength(nextLevelExp - (int)expIndicator.GetCurrentValue(), (expIndicator.GetCurrentValue() > expIndicator.GetFromValue()));
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * expBarの長さを返す
	*/
	protected float GetExpBarLength(int exp, bool alignsMin = false) {
		// Scales the 0–1 rate by expBarLength; alignsMin only matters when the rate cannot be
		// computed.
		return expBarLength * ExpRateAgainstNextLevelExp(exp, alignsMin);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * expBarの長さをセットする
	*/
	protected void SetExpBarLength(int exp, bool alignsMin = false) {
		// Only the x scale changes; y and z are kept.
		expBar.transform.localScale =
			new Vector3(GetExpBarLength(exp, alignsMin), expBar.transform.localScale.y, expBar.transform.localScale.z);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	* インジケータをインクリメントさせる
	*/
	protected void StartExpDeltaIncreasing(int toValue) {
		// Shares DidFinishExpIncreasing with the exp counter, so either counter finishing redraws
		// the delta bar from expIndicator's value.
		float duration = 0.3f;
		expDeltaIndicator.didFinishDelegate = delegate() { DidFinishExpIncreasing(); };
		expDeltaIndicator.StartProgress(duration, toValue);
	}

	//-------------------------------------------------------------------------------------
	/**
	 * expBarを次のレベルまで満たすために何％が必要だったのかをセットする
	*/
	protected void SetExpDeltaBarLength(int exp, bool alignsMin = false) {
		// Starts the delta bar where expBar's x scale ends; its width is the bar length at exp,
		// capped at nextLevelExp, minus expBar's length. Example: expBar 25 and exp 250 in a
		// 100..300 range give 75 − 25 = 50.
		expDeltaBar.transform.localPosition =
			new Vector3(expBar.transform.localPosition.x + expBar.transform.localScale.x,
												 expDeltaBar.transform.localPosition.y,
												 expDeltaBar.transform.localPosition.z);
		expDeltaBar.transform.localScale =
			new Vector3(GetExpBarLength(Mathf.Min(exp, nextLevelExp), alignsMin) - expBar.transform.localScale.x,
						expBar.transform.localScale.y,
						expBar.transform.localScale.z);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * expBarのゲージ割合を返す
	*/
	protected float ExpRateAgainstNextLevelExp(int exp, bool alignsMin = false) {
		// Rate within the current level, (exp − currentLevelExp) / (nextLevelExp −
		// currentLevelExp). If the range is empty or exp is at or below its start, returns 0 when
		// alignsMin is set and 1 otherwise; exp above nextLevelExp is not clamped here.
		return (nextLevelExp > currentLevelExp && exp > currentLevelExp ?
				(float)(exp - currentLevelExp) / (float)(nextLevelExp - currentLevelExp) :
				(alignsMin ? 0.0f : 1.0f));
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * ベースモンスターのステータス情報を表示する
	 */
	public void ShowBaseMonsterStatus(bool animated = true, Action didFinishDelegate = null) {
		// Set first so a HideFuseeSlots call keeps the fusee message visible while the status is
		// shown.
		isShowBaseMonsterIndicator = true;
		// Stops a fade still running from an earlier show or hide before this one starts.
		if (showingBaseMonsterStatusAnimation != null) { showingBaseMonsterStatusAnimation.Stop(); }
		baseMosnterStatusIndicator.gameObject.SetActive(true);
		fuseeMonsterMessage.SetActive(true);
		resultMosnterStatusIndicator.gameObject.SetActive(true);
		removeButton.SetActive(true);

		if (animated) {
			float duration = 0.3f;
			// All five fades run together over 0.3 s; the base message fades to near zero and is
			// deactivated only in the completion callback.
			showingBaseMonsterStatusAnimation = QUABERENActionSet.Action(new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(baseMonsterMessage, duration, .001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(fuseeMonsterMessage, duration, 1f),
				QUABERENActionNGUITweenColorAlphaRecursive.Action(baseMosnterStatusIndicator.gameObject, duration, .001f, 1.0f),
				QUABERENActionNGUITweenColorAlphaRecursive.Action(resultMosnterStatusIndicator.gameObject, duration, .001f, 1.0f),
				QUABERENActionNGUITweenColorAlphaRecursive.Action(removeButton, duration, .001f, 1.0f)
			}).Play(delegate() {
				baseMonsterMessage.SetActive(false);
				if (didFinishDelegate != null) { didFinishDelegate(); }
			});
		} else {
			// The instant path sets the final alphas directly, matching the end state of the
			// fades.
			baseMonsterMessage.SetActive(false);
			GameUIUtility.SetAlphaRecursively(baseMosnterStatusIndicator.gameObject, 1.0f);
			GameUIUtility.SetAlphaRecursively(resultMosnterStatusIndicator.gameObject, 1.0f);
			GameUIUtility.SetAlphaRecursively(removeButton, 1.0f);
			GameUIUtility.SetAlphaRecursively(fuseeMonsterMessage, 1.0f);
			fuseeMonsterMessage.SetActive(true);
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * ベースモンスターのステータス情報を隠す
	 */
	public void HideBaseMonsterStatus(bool animated = true, Action didFinishDelegate = null) {
		// Clearing the flag lets the next HideFuseeSlots fade the fusee message away.
		isShowBaseMonsterIndicator = false;
		if (showingBaseMonsterStatusAnimation != null) { showingBaseMonsterStatusAnimation.Stop(); }
		// Reactivated first so it can fade in from near-zero alpha.
		baseMonsterMessage.SetActive(true);

		if (animated) {
			float duration = 0.3f;
			showingBaseMonsterStatusAnimation = QUABERENActionSet.Action(new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(baseMosnterStatusIndicator.gameObject, duration, .001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(resultMosnterStatusIndicator.gameObject, duration, .001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(removeButton.gameObject, duration, .001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(fuseeMonsterMessage, duration, .001f),
				QUABERENActionNGUITweenColorAlphaRecursive.Action(baseMonsterMessage, duration, .001f, 1.0f),
			}).Play(delegate() {
				// The base indicator and remove button are deactivated only after their fade ends.
				baseMosnterStatusIndicator.gameObject.SetActive(false);
				removeButton.SetActive(false);
				if (didFinishDelegate != null) { didFinishDelegate(); }
			});
		} else {
			// The instant path deactivates the status objects and leaves the fusee message active
			// at near-zero alpha.
			baseMosnterStatusIndicator.gameObject.SetActive(false);
			resultMosnterStatusIndicator.gameObject.SetActive(false);
			removeButton.SetActive(false);
			GameUIUtility.SetAlphaRecursively(baseMonsterMessage, 1.0f);
			GameUIUtility.SetAlphaRecursively(fuseeMonsterMessage, .001f);
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 下部に表示されているテキストを設定する
	 */
	public void SetFuseeText(string text) {
		fuseeTextLabel.Text = text;
	}

	//-------------------------------------------------------------------------------------
	/**
	 * 被合成スロットを表示する
	 */
	public void ShowFuseeSlots(bool animated, Action didFinishDelegate = null) {
		// Stops any running fusee fade and activates the slots at once; only the message fades
		// out.
		if (showingFuseeSlotsAnimation != null) { showingFuseeSlotsAnimation.Stop(); }
		fuseeSlots.SetActive(true);
		
		if (animated) {
			float duration = 0.3f;
			showingFuseeSlotsAnimation = QUABERENActionSet.Action(new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(fuseeMonsterMessage, duration, .001f)
			}).Play(delegate() {
				fuseeMonsterMessage.SetActive(false);
				if (didFinishDelegate != null) { didFinishDelegate(); }
			});
		} else {
			fuseeMonsterMessage.SetActive(false);
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
	}

	//-------------------------------------------------------------------------------------
	/**
	 * 被合成スロットを隠す
	 */
	public void HideFuseeSlots(bool animated = true, Action didFinishDelegate = null) {
		if (showingFuseeSlotsAnimation != null) { showingFuseeSlotsAnimation.Stop(); }
		// With the base status shown the fusee message returns to full alpha; otherwise it fades
		// to near zero.
		float alpha = (isShowBaseMonsterIndicator ? 1.0f : .001f);

		if (isShowBaseMonsterIndicator) { fuseeMonsterMessage.SetActive(true); }

		if (animated) {
			float duration = 0.3f;
			showingFuseeSlotsAnimation = QUABERENActionSequential.Action(new QUABERENAction[] {
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(fuseeMonsterMessage, duration, alpha)
			});
			// Slots are deactivated only after the message fade ends, and the message too unless
			// the base status is shown.
			showingFuseeSlotsAnimation.Play(delegate() {
				fuseeSlots.gameObject.SetActive(false);
				if (!isShowBaseMonsterIndicator) { fuseeMonsterMessage.SetActive(false); }
				if (didFinishDelegate != null) { didFinishDelegate(); }
			});
		} else {
			fuseeSlots.gameObject.SetActive(false);
			GameUIUtility.SetAlphaRecursively(fuseeMonsterMessage, alpha);
			if (didFinishDelegate != null) { didFinishDelegate(); }
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 必要ゴールドの表示値に応じて、文字色を切り替える
	 */
	protected void UpdateRequiredGoldColor() {
		UILabel label = requiredGoldIndicator.GetComponentInChildren<UILabel>();
		if (label != null) {
			// Compares the displayed, possibly mid-count, value with the current profile's money,
			// switching to notEnoughGoldColor as soon as the shown amount exceeds it.
			if (requiredGoldIndicator.GetCurrentValue() > ProfileManager.GetInstance().currentProfile.money) {
				label.color = notEnoughGoldColor;
			} else {
				label.color = requiredGoldColor;
			}
		}
	}

	//-------------------------------------------------------------------------------------
	/**
	 * 必要ゴールドをセットする
	 */
	public void SetRequiredGold(int value, bool animated) {
		// Stopping the running count first lets the new target start from the value currently
		// shown.
		if (requiredGoldIndicator.IsInProgress()) { requiredGoldIndicator.StopProgress(); }
		
		if (animated) {
			StartRequiredGoldIncreasing(value);
		} else {
			requiredGoldIndicator.SetValue(value);
			// The colour is refreshed here because Update only recolours while a count is running.
			UpdateRequiredGoldColor();
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 必要ゴールドをインクリメントさせる
	 */
	protected void StartRequiredGoldIncreasing(int toValue) {
		float duration = 0.3f;
		// Sets the final colour once the count ends, since Update stops recolouring then.
		requiredGoldIndicator.didFinishDelegate = delegate() { DidFinishRequiredGoldIncreasing(); };
		requiredGoldIndicator.StartProgress(duration, toValue);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 必要ゴールドのインクリメントが終了した時に呼ばれるイベント関数
	 */
	protected void DidFinishRequiredGoldIncreasing() {
		UpdateRequiredGoldColor();
	}

	//-------------------------------------------------------------------------------------
	/**
	 * 合成ポイントをセットする
	 */
	public void SetFusePoint(int value, bool animated) {
		// Unlike required gold, no colour update or finish callback is attached.
		if (fusePointIndicator.IsInProgress()) { fusePointIndicator.StopProgress(); }
		if (animated) {
			StartFusePointIncreasing(value);
		} else {
			fusePointIndicator.SetValue(value);
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 合成ポイントをインクリメントさせる
	 */
	protected void StartFusePointIncreasing(int toValue) {
		float duration = 0.3f;
		fusePointIndicator.StartProgress(duration, toValue);
	}

	//-------------------------------------------------------------------------------------
	/**
	 * removeButtonが押された時に呼ばれるイベント関数
	 */
	protected void DidPressRemoveButton() {
		// Forwards the remove button press to the listener if one is assigned.
		if (didPressRemoveButtonDelegate != null) { didPressRemoveButtonDelegate(); }
	}
}
