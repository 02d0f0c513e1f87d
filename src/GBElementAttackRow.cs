/*
 * Outside PvP, deals elemental damage to every enemy in the center tile's whole column plus a
 * vertical band around the center; in PvP it falls back to the inherited all-targets attack. The
 * band reaches numRows rows above and below the center and spans numExpansions columns: the center
 * column first, then one column right and one left on each further pass. Enemies from both scans
 * are merged without duplicates, and each takes the same modifier-scaled damage.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttackRow : GBElementAttackAll{
	public int numRows = 4;

	public int numExpansions = 1;

	public GBElementAttackRow(){}
	
	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		modifier = float.Parse(paramList[1]);
		
		// The optional fields set numRows and numExpansions; text that fails TryParse sets the
		// field to 0 rather than keeping 4 or 1.
		if( paramList.Length > 2 )
			int.TryParse( paramList[2], out numRows );
		
		if( paramList.Length > 3 )
			int.TryParse( paramList[3], out numExpansions );
	}
	
	public override void PlayAction(){
		
		if( Labyrinth.GetInstance().IsPvp() ){
			//do a basic attack on the attack target if we are in the Pvp mode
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
		
		//all enemies in the column
		for( int i = 0; i < 5; i ++ ){
			// This column scan reads each tile directly, without following referenceTile as the
			// band scan below does.
			Tile t = labyrinth.mTiles[ i, thisTile.col ].GetComponent<Tile>();
			if( t.GetObjectsOfType( TileObjectType.Enemy ).Count > 0 ){
				Enemy columnEnemy = t.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>();
				if( targetEnemies.Contains( columnEnemy ) == false ){
					targetEnemies.Add( columnEnemy );
				}
			}
		}
		
		List<Tile> targetTiles			= new List<Tile>();
		
		int currentCol = thisTile.col;
		
		for( int j = 0; j < numExpansions; j ++ ){
			
			// Pass j covers column col+j and, for j above 0, column col-j; for example,
			// numExpansions 2 at column 3 covers columns 3, 4 and 2, with rows clipped to 0 to 4.
			currentCol = thisTile.col + j;
			for( int i = 0; i < numRows + 1; i ++ ){
				Tile t = null;
				Tile tt = null;
				
				// col+j is never left of the center, so only the upper column bound is checked. At
				// i 0 both sides read the center row, and the Contains checks add it only once.
				if( thisTile.row + i < 5 && currentCol < 6 ){
					t = labyrinth.mTiles[ thisTile.row + i, currentCol ].GetComponent<Tile>();
				}
				if( thisTile.row - i >= 0  && currentCol < 6 ){
					tt = labyrinth.mTiles[ thisTile.row - i, currentCol ].GetComponent<Tile>();
				}
				
				if( t != null && targetTiles.Contains( t ) == false ){
					targetTiles.Add( t );
				}
				if( tt != null && targetTiles.Contains( tt ) == false ){
					targetTiles.Add( tt );
				}
			}
		
			if( j > 0 ){
				currentCol = thisTile.col - j;
				for( int i = 0; i < numRows + 1; i ++ ){
					Tile t = null;
					Tile tt = null;
					
					// col-j is never right of the center column, so only the lower column bound is
					// checked.
					if( thisTile.row + i < 5   && currentCol >= 0 ){
						t = labyrinth.mTiles[ thisTile.row + i, currentCol ].GetComponent<Tile>();
					}
					if( thisTile.row - i >= 0 && currentCol >= 0 ){
						tt = labyrinth.mTiles[ thisTile.row - i, currentCol ].GetComponent<Tile>();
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
		
		// With attack 100, modifier 1.2 and multiplier 1.0, each of these enemies loses 120.
		for( int i = 0; i < targetEnemies.Count; i ++ ){
			targetEnemies[ i ].AddHealth( -attackDamage, true, element, true, 0, GetSkillID() );
		}
		
		PlayNextCommand();
	}

	public override void Log(){

	}

}
