/*
 * Shows one monster's name, level, health, attack and optional skill and awakening labels, plus a
 * preview card, for the fusion screen. SetMonsterData fills every label from the monster data and
 * its archetype without animation, and CreateMonsterCard replaces the preview card.
 * UpdateMonsterData later changes level, health and attack and writes the new level and exp into
 * the preview card's data. FusionDeck uses one instance for the base monster and one for the
 * result.
 */
using UnityEngine;

/// <summary>
/// 合成用ステータスバッジを管理するクラス
/// </summary>
//=========================================================================================
public class FusionMonsterStatusIndicator : MonoBehaviour {
	// PROPERTIES
	//
	// SERIALIZABLE
	[SerializeField] protected UISysFontLabel nameLabel = null;
	[SerializeField] protected UILabel levelLabel = null;
	[SerializeField] protected UILabel maxLevelLabel;
	[SerializeField] protected GameUIDigitIndicatorController healthIndicator = null;
	[SerializeField] protected UILabel maxHealthLabel = null;
	[SerializeField] protected GameUIDigitIndicatorController attackIndicator = null;
	[SerializeField] protected UILabel maxAttackLabel = null;
	/// <summary>
	/// This label and the next three are optional; SetMonsterData skips any left unassigned.
	/// </summary>
	[SerializeField] protected UILabel skillLevelLabel = null;
	[SerializeField] protected UILabel awakenedCountLabel = null;
	[SerializeField] protected UILabel healthBonusLabel = null;
	[SerializeField] protected UILabel attackBonusLabel = null;
	/// <summary>
	/// Parent for the preview card; CreateMonsterCard clears it and UpdateMonsterData reads the
	/// card back from it.
	/// </summary>
	[SerializeField] protected GameObject monsterCardPivot = null;
	[SerializeField] protected GameObject monsterCardPrefab = null;
	
	// METHODS
	//-------------------------------------------------------------------------------------
	/**
	 * 使用しているプロパティが初期化されたときに呼ばれるイベント関数
	 */
	protected void Start() {
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 毎フレーム呼ばれるイベント関数
	 */
	protected void Update() {
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * Dataをセットする
	 */
	public void SetMonsterData(MonsterData monsterData) {
		// Maximum values come from the archetype and current values from the data; health and
		// attack are set without animation.
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);

		nameLabel.Text = monsterArchetype.mName;
		SetLevel(monsterData.mLevel);
		maxLevelLabel.text = string.Format("{0}", monsterArchetype.mMaxLevel);
		SetHealth(monsterData.GetHealth(-1, true), false);
		maxHealthLabel.text = string.Format("{0}", monsterArchetype.mMaxLife);
		SetAttack(monsterData.GetAttack(-1, true), false);
		maxAttackLabel.text = string.Format("{0}", monsterArchetype.mMaxAttack);
		// The skill level is always shown out of 4.
		if (skillLevelLabel != null) { skillLevelLabel.text = string.Format("{0}/4", monsterData.mActiveSkillLevel); }
		if (awakenedCountLabel != null) {
			awakenedCountLabel.text = string.Format("{0}/{1}",monsterData.awakenedCount, monsterArchetype.maxAwakenedCount.ToString());
		}
		if (healthBonusLabel != null) {
			healthBonusLabel.text = string.Format("+{0}", monsterData.GetAwakenendHealthBonus());
		}
		if (attackBonusLabel != null) {
			attackBonusLabel.text = string.Format("+{0}", monsterData.GetAwakenendAttackBonus());
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * Dataをセットする
	 */
	public void UpdateMonsterData(int level, int exp, int health, int attack, bool animated) {
		SetLevel(level);
		SetHealth(health, animated);
		SetAttack(attack, animated);
		// Writes the projected level and exp into the data held by the preview card, if one exists
		// under the pivot.
		MonsterCard card = monsterCardPivot.GetComponentInChildren<MonsterCard>();
		if (card != null) {
			MonsterData monsterData = card.GetMonsterData();
			monsterData.mLevel = level;
			monsterData.mExperience = exp;
		}
	}

	//-------------------------------------------------------------------------------------
	/**
	 * MonsterCardを作成する
	 */
	public MonsterCard CreateMonsterCard(MonsterData monsterData) {
		// Removes every existing child of the pivot before the new card is added.
		foreach (Transform child in monsterCardPivot.transform) {
			Destroy(child.gameObject);
		}

		GameObject item = Instantiate(monsterCardPrefab) as GameObject;
		item.transform.parent = monsterCardPivot.transform;
		// Copies the prefab's own scale and position instead of resetting them.
		item.transform.localScale = monsterCardPrefab.transform.localScale;
		item.transform.localPosition = monsterCardPrefab.transform.localPosition;

		MonsterCard card = item.GetComponent<MonsterCard>();
		// The card gets a new MonsterData constructed from the argument rather than the caller's
		// instance.
		card.SetMonsterData(new MonsterData(monsterData), null);
		card.SetHighlightable();
		// A long press opens the monster info panel for this card.
		card.didPressLongDelegate = delegate(MonsterCard sender) {
			LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, true, false, true);
		};

		Profile profile = ProfileManager.GetInstance().currentProfile;
		// Monsters not yet in the current profile's encyclopedia are shown as unknown.
		if (!profile.IsMonsterInEncyclopedia(monsterData.mID)) { card.SetIsUnknown(); }

		return card;
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * レベルをセットする
	 */
	public void SetLevel(int level) {
		levelLabel.text = string.Format("{0}", level);
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 体力値をセットする
	 */
	public void SetHealth(int health, bool animated) {
		if (animated) {
			float duration = 0.3f;
			// Animated values count over 0.3 s; otherwise they jump to the new value.
			healthIndicator.StartProgress(duration, health);
		} else {
			healthIndicator.SetValue(health);
		}
	}
	
	//-------------------------------------------------------------------------------------
	/**
	 * 攻撃値をセットする
	 */
	public void SetAttack(int attack, bool animated) {
		if (animated) {
			float duration = 0.3f;
			attackIndicator.StartProgress(duration, attack);
		} else {
			attackIndicator.SetValue(attack);
		}
	}
}
