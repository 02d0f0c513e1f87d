/*
 * An item on a tile whose behaviour comes from Lua. OnCreate loads the item's OnActive commands
 * into a GambitPlayer and uses a KeyInventoryID entry to decide whether it is a locked treasure.
 * It also sets the icon and label, and destroys the item if its master has no icon. A click runs
 * the commands. Update waits until they stop running, then either destroys the item or, when regen
 * turns are set, hides it and takes it off the tile stack. PassTurn counts those turns down and
 * restores the item at zero.
 */
using System;
using UnityEngine;

public class TileItem : TileObject
{
	public GameObject mItemPickupPrefab;
	
	public GambitPlayer gambitPlayer;
	public bool mbPlayEffect = true;
	/// <summary>
	/// -1 or 0 means a one-shot item. Positive values come from SetRegen and block clicks until
	/// PassTurn counts them down.
	/// </summary>
	public int mReactivateTurns = -1;
	bool _isLockedTreasureChest;
	/// <summary>
	/// Set after starting a gambit. Update polls Running and does the cleanup once.
	/// </summary>
	bool mbWaitingToFinish = false;
	/// <summary>
	/// Blocks repeated clicks until PassTurn re-arms it at the end of a regen countdown.
	/// </summary>
	bool mbClicked = false;

	[SerializeField] CommonIcon icon = null;
	[SerializeField] UISysFontLabel   label = null;
	[SerializeField] GameObject   shadow = null;
	public bool isLockedTreasureChest {
		get {
			return _isLockedTreasureChest;
		}
	}

	private TileItem()
	{
		mTileObjectType = TileObjectType.Item;
	}
	
	void Awake()
	{
		mTileObjectType = TileObjectType.Item;
	}

	void Start()
	{
		transform.localScale = new Vector3( 1f, 1f, 1f );
	}

	public override void OnCreate(Tile inParentTileObject)
	{
		base.OnCreate(inParentTileObject);
		if(mParentTile.mTileData.dI != null && mParentTile.mTileData.dI.Length > 0) {
			gambitPlayer = gameObject.AddComponent<GambitPlayer>();
			string filepath = "Items." + mParentTile.mTileData.dI + ".OnActive";
			gambitPlayer = (GambitPlayer)gameObject.GetComponent(typeof(GambitPlayer));
			gambitPlayer.InitCommandWithLua(filepath, mParentTile.mTileData.dI );

			// An item with no commands keeps no player. Clicking it then only flags it for
			// destruction, and GetAnimationName returns empty.
			if( gambitPlayer.commandArray == null || gambitPlayer.commandArray.Length == 0 ) {
				gambitPlayer = null;
			}

			if( gambitPlayer != null ) {
				gambitPlayer.scriptName = mParentTile.mTileData.dI;
			}

			// A non-empty KeyInventoryID marks a locked treasure and hides icon and shadow.
			// TileChest reads this flag to choose its locked UI path.
			string keyInventoryID = gambitPlayer != null ? gambitPlayer.GetLuaString( string.Format("Items.{0}.KeyInventoryID", mParentTile.mTileData.dI ) ) : null;
			// 秘宝かどうか
			if (!string.IsNullOrEmpty (keyInventoryID))
			{
				_isLockedTreasureChest = true;
				icon.gameObject.SetActive(false);
				shadow.gameObject.SetActive(false);
			}
			else
			{
				_isLockedTreasureChest = false;

				ItemMasterJSON master = ItemManager.GetInstance().GetItemMasterWithID( mParentTile.mTileData.dI );
				if (master != null && !string.IsNullOrEmpty(master.icon)) {
					icon.gameObject.SetActive(true);
					icon.SetIcon(master.icon, 0, "{0:#,0}");
					shadow.gameObject.SetActive(true);
				} else {
					icon.gameObject.SetActive(false);
					shadow.gameObject.SetActive(false);
				}
			}
			// ラベル表示処理
			if ( label != null ) {
				string itemLabel = gambitPlayer != null ? gambitPlayer.GetLuaString( string.Format("Items.{0}.Label", mParentTile.mTileData.dI ) ) : null;
				if( !string.IsNullOrEmpty( itemLabel ) ) {
					label.gameObject.SetActive(true);
					label.Text = itemLabel;
				} else {
					label.gameObject.SetActive(false);
				}
			}
		}


		// 宝箱より浅めにしておく
		float depth = transform.localPosition.z - 3;
		Vector3 kPosition = transform.localPosition;
		kPosition.z = depth;
		transform.localPosition = kPosition;

        // アイテムアイコン無いって事はアレか、不正な物　仕方が無いからデストロイで
        ItemMasterJSON itemMaster = ItemManager.GetInstance().GetItemMasterWithID (mParentTile.mTileData.dI);
        // This check runs even after a successful Lua setup, so a locked treasure also needs a
        // master icon to survive.
        if (itemMaster == null || string.IsNullOrEmpty (itemMaster.icon)) {
			Tile parentTile = mParentTile.GetComponent<Tile>();
			for(int i = 0; i < parentTile.objectStack.Count; ++i ) {
				if( parentTile.objectStack[i] == this.gameObject ) {
					parentTile.objectStack.RemoveAt(i);
					break;
				}
			}
			parentTile.objectStack.TrimExcess();
			Destroy( this.gameObject );
		}
	}

