/*
 * A chest on a tile. On Start it picks a sprite variant and an analytics label from the tile's
 * chest type, registers its contents with the in-game log and may start a tutorial. A click that
 * reaches the tile creates the content object and opens the chest. The content is an item, soul,
 * material or coin, tried in that order from the tile data. The chest opens either directly with a
 * pop-up tween or, when the item is a locked treasure, through the locked chest UI. Both paths end
 * in one completion closure, which retires the chest from the tile stack, passes a turn, logs the
 * drop and clears the tile's item and material IDs.
 */
using UnityEngine;
using System.Collections;
using System;

public class TileChest : TileObject
{
	/// <summary>
	/// Set as soon as a click is accepted, before any animation, so a second click during the tween
	/// returns false instead of creating another content object.
	/// </summary>
	public bool mbIsOpen = false;
	/// <summary>
	/// Content object created on click. Open lifts it above the chest, and FinishChestAnimation
	/// collects it by calling its OnClick.
	/// </summary>
	GameObject mCreatedItem;
	/// <summary>
	/// Invoked after the completion closure on both the locked and unlocked paths, if set.
	/// </summary>
	public Action didFinishOpenChestDelegate;
	/// <summary>
	/// Written only by SetupAppearTreasureID. When true, Start and the completion closure skip
	/// their tutorial calls.
	/// </summary>
	bool isBossDrop;
	/// <summary>
	/// Suffix for the closed and open sprite names. It stays 01 unless the chest type is blue, red
	/// or locked, which give 02, 03 and 04.
	/// </summary>
	string mChestSpriteExtension = "01";
	/// <summary>
	/// -1 means no log entry yet. SetupAppearTreasureID fills it once, and later calls keep the
	/// first value.
	/// </summary>
	protected int mAppearTreasureID = -1;
	public int appearTreasureID {
		get {
			return mAppearTreasureID;
		}
		set {
			this.mAppearTreasureID = value;
		}
	}
	private TileChest()
	{
		mTileObjectType = TileObjectType.Chest;
	}
	
	void Start()
	{
		// An empty or unknown chest type keeps the 01 sprite.
		if( mParentTile.mTileData.ct != null && mParentTile.mTileData.ct.Length > 0 )
		{
			//箱のタイプ決定(表示用)
			if( mParentTile.mTileData.ct.Equals( "blue" ) )
			{
				mChestSpriteExtension = "02";
			}
			//箱のタイプ決定(表示用)
			else if( mParentTile.mTileData.ct.Equals( "red" ) )
			{
				mChestSpriteExtension = "03";
			}
			//箱のタイプ決定(表示用)
			else if( mParentTile.mTileData.ct.Equals( "locked" ) )
			{
				mChestSpriteExtension = "04";
			}
		}

		//ログ用の箱種類
		string chestID = "木箱";
		// The literal comes first in each Equals, so a null chest type falls through to the
		// default label instead of throwing.
		if( "blue".Equals( mParentTile.mTileData.ct ) )
		{
			chestID = "青箱";
		}
		else if( "red".Equals( mParentTile.mTileData.ct ) )
		{
			chestID = "赤箱";
		}
		else if( "locked".Equals( mParentTile.mTileData.ct ) )
		{
			chestID = "鍵箱";
		}
		string dropType = string.Empty;
		string dropID = string.Empty;
		// The analytics drop type is tried as soul, then item, then gold. A soul ID with no
		// archetype found leaves the type empty.
		if( mParentTile.mTileData.dS != null && mParentTile.mTileData.dS.Length > 0 )
		{
			dropID = mParentTile.mTileData.dS;
			MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID( dropID );
			if( archetype != null )
			{
				dropType = "モンスター";
			}
		}
		else if( mParentTile.mTileData.dI != null && mParentTile.mTileData.dI.Length > 0 )
		{
			dropType = "アイテム";
		}
		else if( mParentTile.mTileData.dG > 0 )
		{
			dropType = "ゴールド";
		}
		FiveRocksUnity.FiveRocks.TrackEvent( "ゲーム結果", "宝箱ドロップ", dropType, chestID );

		
		// タイルオブジェクトにTileObjectType.Chestを入れておく
		mTileObjectType = TileObjectType.Chest;
		// Passing the current flag keeps a boss flag set by an earlier call. The log ID is created
		// only if none exists yet.
		SetupAppearTreasureID(isBossDrop);

		// チュートリアルメッセージ表示
		if( !isBossDrop ) {
			if( "locked".Equals( mParentTile.mTileData.ct ) ) {
				PLLuaManager.GetInstance().CallFunction( "DirectiveTutorial.DropKeyChest.StartTutorial" );
			} else {
				PLLuaManager.GetInstance().CallFunction( "DirectiveTutorial.DropChest.StartTutorial" );
			}
		}

		// 表示上の処理
		transform.Find("ChestIcon").GetComponent<UISprite>().spriteName = "tilechestclosed" + mChestSpriteExtension;
		transform.Find("ChestIcon").GetComponent<UISprite>().MakePixelPerfect();
		transform.Find("ChestStar").gameObject.SetActive(false);
		
		// Z grows linearly with local y. At y = 45, depth is -38 + 10 * 308 / 654 ≈ -33.29, and
		// every 65.4 units higher adds 1.
		float depth = -38f + 10.0f * ((this.gameObject.transform.localPosition.y - 45f + 308f) / 654f);
		this.gameObject.transform.localPosition = new Vector3(this.gameObject.transform.localPosition.x, this.gameObject.transform.localPosition.y, depth);
		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
	}
	void OnDestroy() {
	}

