/*
 * Gold pickup. A click pays the tile's gold to the player, shows an effect and a popup, and marks
 * the coin for delayed destruction. When no chest is found under the tile's parent, the gold is
 * also logged here as both appearing and collected.
 */
using UnityEngine;
using System.Collections;

public class TileCoin : TileObject
{
	private TileCoin()
	{
		mTileObjectType = TileObjectType.Coin;
	}
	// Use this for initialization
	void Start ()
	{
		mTileObjectType = TileObjectType.Coin;

		GetComponent<UISprite>().MakePixelPerfect();
	}
	
	/// <summary>
	/// Same formula as the base class, but with -29.6 in place of -29, so a coin sits 0.6 lower in
	/// z than other tile objects at the same y.
	/// </summary>
	public override void UpdateZDepth()
	{
		float depth = -29.6f + 10.0f * ((transform.localPosition.y - 47f + 308f) / 656f);
		if( mParentTile != null )
		{
			transform.position = new Vector3( mParentTile.transform.position.x, mParentTile.transform.position.y, depth );
			transform.localPosition = new Vector3( mParentTile.transform.localPosition.x, mParentTile.transform.localPosition.y, depth );
		}
		else
		{
			transform.position = new Vector3( transform.position.x, transform.position.y, depth );
			transform.localPosition = new Vector3( transform.localPosition.x, transform.localPosition.y, depth );
		}
	}

	public override bool OnClick()
	{
		Player lPlayer = Player.GetInstance();
		if( mbIsOverlay || lPlayer.SetTargetTile( mParentTile.gameObject, false, false ) )
		{
			// The destroy flag prevents paying twice; the click still returns true either way.
			if( mbSetDestroy == false )
			{
				TopUIEffectController.GetInstance().ShowCoinEffect( mParentTile.row, mParentTile.col, 30f );
				lPlayer.AddMoney( mParentTile.mTileData.dG, true );
				FiveRocksUnity.FiveRocks.TrackEvent("アセット","ゴールド獲得",Labyrinth.GetInstance().mJSONLabyrinthData.region_id+":"+Labyrinth.GetInstance().mJSONLabyrinthData.name+":"+Labyrinth.GetInstance().mJSONLabyrinthData.id,string.Empty,mParentTile.mTileData.dG);
				// 宝箱から出たものでなければ記録
				if( mParentTile.transform.parent.GetComponentInChildren<TileChest>() == null ) {
					int appearTreasureID = InGameLogManager.GetInstance().AddAppearTreasureAndDrop( mParentTile.row, mParentTile.col, mParentTile.mTileData.dS, mParentTile.mTileData.dM, mParentTile.mTileData.dI, mParentTile.mTileData.dG );
					InGameLogManager.GetInstance().UpdateAppearTreasure( appearTreasureID );
				}
				InGameUIController.GetInstance().ShowPopup(string.Empty, string.Format("{0:#,0} ゴールドを獲得した", mParentTile.mTileData.dG), 0, -1);
				Hashtable args = new Hashtable();
				GameObject moneyLabel = GameObject.Find("MoneyLabel");
				args.Add ("x",moneyLabel.transform.position.x);
				args.Add ("y", moneyLabel.transform.position.y);
				args.Add ("time",0.5f);
				
				// Marks the coin for destruction with a 0.5 delay, readable through setDestroy and
				// destroyDelay.
				mbSetDestroy = true;
				mDestroyDelay = 0.5f;
				AudioManager.GetInstance().PlaySE("PickupCoin", transform.position);
			}
		}
		return true;
	}
}
