/*
 * Deals a fixed amount of elemental damage to every enemy, independent of any monster's attack. In
 * PvP the targets are the actor's skill targets; otherwise they are the first enemy on each tile
 * that holds one. The optional third parameter lets the hit ignore defense.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBElementAttackAllStatic : GambitCommand {
	public Element element;
	public int damage;

	public bool bIgnoreDefense;

	public GBElementAttackAllStatic () {}

	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		damage = int.Parse(paramList[1]);
		// The Lua multiplier is applied once here, when the parameters are read, so damage is
		// already scaled when PlayAction runs; for example, 200 times 1.5 stores 300.
		damage = (int)(damage * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));
		
		if( paramList.Length > 2 ){
			bIgnoreDefense = bool.Parse( paramList[2] );
		}
		
	}
	
	public override void PlayAction(){
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );
		
		List<Enemy> targets = new List<Enemy>();
		if (Labyrinth.GetInstance().IsPvp()){
			PvPActor pvp  = GetComponent<PvPActor>();
			targets = pvp.GetSkillTargets();
		}else{
			List<GameObject> enemyTiles = Labyrinth.GetInstance().GetTilesWithObjectTypes( TileObjectType.Enemy );
			for( int i = 0; i < enemyTiles.Count; i ++ ){
				Tile t = enemyTiles[ i ].GetComponent<Tile>();
				Enemy e = t.GetObjectsOfType( TileObjectType.Enemy )[ 0 ].GetComponent<Enemy>();
				targets.Add( e );
			}
		}
		
		foreach(Enemy t in targets){
			if( t != null ){
				t.AddHealth( -damage, true, element, true, 0, GetSkillID() , false, bIgnoreDefense );
			}
		}
		PlayNextCommand();
	}

	public override void Log(){

	}
}
