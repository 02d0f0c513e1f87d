/*
 * Shows an effect prefab on every tile in a band of columns around a target tile, then hands
 * control to the next command. InitParams reads comma-separated parameters into fields: effect
 * index or ID, row reach, column spread and a sound flag. PlayAction picks the centre tile from
 * the labyrinth's current selection mode and collects the covered tiles into a list without
 * duplicates. It then spawns one prefab copy per tile under the top UI effect layer, and each copy
 * removes itself after five seconds.
 */
using UnityEngine;

public class GBShowRowEffect : GambitCommand {

	public int index ;

	//プレハブ名
	private string prefabName;

	public Object resource;

	/// <summary>
	/// Rows reached above and below the centre. With the default 4 and a centre on row 2, the
	/// clipped result covers rows 0 to 4. A non-numeric second parameter sets this to 0, because
	/// int.TryParse writes 0 on failure, so only the centre row is used.
	/// </summary>
	private int numRows = 4;
	/// <summary>
	/// Number of column passes. Pass i covers column col+i and, from i = 1 on, also col-i, so a
	/// value of 2 gives three columns. A value of 0, including a failed parse, skips the loop and
	/// shows nothing.
	/// </summary>
	private int numExpansions = 1;

	//必須サウンド。
	private bool isRequredSound = false;
	
	public override void InitParams(string paramJson)
	{
		base.InitParams(paramJson);

		string[] paramArray = paramJson.Split(',');

		// A numeric first parameter selects by position in the manager's list, and anything else
		// is treated as an entry ID. If the lookup yields no prefab, the entry at index 0 is used.
		if(int.TryParse(paramArray[0], out index))
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByIndex(index);
			resource = entry != null ? entry.effectObject : null;
		}
		else
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByID(paramArray[0]);
			resource = entry != null ? entry.effectObject : null;
		}

		if( resource == null)
			resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;

		if(paramArray.Length > 1)
			int.TryParse(paramArray[1], out numRows);

		if(paramArray.Length > 2)
			int.TryParse(paramArray[2], out numExpansions);

		if(paramArray.Length > 3)
		{
			// Only the exact lower-case text true turns the sound on.
			if(paramArray[3] == "true")
			{
				isRequredSound = true;
			}
			else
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
		Labyrinth lb = Labyrinth.GetInstance();

		//選択しているターゲットのTileを見る。
		Tile targetTile = null;
		
		// The centre is the enemy's own tile in Enemy mode, the selected tile in Tile or Fog mode,
		// and the player's tile otherwise. With nothing selected in the first two modes, nothing
		// is shown and the chain moves on.
		if(lb.mSelectTarget == SelectTarget.Enemy)
		{
			if(lb.selectedObject == null) 
			{
				PlayNextCommand();
				return;
			}
			
			Enemy enemy = lb.selectedObject.GetComponent<Enemy>();
			
			targetTile = enemy.parentTile;
		}
		else if(lb.mSelectTarget == SelectTarget.Tile || lb.mSelectTarget == SelectTarget.Fog)
		{
			if(lb.selectedObject == null) 
			{
				PlayNextCommand();
				return;
			}
			targetTile = lb.selectedObject.GetComponent<Tile>();
		}
		else
		{
			targetTile = Player.GetInstance().GetCurrentTile();
		}
		
		
		//プレハブ化
		GameObject effectObj = null;
		
		Vector3 newPos = Vector3.zero;
		System.Collections.Generic.List<Tile> arData = new System.Collections.Generic.List<Tile>();
		
		int col = targetTile.col;

		for(int i = 0 ; i < numExpansions ; i++)
		{
			col = targetTile.col + i;

			// j counts from 0 to numRows inclusive, so each column gets rows row-numRows to
			// row+numRows. At j = 0 both lookups hit the same tile, which the Contains checks add
			// only once.
			for(int j = 0; j < numRows+1 ; j++)
			{
				
				Tile arTile = null;
				
				// The bounds keep indices within rows 0..4 and columns 0..5. Out-of-range tiles
				// stay null and are skipped.
				if(targetTile.row + j < 5 && col < 6)
				{
					arTile = Labyrinth.GetInstance().mTiles[targetTile.row+j,col].GetComponent<Tile>();
				}
				
				Tile brTile =null;
				
				if(targetTile.row - j >= 0 && col < 6)
				{
					brTile = Labyrinth.GetInstance().mTiles[targetTile.row-j,col].GetComponent<Tile>();
				}
				
				
				if(arTile!=null&&!arData.Contains(arTile))
				{
					arData.Add(arTile);
				}
				
				if(brTile!=null&&!arData.Contains(brTile))
				{
					arData.Add(brTile);
				}
			}

			// The mirrored column to the left is added only from the second pass on, since pass 0
			// already covered the centre column.
			if(i > 0)
			{
				col = targetTile.col - i;

				for(var k = 0; k < numRows+1 ; k++)
				{
					
					Tile crTile = null;
					
					if(targetTile.row + k < 5 && col >= 0)
					{
						crTile = Labyrinth.GetInstance().mTiles[targetTile.row+k,col].GetComponent<Tile>();
					}
					
					Tile drTile =null;
					
					if(targetTile.row - k >= 0 && col >= 0)
					{
						drTile = Labyrinth.GetInstance().mTiles[targetTile.row-k,col].GetComponent<Tile>();
					}
					
					
					if(crTile!=null&&!arData.Contains(crTile))
					{
						arData.Add(crTile);
					}
					
					if(drTile!=null&&!arData.Contains(drTile))
					{
						arData.Add(drTile);
					}
				}
			}
		}


		
		for(int i=0;i<arData.Count;i++)
		{
			if(arData[i]!=null)
			{
				effectObj = (GameObject)Instantiate(resource);
				effectObj.transform.parent = TopUIEffectController.GetInstance().transform;
				
				newPos = Labyrinth.GetInstance().mTiles[arData[i].row,arData[i].col].transform.localPosition;
				newPos.z = 0.0f;
				effectObj.transform.localPosition = newPos;
				effectObj.transform.localScale = Vector3.one;
				
				
				// The first list entry is the centre tile itself, added at j = 0 of pass 0. So the
				// sound, when enabled and an EffectAudioPlayer is present, plays once, on that
				// copy.
				if(i == 0)
				{
					EffectAudioPlayer eap = effectObj.GetComponent<EffectAudioPlayer>();
					if(eap && isRequredSound)
						eap.PlaySE();
				}
				
				// The next command starts right away, without waiting for these copies.
				Destroy(effectObj, 5.0f);
			}
		}
		
		PlayNextCommand();
	}


	//Msg表示テスト関数
	public override void Log()
	{
		Debug.Log("PlayGambitShowEffect :"+index);

	}
}
