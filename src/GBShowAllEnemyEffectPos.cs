/*
 * Gambit command that spawns a copy of one effect prefab on every current target, then continues
 * the chain. InitParams reads comma-separated fields (effect index or ID, sound flag, X/Y offset,
 * X/Y scale) and looks the prefab up in GambitEffectManager. PlayAction collects PvP skill targets
 * or labyrinth enemy tiles. It places each copy at the enemy's sprite centre plus the offsets,
 * under the top UI effect controller, and lets it live for five seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GBShowAllEnemyEffectPos : GambitCommand
{
	public int index;

	private string prefabName;

	public UnityEngine.Object resource;

	private bool isRequredSound;

	private float posAddX;

	private float posAddY;

	private float scaleX = 1f;

	private float scaleY = 1f;

	public GBShowAllEnemyEffectPos()
	{
	}

	public override void InitParams(string paramJson)
	{
		string[] fields = paramJson.Split(new char[]
		{
			','
		});
		// Field 1 is the sound flag and only an exact "true" turns it on; absent later fields
		// leave the offsets at 0 and the scales at 1.
		if (fields.Length > 1)
		{
			if (fields[1] == "true")
			{
				this.isRequredSound = true;
			}
			else
			{
				this.isRequredSound = false;
			}
		}
		else
		{
			this.isRequredSound = false;
		}
		if (fields.Length > 2)
		{
			// float.Parse throws on text that is not a number, so any offset or scale field that
			// is present must be numeric.
			this.posAddX = float.Parse(fields[2]);
		}
		if (fields.Length > 3)
		{
			this.posAddY = float.Parse(fields[3]);
		}
		if (fields.Length > 4)
		{
			this.scaleX = float.Parse(fields[4]);
		}
		if (fields.Length > 5)
		{
			this.scaleY = float.Parse(fields[5]);
		}
		base.InitParams(paramJson);
		// A numeric field 0 is taken as an index; otherwise it is used as an ID.
		if (int.TryParse(fields[0], out this.index))
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByIndex(this.index);
			this.resource = entry != null ? entry.effectObject : null;
		}
		else
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByID(fields[0]);
			this.resource = entry != null ? entry.effectObject : null;
		}
		// If neither lookup yields an effect, entry 0 is used. For example, "7" with no entry at
		// index 7 shows entry 0's effect.
		if (this.resource == null)
		{
			this.resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;
		}
	}

	public override void PlayAction()
	{
		List<GameObject> targets = new List<GameObject>();
		if (Labyrinth.GetInstance().IsPvp())
		{
			PvPActor actor = base.GetComponent<PvPActor>();
			foreach (PvPActor target in actor.GetSkillTargets())
			{
				targets.Add(target.gameObject);
			}
		}
		else
		{
			targets = Labyrinth.GetInstance().GetTilesWithObjectTypes(TileObjectType.Enemy);
		}
		for (int i = 0; i < targets.Count; i++)
		{
			Tile tile = targets[i].GetComponent<Tile>();
			Vector3 effectPosition = Vector3.zero;
			Enemy enemy = targets[i].GetComponent<Enemy>();
			if (enemy == null && tile != null)
			{
				// A tile target holds no Enemy component itself, so the first enemy object on that
				// tile supplies the position.
				enemy = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
			}
			if (enemy)
			{
				effectPosition = new Vector3(enemy.GetCenterOfSpriteInWorldPosition().x, enemy.GetCenterOfSpriteInWorldPosition().y, base.transform.position.z);
			}
			else
			{
				effectPosition = targets[i].transform.localPosition;
			}
			effectPosition.z = 0f;
			effectPosition.x += this.posAddX;
			effectPosition.y += this.posAddY;
			GameObject effect = UnityEngine.Object.Instantiate(this.resource) as GameObject;
			effect.transform.parent = TopUIEffectController.GetInstance().transform;
			effect.transform.position = effectPosition;
			// Assigning the world position after reparenting can leave a nonzero local z, so local
			// z is reset to keep the effect on the UI plane.
			Vector3 localPosition = effect.transform.localPosition;
			localPosition.z = 0f;
			effect.transform.localPosition = localPosition;
			effect.transform.localScale = new Vector3(this.scaleX, this.scaleY);
			// Only the first spawned effect may play its sound, so hitting several targets plays
			// it once rather than once per copy.
			if (i == 0)
			{
				EffectAudioPlayer audioPlayer = effect.GetComponent<EffectAudioPlayer>();
				if (audioPlayer && this.isRequredSound)
				{
					audioPlayer.PlaySE();
				}
			}
			// Each copy removes itself five seconds after spawning, whether or not its animation
			// has finished.
			UnityEngine.Object.Destroy(effect, 5f);
		}
		this.PlayNextCommand();
	}

	public override void Log()
	{
		UnityEngine.Debug.Log("PlayGambitShowEffect :" + this.index);
	}
}
