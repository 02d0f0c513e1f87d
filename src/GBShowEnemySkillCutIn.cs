/*
 * Plays a skill cut-in for the Enemy on this object, or for the player's last selected monster,
 * and blocks running while it plays. PlayAction starts StartDelay, which after a zero-second wait
 * starts StartSkillEffectSequence by name. When the cut-in time ends, a muted enemy shows a popup
 * and the gambit is finished. In all other cases the chain continues.
 */
using System.Collections;
using UnityEngine;

public class GBShowEnemySkillCutIn : GambitCommand
{
	private const float SkillCutinDuration = 2f;
	private const float ShortSkillCutinDuration = 0.3f;
	private string   skillName;
	
	
	public GBShowEnemySkillCutIn()
	{
		
	}
	
	public override void InitParams(string paramJson)
	{
		skillName = paramJson;
	}

	public override void PlayAction()
	{
		player.allowRun = false;
		StartCoroutine("StartDelay");

	}

	private IEnumerator StartDelay()
	{
		yield return new WaitForSeconds(0.0f);

		StartCoroutine("StartSkillEffectSequence");
	}
	
	private IEnumerator StartSkillEffectSequence()
	{
		bool isEnemy = GetComponent<Enemy>() != null;
		
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		// The short cut-in is used only on the player side, and only when the profile's skillCutin
		// preference is off. Enemies always get the full version.
		bool shortCutIn = !currentProfile.preferences.skillCutin && !isEnemy;
		
		SkillCutInController skillCutInController = FindObjectOfType(typeof(SkillCutInController)) as SkillCutInController;
		if (GetComponent<Enemy>() != null)
		{
			Enemy enemy = GetComponent<Enemy>();
			skillCutInController.PlayEnemySkillCutIn(enemy.monsterID, skillName, shortCutIn);
		}	
		else
		{
			Player player = Player.GetInstance();
			Monster monster = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>();
			skillCutInController.PlayEnemySkillCutIn(monster.monsterArchetype.mID, skillName, shortCutIn);
		}

		// The cut-in sound plays only with the full version.
		if (!shortCutIn) {
			AudioManager.GetInstance().PlaySE("SkillCutin", 1f, 1f, 0.0f, 0.0f);
		}

		// The wait is 0.3 seconds for the short cut-in and 2 seconds for the full one.
		yield return new WaitForSeconds(shortCutIn ? ShortSkillCutinDuration : SkillCutinDuration);

		if( isEnemy )
		{
			Enemy enemy = GetComponent<Enemy>();
			if(enemy.IsMute())
			{
				MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(enemy.monsterID);
				
				// The popup names the muted monster by its archetype name.
				string messageBody = string.Format("しかし *{0}* のスキルは封じられている！",
				                                   monsterArchetype.mName);
				InGameUIController.GetInstance().ShowPopup("", messageBody);
				// Running is allowed again on this exit as well as on the normal exit below.
				this.player.allowRun = true;
				FinishGambit();
				yield break;
			}
		}
		this.player.allowRun = true;
		this.PlayNextCommand();
	}
}
