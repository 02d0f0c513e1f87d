/*
 * Spawns effects at one or more world positions, with no vertical lift. Outside PvP it uses a
 * single position at the player's sprite. In PvP it walks the caster's skill targets and collects
 * positions from them. Each copy is removed after 5 seconds, and the chain then continues.
 */
using System.Collections.Generic;
using UnityEngine;

public class GBShowPlayerEffectAbsolute : GambitCommand {
	public int index;
	
	private string prefabName;
	public Object resource;

	private bool isRequredSound;
	
	public GBShowPlayerEffectAbsolute()
	{
		
	}
	
	public override void InitParams(string paramJson)
	{
		string[] splitted = paramJson.Split (new char[]{ ',' });
		
		if(splitted.Length > 1)
		{
			if(splitted[1] == "true")
			{
				isRequredSound = true;
			}else
			{
				isRequredSound = false;
			}
			
		}
		else
		{
			isRequredSound = false;
		}

		base.InitParams(paramJson);
		
		if(int.TryParse(splitted[0],out index))
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByIndex(index);
			resource = entry != null ? entry.effectObject : null;
		}
		else
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByID(splitted[0]);
			resource = entry != null ? entry.effectObject : null;
		}
		
		if (resource == null)
		{
			resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;
		}
	}
	
	public override void PlayAction()
	{
		List<Vector3> sourceVec = new List<Vector3>(); 
		
		if (Labyrinth.GetInstance().IsPvp())
		{
			PvPActor caster = GetComponent<PvPActor>();
			List<Enemy> skillTargets = caster.GetSkillTargets();
			// Allies add their own centers in order. The first target from another team adds the
			// caster's center and stops the walk. Example: targets [ally A, ally B, foe C, ally D]
			// give positions A, B and the caster. An empty list spawns nothing.
			foreach(Enemy enemy in skillTargets)
			{
				if(((PvPActor)enemy).myTeam.teamId != caster.myTeam.teamId)
				{
					sourceVec.Add(caster.GetCenterPositionInWorld());
					break;
				}
				else
				{
					sourceVec.Add(enemy.GetCenterPositionInWorld());
				}
			}
		}
		else
		{
			Player player = Player.GetInstance();
			sourceVec.Add(player.playerSprite.transform.position);
		}
		
		int countEffects = 0;
		
		foreach (Vector3 position in sourceVec)
		{
			GameObject bullet = Object.Instantiate(resource) as GameObject;
			bullet.transform.parent = TopUIEffectController.GetInstance().transform;
			
			Vector3 sourceVecTmp = position;
			
			bullet.transform.position = sourceVecTmp;
			sourceVecTmp = bullet.transform.localPosition;
			
			sourceVecTmp.z = 0;
			bullet.transform.localPosition = sourceVecTmp;
			bullet.transform.localScale = Vector3.one;
			
			// Only the first spawned effect may play the sound.
			if(countEffects == 0)
			{
				EffectAudioPlayer effectAudioPlayer = bullet.GetComponent<EffectAudioPlayer>();
				if(effectAudioPlayer && isRequredSound)
				{
					effectAudioPlayer.PlaySE();
				}
			}
			
			// Outside PvP the single effect is reparented to the player group after placement,
			// keeping its world position.
			if (!Labyrinth.GetInstance().IsPvp()) {
				Player player = Player.GetInstance ();
				bullet.transform.parent = player.mPlayerGroup.transform;
			}
			
			Object.Destroy(bullet, 5f);
			countEffects++;
		}
		PlayNextCommand();
	}
	
	public override void Log()
	{
		Debug.Log ("PlayGBShowPlayerEffect :" + index);
	}
}
