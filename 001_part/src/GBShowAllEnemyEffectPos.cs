using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns one effect over every enemy tile, or over every skill target in PvP.
/// </summary>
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

	/// <summary>
	/// Params are "id,sound,offsetX,offsetY,scaleX,scaleY"; missing fields keep their defaults, and
	/// a non-numeric offset or scale throws.
	/// </summary>
	public override void InitParams(string paramJson)
	{
		string[] array = paramJson.Split(new char[]
		{
			','
		});
		if (array.Length > 1)
		{
			if (array[1] == "true")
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
		if (array.Length > 2)
		{
			this.posAddX = float.Parse(array[2]);
		}
		if (array.Length > 3)
		{
			this.posAddY = float.Parse(array[3]);
		}
		if (array.Length > 4)
		{
			this.scaleX = float.Parse(array[4]);
		}
		if (array.Length > 5)
		{
			this.scaleY = float.Parse(array[5]);
		}
		base.InitParams(paramJson);
		// A numeric field 0 is taken as an index; otherwise it is used as an ID.
		if (int.TryParse(array[0], out this.index))
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByIndex(this.index);
			this.resource = entry != null ? entry.effectObject : null;
		}
		else
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByID(array[0]);
			this.resource = entry != null ? entry.effectObject : null;
		}
		// Falls back to entry 0 when the chosen entry has no effect object.
		if (this.resource == null)
		{
			this.resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;
		}
	}

	public override void PlayAction()
	{
		List<GameObject> list = new List<GameObject>();
		if (Labyrinth.GetInstance().IsPvp())
		{
			PvPActor component = base.GetComponent<PvPActor>();
			foreach (PvPActor current in component.GetSkillTargets())
			{
				list.Add(current.gameObject);
			}
		}
		else
		{
			list = Labyrinth.GetInstance().GetTilesWithObjectTypes(TileObjectType.Enemy);
		}
		for (int i = 0; i < list.Count; i++)
		{
			Tile component2 = list[i].GetComponent<Tile>();
			Vector3 a = Vector3.zero;
			Enemy component3 = list[i].GetComponent<Enemy>();
			if (component3 == null && component2 != null)
			{
				// A tile without its own Enemy uses its first enemy object; this throws if there
				// is none.
				component3 = component2.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
			}
			if (component3)
			{
				a = new Vector3(component3.GetCenterOfSpriteInWorldPosition().x, component3.GetCenterOfSpriteInWorldPosition().y, base.transform.position.z);
			}
			else
			{
				a = list[i].transform.localPosition;
			}
			a.z = 0f;
			a.x += this.posAddX;
			a.y += this.posAddY;
			GameObject gameObject = UnityEngine.Object.Instantiate(this.resource) as GameObject;
			// Position is set in world space after parenting, then local z is zeroed so the effect
			// sits on the UI plane.
			gameObject.transform.parent = TopUIEffectController.GetInstance().transform;
			gameObject.transform.position = a;
			Vector3 localPosition = gameObject.transform.localPosition;
			localPosition.z = 0f;
			gameObject.transform.localPosition = localPosition;
			gameObject.transform.localScale = new Vector3(this.scaleX, this.scaleY);
			// Sound plays only for the first spawned effect, so many enemies give one sound.
			if (i == 0)
			{
				EffectAudioPlayer component4 = gameObject.GetComponent<EffectAudioPlayer>();
				if (component4 && this.isRequredSound)
				{
					component4.PlaySE();
				}
			}
			// Each effect is destroyed 5 seconds after spawning.
			UnityEngine.Object.Destroy(gameObject, 5f);
		}
		this.PlayNextCommand();
	}

	public override void Log()
	{
		UnityEngine.Debug.Log("PlayGambitShowEffect :" + this.index);
	}
}
