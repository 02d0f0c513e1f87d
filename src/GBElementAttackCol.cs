/*
 * Outside PvP, deals elemental damage to enemies in a horizontal band around a center tile on the
 * 5-row by 6-column grid; in PvP it falls back to the inherited all-targets attack. The band
 * reaches numCols columns on either side of the center and spans numExpansions rows: the center
 * row on the first pass, then one row below and one above on each further pass. Tiles are
 * collected without duplicates and redirected through referenceTile, and each distinct enemy found
 * is damaged once with the modifier-scaled attack.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttackCol : GBElementAttackAll{
	public int numCols = 4;
	private int numExpansions = 1;
	public GBElementAttackCol(){}
	
	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		modifier = float.Parse(paramList[1]);
		// The optional third and fourth fields set numCols and numExpansions; a value that fails
		// TryParse sets the field to 0, not back to its default.
		if( paramList.Length > 2 )
			int.TryParse( paramList[2], out numCols );
		
		if( paramList.Length > 3 )
			int.TryParse( paramList[3], out numExpansions );
	}
	
	public override void PlayAction(){
		
		if( Labyrinth.GetInstance().IsPvp() ){
			//do regular attack on the attack target if we are in the Pvp mode
			base.PlayAction();
			return;
		}
		
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );
		
		Labyrinth labyrinth = Labyrinth.GetInstance();
		Player player = Player.GetInstance();
		int playerAttack = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
		
		int attackDamage = (int)(playerAttack * modifier);
		
		attackDamage = (int)(attackDamage * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));

		
		Tile thisTile = null;
		
		if( labyrinth.mSelectTarget == SelectTarget.Enemy ){
			if( labyrinth.selectedObject == null ){
				PlayNextCommand();
				return;
			}
			thisTile = labyrinth.selectedObject.GetComponent<Enemy>().parentTile;
		}else if( labyrinth.mSelectTarget == SelectTarget.Tile ){
			if( labyrinth.selectedObject == null ){
				PlayNextCommand();
				return;
			}
			thisTile = labyrinth.selectedObject.GetComponent<Tile>();
		}else{
			thisTile = Player.GetInstance().GetCurrentTile();
		}
		
		List<Enemy> targetEnemies = new List<Enemy>();
		List<Tile> targetTiles		 = new List<Tile>();
		
		
		int currentRow = thisTile.row;
		for( int j = 0; j < numExpansions; j ++ ){
			
			// Pass j covers row row+j here and, for j above 0, row row-j further down; for
			// example, numExpansions 2 at row 2 covers rows 2, 3 and 1.
			currentRow = thisTile.row + j;
			for( int i = 0; i < numCols + 1; i ++ ){
				Tile t = null;
				Tile tt = null;
				
				// row+j never drops below the center row, so only the upper bound is checked. The
				// i>0 condition on the left side keeps the center column from being read twice.
				// With numCols 4 at column 1, the right side reaches columns 1 to 5 and the left
				// side only column 0.
				if( thisTile.col + i < 6 && currentRow < 5 ){
					t = labyrinth.mTiles[ currentRow, thisTile.col + i ].GetComponent<Tile>();
				}
				if( thisTile.col - i >= 0 && i > 0 && currentRow < 5 ){
					tt = labyrinth.mTiles[ currentRow, thisTile.col - i ].GetComponent<Tile>();
				}
				
				if( t != null && targetTiles.Contains( t ) == false ){
					targetTiles.Add( t );
				}
				if( tt != null && targetTiles.Contains( tt ) == false ){
					targetTiles.Add( tt );
				}
			}
			
			if( j > 0 ){
				currentRow = thisTile.row - j;
				for( int i = 0; i < numCols + 1; i ++ ){
					Tile t = null;
					Tile tt = null;
					
					// row-j never exceeds the center row, so only the lower bound is checked here.
					if( thisTile.col + i < 6 && currentRow >= 0 ){
						t = labyrinth.mTiles[ currentRow, thisTile.col + i ].GetComponent<Tile>();
					}
					if( thisTile.col - i >= 0 && i > 0 && currentRow >= 0 ){
						tt = labyrinth.mTiles[ currentRow, thisTile.col - i ].GetComponent<Tile>();
					}
				
					if( t != null && targetTiles.Contains( t ) == false ){
						targetTiles.Add( t );
					}
					if( tt != null && targetTiles.Contains( tt ) == false ){
						targetTiles.Add( tt );
					}
				}
			}
		}
		
		for( int i = 0; i < targetTiles.Count; i ++ ){
			if( targetTiles[ i ] != null ){

				Tile t = targetTiles[ i ];
				if( t.referenceTile != null ){
					t = t.referenceTile.GetComponent<Tile>();
				}
				
				if( t.GetObjectsOfType( TileObjectType.Enemy ).Count > 0 && targetEnemies.Contains( t.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() ) == false ){
					targetEnemies.Add( t.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() );
				}
			}
		}
		
		for( int i = 0; i < targetEnemies.Count; i ++ ){
			targetEnemies[ i ].AddHealth( -attackDamage, true, element, true, 0, GetSkillID() );
		}
		
		PlayNextCommand();
	}

	public override void Log(){

	}

}
