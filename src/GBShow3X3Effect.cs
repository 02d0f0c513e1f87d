/*
 * Plays a visual effect on a centre tile and on the tiles around it, then continues the chain.
 * InitParams resolves the effect prefab from GambitEffectManager and reads an optional sound flag.
 * PlayAction picks the centre and its neighbours and spawns one effect on each under
 * TopUIEffectController. Each effect is destroyed after 5 seconds. Only the centre's effect can
 * play sound.
 */
using UnityEngine;
using System.Collections.Generic;


public class GBShow3X3Effect : GambitCommand {

	public int index;
	private string prefabName;
	public Object resource;
	private bool isRequredSound;
	
	public GBShow3X3Effect () {}
	
	public override void InitParams(string paramJson){
		
		
		string[] subParams = paramJson.Split(',');
		
		if(subParams.Length>1)
		{
			// Only the exact lowercase "true" enables sound; "True" or "1" leave it off.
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
		// The first sub-parameter is parsed as an index; otherwise it is looked up as an
		// ID.
		if (int.TryParse (subParams [0], out index)) {
						var entry = GambitEffectManager.GetInstance ().GetEntryByIndex (index);
						resource = entry != null ? entry.effectObject : null;
				} else {
						var entry = GambitEffectManager.GetInstance ().GetEntryByID (subParams [0]);
						resource = entry != null ? entry.effectObject : null;
				}
		// An unknown index or ID falls back to the entry at index 0.
		if(resource == null)
		{
			resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;
		}
	}
	
	public override void PlayAction(){
		Labyrinth labyrinth = Labyrinth.GetInstance ();
		Tile center = null;
		List<GameObject> openTiles = null;

		if (Labyrinth.GetInstance().IsPvp()) {
			openTiles = new List<GameObject>();
			
			PvPActor pvpActor = GetComponent<PvPActor>();
			List<Enemy> targets = pvpActor.GetSkillTargets();
			for(int i=0; i < targets.Count ; i++){
				// In PvP the centre is also in openTiles, so it gets one effect in this list's
				// loop and another in the centre step below.
				openTiles.Add(targets[i].gameObject);
				// The middle target becomes the centre: 3 targets give floor(2/2) = 1, and 4 give
				// floor(1.5) = 1.
				if(i == Mathf.FloorToInt((targets.Count - 1 )/2.0f)){
					center = targets[i].GetComponent<Tile>();
				}
			}
		}else{
			// With nothing selected in enemy or tile/fog mode, no effect is shown and the chain
			// continues.
			if (labyrinth.mSelectTarget == SelectTarget.Enemy) {
				if (labyrinth.selectedObject == null) {
					PlayNextCommand ();
					return;
				}
				center = labyrinth.selectedObject.GetComponent<Enemy> ().parentTile;
			} else if (labyrinth.mSelectTarget == SelectTarget.Tile || labyrinth.mSelectTarget == SelectTarget.Fog) {
				if (labyrinth.selectedObject == null) {
					PlayNextCommand ();
					return;
				}
				center = labyrinth.selectedObject.GetComponent<Tile> ();
			} else {
				center = Player.GetInstance ().GetCurrentTile ();
			}
			// Neighbours are looked up from the centre's row and column.
			openTiles = labyrinth.GetSurroundingTiles (center.row, center.col, false);
		}

		Tile tile = null;
		GameObject effect = null;
		Vector3 tileCenter = Vector3.zero;
		
		//Surrounding tiles
		for (int i = 0; i < openTiles.Count; i++) {
			tile = openTiles [i].GetComponent<Tile> ();
			//Effect
			effect = Instantiate (resource) as GameObject;
			effect.transform.parent = TopUIEffectController.GetInstance().transform;
			if(Labyrinth.GetInstance().IsPvp()){
				PvPActor pvpActor = tile.GetComponent<PvPActor>();
				tileCenter = pvpActor.GetCenterPositionInWorld();
			}else{
				tileCenter = labyrinth.mTiles [tile.row, tile.col].transform.position;
			}
			// Depth is zeroed in world space, then zeroed again in local space after reparenting
			// under the overlay.
			tileCenter.z = 0;
			effect.transform.position = tileCenter;
			effect.transform.localPosition = new Vector3(effect.transform.localPosition.x, effect.transform.localPosition.y, 0f);
			effect.transform.localScale = Vector3.one;
			Destroy (effect, 5f);
		}
		
		//Center
		tile = center;
		effect = Instantiate (resource) as GameObject;
		effect.transform.parent = TopUIEffectController.GetInstance().transform;
		if(Labyrinth.GetInstance().IsPvp()){
			PvPActor pvpActor = tile.GetComponent<PvPActor>();
			tileCenter = pvpActor.GetCenterPositionInWorld();
		}else{
			tileCenter = labyrinth.mTiles [tile.row, tile.col].transform.position;
		}
		tileCenter.z = 0;
		effect.transform.position = tileCenter;
		effect.transform.localPosition = new Vector3(effect.transform.localPosition.x, effect.transform.localPosition.y, 0f);
		effect.transform.localScale = Vector3.one;
		EffectAudioPlayer  effectAudioPlayer = effect.GetComponent<EffectAudioPlayer>();
		// Sound plays only when the prefab carries an EffectAudioPlayer and the flag was set.
		if(effectAudioPlayer && isRequredSound){
			effectAudioPlayer.PlaySE();
			
		}
		Destroy (effect, 5f);
		
		PlayNextCommand ();
	}
	
	
	
	
	public override void Log(){
		Debug.Log("PlayGambitShowEffect :" + index);
	}
}
