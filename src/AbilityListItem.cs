/*
 * Fills one ability row: a non-null passive skill shows its name and description, with a PvP
 * description from Lua replacing the normal one when set; a null skill shows only the empty label.
 */
using UnityEngine;

public class AbilityListItem : MonoBehaviour
{
	[SerializeField]
	private UISysFontLabel nameLabel;
	[SerializeField]
	private UISysFontLabel descriptionLabel;
	[SerializeField]
	private UISysFontLabel emptyLabel;
	
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	public void SetAbility(PassiveSkill passiveSkill, bool isNotFriendBot)
	{
		if(passiveSkill != null)
		{
			var pvpDescription = (string)null;
			if(PvpDataMngr.GetInstance().IsPvp())
			{
				//PvPの場合は新しい説明文で上書きする
				var pvpDescriptionKey = "PassiveSkills." + passiveSkill.mID + ".PvPDescription";
				pvpDescription = ABGLuaManager.LuaToCSharpStringConverter(PLLuaManager.GetInstance().GetStringValue(pvpDescriptionKey, string.Empty));
			}
			
			nameLabel.gameObject.SetActive(true);
			nameLabel.Text = passiveSkill.mName;
			
			descriptionLabel.gameObject.SetActive(true);
			descriptionLabel.Text = string.IsNullOrEmpty(pvpDescription) ? passiveSkill.mDescription : pvpDescription;
			
			emptyLabel.gameObject.SetActive(false);
		}
		else
		{
			nameLabel.gameObject.SetActive(false);
			descriptionLabel.gameObject.SetActive(false);
			emptyLabel.gameObject.SetActive(true);
			
			// isNotFriendBot picks between the not-a-friend message and the plain no-ability text.
			emptyLabel.Text = isNotFriendBot ? "フレンドではないのでスキルとアビリティは使えません" : "アビリティなし";
		}
	}
}
