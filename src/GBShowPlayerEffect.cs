/*
 * Spawns one effect prefab at the player side's position, plays its sound if asked, removes it
 * after 5 seconds and continues the chain. In PvP it uses the caster's center. Otherwise it uses
 * the player's current tile, or the first meat shield's tile when one exists. Outside PvP the
 * effect is then moved under the player group.
 */
using UnityEngine;

public class GBShowPlayerEffect : GambitCommand {
	public int index;
	
	private string prefabName;
	public Object resource;

	private bool isRequredSound;
	public GBShowPlayerEffect()
	{
		
	}
	
	/// <summary>
	/// Same parameter rules as GBShowEnemyEffect.
	/// </summary>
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
		GameObject bullet = Object.Instantiate(resource) as GameObject;
		bullet.transform.parent = TopUIEffectController.GetInstance().transform;
		
		Vector3 sourceVec; 
			
		if (Labyrinth.GetInstance().IsPvp())
		{
			PvPActor pvpActor = GetComponent<PvPActor>();
			sourceVec = pvpActor.GetCenterPositionInWorld();
		}
		else
		{
			Player player = Player.GetInstance();
			sourceVec = player.GetCurrentTile().gameObject.transform.position;

			// The first meat shield, when present, takes the place of the player's own tile.
			if(player.mMeatShields.Count > 0)
			{
				sourceVec = player.mMeatShields[0].GetComponent<PlayerMeatShield>().parentTile.transform.position;
			}
		}
		
		bullet.transform.position = sourceVec;
		// The world position is turned back into a local position so the 58 unit lift below is in
		// the UI parent's units.
		sourceVec = bullet.transform.localPosition;
		
		if (!Labyrinth.GetInstance().IsPvp())
			sourceVec.y += 58;
		
		sourceVec.z = 0;
		bullet.transform.localPosition = sourceVec;
		bullet.transform.localScale = Vector3.one;

		EffectAudioPlayer effectAudioPlayer = bullet.GetComponent<EffectAudioPlayer>();
		if(effectAudioPlayer && isRequredSound)
		{
			effectAudioPlayer.PlaySE();
		}

		// This reparenting happens after placement. Setting transform.parent keeps the world
		// position, so the effect stays in place but then moves with the player group.
		if (!Labyrinth.GetInstance().IsPvp()) {
			Player player = Player.GetInstance ();
			bullet.transform.parent = player.mPlayerGroup.transform;
		}
		
		Object.Destroy(bullet, 5f);
		
		PlayNextCommand();
	}
	
	public override void Log()
	{
		Debug.Log ("PlayGBShowPlayerEffect :" + index);
	}
}
