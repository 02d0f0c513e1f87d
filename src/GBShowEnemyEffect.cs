/*
 * Spawns one effect prefab at a target enemy's sprite center on the top UI layer. It plays the
 * effect's sound if asked, removes the effect after 5 seconds and continues the chain at once. In
 * PvP the target is the caster's first skill target, or the caster itself when it has none.
 * Outside PvP the target is the selected object's Enemy, or else the Enemy on this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class GBShowEnemyEffect : GambitCommand {
	public int index;
	
	private string prefabName;
	public Object resource;
	private bool isRequredSound;
	public GBShowEnemyEffect()
	{

	}

	/// <summary>
	/// Parameters are "effect,sound". A numeric first field is an index; otherwise the first
	/// field is looked up as an ID and index stays 0.
	/// </summary>
	public override void InitParams(string paramJson)
	{
		// The sound flag is read from the second field before the base class parses the
		// parameters.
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
		
		// An unknown index or ID falls back to effect entry 0.
		if (resource == null)
		{
			resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;
		}
	}

	public override void PlayAction()
	{
		Enemy target = null;
		
		// Determine target
		if (Labyrinth.GetInstance().IsPvp())
		{
			PvPActor pvpActor = GetComponent<PvPActor>();
			List<Enemy> pvpSkillTargets = pvpActor.GetSkillTargets();
			
			if (pvpSkillTargets != null && pvpSkillTargets.Count >= 1)
				target = pvpSkillTargets[0];
			else
				target = pvpActor;
		}
		else
		{
			GameObject obj = Labyrinth.GetInstance().selectedObject;
			if (obj != null)
				target = obj.GetComponent<Enemy>();

			// This applies when nothing is selected or the selection has no Enemy.
			if (target == null)
				target = GetComponent<Enemy>();
		}
		
		GameObject bullet = Object.Instantiate(resource) as GameObject;
		bullet.transform.parent = TopUIEffectController.GetInstance().transform;

		Vector3 targetPos = Vector3.zero;
		if ( target )
		{
			targetPos = new Vector3(target.GetCenterOfSpriteInWorldPosition().x, target.GetCenterOfSpriteInWorldPosition().y, this.transform.position.z);
		}
		else
		{
			// With no target at all, the effect appears at this object's own position.
			targetPos = gameObject.transform.position;
		}
		targetPos.z = 0f;
		bullet.transform.position = targetPos;

		// The world position is set first, and then the local z is zeroed so the effect sits flat
		// in the UI parent's space.
		Vector3 localTargetPos = bullet.transform.localPosition;
		localTargetPos.z = 0;

		bullet.transform.localPosition = localTargetPos;
		bullet.transform.localScale = Vector3.one;
		
		EffectAudioPlayer effectAudioPlayer = bullet.GetComponent<EffectAudioPlayer>();
		if(effectAudioPlayer && isRequredSound)
		{
			effectAudioPlayer.PlaySE();
		}
		Object.Destroy(bullet, 5f);

		this.PlayNextCommand();
	}
	
	public override void Log()
	{
		Debug.Log ("PlayGambitShowEffect :" + index);
	}
}