	/// <summary>
	/// Returns true whenever the chest was still closed, even if the player could not target the
	/// tile. It returns false once the chest is open.
	/// </summary>
	public override bool OnClick()
	{
		if( mbIsOpen == false )
		{
			Player lPlayer = Player.GetInstance();

			// An overlay chest opens without targeting; otherwise SetTargetTile must accept the
			// tile.
			if( mbIsOverlay || lPlayer.SetTargetTile( mParentTile.gameObject, false, false ) )
			{
				if( mbIsOpen == false )
				{
					mbIsOpen = true;
					//鍵付き
					GameObject mOperateObject = null;
					bool isLocked = false;
					// Item is tried first, then soul, then material. With none of these the chest
					// holds gold, and a coin is created with its sprite hidden.
					if ( mParentTile.mTileData.dI != null && mParentTile.mTileData.dI.Length > 0 )
					{
						mOperateObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Item);
						TileItem lItem = mOperateObject.GetComponent<TileItem>();
						if ( lItem != null)
						{
							// Only an item can make the chest locked. The flag is read from the
							// created item component.
							isLocked = lItem.isLockedTreasureChest;
						}
					}
					//中身がモンスターなら
					else if( mParentTile.mTileData.dS != null && mParentTile.mTileData.dS.Length > 0 )
					{
						mOperateObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Soul);
						TileSoul lModSoul = mOperateObject.GetComponent<TileSoul>();
						lModSoul.SetRarity( mParentTile.mTileData.dS );
					}
					//中身が素材なら
					else if( mParentTile.mTileData.dM != null && mParentTile.mTileData.dM.Length > 0 )
					{
						mOperateObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Material);
						TileMaterial lTileMaterial = mOperateObject.GetComponent<TileMaterial>();
						lTileMaterial.SetRarity( mParentTile.mTileData.dM );
					}
					//中身がゴールドなら
					else
					{
						PLLuaManager.GetInstance().CallFunction( "DirectiveTutorial.GetGold.StartTutorial" );
						mOperateObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(mParentTile, TileObjectType.Coin);
						mOperateObject.GetComponent<UISprite>().enabled = false;
					}
					mCreatedItem = mOperateObject;

					// A locked chest records its appearance only when the locked UI reports
					// opening, so each path logs the treasure once.
					if( isLocked == false ) {
						// 出現したアイテムの記録
						if( mAppearTreasureID != -1 ) {
							InGameLogManager.GetInstance().UpdateAppearTreasure( mAppearTreasureID );
						}
					}
					// Completion closure shared by both paths. Its argument says whether to play
					// the player's victory animation.
					Action<bool> didFinishDelegate = (withPlayerVictoryAnimation) => {
						Tile parentTile = mParentTile.GetComponent<Tile>();
						// Removes only the first matching stack entry, then parks the chest in the
						// inactive stack.
						for(int i = 0; i < parentTile.objectStack.Count; ++i) {
							if(parentTile.objectStack[i] == gameObject) {
								parentTile.objectStack.RemoveAt(i);
								break;
							}
						}
						parentTile.inactiveStack.Add(gameObject);
						parentTile.WakeChanceEnemies();
						Labyrinth.GetInstance().PassTurn();
						if(mParentTile.GetObjectsOfType(TileObjectType.StairsDown).Count >0) {
							mParentTile.GetObjectsOfType(TileObjectType.StairsDown)[0].GetComponent<StairsDown>().EnableStairs( false );
						}
						// ログ用ドロップデータ作成
						string dropID = string.Empty;
						string dropName = string.Empty;
						// Later checks overwrite dropID, so when several fields are set gold wins,
						// then material, item and soul. dropName is set only for a soul or an
						// item.
						if( mParentTile.mTileData.dS != null && mParentTile.mTileData.dS.Length > 0 )
						{
							dropID = mParentTile.mTileData.dS;
							MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID( dropID );
							if( archetype != null )
							{
								dropName = archetype.mName;
							}
						}
						if( mParentTile.mTileData.dI != null && mParentTile.mTileData.dI.Length > 0 )
						{
							dropID = mParentTile.mTileData.dI;
							dropName = ItemManager.GetInstance().GetItemMasterWithID(dropID).name;
						}
						if( mParentTile.mTileData.dM != null && mParentTile.mTileData.dM.Length > 0 )
						{
							dropID = mParentTile.mTileData.dM;
						}
						if( mParentTile.mTileData.dG > 0 )
						{
							int goldValue = mParentTile.mTileData.dG;
							// Rounds gold down to a band of 100. For example, dG = 1234 gives the
							// ID "Gold 1200~1299".
							goldValue /= 100;
							goldValue *= 100;
							dropID = "Gold " + goldValue.ToString() + "~" + (goldValue+99).ToString();
						}
						if(withPlayerVictoryAnimation) {
							// An item that has its own animation name turns the generic victory
							// animation off.
							if(this.mParentTile.mTileData.dI != null && this.mParentTile.mTileData.dI.Length > 0 && this.mCreatedItem != null && string.IsNullOrEmpty(this.mCreatedItem.GetComponent<TileItem>().GetAnimationName()) == false)
							{
								withPlayerVictoryAnimation = false;
							}
						}
						if(withPlayerVictoryAnimation)
						{
							Player.GetInstance().PlayVictoryAnimation(
								(_ssSprite) => {
								Player.GetInstance().FaceCurrentDirection();
							});
						}

						JSONLabyrinthData lLabyrinthData = Labyrinth.GetInstance().mJSONLabyrinthData;
						Debug.LogWarning("GetItem=" + isBossDrop);
						if( isBossDrop == false ) {
							// The tutorial is chosen by substring: PL starts the monster one and
							// MT the material one. Anything else, including an empty ID, starts
							// the item tutorial with the ID passed in.
							if(dropID.Contains("PL")) {
								PLLuaManager.GetInstance().CallFunction( "DirectiveTutorial.PopMonsterFromChest.StartTutorial" );
							}
							else if(dropID.Contains("MT")) {
								PLLuaManager.GetInstance().CallFunction( "DirectiveTutorial.PopMaterialFromChest.StartTutorial" );
							} else {
								PLLuaManager.GetInstance().CallFunction( "DirectiveTutorial.PopItemFromChest.StartTutorial" , dropID);
							}
						}

						// Both events are sent only when a drop ID exists. The gold event sends dG
						// even when it is zero.
						if(!string.IsNullOrEmpty(dropID)) {
							FiveRocksUnity.FiveRocks.TrackEvent("ゲーム結果","獲得・宝箱の中身",lLabyrinthData.region_id+":"+lLabyrinthData.name+":"+lLabyrinthData.id,dropID+":"+dropName,"EarnedGold",0);
							FiveRocksUnity.FiveRocks.TrackEvent("アセット","ゴールド獲得",lLabyrinthData.region_id+":"+lLabyrinthData.name+":"+lLabyrinthData.id,string.Empty,mParentTile.mTileData.dG);
						}
						// Soul ID and gold stay in the tile data; only the item and material IDs
						// are cleared.
						mParentTile.mTileData.dM = string.Empty;
						mParentTile.mTileData.dI = string.Empty;
					};
					if(isLocked)
					{
						// Locked path: the content is collected first. The chest opens without
						// animation only once the locked UI reports it opened.
						FinishChestAnimation ();
						var ui = InGameUIController.GetInstance ().GetLockedTreasureChestUI ();
						ui.didOpenDelegate = () => {
							if (mAppearTreasureID != -1) {
								InGameLogManager.GetInstance ().UpdateAppearTreasure (mAppearTreasureID);
							}
							Open (false);
						};

						// The UI's success flag also serves as the victory-animation flag.
						ui.didFinishOpenDelegate = (success) => {
							didFinishDelegate (success);
							if (this.didFinishOpenChestDelegate != null) {
								this.didFinishOpenChestDelegate ();
							}
						};
					}else{
						// Unlocked path: the chest opens with animation, and the content is
						// collected when the tween ends.
						Open (true, () => {
							FinishChestAnimation ();
							didFinishDelegate (true);
							if (this.didFinishOpenChestDelegate != null) {
								this.didFinishOpenChestDelegate ();
							}
						});
					}
				}
			}
			return true;
		}

		return false;
	}

	/// <summary>
	/// Swaps to the open sprite and lifts the content object to z = -120, marked as overlay so its
	/// OnClick skips targeting. The callback runs after the tween when animated and content exists;
	/// otherwise it runs immediately.
	/// </summary>
	public void Open(bool animated, Action didFinishDelegate = null) {
		mbIsOpen = true;
		// 表示上の処理
		transform.Find("ChestIcon").GetComponent<UISprite>().spriteName = "tilechestopen" + mChestSpriteExtension;
		transform.Find("ChestIcon").GetComponent<UISprite>().MakePixelPerfect();
		transform.Find("ChestStar").gameObject.SetActive(false);
		
		// 宝箱の上に中身をポップさせる
		if( mCreatedItem != null ) {
			Vector3 kPosition = transform.localPosition;
			kPosition.z = -120f;
			mCreatedItem.transform.localPosition = kPosition;
			mCreatedItem.GetComponent<TileObject>().isOverlay = true;
			if( animated ) {
				Hashtable args = new Hashtable();
				// Rises 0.15 world units from the content's current world y. Gold uses a
				// zero-length tween.
				args.Add("y", mCreatedItem.transform.position.y + 0.15f);
				if(mParentTile.mTileData.dG>0) {
					args.Add("time", 0.0f);
				}
				else {
					args.Add("time", 1.0f);
				}
				ABGActioniTween.Action(mCreatedItem, "MoveTo", args).Play(didFinishDelegate);

				AudioManager.GetInstance().PlaySE("OpenChest", transform.position);
			} else {
				if( didFinishDelegate != null ) {
					didFinishDelegate();
				}
			}
		} else {
			if( didFinishDelegate != null ) {
				didFinishDelegate ();
			}
		}
	}

	public void SetupAppearTreasureID(bool isBoss = false)
	{
		// Without a parent tile nothing changes, including the boss flag.
		if( mParentTile == null ) return;

		isBossDrop = isBoss;

		if( mAppearTreasureID == -1 ) {
			mAppearTreasureID = InGameLogManager.GetInstance().AddAppearTreasureAndDrop( mParentTile.row, mParentTile.col, mParentTile.mTileData.dS, mParentTile.mTileData.dM, mParentTile.mTileData.dI, mParentTile.mTileData.dG );
		}

	}
	/// <summary>
	/// Does nothing when there is no content or the content has no TileObject component.
	/// </summary>
	public void FinishChestAnimation()
	{
		if( mCreatedItem != null && mCreatedItem.GetComponent<TileObject>() != null  ) {
			mCreatedItem.GetComponent<TileObject>().OnClick();
		}
	}
}
