/*
 * Shows one of two skill window messages, depending on whether an enemy with a listed monster ID
 * stands in a rectangle of tiles around the current target. InitParams fills the text, duration,
 * alternative text, area sizes and ID list from comma-separated parameters. PlayAction calls
 * CheckIncludingTargetInArea to choose the text, fills in replacement tokens, shows the window and
 * then moves to the next command.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBShowSkillWindowForTarget : GambitCommand {
	
	public string text;
	public float duration;
	public string targetText;
	
	/// <summary>
	/// Every parameter from the sixth onward is a monster ID to look for.
	/// </summary>
	public List<string> targetIDs = new List<string>();
	
	public int extendX = 0;
	public int extendY = 0;
	
	public override void InitParams(string paramJson)
	{
		text = string.Empty;
		duration = 2.0f;
		
		string[] paramArray = paramJson.Split(',');

		
		// A parse failure stops reading at that point, so the fields after it keep their previous
		// values.
		try{
			if(paramArray.Length >= 1){
				text = paramArray[0].Replace("|", "\n");
			}
			
			if(paramArray.Length >= 2)
			{

				duration = float.Parse(paramArray[1]);
			}
			
			if(paramArray.Length >= 3)
			{
				targetText = paramArray[2].Replace("|", "\n");
			}
			
			if(paramArray.Length >= 4)
			{
				extendX = int.Parse(paramArray[3]);
			}
			
			if(paramArray.Length >= 5)
			{
				extendY = int.Parse(paramArray[4]);
			}
			
			
			if(paramArray.Length >= 6)
			{
				for(int i = 5; i < paramArray.Length ; i++)
				{
					targetIDs.Add(paramArray[i]);
				}
			}
			
			
			
		}
		catch
		{
			Debug.LogWarning("Parse error.");
		}
		
	}
	
	public override void  PlayAction()
	{
		
		string showText;
		
		// targetText is shown when a listed monster is in the area, and text otherwise.
		if(CheckIncludingTargetInArea())
		{
			showText = targetText;
		}
		else
		{
			showText = text;
		}
		
		TextReplacements.UpdateDictionary();	//置き換えリストを更新
		string formatted = TextFormatter.Format(showText,TextReplacements.GetDictionary());
		showText = formatted;

		InGameUIController.GetInstance().ShowSkillWindow(showText,duration,null,false);
		
		PlayNextCommand();
	}
	
	//ここにターゲットに指定したキャラクターがいるか検索。ぬ。
	public bool CheckIncludingTargetInArea()
	{
		Labyrinth lb = Labyrinth.GetInstance();
		Tile centerTile = null;
		int tileRow,tileCol,tileRowEnd,tileColEnd;


		int dx;
		int dy;
		
		// Only Enemy and Tile modes read the selection; any other mode centres on the player's
		// tile.
		if(lb.mSelectTarget == SelectTarget.Enemy)
		{
			if(lb.selectedObject == null) 
			{
				PlayNextCommand();
				return false;
			}

			Enemy enemy = lb.selectedObject.GetComponent<Enemy>();
			dx = enemy.parentTile.col;
			dy = enemy.parentTile.row;

			// extendX widens the row range and extendY the column range, each on both sides. For
			// example, a centre at row 1, column 0 with both set to 1 gives rows 0..2 and columns
			// -1..1, which the bounds check below cuts to six tiles.
			tileRow = dy - extendX;
			tileRowEnd =  dy + extendX + 1;
			tileCol = dx - extendY;
			tileColEnd = dx + extendY + 1;

		}
		else if(lb.mSelectTarget == SelectTarget.Tile)
		{
			if(lb.selectedObject == null) 
			{
				PlayNextCommand();
				return false;
			}
			centerTile = lb.selectedObject.GetComponent<Tile>();
			dx = centerTile.col;
			dy = centerTile.row;
			
			tileRow = dy - extendX;
			tileRowEnd =  dy + extendX + 1;
			tileCol = dx - extendY;
			tileColEnd = dx + extendY + 1;

		}
		else
		{
			centerTile = Player.GetInstance().GetCurrentTile();
			dx = centerTile.col;
			dy = centerTile.row;
			
			tileRow = dy - extendX;
			tileRowEnd =  dy + extendX + 1;
			tileCol = dx - extendY;
			tileColEnd = dx + extendY + 1;
		}
		

		//TileList
		List<Tile> tileList =  new List<Tile>(); 
		for(int i = tileRow; i < tileRowEnd; i++)
		{
			for(int j = tileCol; j < tileColEnd ; j++)
			{
				if(i >= 0 && i < 5  && j >= 0 && j < 6)
				{
					tileList.Add(lb.mTiles[i,j].GetComponent<Tile>());
				}
			}
		}
		
		
		List<Enemy> enemyList = new List<Enemy>();
		
		
		for(int i = 0; i < tileList.Count ; i++)
		{
			if(tileList[i]!=null)
			{
				Tile ct = tileList[i];
				
				//ドア付きだったら基板を参照する
				if(ct.referenceTile != null)
				{
					ct = ct.referenceTile.GetComponent<Tile>();
				}
				
				// Only the first enemy object of each tile counts. The Contains check keeps an
				// enemy reached through two tiles from being listed twice.
				if(ct.GetObjectsOfType(TileObjectType.Enemy).Count > 0 && !enemyList.Contains(ct.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>()))
					enemyList.Add(ct.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>());
			}
			
			
		}
		

		bool isJudge = false;
		// The result is true if any listed enemy's monster ID equals any target ID, compared
		// exactly and case-sensitively.
		for(int i = 0; i < enemyList.Count ;i++)
		{
			foreach(var id in targetIDs)
			{
				if(id.Equals(enemyList[i].mEnemyData.monsterID))
				{
					isJudge = true;
				}
			}
		}
		
		
		return isJudge;
	
	}
	
}
