/*
 * An ability popup that sets its icon sprite and label text from a passive skill; a null skill
 * leaves both unchanged.
 */
using UnityEngine;

public class MonsterSlotPopupAbility : MonsterSlotPopup
{
	// アイコンのスプライト
	[SerializeField] UISprite iconSprite;

	// ラベル
	[SerializeField] UISysFontLabel label;
	
	// アビリティをセットする
	public void SetAbility(PassiveSkill passiveSkill)
	{
		if(passiveSkill != null)
		{
			iconSprite.spriteName = passiveSkill.icon;
			label.Text = passiveSkill.iconText;
		}
	}
}
