/*
 * Deals elemental damage to the currently selected object if it is an enemy. The attack is the PvP
 * actor's rounded attack in PvP, or the last selected player monster's attack otherwise. That
 * attack is scaled by the modifier and then by the Lua multiplier.
 */
using UnityEngine;

public class GBElementAttackSingle : GambitCommand {
	public Element element;
	public float modifier;
	
	public GBElementAttackSingle () {}
	
	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		modifier = float.Parse(paramList[1]);
	}
	
	public override void PlayAction(){
		GameObject go = Labyrinth.GetInstance().selectedObject;
		// With nothing selected the command ends silently; a selected object without an Enemy
		// component plays the sound but takes no damage.
		if( go == null ){
			PlayNextCommand();
			return;
		}
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );
		
		Enemy enemy = go.GetComponent<Enemy>();
		if(enemy != null){
			
			int attackPower = 0;
			
			if( Labyrinth.GetInstance().IsPvp() ){
				PvPActor pvp  = GetComponent<PvPActor>();
				attackPower = Mathf.RoundToInt(pvp.GetAttack());
			}else{
				Player player = Player.GetInstance();
				attackPower = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
			}
			
			int attackDamage = (int)(attackPower * modifier);
			
			attackDamage = (int)(attackDamage * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));
			
			enemy.AddHealth( -attackDamage, true, element, true, 0, GetSkillID() );
		}
		PlayNextCommand();
	}

	public override void Log(){

	}
}