	public void DeselectItem()
	{
	}

	public void UseItem(GameObject inSender)
	{
	}

	/// <summary>
	/// Empty when there is no gambit player or no AnimationName entry. TileChest uses this to
	/// decide whether to skip its victory animation.
	/// </summary>
	public string GetAnimationName() {
		string anim = string.Empty;
		if (gambitPlayer != null) {
			anim = gambitPlayer.GetLuaString( string.Format( "Items.{0}.AnimationName", mParentTile.mTileData.dI ) );
		}
		return anim;
	}

	/// <summary>
	/// Returns true unless regen turns remain, so a hidden regenerating item reports false.
	/// </summary>
	public override bool OnClick()
	{
		Player lPlayer = Player.GetInstance();

		if( mbIsOverlay || lPlayer.SetTargetTile( mParentTile.gameObject, false, false ) )
		{
			if( mbSetDestroy == false && mReactivateTurns <= 0 && !this.mbClicked)
			{
				mbClicked = true;
				//ガンビットが有効化どうか
				if( gambitPlayer != null )
				{
					Debug.Log("Clicked Item");
					gambitPlayer.ResetGambit();
					gambitPlayer.StartGambitSequence();
					// The OnFinish Lua function runs when the gambit ends. The delegate is
					// attached right after the sequence starts.
					this.gambitPlayer.gambitEndActionDelegate = () => { PLLuaManager.GetInstance().CallFunction(string.Format ("Items.{0}.OnFinish", this.mParentTile.mTileData.dI));};
					this.mbWaitingToFinish = true;
				}
				else
				{
					// Without a gambit the item is only flagged for destruction; Update's cleanup
					// never runs for it.
					mbSetDestroy = true;
				}
				lPlayer.selecting = false;
				icon.gameObject.SetActive(false);
				if( label != null ) label.gameObject.SetActive(false);
				transform.Find("Shadow").gameObject.SetActive(false);

				// Overlay items, such as a chest's content, skip the effect, animation, tutorial,
				// turn pass and sound. The chest's closure passes the turn instead.
				if( !mbIsOverlay ) {
						//アイテムGetのエフェクト
						GameObject lItemPickUp = GameObject.Instantiate( mItemPickupPrefab ) as GameObject;
						lItemPickUp.transform.parent = transform.parent;
						lItemPickUp.transform.localScale = new Vector3( 1, 1, 1 );
						Vector3 kPosition = transform.localPosition;
						kPosition.z = -100f;
						lItemPickUp.transform.localPosition = kPosition;
						lItemPickUp.GetComponent<SsSprite>().DestroyAtEnd = true;
						lItemPickUp.GetComponent<SsSprite>().PlayCount = 1;

					string animationName = string.Empty;
					if (gambitPlayer != null) {
						animationName = gambitPlayer.GetLuaString( string.Format( "Items.{0}.AnimationName", mParentTile.mTileData.dI ) );
					}
					PLLuaManager.GetInstance().CallFunction( "DirectiveTutorial.GetItem.StartTutorial", mParentTile.mTileData.dI );
					if( string.IsNullOrEmpty( animationName ) ) {
						lPlayer.PlayVictoryAnimation(
							(_ssSprite) => {
							Player.GetInstance().FaceCurrentDirection();
						});
					} else {
						// A custom name gets the _ssa suffix and plays once. While the player is
						// alive, the player then turns back to the current direction.
						animationName = animationName + "_ssa";
						lPlayer.SetSpriteAnimation( animationName );
						lPlayer.mPlayerSprite.GetComponent<SsSprite>().PlayCount = 1;
						if( lPlayer.health > 0 ) {
							lPlayer.mPlayerSprite.GetComponent<SsSprite>().AnimationFinished = (_ssSprite) => {
								Player.GetInstance().FaceCurrentDirection();
							};
						}
					}
					Tile parentTile = mParentTile.GetComponent<Tile>();
					parentTile.WakeChanceEnemies();
					Labyrinth.GetInstance().PassTurn();
					AudioManager.GetInstance().PlaySE("GetItem");

				}
				if(mParentTile.GetObjectsOfType(TileObjectType.StairsDown).Count >0) {
					mParentTile.GetObjectsOfType(TileObjectType.StairsDown)[0].GetComponent<StairsDown>().EnableStairs( false );
				}
				// Later clicks skip targeting until PassTurn clears this flag at the end of regen.
				mbIsOverlay = true;
			}
		}

		if( mReactivateTurns <= 0 ) {
			return true;
		} else {
			return false;
		}
	}


