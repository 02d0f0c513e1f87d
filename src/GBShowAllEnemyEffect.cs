/*
 * Plays an effect over every enemy, then continues the chain. Outside PvP it covers every tile
 * holding an enemy; in PvP it covers every skill target. Each effect is spawned under
 * TopUIEffectController, placed at the enemy sprite's centre, and destroyed after 5 seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBShowAllEnemyEffect : GambitCommand {

	public int index;
	private string prefabName;
	public Object resource;
	private bool isRequredSound;
	
	public GBShowAllEnemyEffect () {}
	
	/// <summary>
	/// Params are "effect index or ID, sound flag". "3,true" is looked up as index 3, and only
	/// lowercase "true" enables sound.
	/// </summary>
	public override void InitParams(string paramJson){
		
		
		string[] subParams = paramJson.Split(',');
		
		if(subParams.Length>1)
		{
			if(subParams[1]=="true")
			{
				isRequredSound = true;
			}else{
				isRequredSound = false;
			}
		}else{
			isRequredSound = false;
		}
		base.InitParams( paramJson );
		if (int.TryParse (subParams [0], out index)) {
						var entry = GambitEffectManager.GetInstance ().GetEntryByIndex (index);
						resource = entry != null ? entry.effectObject : null;
				} else {
						var entry = GambitEffectManager.GetInstance ().GetEntryByID (subParams [0]);
						resource = entry != null ? entry.effectObject : null;
				}
		if(resource == null)
		{
			resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;
		}
	}
	
	public override void PlayAction(){
		List<GameObject> enemyTiles = new List<GameObject> ();

		if(Labyrinth.GetInstance().IsPvp()){
			PvPActor pvpActor = GetComponent<PvPActor>();
			// The foreach casts each skill target to PvPActor.
			foreach(PvPActor target in pvpActor.GetSkillTargets()){
				enemyTiles.Add(target.gameObject);
			}
		}else{
			enemyTiles = Labyrinth.GetInstance().GetTilesWithObjectTypes(TileObjectType.Enemy); 
		}

		for (int i = 0; i < enemyTiles.Count; i++) {
			Tile tile = enemyTiles[i].GetComponent<Tile>();

			Vector3 center = Vector3.zero;
			Enemy enemyObject = enemyTiles[i].GetComponent<Enemy>();
			// A tile carries no Enemy component itself, so the first enemy object on that tile is
			// used instead.
			if(enemyObject == null && tile != null){
				enemyObject = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
			}
			if (enemyObject) {
				center = new Vector3 (enemyObject.GetCenterOfSpriteInWorldPosition ().x, enemyObject.GetCenterOfSpriteInWorldPosition ().y, transform.position.z);
			} else {
				// Without any Enemy, the object's own local position is the fallback.
				center = enemyTiles[i].transform.localPosition;
			}
			// Depth is zeroed in world space, then zeroed again in local space after parenting.
			center.z = 0;

			//Effect
			GameObject effect = Instantiate (resource) as GameObject;
			effect.transform.parent = TopUIEffectController.GetInstance().transform;
			effect.transform.position = center;
			Vector3 localPosition = effect.transform.localPosition;
			localPosition.z = 0;
			effect.transform.localPosition = localPosition;
			effect.transform.localScale = Vector3.one;
			// Only the first effect may play sound, so at most one sound plays per action.
			if(i==0){
				EffectAudioPlayer  effectAudioPlayer = effect.GetComponent<EffectAudioPlayer>();
				if(effectAudioPlayer && isRequredSound){
					effectAudioPlayer.PlaySE();
					
				}
			}
			Destroy (effect, 5f);
		}
		
		PlayNextCommand ();
	}
	
	
	
	
	public override void Log(){
		Debug.Log("PlayGambitShowEffect :" + index);
	}
}
