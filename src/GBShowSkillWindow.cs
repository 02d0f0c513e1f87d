/*
 * Shows a skill message window with replacement tokens filled in, then moves straight on to the
 * next command.
 */
using UnityEngine;

public class GBShowSkillWindow : GambitCommand {

	public string text;

	public float duration;
	
	
	public override void InitParams(string paramJson)
	{
		text = string.Empty;
		duration = 2.0f;
		
		// , で分割する
		string[] paramArray = paramJson.Split(new char[] { ',' } , 2);

		try
		{
			if(paramArray.Length >= 1){
				text = paramArray[0].Replace("|", "\n");
			}
					
			if(paramArray.Length >= 2)
			{
				duration = float.Parse(paramArray[1]);
			}
				
				
		}
		catch
		{
			Debug.LogWarning("Parse error.");
		}
	
	}

	public override void  PlayAction()
	{
		TextReplacements.UpdateDictionary();	//置き換えリストを更新
		string formatted = TextFormatter.Format(text,TextReplacements.GetDictionary());
		text = formatted;

		InGameUIController.GetInstance().ShowSkillWindow(text,duration,null,true);	

		PlayNextCommand();
	}
	
}
