/*
 * Deals elemental damage, as a ratio of the attacker's attack, to every enemy in a rectangle
 * around a center tile, with an optional defense bypass. In PvP the targets come from the PvPActor
 * instead: only its skill target when both extents are 0, otherwise its skill target list. Unlike
 * the modifier-based attacks, the Lua multiplier is applied to the attack before the ratio.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttackMultiRatio : GambitCommand{
	public Element element;
	public float ratio;
	public bool bIgnoreDefense;

	public int extendX = 1;
	public int extendY = 1;

	public GBElementAttackMultiRatio(){
	}
	
	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		ratio = float.Parse(paramList[1]);
		// The fields after the ratio are optional and positional: defense flag, then extendX, then
		// extendY. Setting an extent therefore requires giving the flag first.
		if( paramList.Length > 2 ){
			bIgnoreDefense = bool.Parse( paramList[2] );
		}
		if( paramList.Length > 3 ){
			extendX = int.Parse( paramList[ 3 ] );
		}
		if( paramList.Length > 4 ){
			extendY = int.Parse( paramList[ 4 ] );
		}
	}



	public override void PlayAction(){
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );
		
		Labyrinth labyrinth = Labyrinth.GetInstance();
		
		List<Enemy> targetEnemies = new List<Enemy>();
		
		int playerAttack = 0;
		if( Labyrinth.GetInstance().IsPvp() ){
			
			PvPActor pvp  = GetComponent<PvPActor>();
			playerAttack = Mathf.RoundToInt(pvp.GetAttack());
			
			if( extendX == 0 && extendY == 0 ){
				targetEnemies.Add( pvp.skillTarget as Enemy);
			}
			else{
				targetEnemies = pvp.GetSkillTargets();
			}
			
		}else{
			
			Tile thisTile = null;
			// The center tile is the selected enemy's tile, the selected tile in Tile or Fog mode,
			// or the player's current tile. A missing selection ends the command with no damage.
			if( labyrinth.mSelectTarget == SelectTarget.Enemy ){
				if( labyrinth.selectedObject == null ){
					PlayNextCommand();
					return;
				}
				thisTile = labyrinth.selectedObject.GetComponent<Enemy>().parentTile;
			}else if( labyrinth.mSelectTarget == SelectTarget.Tile || labyrinth.mSelectTarget == SelectTarget.Fog ){
				if( labyrinth.selectedObject == null ){
					PlayNextCommand();
					return;
				}
				thisTile = labyrinth.selectedObject.GetComponent<Tile>();
			}else{
				thisTile = Player.GetInstance().GetCurrentTile();
			}
			
			// extendX widens over rows and extendY over columns. At row 2, column 3 with both set
			// to 1, the window is rows 1 to 3 by columns 2 to 4, nine tiles. It is clipped to the
			// 5 by 6 grid, so a corner tile gets four.
			int posX = thisTile.row - extendX;
			int posY = thisTile.col - extendY;
			
			List<Tile> targetTiles = new List<Tile>();

			for( int i = posX; i < thisTile.row + extendX + 1; i++ ){
				for( int j = posY; j < thisTile.col + extendY + 1; j ++ ){
					if( i >= 0 &&  i < 5 && j >= 0 && j < 6 ){
						targetTiles.Add( labyrinth.mTiles[ i, j ].GetComponent<Tile>() );
					}
				}
			}
			
			for( int i = 0; i < targetTiles.Count; i ++ ){
				
				if( targetTiles[ i ] != null ){
					
					Tile tt = targetTiles[ i ];
					if( tt.referenceTile != null ){
						tt = tt.referenceTile.GetComponent<Tile>();
					}
					
					if( tt.GetObjectsOfType( TileObjectType.Enemy ).Count > 0 && targetEnemies.Contains( tt.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() ) == false ){
						targetEnemies.Add( tt.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() );
					}
					
				}
				
			}
			
			Player player = Player.GetInstance();
			playerAttack = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
		}
		
		// The multiplier comes first and the ratio second, each truncated: attack 33 with
		// multiplier 1.0 and ratio 1.5 deals 49.
		playerAttack = (int)(playerAttack * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));


		for( int i = 0; i < targetEnemies.Count; i ++ ){

			int attackDamage = 0;
			
			attackDamage = (int)(playerAttack * ratio);
			
			targetEnemies[ i ].AddHealth( -attackDamage, true, element, true, 0, GetSkillID() , false, bIgnoreDefense );
		}
		
		PlayNextCommand();
	}
	
	public override void Log(){

	}
}
