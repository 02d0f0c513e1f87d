/*
 * Base element attack that hits every enemy at once: in PvP the actor's skill targets, otherwise
 * the first enemy on each labyrinth tile that holds one. Damage is the attacker's attack times
 * modifier, then times the Lua-supplied multiplier, and the same value is applied to each target.
 * Several area attacks inherit from it, reuse the element and modifier fields it declares, and
 * call its PlayAction as their PvP fallback.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttackAll : GambitCommand {
	public Element element;
	public float modifier;

	public GBElementAttackAll () {}

	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		modifier = float.Parse(paramList[1]);
	}
	
	public override void PlayAction(){
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );

		int attackPower = 0;
		
		// In PvP the attack comes from the PvPActor on the same GameObject, rounded to the nearest
		// int; elsewhere it is the last selected player monster's attack.
		if( Labyrinth.GetInstance().IsPvp() ){
			PvPActor pvp  = GetComponent<PvPActor>();
			attackPower = Mathf.RoundToInt(pvp.GetAttack());
		}else{
			Player player = Player.GetInstance();
			attackPower = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
		}
		
		int attackDamage = (int)(attackPower * modifier);
		
		attackDamage = (int)(attackDamage * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));
		
		System.Collections.Generic.List<Enemy> enemies = new System.Collections.Generic.List<Enemy>();

		if( Labyrinth.GetInstance().IsPvp() ){
			
			PvPActor pvp  = GetComponent<PvPActor>();
			
			enemies = pvp.GetSkillTargets();
			
		}else{
			
			List<GameObject> enemyTiles = Labyrinth.GetInstance().GetTilesWithObjectTypes( TileObjectType.Enemy );
			for( int i = 0; i < enemyTiles.Count; i ++ ){
				Tile t = enemyTiles[ i ].GetComponent<Tile>();
				// Only the first enemy on each tile is hit.
				Enemy e = t.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>();
				enemies.Add( e );
			}

		}
		
		foreach( Enemy e in enemies ){
			e.AddHealth( -attackDamage, true, element, true, 0, GetSkillID() );
		}
		
		PlayNextCommand();
	}

	public override void Log(){

	}
}
