/*
 * Deals a fixed amount of elemental damage, optionally ignoring defense, to every enemy in a
 * rectangle around a center tile, or to the PvP actor's skill targets in PvP. InitParams parses
 * the amount and scales it by the Lua multiplier once. PlayAction only chooses the targets and
 * applies that amount to each.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttackMultiStatic : GambitCommand{
	public Element element;
	public int damage;
	
	public bool bIgnoreDefense;

	public int extendX = 1;
	public int extendY = 1;

	public GBElementAttackMultiStatic(){
	}

	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		damage = int.Parse(paramList[1]);
		// Scaling happens when the parameters are read, not on each use, so a later change to the
		// Lua value does not affect an already initialized command.
		damage = (int)(damage * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));
		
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

		
		if( Labyrinth.GetInstance().IsPvp() ){
			PvPActor pvp  = GetComponent<PvPActor>();
			targetEnemies = pvp.GetSkillTargets();
		}else{
			
			Tile thisTile = null;
			// The center tile follows the selection mode, with Fog handled like Tile. With no
			// selected object the command ends early, after the sound has already played.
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
					
					// Redirecting through referenceTile and checking Contains means an enemy
					// reached from several tiles in the window takes the damage only once; only
					// each tile's first enemy counts.
					if( tt.GetObjectsOfType( TileObjectType.Enemy ).Count > 0 && targetEnemies.Contains( tt.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() ) == false ){
						
						targetEnemies.Add( tt.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() );
						
					}
				}
				
			}
		}
		
		for( int i = 0; i < targetEnemies.Count; i ++ ){
			targetEnemies[ i ].AddHealth( -damage, true, element, true, 0, GetSkillID(), false, bIgnoreDefense );
		}
		
		PlayNextCommand();
	}
	
	public override void Log(){

	}
}
