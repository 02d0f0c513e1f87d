/*
 * Deals elemental damage to every enemy on a chosen tile and the tiles around it, outside PvP.
 * InitParams reads an element name and a damage modifier from a comma-separated string. PlayAction
 * scales the last selected player monster's attack by that modifier and then by a Lua-supplied
 * multiplier. It then finds a center tile, gathers one enemy per tile around it, and damages each
 * enemy once. In PvP it hands off to the inherited all-targets attack instead, and every path ends
 * in PlayNextCommand so the command chain continues.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttack3X3 : GBElementAttackAll{
	public GBElementAttack3X3(){}

	public override void InitParams(string paramJson){
		// Expects at least two comma-separated fields, an element name and a float modifier such
		// as 1.5; a shorter string makes the index throw.
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		modifier = float.Parse(paramList[1]);
	}

	public override void PlayAction(){

		if( Labyrinth.GetInstance().IsPvp() ){
			//do a base element attack on skill target
			base.PlayAction();
			return;
		}
		
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );
		
		Labyrinth labyrinth = Labyrinth.GetInstance();
		Player player = Player.GetInstance();
		int playerAttack = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
		// Both casts truncate: attack 33 with modifier 1.5 gives 49, and a multiplier of 1.0 then
		// keeps 49.
		int attackDamage = (int)(playerAttack * modifier);
		
		attackDamage = (int)(attackDamage * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));
		Tile thisTile = null;
		
		// The center tile comes from the selection mode: the selected enemy's own tile, the
		// selected tile, or else the player's current tile. A missing selection skips the damage,
		// although the sound has already played.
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
		
		//surrounding tiles plus this one
		List<GameObject> surroundingTiles = labyrinth.GetSurroundingTiles( thisTile.row, thisTile.col, false );
		List<Enemy> targetEnemies = new List<Enemy>();
		
		for( int i = 0; i < surroundingTiles.Count; i ++ ){
			Tile st = surroundingTiles[ i ].GetComponent<Tile>();
			// Tiles with a referenceTile are redirected to it, and the Contains check means an
			// enemy reached through several tiles is damaged only once; only the first enemy on a
			// tile is taken.
			if( st.referenceTile != null ){
				st = st.referenceTile.GetComponent<Tile>();
			}
			if( st.GetObjectsOfType( TileObjectType.Enemy ).Count > 0 && targetEnemies.Contains( st.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() ) == false ){
				targetEnemies.Add( st.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() );
			}
		}
		
		// The center tile is checked directly, without the referenceTile redirect, and its enemy
		// is added only if the loop has not already collected it.
		if( thisTile.GetObjectsOfType( TileObjectType.Enemy ).Count > 0 && targetEnemies.Contains( thisTile.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() ) == false ){
			targetEnemies.Add( thisTile.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>() );
		}
		
		for( int i = 0; i < targetEnemies.Count; i ++ ){
			targetEnemies[ i ].AddHealth( -attackDamage, true, element, true, 0, GetSkillID() );
		}
		
		PlayNextCommand();
	}
	
	public override void Log(){
		
	}
}