	void Update()
	{
		// Polled every frame until the sequence stops. The flag is then cleared so the cleanup
		// happens once per click.
		if(this.mbWaitingToFinish && this.gambitPlayer != null && this.gambitPlayer.Running == false)
		{
			if( mReactivateTurns > 0 )
			{
				//削除しない、アイコンほか見えなくするだけ
				foreach( UISprite sprite_block in GetComponentsInChildren<UISprite>() )
				{
					sprite_block.enabled = false;
				}
				Tile parent = mParentTile.GetComponent<Tile>();
				for(int i = 0; i < parent.objectStack.Count; ++i) {
					if(parent.objectStack[i] == this.gameObject) {
						parent.objectStack.RemoveAt(i);
						break;
					}
				}
			}
			else
			{
				Destroy(this.gameObject);
			}
			this.mbWaitingToFinish = false;
		}
	}

	/// <summary>
	/// Adds the item to the labyrinth's update list only once. Repeated calls reset the turns
	/// without adding duplicates.
	/// </summary>
	public void SetRegen( int inTurns )
	{
		mReactivateTurns = inTurns;
		if( Labyrinth.GetInstance().mUpdateItems.Contains( GetComponent<TileItem>()  ) == false ) {
			Labyrinth.GetInstance().mUpdateItems.Add( GetComponent<TileItem>() );
		}
	}

	public void PassTurn()
	{
		// Example: after SetRegen(3), the third call brings the count to 0 and re-enables clicks,
		// sprites, icon, label and the stack entry.
		if( mReactivateTurns > 0 )
		{
			mReactivateTurns--;
			if( mReactivateTurns <= 0 )
			{
				mbClicked = false;
				mbIsOverlay = false;
				foreach( UISprite sprite_block in GetComponentsInChildren<UISprite>() )
				{
					sprite_block.enabled = true;
				}
				icon.gameObject.SetActive(true);
				if( label != null ) label.gameObject.SetActive(true);
				Tile parent = mParentTile.GetComponent<Tile>();
				if( parent.objectStack.Contains( gameObject ) == false ) {
					parent.objectStack.Add( this.gameObject );
				}
			}
		}
	}
}
