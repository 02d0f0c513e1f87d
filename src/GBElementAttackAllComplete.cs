/*
 * Reveals every closed tile that holds a monster, then deals elemental damage to the first enemy
 * on each monster tile, with no PvP branch. Damage is the last selected monster's attack times
 * modifier, then times the Lua-supplied multiplier, truncated at each step. InitParams reads the
 * element and the modifier from a comma-separated string.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttackAllComplete : GambitCommand {
	public Element element;
	public float modifier;
	
	public GBElementAttackAllComplete () {}
	
	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		modifier = float.Parse(paramList[1]);
	}
		
	public override void PlayAction(){
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );
		
		Player player = Player.GetInstance();
		int attackPower = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
		int attackDamage = (int)(attackPower * modifier);
		
		attackDamage = (int)(attackDamage * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));
		
		List<GameObject> expandTiles = Labyrinth.GetInstance().GetTilesWithMonsters();

		for( int i = 0; i < expandTiles.Count; i ++ ){
			
			Tile tile = expandTiles[ i ].GetComponent<Tile>();
			
			if( !tile.open ){
				tile.OpenTile( false, true, false, true, false, false, true );
			}
		}
		
		// The monster tiles are queried again after the opening pass rather than reusing the first
		// list, and each tile is checked for an enemy before index 0 is read.
		List<GameObject> enemyTiles = Labyrinth.GetInstance().GetTilesWithMonsters();
		for( int i = 0; i < enemyTiles.Count; i ++ ){
			Tile t = enemyTiles[ i ].GetComponent<Tile>();
			if( t.GetObjectsOfType( TileObjectType.Enemy ).Count > 0 ){
				Enemy e = t.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>();
				
				e.AddHealth( -attackDamage, true, element, true, 0, GetSkillID() );
			}
		}

		PlayNextCommand();
	}

	public override void Log(){

	}
}
