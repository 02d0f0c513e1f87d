/*
 * Popup listing one monster's element, name, level, attack, active and passive skills, and skill
 * boost progress. Showing it with data fills every label through SetMonsterData and then pops the
 * window in, scaling it from half size and fading it in over 0.15 s. Hide reverses that and
 * deactivates the object. The skill and boost sections depend on a live Monster being passed; with
 * only MonsterData they show placeholders. Start hides the popup immediately.
 */
using UnityEngine;
using System;

public class MonsterDetailPopupUIController : MonoBehaviour
{
	[SerializeField]
	GameObject window;
	[SerializeField]
	UISprite elementIconSprite;
	[SerializeField]
	SysFontText nameLabel;
	[SerializeField]
	UISysFontLabel levelLabel;
	[SerializeField]
	UISysFontLabel attackLabel;
	[SerializeField]
	UISysFontLabel activeSkillLevelLabel;
	[SerializeField]
	UISysFontLabel activeSkillNameLabel;
	[SerializeField]
	UISysFontLabel activeSkillDescriptionLabel;
	[SerializeField]
	UISysFontLabel passiveSkillNameLabel;
	[SerializeField]
	UISysFontLabel passiveSkillDescriptionLabel;
	[SerializeField]
	GameObject boostIndicator;
	[SerializeField]
	GameObject boostBar;
	[SerializeField]
	UISysFontLabel boostLabel;
	/// <summary>
	/// Full x scale of the boost bar; SetBoostBarLength multiplies this value by the fill ratio.
	/// </summary>
	[SerializeField]
	float boostBarLength = 480;

	[SerializeField]
	Color enabledBoostIndicatorColor = Color.white;
	[SerializeField]
	Color disabledBoostIndicatorColor = Color.gray;
	
	/// <summary>
	/// Shared by Show and Hide, each of which stops the running animation before starting its own.
	/// </summary>
	private QUABERENAction showingAnimation;
	
	// Use this for initialization
	void Start ()
	{
		Hide(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void Show(MonsterData monsterData, Monster monster = null)
	{
		SetMonsterData(monsterData, monster);
		
		// Opening with data is always animated.
		Show(true);
		
	}

	public void Show(bool animated)
	{
		
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		this.gameObject.SetActive(true);
		
		if (animated) {
			float animationDuration = 0.15f;
			window.transform.localScale = Vector3.one * 0.5f;
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActioniTween.Action(window, "ScaleTo",
				"time", animationDuration,
				"scale", Vector3.one,
				"islocal", true,
				"easetype", iTween.EaseType.easeOutQuint),
				QUABERENActionNGUITweenColorAlphaRecursive.Action(window, animationDuration, 0.001f, 1f)).Play(() => {
				showingAnimation = null;
			});
		} else {
			window.transform.localScale = Vector3.one;
			GameUIUtility.SetAlphaRecursively(window, 1f);
		}
		
	}

	public void Hide(bool animated)
	{
		if (showingAnimation != null) {
			showingAnimation.Stop();
			showingAnimation = null;
		}
		
		if (animated) {
			float animationDuration = 0.15f;
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActioniTween.Action(window, "ScaleTo",
				"time", animationDuration,
				"scale", Vector3.one * 0.5f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInQuint),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(window, animationDuration, 0.001f)).Play(() => {
				showingAnimation = null;
				this.gameObject.SetActive(false);
			});
		} else {
			this.gameObject.SetActive(false);
		}
	}

