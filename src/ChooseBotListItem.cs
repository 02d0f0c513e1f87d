/*
 * Bot row in the supporter list, extending the friend row with the bot's friend or non-friend
 * reward, rank, monster stats, active skill and passive ability. SetFriendData and SetMonsterData
 * first let the base class fill its shared fields, then overwrite or add bot-specific text. Both
 * raise needsToLayout, which Update consumes once on a later frame; Layout has an empty body.
 */
using System;
using UnityEngine;

public class ChooseBotListItem : FriendListItem
{
	[SerializeField]
	private UISysFontLabel botTypeLabel;
	
	[SerializeField]
	private UISysFontLabel  friendPointLabel;
	
	[SerializeField]
	private UILabel  monsterLevelLabel;
	
	[SerializeField]
	private UILabel  monsterHealthLabel;
	
	[SerializeField]
	private UILabel  monsterAttackLabel;
	
	[SerializeField]
	private UISysFontLabel monsterSkillLabel;

	[SerializeField]
	private UILabel monsterSkillLevelLabel;

	[SerializeField]
	private UISysFontLabel  monsterAbilityLabel;

	[SerializeField]
	private GameObject friendIcon;
	
	public RaidPlayer raidPlayer;
	
	/// <summary>
	/// Set by the data setters and cleared by Update, so several setter calls within one frame lead
	/// to a single Layout call.
	/// </summary>
	private bool needsToLayout = false;
	
	void Start()
	{
		// Any UIPanel on the row object is destroyed at startup, so the row has no panel of its
		// own.
		var panel = GetComponent<UIPanel>();
		if(panel != null)
		{
			Destroy(panel);
		}
	}
	
	void Update()
	{
		if(needsToLayout)
		{
			needsToLayout = false;
			Layout();
		}
	}
	
	void Layout()
	{
	}
	
	public override void SetFriendData(int index, object friendData)
	{
		base.SetFriendData(index, friendData);
		
		if(friendData is Bot)
		{
			var bot = friendData as Bot;
			{
				// Friends and non-friends read different reward settings and use different markup
				// around the amount; the friend icon is shown only for friends. With no reward
				// content the label is blanked.
				if(bot.is_friend)
				{
					var presentContent = ApplicationManager.GetInstance().GetFriendBotReward();
					if(presentContent != null)
					{
						friendPointLabel.Text = Content.GetContentName(presentContent, "*+{amount}枚*", "、");
					}
					else
					{
						friendPointLabel.Text = string.Empty;
					}
					
					friendIcon.gameObject.SetActive(true);
				}
				else
				{
					var presentContent = ApplicationManager.GetInstance().GetNotFriendBotReward();
					if(presentContent != null)
					{
						friendPointLabel.Text = Content.GetContentName(presentContent, "**+{amount}枚**", "、");
					}
					else
					{
						friendPointLabel.Text = string.Empty;
					}
					
					friendIcon.gameObject.SetActive(false);
				}
				
				if(rankLabel != null)
					rankLabel.text = string.Format("{0}", bot.user.rank);
				
				if(lastLoginLabel != null)
					lastLoginLabel.Text = lastLoginLabel.Text;
			}
		}
		
		// The layout flag is set through a zero-second delayed action rather than directly.
		ABGActionDelay.Action(0.0f).Play(delegate(){needsToLayout = true;});
	}
	
	public override void SetMonsterData(MonsterData monsterData)
	{
		base.SetMonsterData(monsterData);
		
		//疑似通信時のデカいカードのパネルを消す
		{
			// Only the first MonsterCard found under the pivot loses its UIPanel.
			var monsterCard = monsterCardPivot.GetComponentInChildren<MonsterCard>();
			if(monsterCard != null)
			{
				var panel = monsterCard.GetComponent<UIPanel>();
				if(panel != null)
				{
					Destroy(panel);
				}
			}
		}
		
		if(monsterLevelLabel != null)
		{
			monsterLevelLabel.text = string.Format("{0}", monsterData.mLevel);
		}
		
		if(monsterHealthLabel != null)
		{
			monsterHealthLabel.text = string.Format("{0}", monsterData.GetHealth(-1));
		}
		
		if(monsterAttackLabel != null)
		{
			monsterAttackLabel.text = string.Format("{0}", monsterData.GetAttack(-1));
		}
		
		//スキル情報を更新
		var monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID);
		
		// Skill name and level are written only when both labels exist. An empty mActiveSkillID
		// skips the lookup; a bot flagged isWandererBot shows its skill at half alpha, while the
		// no-skill fallback always resets alpha to 1 so a reused row does not stay dimmed.
		if(monsterSkillLabel != null && monsterSkillLevelLabel != null)
		{
			var activeSkillData = string.IsNullOrEmpty(monsterArchetype.mActiveSkillID) ? null : SkillManager.GetInstance().GetActiveSkillForID(monsterArchetype.mActiveSkillID);
			
			if(activeSkillData != null)
			{
				monsterSkillLabel.Text = activeSkillData.name;
				monsterSkillLevelLabel.text = string.Format("{0}", monsterData.mActiveSkillLevel);
				
				var skillAlpha = isWandererBot ? 0.5f : 1.0f;
				GameUIUtility.SetAlphaRecursively(monsterSkillLabel.gameObject, skillAlpha);
				GameUIUtility.SetAlphaRecursively(monsterSkillLevelLabel.gameObject, skillAlpha);
			}
			else
			{
				monsterSkillLabel.Text = "スキルなし";
				monsterSkillLevelLabel.text = "-";
				GameUIUtility.SetAlphaRecursively(monsterSkillLabel.gameObject, 1.0f);
				GameUIUtility.SetAlphaRecursively(monsterSkillLevelLabel.gameObject, 1.0f);
			}
		}
		
		//アビリティ
		if(monsterAbilityLabel != null)
		{
			// Same pattern as the skill: an empty mPassiveSkillID means no lookup and the fallback
			// text at alpha 1.
			var passiveSkill = string.IsNullOrEmpty(monsterArchetype.mPassiveSkillID) ? null : SkillManager.GetInstance().GetPassiveSkillForID(monsterArchetype.mPassiveSkillID);
			
			if(passiveSkill != null)
			{
				monsterAbilityLabel.Text = passiveSkill.mName;
				GameUIUtility.SetAlphaRecursively(monsterAbilityLabel.gameObject, isWandererBot ? 0.5f : 1.0f);
			}
			else
			{
				monsterAbilityLabel.Text = "アビリティなし";
				GameUIUtility.SetAlphaRecursively(monsterAbilityLabel.gameObject, 1.0f);
			}
		}
		
		//アビリティ/スキル/ステータスとかセットし終わったらスッキリしよう
		needsToLayout = true;
	}
	
	void OnPress(bool isPress)
	{
	}
}
