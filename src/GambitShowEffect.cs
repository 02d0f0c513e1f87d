/*
 * Spawns an effect prefab over the tile holding this object's TileObject, under the top UI effect
 * layer. The prefab is removed after five seconds, and the chain goes straight on to the next
 * command.
 */
using UnityEngine;

//マスの上にエフェクトを表示する。
public class GambitShowEffect : GambitCommand {
	
	public int index ;

	//プレハブ名
	private string prefabName;

	public Object resource;
	
	public override void InitParams(string paramJson)
	{
		base.InitParams(paramJson);

		// A numeric parameter selects the entry by position and other text selects it by ID. When
		// neither yields a prefab, the first entry is used.
		if(int.TryParse(paramJson, out index))
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByIndex(index);
			resource = entry != null ? entry.effectObject : null;
		}
		else
		{
			var entry = GambitEffectManager.GetInstance().GetEntryByID(paramJson);
			resource = entry != null ? entry.effectObject : null;
		}

		if( resource == null)
			resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;

	}
	
	public override void PlayAction()
	{
		//プレハブ化
		GameObject effectObj = (GameObject)Instantiate(resource);
		effectObj.transform.parent = TopUIEffectController.GetInstance().transform;
		
		TileObject tileObject = GetComponent<TileObject>();
		// The position comes from the labyrinth's tile at the parent tile's row and column, with z
		// then reset to 0.
		Vector3 newPos = Labyrinth.GetInstance().mTiles[tileObject.parentTile.row, tileObject.parentTile.col].transform.localPosition;
		newPos.z = 0.0f;
		effectObj.transform.localPosition = newPos ;
		effectObj.transform.localScale = Vector3.one;

		Destroy(effectObj, 5.0f);

		PlayNextCommand();
	}


	//Msg表示テスト関数
	public override void Log()
	{
		Debug.Log("PlayGambitShowEffect :"+index);

	}
	
}