	public void SetMonsterData(MonsterData monsterData, Monster monster = null)
	{
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
		
		elementIconSprite.spriteName = MonsterInfoUIController.GetMonsterAttributeIconName(monsterArchetype.mElement);
		nameLabel.Text = monsterArchetype.mName;
		// The level shows as "MAX" once it reaches the archetype's maximum, e.g. level 50 with a
		// maximum of 50.
		levelLabel.Text = string.Format("{0}", monsterData.mLevel < monsterArchetype.mMaxLevel ? monsterData.mLevel.ToString() : "MAX");
		attackLabel.Text = string.Format("{0}", monsterData.GetAttack(-1, true));
		// Skill details need a Monster instance; without one, or without an active skill, the else
		// branch shows placeholders.
		if (monster != null && monster.HasActiveSkill()) {
			ActiveSkillJSONContainer activeSkill = SkillManager.GetInstance().GetActiveSkillForID(monsterArchetype.mActiveSkillID);
			if (activeSkill != null) {
				activeSkillNameLabel.Text = activeSkill.name;
				activeSkillDescriptionLabel.Text = activeSkill.description;
				activeSkillLevelLabel.Text = string.Format("{0}", monsterData.mActiveSkillLevel);
			} else {
				// When SkillManager does not know the skill ID, the raw ID is shown as the name.
				activeSkillNameLabel.Text = monsterArchetype.mActiveSkillID;
				activeSkillDescriptionLabel.Text = "No description";
				activeSkillLevelLabel.Text = "-";
			}

			// The boost display needs a Player instance and a positive requirement; the
			// requirement is also the divisor below, so a zero requirement never reaches the
			// modulo.
			if( monster != null && Player.GetInstance() != null && monster.mSkillBoostRequirement > 0 )
			{
				
				boostLabel.Text = string.Format("使用可能: {0}/{1}", monster.GetSkillStockCount(), monster.GetMaxSkillStockCount());
				if( monster.GetSkillStockCount() < monster.GetMaxSkillStockCount() )
				{
					int totalBoostValue = monster.GetBoostValue();
					// reqBoostValue is the boost still missing for the next stock, so the ratio
					// works out to total % requirement over requirement. Example: a requirement of
					// 10 and a total of 23 give 23 % 10 = 3 and reqBoostValue 7, so the ratio is 3
					// / 10 = 0.3 and the bar scale is 480 * 0.3 = 144 with the default length.
					int reqBoostValue = monster.mSkillBoostRequirement - totalBoostValue % monster.mSkillBoostRequirement;
					SetBoostBarLength((float)(monster.mSkillBoostRequirement - reqBoostValue) / (float)monster.mSkillBoostRequirement);	
				}
				else{
					// With stock full, the bar is shown empty rather than full.
					SetBoostBarLength(0);
				}
				
				GameUIUtility.SetColorRecursively(boostIndicator, enabledBoostIndicatorColor);
				
			}
			else{
				boostLabel.Text = string.Empty;
				SetBoostBarLength(0);
				GameUIUtility.SetColorRecursively(boostIndicator, disabledBoostIndicatorColor);
			}
			
			
		} else {
			activeSkillNameLabel.Text = "なし";
			activeSkillDescriptionLabel.Text = string.Empty;
			activeSkillLevelLabel.Text = "-";
			boostLabel.Text = string.Empty;
			SetBoostBarLength(0);
			GameUIUtility.SetColorRecursively(boostIndicator, disabledBoostIndicatorColor);
		}
		if (monster != null && monster.HasPassiveSkill()) {
			PassiveSkill passiveSkill = SkillManager.GetInstance().GetPassiveSkillForID(monsterArchetype.mPassiveSkillID);
			if (passiveSkill != null) {
				passiveSkillNameLabel.Text = passiveSkill.mName;
				passiveSkillDescriptionLabel.Text = passiveSkill.mDescription;
			}
		} else {
			passiveSkillNameLabel.Text = "なし";
			passiveSkillDescriptionLabel.Text = string.Empty;
		}
		
	}

	private void SetBoostBarLength(float r) {
		// Only x changes while y and z keep their current scale, so r = 0 collapses the bar to
		// zero width and r = 1 gives boostBarLength.
		boostBar.transform.localScale = new Vector3(boostBarLength * r, boostBar.transform.localScale.y, boostBar.transform.localScale.z);
	}
	
}
