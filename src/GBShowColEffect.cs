/*
 * Builds a field of copies of one effect prefab around a base tile and then continues the command
 * chain. The parameters are "effect,numCols,numExpansions,sound". PlayAction takes the base tile
 * from the selected enemy, the selected tile or fog, or else the player's tile. It gathers tiles
 * in the base row reaching numCols columns to each side, and each extra expansion adds one row
 * below and one row above. Each gathered tile gets a copy on the top UI layer, removed after 5
 * seconds. In PvP it does nothing but continue.
 */
using System.Collections.Generic;
using UnityEngine;

public class GBShowColEffect : GambitCommand {
	public int index;

	private string prefabName;
	public Object resource;

	private bool isRequredSound;
	/// <summary>
	/// The default of 4 columns per side applies only when the second field is absent.
	/// </summary>
	private int numCols = 4;

	/// <summary>
	/// A value of 1 means only the base row is covered.
	/// </summary>
	private int numExpansions = 1;
	
	public GBShowColEffect()
	{

	}

	public override void InitParams(string paramJson)
	{
		base.InitParams(paramJson);

		string[] splitted = paramJson.Split(new char[] { ',' });

		// A first field that is not a number is treated as an effect ID. TryParse then leaves
		// index at 0, and that value is what Log prints.
		if(int.TryParse(splitted[0], out index))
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
		if (splitted.Length > 1)
		{
			// A field that is present but not a number sets numCols to 0, because TryParse writes
			// 0 when it fails, so only the base column is covered.
			int.TryParse(splitted[1], out numCols);
		}
		
		if (splitted.Length > 2)
		{
			int.TryParse(splitted[2], out numExpansions);
		}
		
		if (splitted.Length > 3)
		{
			// Only the exact lowercase text "true" turns the sound on.
			if(splitted[3] == "true")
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
	}

	public override void PlayAction()
	{
		if (Labyrinth.GetInstance().IsPvp())
		{
			this.PlayNextCommand();
			return;
		}

		Labyrinth lab = Labyrinth.GetInstance();
		Tile baseTile = null;
		
		if (lab.mSelectTarget == SelectTarget.Enemy)
		{
			if(lab.selectedObject == null)
			{
				this.PlayNextCommand();
				return;
			}
			baseTile = lab.selectedObject.GetComponent<Enemy>().parentTile;
			
		}
		else if (lab.mSelectTarget == SelectTarget.Tile || lab.mSelectTarget == SelectTarget.Fog)
		{
			if(lab.selectedObject == null)
			{
				this.PlayNextCommand();
				return;
			}
			baseTile = lab.selectedObject.GetComponent<Tile>();
		}
		else
		{
			baseTile = Player.GetInstance().GetCurrentTile();
		}
		
		GameObject obj = null;
		Vector3 vec = Vector3.zero;
		List<Tile> blockedTile = new List<Tile>();
		int currentRow = baseTile.row;

		// Example with the base at row 2, column 3, numCols 1 and numExpansions 2: j=0 adds (2,3),
		// (2,4) and (2,2); j=1 adds the same columns in rows 3 and 1, 9 tiles in all. The grid
		// bounds of 5 rows and 6 columns are fixed here.
		for(int j = 0; j < numExpansions; j++)
		{
			currentRow = baseTile.row + j;

			for(int i = 0; i < numCols + 1; i++)
			{
				Tile tTile = null;
				
				if(baseTile.col + i < 6 && currentRow < 5)
				{
					tTile = lab.mTiles[currentRow, baseTile.col+i].GetComponent<Tile>();
				}
				
				
				Tile ttTile = null;
				// The i > 0 test stops the base column from being taken a second time as its own
				// mirror.
				if(baseTile.col - i >= 0 && i > 0 && currentRow < 5)
				{
					ttTile = lab.mTiles[currentRow, baseTile.col-i].GetComponent<Tile>();
				}
				
				if(tTile != null && !blockedTile.Contains(tTile))
				{
					blockedTile.Add(tTile);
				}
				if(ttTile != null && !blockedTile.Contains(ttTile))
				{
					blockedTile.Add(ttTile);
				}
			}
			
			// The mirror row is skipped when j is 0 because it would be the base row again.
			if(j > 0)
			{
				currentRow = baseTile.row - j;
				for(int i = 0; i < numCols + 1; i++)
				{
					Tile tTile = null;
					
					if(baseTile.col + i < 6 && currentRow >= 0)
					{
						tTile = lab.mTiles[currentRow, baseTile.col + i].GetComponent<Tile>();
					}
					
					
					Tile ttTile = null;
					if(baseTile.col - i >= 0 && i > 0 && currentRow >= 0)
					{
						ttTile = lab.mTiles[currentRow, baseTile.col-i].GetComponent<Tile>();
					}
					
					if(tTile != null && !blockedTile.Contains(tTile))
					{
						blockedTile.Add(tTile);
					}
					if(ttTile != null && !blockedTile.Contains(ttTile))
					{
						blockedTile.Add(ttTile);
					}
				}
			}
		}
		
		for(int i = 0; i < blockedTile.Count; i++)
		{
			if(blockedTile[i] != null)
			{
				obj = Object.Instantiate(resource) as GameObject;
				obj.transform.parent = TopUIEffectController.GetInstance().transform;
				
				vec = lab.mTiles[blockedTile[i].row, blockedTile[i].col].transform.localPosition;
				vec.z = 0;
				// Each effect is raised 58 local units above its tile's position.
				vec.y += 58;
				obj.transform.localPosition = vec;
				obj.transform.localScale = Vector3.one;
				
				// Only the first spawned effect may play the sound, so the whole field sounds
				// once.
				if(i == 0)
				{
					EffectAudioPlayer effectAudioPlayer = obj.GetComponent<EffectAudioPlayer>();
					if(effectAudioPlayer && isRequredSound)
					{
						effectAudioPlayer.PlaySE();
					}
				}
				Object.Destroy(obj, 5f);
			}
		}
		PlayNextCommand();
	}

	public override void Log()
	{
		Debug.Log ("PlayGambitShowEffect :" + index);
	}
}
