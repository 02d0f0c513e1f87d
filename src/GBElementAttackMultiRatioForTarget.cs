/*
 * Outside PvP, deals elemental damage to every enemy in a rectangle around a center tile. Enemies
 * whose monster ID is listed in targetIDs take one ratio of the player's attack, and all others
 * take another. In PvP it calls the inherited all-targets attack instead, which applies the
 * inherited modifier field rather than the ratios parsed here.
 */
using UnityEngine;
using System.Collections.Generic;


public class GBElementAttackMultiRatioForTarget : GBElementAttackAll{
	public float ratio;
	public float targetRatio;

	public bool bIgnoreDefense;

	/// <summary>
	/// Filled by InitParams from every field at index 6 onward; it starts empty and only grows, and
	/// an empty list sends every enemy to the plain ratio.
	/// </summary>
	public List<string> targetIDs = new List<string>();
	public int extendX = 1;
	public int extendY = 1;

	public GBElementAttackMultiRatioForTarget(){
	}
	
	public override void InitParams(string paramJson){
		string[] paramList = paramJson.Split(new char[]{ ',' });
		element = MonsterManager.GetElementTypeFromString(paramList[0]);
		ratio = float.Parse(paramList[1]);
		if( paramList.Length > 2 ){
			targetRatio = float.Parse( paramList[2] );
		}
		
		// The field order is element, ratio, targetRatio, defense flag, extendX, extendY, then any
		// number of monster IDs; targetRatio stays 0 when the third field is missing.
		if( paramList.Length > 3 ){
			bIgnoreDefense = bool.Parse( paramList[3] );
		}
		if( paramList.Length > 4 ){
			extendX = int.Parse( paramList[ 4 ] );
		}
		if( paramList.Length > 5 ){
			extendY = int.Parse( paramList[ 5 ] );
		}
		if( paramList.Length > 6 ){
			for( int i = 6; i < paramList.Length; i ++){
				targetIDs.Add( paramList[ i ] );
			}
		}
	}
	
	public override void PlayAction(){
		
		if( Labyrinth.GetInstance().IsPvp() ){
			base.PlayAction();
			return;
		}
		
		if( AudioManager.GetInstance() != null )
			AudioManager.GetInstance().PlaySE( "Damage" );
		
		
		Labyrinth labyrinth = Labyrinth.GetInstance();
		
		Tile thisTile = null;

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
		List<Enemy> targetEnemies = new List<Enemy>();

		// The window spans extendX rows and extendY columns on each side of the center, clipped to
		// rows 0 to 4 and columns 0 to 5.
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
		int playerAttack = player.monsters[player.mLastSelectedMonsterIndex].GetComponent<Monster>().attack;
		// The Lua multiplier scales the attack before either ratio is applied, truncating each
		// time.
		playerAttack = (int)(playerAttack * PLLuaManager.GetInstance().GetFunctionValue("_testSkillAttackDamageMultiplier"));

		for( int i = 0; i < targetEnemies.Count; i ++ ){

			string enemyID = targetEnemies[ i ].mEnemyData.monsterID;
			bool attackIt = false;

			// An enemy matches if its monsterID exactly equals any listed ID. With attack 100,
			// ratio 1.0 and targetRatio 2.0, a listed enemy takes 200 and any other takes 100.
			foreach( string s in targetIDs ){
				if( s.Equals( enemyID ) ){
					attackIt = true;
				}
			}
			
			int attackDamage = 0;
			
			if( attackIt ){
				attackDamage = (int)(playerAttack * targetRatio);

				targetEnemies[ i ].AddHealth( -attackDamage, true, element, true, 0, GetSkillID(), false, bIgnoreDefense );
			}else{
				attackDamage = (int)(playerAttack * ratio);
				targetEnemies[ i ].AddHealth( -attackDamage, true, element, true, 0, GetSkillID(), false, bIgnoreDefense );
			}
		}
		
		PlayNextCommand();
	}
	
	public override void Log(){
		
	}
}
