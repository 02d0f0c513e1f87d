/*
 * Plays a skill cut-in like the plain version, but picks one of two skill names. If an enemy with
 * a listed monster ID stands in a rectangle around the base tile, it shows targetSkillName;
 * otherwise it shows skillName. The parameters are "skill,targetSkill,extendX,extendY,id,id,...".
 * After a 0.5 second delay it always plays the full cut-in and sound and waits 2 seconds. A muted
 * enemy then ends the gambit; otherwise the chain continues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GBShowEnemySkillCutInForTarget : GambitCommand
{
	private const float duration = 2f;
	private string   skillName;
	private string 	 targetSkillName;
	private int 	 extendX;
	private int 	 extendY;
	private List<string> targetIDs = new List<string>();

	public GBShowEnemySkillCutInForTarget()
	{
		
	}
	
	public override void InitParams(string paramJson)
	{
		string[] splitted = paramJson.Split(new char[]{','});

		skillName = splitted[0];
		targetSkillName = splitted[1];
		// Four fields are needed, and fields three and four must be integers, or int.Parse and the
		// array indexing throw.
		extendX = int.Parse (splitted [2]);
		extendY = int.Parse (splitted [3]);
		if(splitted.Length > 4)
		{
			// Every field from the fifth onward is added as a monster ID. With none listed,
			// targetSkillName is never picked.
			for (int i = 4; i < splitted.Length; i++)
			{
				targetIDs.Add(splitted[i]);
			}
		}
	}
	
	public override void PlayAction()
	{
		player.allowRun = false;
		StartCoroutine("StartDelay");
	}
	
	private IEnumerator StartDelay()
	{
		yield return new WaitForSeconds(0.5f);
		
		
		StartCoroutine("StartSkillEffectSequence");
	}

	public bool CheckIncludingTargetInArea()
	{
		Labyrinth lab = Labyrinth.GetInstance();
		Tile baseTile = null;
		
		if (lab.mSelectTarget == SelectTarget.Enemy)
		{
			if(lab.selectedObject == null)
			{
				this.PlayNextCommand();
				return false;
			}
			baseTile = lab.selectedObject.GetComponent<Enemy>().parentTile;
			
		}
		else if(lab.mSelectTarget == SelectTarget.Tile)
		{
			if(lab.selectedObject == null)
			{
				this.PlayNextCommand();
				return false;
			}
			baseTile = lab.selectedObject.GetComponent<Tile>();
		}
		else
		{
			baseTile = Player.GetInstance().GetCurrentTile();
		}
		
		// extendX widens the rows and extendY widens the columns. Example: a base at (2,3) with
		// extendX 1 and extendY 2 scans rows 1–3 and columns 1–5, clipped to the 5×6 grid.
		int currentRow = (int) (baseTile.row - extendX);
		int currentCol = (int) (baseTile.col - extendY);
		
		List<Tile> blockedTile = new List<Tile>();
		List<Enemy> targetedEnemy = new List<Enemy>();
		for(int j = currentRow; j < baseTile.row + extendX + 1; j++)
		{
			for(int i = currentCol; i < baseTile.col + extendY + 1; i++)
			{
				if(j >= 0 && j < 5 && i >= 0 && i < 6)
				{
					blockedTile.Add(lab.mTiles[j, i].GetComponent<Tile>());
				}
			}
		}
		
		for(int i = 0; i < blockedTile.Count; i++)
		{
			if(blockedTile[i] != null)
			{
				var targetTile = blockedTile[i];
				// When a tile points to a reference tile, the occupant is read from that reference
				// tile instead.
				if(targetTile.referenceTile != null)
					targetTile = targetTile.referenceTile.GetComponent<Tile>();
				
				// Only the first enemy on each tile is counted, and Contains stops the same enemy
				// from being listed twice.
				if(targetTile.GetObjectsOfType(TileObjectType.Enemy).Count > 0 &&
				   !targetedEnemy.Contains(targetTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>()))
				{
					targetedEnemy.Add(targetTile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>());
				}
			}
		}
		bool hasTargetInArea = false;
		for(var i = 0; i < targetedEnemy.Count; i++)
		{
			foreach(string ID in targetIDs)
			{
				// One match anywhere is enough to return true.
				if(ID.Equals(targetedEnemy[i].mEnemyData.monsterID))
				{
					hasTargetInArea = true;
				}
			}
		}
		return hasTargetInArea;

	}
	
	private IEnumerator StartSkillEffectSequence()
	{
		SkillCutInController skillCutInController = FindObjectOfType(typeof(SkillCutInController)) as SkillCutInController;
		string displaySkillName;
		if(CheckIncludingTargetInArea())
		{
			displaySkillName = targetSkillName;
		}else
		{
			displaySkillName = skillName;
		}

		bool isEnemy = false;
		// isEnemy is true only when this object carries an Enemy, so the mute check is skipped for
		// the player side.
		if (GetComponent<Enemy>() != null) {
			Enemy enemy = GetComponent<Enemy>();
			skillCutInController.PlayEnemySkillCutIn (enemy.monsterID, displaySkillName, false);
			isEnemy = true;
		}	
		else {
			Player player = Player.GetInstance();
			Monster monster = player.monsters [player.mLastSelectedMonsterIndex].GetComponent<Monster> ();
			skillCutInController.PlayEnemySkillCutIn (monster.monsterArchetype.mID, displaySkillName, false);
		}
		
		AudioManager.GetInstance ().PlaySE ("SkillCutin", 1f, 1f, 0f, 0f);

		yield return new WaitForSeconds(2f);

		if( isEnemy )
		{
			Enemy enemy = GetComponent<Enemy>();
			if(enemy.IsMute())
			{
				MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(enemy.monsterID);
				
				string messageBody = string.Format("しかし *{0}* のスキルは封じられている！",
				                                   monsterArchetype.mName);
				InGameUIController.GetInstance().ShowPopup("", messageBody);
				this.player.allowRun = true;
				FinishGambit();
				yield break;
			}
		}

		this.player.allowRun = true;
		this.PlayNextCommand();
	}

}
