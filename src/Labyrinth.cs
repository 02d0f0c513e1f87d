/*
 * Runs one labyrinth run on a 5-by-6 grid of tile GameObjects, and the rest of the game reaches it
 * through the static instance set in Start. Start waits for the Lua manager, then
 * InitializeLabyrinth calls Initialize, which picks the JSON labyrinth data, rebuilds the
 * labyrinth group and calls InitializeLabyrinthFloor; that method clones the tiles, feeds them
 * stage tile data and hands control to the Lua floor events before input is switched back on.
 * Update turns taps into ClickTile, services floor jumps posted through mJumpFloor and the
 * monster-house flags, and ends stage-clear animations. PassTurn drives each turn through the
 * actor queue, the enemies and the mana fog state held in isGetManaFog, addManaFogSkillBoost and
 * the manaFog fields. A run ends through FinishLabyrinth or the game-over sequence, and both send
 * an exit request with the in-game log before showing results or the continue screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using LitJson;
using UnityEngine;
using FiveRocksUnity;

public class Labyrinth : StateMachine {
	#region Environment Constants
	[SerializeField]
	private const float kLabyrinthXSize 	= 610;
	[SerializeField]
	private const float kLabyrinthYSize 	= 730;
	/// <summary>
	/// Tile (row 0, col 0) sits at local (kStartLabyrinthX, kStartLabyrinthY). Each row step adds
	/// kTileSize to x and each col step subtracts it from y, so tile centres span x -233..231 and y
	/// 289..-291.
	/// </summary>
	[SerializeField]
	private const float kStartLabyrinthX 	= -233;
	[SerializeField]
	private const float kStartLabyrinthY 	= 289;
	[SerializeField]
	private const float kTileSize 			= 116;
	/// <summary>
	/// In this class "row" is the horizontal index (kNumRows = 5 across) and "col" is the vertical
	/// one (kNumCols = 6 down). Stage JSON stores the same tiles as tiles[col][row].
	/// </summary>
	[SerializeField]
	public const int kNumRows				= 5;
	[SerializeField]
	public const int kNumCols				= 6;
	[SerializeField]
	private const int kMinNumEnemiesPerFloor= 6;
	[SerializeField]
	private const int kMaxNumEnemiesPerFloor= 9;
	[SerializeField]
	private const float kPercentageItem 	= 6.0f;
	[SerializeField]
	private const float kPercentageObstacle = 5.0f;
	[SerializeField]
	private const float kPercentageChest 	= 4.0f;
	private const int kBorderOverlayDepth 	= 31;
	/// <summary>
	/// Seconds added to mTouchAllow after each tap that is acted on. Update subtracts
	/// Time.deltaTime and accepts no new tap until the value drops to zero or below, so at 60 fps
	/// about six frames of taps are ignored.
	/// </summary>
	private const float kTouchDelay			= 0.1f;
	#endregion

	/// <summary>
	/// Set in Start and cleared in OnDestroy only while it still points at this object, so
	/// destroying an older Labyrinth does not unset a newer one.
	/// </summary>
	protected static Labyrinth instance = null;

	public GameObject invocationEffect { get { return mMonsterSkillInvocation; } }
	public bool IsCancelTurnConsumption() {
		return this.isCancelTurnConsumption;
	}
	/// <summary>
	/// True only when the system is enabled and the fog is switched on. EnableManaFogSystem and
	/// OnManaFog each control one of the two flags.
	/// </summary>
	public bool IsEnableManaFogSystem() {
		return this.isEnableManaFogSystem && this.isOnManFog;
	}
	/// <summary>
	/// The reset runs before UpdateManaFog because it clears isSkipUpdateManaFog. With that flag
	/// cleared, UpdateManaFog reaches its disabled branch, hides the fog and forgets its position.
	/// </summary>
	public void EnableManaFogSystem(bool isEnable) {
		this.isEnableManaFogSystem = isEnable;
		if (!this.IsEnableManaFogSystem()) {
			this.ResetManaFogSkillBoost();
			this.UpdateManaFog(false);
		}
	}
	/// <summary>
	/// Dropping a boost above 1 raises isUpdateManaFog, which makes the next UpdateManaFog pick the
	/// new fog from every closed fog tile instead of from the neighbours of the old one. For
	/// example, a boost of 3 becomes 1 with that flag set.
	/// </summary>
	public void ResetManaFogSkillBoost() {
		this.isUpdateManaFog |= (this.addManaFogSkillBoost > 1);
		this.addManaFogSkillBoost = 1;
		this.isGetManaFog = false;
		this.isSkipUpdateManaFog = false;
	}
	public bool IsGetManaFog() {
		return this.isGetManaFog;
	}
	/// <summary>
	/// The pair (-1, -1) marks that no mana fog is on the board; UpdateManaFog and LoadManaFog test
	/// for negative values.
	/// </summary>
	public void SetManaFogPosition(int row, int col) {
		this.manaFogRow = row;
		this.manaFogCol = col;
	}
	public int GetAddManaFogSkillBoost() {
		return this.addManaFogSkillBoost;
	}
	/// <summary>
	/// Follows the same order as EnableManaFogSystem: switching the fog off resets the boost and
	/// then hides the fog.
	/// </summary>
	public void OnManaFog(bool isOn) {
		this.isOnManFog = isOn;
		if (!this.IsEnableManaFogSystem()) {
			this.ResetManaFogSkillBoost();
			this.UpdateManaFog(false);
		}
	}
	public bool HasDisableGBGenerateFog() {
		return this.isDisableGBGenerateFog;
	}
	public void DisableGBGenerateFog(bool isDisable) {
		this.isDisableGBGenerateFog = isDisable;
	}

	/// <summary>
	/// Offset of tile (0, 0) inside the labyrinth group; GetTileSize gives the step between
	/// neighbouring tiles.
	/// </summary>
	public Vector3 GetLabyrinthOffset() {
		return new Vector3(kStartLabyrinthX, kStartLabyrinthY, 0);
	}

	public float GetTileSize() {
		return kTileSize;
	}

	protected SelectTarget _mSelectTarget = SelectTarget.Enemy;
	/// <summary>
	/// Virtual so subclasses can change how the target kind is stored. The selectedObject setter
	/// reads it to check a picked object.
	/// </summary>
	public virtual SelectTarget mSelectTarget {
		get { return _mSelectTarget; }
		set { _mSelectTarget = value; }
	}

	/// <summary>
	/// Empty until mJSONLabyrinthData is loaded.
	/// </summary>
	public string labyrinthID {
		get { return mJSONLabyrinthData != null ? mJSONLabyrinthData.id : string.Empty; }
	}

	/// <summary>
	/// Number of stages. It reads mJSONLabyrinthData directly, so it needs loaded data. Floor
	/// numbers elsewhere run from 1 up to this value.
	/// </summary>
	public int maxFloor {
		get { return mJSONLabyrinthData.stages.Count; }
	}

	public GameObject mTapFrameChallenge;
	public GameObject mTapFrameOK;
	public GameObject mTapFrameNG;
	public GameObject mDyingEffect;
	public GameObject mSideExitPrefab;
	public GameObject mTopBottomExitPrefab;
	public GameObject mTransitionFogGroup;
	public GameObject mBossUIGroup;
	public GameObject mBossUITransition;
	public GameObject mSkillWindow;
	public GameObject mMenuGroup;
	public GameObject mMonsterGroupPrefab;
	public GameObject mEnemyPrefab;
	public GameObject mLabyrinthGroupPrefab;
	public GameObject mTilePrefab;
	public GameObject mLastSelectedItem;
	public GameObject mOpenParticle;

	/// <summary>
	/// Parent of the tiles and edge overlays. Initialize, and InitializeLabyrinthFloor when it is
	/// given a floor, replace it with a fresh clone of mLabyrinthGroupPrefab and destroy the old
	/// one together with its children.
	/// </summary>
	public GameObject mLabyrinthGroupObject;
	public bool mbIsMonsterHouse;
	public StageState mOldStageState;
	private GameObject mLoadedAtlas;

	public JSONLabyrinthData mJSONLabyrinthData;

	/// <summary>
	/// True while tiles are being set up (floor init, boss tile opening, monster house restore). It
	/// is cleared by FinishLabyrinthMove, by the shortcut in MoveLabyrinth, by
	/// OpenBossTilesIfNecessary and at the end of InitializeLabyrinth.
	/// </summary>
	public bool mbInitializingFloor;
	public bool mbResetFromMonsterHouse;
	public bool mbJumpToMonsterHouse;
	public bool mbExitLabyrinth;

	#region Inspector References
	[SerializeField]
	private GameObject mVerticalTransitionMotion;
	[SerializeField]
	private GameObject mHorizontalTransitionMotion;
	[SerializeField]
	private GameObject mVictoryScreen;
	[SerializeField]
	private GameObject mVictoryPrefab;
	[SerializeField]
	private GameObject mContinueScreen;
	[SerializeField]
	private GameObject mTileBackground;
	[SerializeField]
	private GameObject mStageClearLabel;
	[SerializeField]
	private GameObject mStageInfoLabel;
	[SerializeField]
	private GameObject mStageLabel;
	[SerializeField]
	private GameObject mStageTitleLabel;

	[SerializeField]
	private GameObject mMistOverlayGroup;
	[SerializeField]
	private GameObject mMonsterSkillInvocation;
	[SerializeField]
	private GameObject mSkillName;
	[SerializeField]
	private UILabel stageIndicatorLabel;

	public FogController mFogController;
	#endregion
	protected GameObject inGameNetworkObject;
	private bool isLabyrinthClearDialogSuppressed;
	/**
	 * マナフォグの情報
	 */
	public bool isGetManaFog = false;
	/// <summary>
	/// Mana fog turn state. isUpdateManaFog forces a board-wide reroll, isSkipUpdateManaFog blocks
	/// UpdateManaFog, and isGetManaFog marks that the player took the fog this turn.
	/// </summary>
	public bool isUpdateManaFog = false;
	public bool isSkipUpdateManaFog = false;
	public bool isDisableGBGenerateFog = false;
	public bool isEnableManaFogSystem = true;
	public bool isOnManFog = true;
	/// <summary>
	/// Chain level of consecutive mana fog pickups. It starts at 1, OpenManaFog raises it and
	/// clamps it to 4, and ResetManaFogSkillBoost puts it back to 1.
	/// </summary>
	public int addManaFogSkillBoost = 1;
	public int manaFogRow = -1;
	public int manaFogCol = -1;

	#region Gameplay Variables
	/// <summary>
	/// Indexed [row, col] with row 0..4 and col 0..5. ReplaceLabyrinthTiles fills it, and nearly
	/// every grid scan reads it.
	/// </summary>
	public GameObject[,] mTiles = new GameObject[kNumRows, kNumCols];
	/// <summary>
	/// Edge groups built by GenerateOutsideOverlays. The left and right lists hold 6 groups indexed
	/// by col; the top and bottom lists hold 5 groups indexed by row. RemoveBorder hides the entry
	/// at an exit.
	/// </summary>
	public List<GameObject> mLeftOverlays = new List<GameObject>();
	public List<GameObject> mRightOverlays = new List<GameObject>();
	public List<GameObject> mTopOverlays = new List<GameObject>();
	public List<GameObject> mBottomOverlays = new List<GameObject>();
	/// <summary>
	/// Parent links of the latest GetClosestPath search. That method and ReconstructPath share it,
	/// and it is cleared at the start of each search.
	/// </summary>
	private Dictionary<GameObject, GameObject> mCameFrom = new Dictionary<GameObject, GameObject>();
	private List<List<GameObject>> mTileGroups = new List<List<GameObject>>();
	private GameState mGameState;
	public bool mbVictory;
	#endregion
	#region Gambit Selected Object
	protected GambitCommand mSelectedGambitCallback;
	/// <summary>
	/// Setting this to null while a command is held cancels that command first, so callers only
	/// clear the field.
	/// </summary>
	public virtual GambitCommand selectedGambit {
		get{ return mSelectedGambitCallback; }
		set {
			if (value == null && mSelectedGambitCallback) {
				mSelectedGambitCallback.CancelGambit ();
			}
			this.mSelectedGambitCallback = value;
		}
	}

	private GameObject mSelectedObject;
	/// <summary>
	/// While a gambit is pending, the new object must match mSelectTarget. An Enemy target needs an
	/// Enemy component, a Tile target needs a Tile component, and any other target accepts any
	/// object.
	/// </summary>
	public GameObject selectedObject {
		get { return this.mSelectedObject;}
		set { 
			this.mSelectedObject = value;
			if (mSelectedGambitCallback != null) {
				bool isCorrect = true;
				if(this.mSelectedObject != null)
				{
					if (this.mSelectTarget == SelectTarget.Enemy && this.mSelectedObject.GetComponent<Enemy> () == null)
					{
						isCorrect = false;
					}

					else if (this.mSelectTarget == SelectTarget.Tile && this.mSelectedObject.GetComponent<Tile> () == null)
					{
						isCorrect = false;
					}
				}

				// A valid pick advances the gambit to its next command; a wrong or null pick is
				// discarded and the field stays null. With no gambit pending, the value is stored
				// unchecked.
				if (this.mSelectedObject != null && isCorrect) {
					this.mSelectedGambitCallback.PlayNextCommand ();
				} else {
					this.mSelectedObject = null;
				}
			}
		}
	}
	#endregion

	#region States
	public GameState gameState { 
		get{ return mGameState; }
		set { mGameState = value; }
	}
	#endregion
	
	#region Queue Stuff
	/// <summary>
	/// Actors waiting to act, in order. ActivateQueue starts only the head, and the head stays in
	/// the list until FinishActorAction removes it.
	/// </summary>
	public List<GameObject> mActorQueue = new List<GameObject>();
	#endregion

	#region Boss Encounter Variables
	public bool mbPlayingStageClear;
	public bool mbDelayOpenBoss;
	public bool mbAllowBossAnimation=true;
	public bool mbBossUIShown;
	/// <summary>
	/// Raised when GameOverSequence shows placement content. ShowSofiaAdvice clears it, so the
	/// delayed check in GameOverSequence shows the advice only if no placement callback has already
	/// done so.
	/// </summary>
	private bool mbSafetyFor5rocksContent;
	public bool mbPlayingBossTransition;
	public bool mbFinishedBossTransition;
	#endregion

	/// <summary>
	/// Remaining tap cooldown in seconds; see kTouchDelay.
	/// </summary>
	private float mTouchAllow;
	public bool mbActioning;
	public bool mbPassingTurn;
	private bool isCancelUpdateEnemies;
	private bool isCancelTurnConsumption = true;
	public bool isSkipRaidTurnCount = false;

	/// <summary>
	/// Floor number for the next Update to build, or -1 for none. MoveLabyrinth's animation
	/// callbacks and InitializeFromLabyrinthData post it.
	/// </summary>
	public int mJumpFloor = -1;
	public string mLastLabyrinthJSON = string.Empty;
	/// <summary>
	/// Placement name requested in InitializeLabyrinth, built from the raid id or the region id.
	/// GameOverSequence shows it if its content is ready.
	/// </summary>
	public string mRequestedPlacementContent = string.Empty;
	public bool mbCombosEnabled = true;
	public bool mbCriticalsEnabled = true;
	public bool mbDeathEnabled = true;
	/// <summary>
	/// Tile items whose PassTurn runs at the end of every PassTurn; the list is cleared whenever a
	/// floor is initialized.
	/// </summary>
	public List<TileItem> mUpdateItems = new List<TileItem>();

	public static Labyrinth GetInstance() {
		return instance;
	}
	/// <summary>
	/// True while the player attacks, moves within a floor, or moves to the next floor.
	/// </summary>
	public bool PlayerActioning() {
		return (mGameState == GameState.PlayerAttacking || mGameState == GameState.PlayerMoving || mGameState == GameState.PlayerMovingNextFloor);
	}
	/// <summary>
	/// Casts a ray from the "GameplayCamera" camera through the screen point. Returns the hit tile,
	/// the player's current tile when the hit object has a PlayerSprite, or null for any other hit
	/// or a miss.
	/// </summary>
	public GameObject GetTileForPosition(Vector3 inTouchPosition) {		
		// Cast a ray to get touched object
		Camera camera = GameObject.Find("GameplayCamera").camera;
		Ray ray = camera.ScreenPointToRay(inTouchPosition);
		
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
			GameObject touchedObject = hit.collider.gameObject;
			// The hit collider's GameObject is compared by identity with each of the 30 grid
			// entries.
			for (int row = 0; row < kNumRows; row++) {
				for (int col = 0; col < kNumCols; col++) {
					if (mTiles[row, col] == touchedObject) {
						return mTiles[row, col];
					}
				}
			}
			PlayerSprite playerSprite = touchedObject.GetComponent<PlayerSprite>();
			if (playerSprite != null)
			{
				return Player.GetInstance().GetCurrentTile().gameObject;
			}
		}
		return null;
	}

	/// <summary>
	/// Handles one tap: hit-tests the point and forwards it to the tapped tile, to the contents of
	/// the player's own tile, or to the player's tile when the player sprite is tapped during
	/// target selection.
	/// </summary>
	public void ClickTile(Vector3 inTouchPosition) {
		// Ignore all touches if the player is dead or has won
		Player player = Player.GetInstance();
		// Taps are dropped on death, after victory, in any state other than PlayerWait, during
		// floor moves, while a skill runs that is not waiting for a target, during victory play or
		// an attack, and in a raid with no turns left.
		if (player.health <= 0 || mbVictory || mGameState != GameState.PlayerWait || player.movingNextFloor ||
			(player.skillExecuting && !player.selecting) ||
			player.PlayingVictory () || player.mCurrentAttack > 0 ||
			IsRaidTurnOver())
		{
			// A blocked tap still clears isVictoryAnimation.
			if (player.isVictoryAnimation) {
				player.isVictoryAnimation = false;
			}
			return;
		}

		// Cast a ray to get touched object
		Camera camera = GameObject.Find("GameplayCamera").camera;
		// Input is switched on only for the raycast, and the previous setting is restored right
		// after, so the tap leaves GameplayUIController's input state as it found it.
		bool prevInputEnabled = GameplayUIController.GetInstance().IsInputEnabled();
		GameplayUIController.GetInstance().EnableInput(true);
		Ray ray = camera.ScreenPointToRay(inTouchPosition);
		RaycastHit hit;
		bool rayCastOut = Physics.Raycast(ray, out hit, Mathf.Infinity);
		GameplayUIController.GetInstance().EnableInput(prevInputEnabled);

		if (rayCastOut) {
			GameObject touchedObject = hit.collider.gameObject;
			bool bTouchedTile = false;
			for (int row = 0; row < kNumRows; row++) {
				for (int col = 0; col < kNumCols; col++) {
					if (mTiles[row, col] == touchedObject) {
						bTouchedTile = true;
						// Tapping the player's own tile acts only when the tile holds an item,
						// coin, chest or stairs, and ClickObjects then handles those objects. An
						// empty own tile is ignored. Each handled tap adds kTouchDelay to the
						// cooldown.
						if (mTiles[row, col].GetComponent<Tile>() == Player.GetInstance().GetCurrentTile()) {
							if (Player.GetInstance().GetCurrentTile().GetObjectsOfType(TileObjectType.Item).Count > 0 ||
                                Player.GetInstance().GetCurrentTile().GetObjectsOfType(TileObjectType.Coin).Count > 0 ||
							    Player.GetInstance().GetCurrentTile().GetObjectsOfType(TileObjectType.Chest).Count > 0 ||
							    Player.GetInstance().GetCurrentTile().GetObjectsOfType(TileObjectType.StairsDown).Count > 0) {
								Player.GetInstance().GetCurrentTile().ClickObjects();
								mTouchAllow += kTouchDelay;
							}
						} else {
							mTiles[row, col].GetComponent<Tile>().ClickTile();
							mTouchAllow += kTouchDelay;
						}
						break;
					}
				}
				if (bTouchedTile) break;
			}
			// During target selection, a tap on the player sprite selects the player's tile, just
			// as a tap on the tile would.
			PlayerSprite playerSprite = touchedObject.GetComponent<PlayerSprite>();
			if (playerSprite != null)
			{
				if(Player.GetInstance().selecting)
				{
					Player.GetInstance().GetCurrentTile().ClickTile();
					mTouchAllow += kTouchDelay;
				}
			}
		}
	}

	/// <summary>
	/// True when any living enemy object on the board is a boss or sub-boss. Used to pick boss
	/// music, to hold back floor entry and to decide a raid game over.
	/// </summary>
	public bool HasOtherBosses() {
		List<GameObject> enemyTiles = GetTileObjectsOfType(TileObjectType.Enemy);
		for (int i = 0; i < enemyTiles.Count; ++i) {
			Enemy enemy = enemyTiles[i].GetComponent<Enemy>();
			if (enemy.isBoss || enemy.isSubBoss) {
				if (!enemy.IsDead()) {
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// floorNumber is 1-based, and any value outside 1..stages.Count returns false. The method
	/// reads stage JSON, so closed tiles count too.
	/// </summary>
	public bool HasBossInStage (int floorNumber) {
		if (floorNumber < 1 || floorNumber > mJSONLabyrinthData.stages.Count) {
			return false;
		}
		
		StageData stage = mJSONLabyrinthData.stages[floorNumber - 1];
		for (int row = 0; row < kNumRows; ++row) {
			for (int col = 0; col < kNumCols; ++col) {
				TileData tileData = stage.tiles[col][row];
				// Only indexes 0..monsters.Count-1 are looked up. Any other value, -1 included,
				// takes the warning branch, and the scan goes on.
				if (tileData.m >= 0 && tileData.m <= mJSONLabyrinthData.monsters.Count - 1) {
					EnemyData enemyData = mJSONLabyrinthData.monsters[tileData.m];
					if (enemyData.isBoss || enemyData.isBossParts) {
						return true;
					}
				} else {
					UnityEngine.Debug.LogWarning("Enemy index out of range: " + tileData.m + ", row=" + row + ", col=" + col + " at stage " + floorNumber);
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Counts the tiles whose open flag is set, across all 30 tiles.
	/// </summary>
	public int GetNumOpenTiles() {
		int numOpenTiles = 0;
		for (int row = 0; row < kNumRows; row++) {
			for (int col = 0; col < kNumCols; col++) {
				if (mTiles[row, col].GetComponent<Tile>().open)
					++numOpenTiles;
			}
		}
		return numOpenTiles;
	}

	/// <summary>
	/// Returns open, walkable tiles with nothing on them, in column-major order (col outer, row
	/// inner). It leaves out the player's tile, the player's move target and any tile holding a
	/// meat shield. GenerateFog picks from this list.
	/// </summary>
	public List<GameObject> GetEmptyOpenTiles() {
		List<GameObject> emptyTiles = new List<GameObject>();
		GameObject playerTile = Player.GetInstance().GetCurrentTile().gameObject;
		GameObject setDestination = Player.GetInstance().mTargetTile;
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				Tile tile = mTiles[row,col].GetComponent<Tile>();
				if (tile.objectStack.Count == 0 && tile.walkable && mTiles[row, col].GetComponent<Tile>().open && mTiles[row,col] != playerTile && mTiles[row, col] != setDestination) {
					// Tests the player's row and col fields as well as the current tile object
					// before adding a tile.
					if (col != Player.GetInstance().col || row != Player.GetInstance().row) {
						emptyTiles.Add(mTiles[row, col]);
					}
				}
			}
		}
		Player player = Player.GetInstance();
		if (player.mMeatShields != null && player.mMeatShields.Count > 0 && emptyTiles.Count > 0) {
			// Walks the list backwards so RemoveAt does not shift entries still to be visited. The
			// index bounds test inside the condition keeps later shield comparisons from reading
			// past the end after a removal at that index.
			for (int index = emptyTiles.Count - 1; index >= 0; index--) {
				for (int num = 0; num < player.mMeatShields.Count; num++) {
					if (((num < player.mMeatShields.Count && player.mMeatShields[num] != null) && (index >= 0 && index < emptyTiles.Count && emptyTiles[index] != null)) && (emptyTiles[index].GetComponent<Tile>() != null && player.mMeatShields[num].GetComponent<PlayerMeatShield>() != null && player.mMeatShields[num].GetComponent<PlayerMeatShield>().parentTile != null) && (emptyTiles[index].GetComponent<Tile>().row == player.mMeatShields[num].GetComponent<PlayerMeatShield>().parentTile.row && emptyTiles[index].GetComponent<Tile>().col == player.mMeatShields[num].GetComponent<PlayerMeatShield>().parentTile.col)) {
						emptyTiles.RemoveAt(index);
						emptyTiles.TrimExcess();
					}
				}
			}
		}
		return emptyTiles;
	}

	/// <summary>
	/// Same filtering as GetEmptyOpenTiles, except that a tile also counts as empty when
	/// CountObjectStack() returns 0 while objectStack still has entries.
	/// </summary>
	public List<GameObject> GetEmptyOpenTiles2()
	{
		List<GameObject> emptyTiles = new List<GameObject>();
		GameObject playerTile = Player.GetInstance().GetCurrentTile().gameObject;
		GameObject setDestination = Player.GetInstance().mTargetTile;
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				Tile tile = mTiles[row,col].GetComponent<Tile>();
				int objectCount = tile.CountObjectStack();
				if (tile.objectStack.Count == 0 || objectCount == 0) {
					if(tile.walkable && tile.GetComponent<Tile>().open && tile != playerTile && tile != setDestination)
					{
						if (col != Player.GetInstance().col || row != Player.GetInstance().row) {
							emptyTiles.Add(mTiles[row, col]);
						}
					}
				}
			}
		}
		Player player = Player.GetInstance();
		if (player.mMeatShields != null && player.mMeatShields.Count > 0 && emptyTiles.Count > 0) {
			for (int index = emptyTiles.Count - 1; index >= 0; index--) {
				for (int num = 0; num < player.mMeatShields.Count; num++) {
					if (((num < player.mMeatShields.Count && player.mMeatShields[num] != null) && (index >= 0 && index < emptyTiles.Count && emptyTiles[index] != null)) && (emptyTiles[index].GetComponent<Tile>() != null && player.mMeatShields[num].GetComponent<PlayerMeatShield>() != null && player.mMeatShields[num].GetComponent<PlayerMeatShield>().parentTile != null) && (emptyTiles[index].GetComponent<Tile>().row == player.mMeatShields[num].GetComponent<PlayerMeatShield>().parentTile.row && emptyTiles[index].GetComponent<Tile>().col == player.mMeatShields[num].GetComponent<PlayerMeatShield>().parentTile.col)) {
						emptyTiles.RemoveAt(index);
						emptyTiles.TrimExcess();
					}
				}
			}
		}
		return emptyTiles;
	}

	/// <summary>
	/// Column-major list of open tiles. GetClosedTiles returns the rest, and GetUnopenedTiles
	/// returns the same set as GetClosedTiles.
	/// </summary>
	public List<GameObject> GetOpenTiles() {
		List<GameObject> openTiles = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if (mTiles[row,col].GetComponent<Tile>().open)
					openTiles.Add(mTiles[row,col]);
			}
		}
		return openTiles;
	}

	public List<GameObject> GetClosedTiles() {
		List<GameObject> closedTiles = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if (!mTiles[row,col].GetComponent<Tile>().open)
					closedTiles.Add(mTiles[row,col]);
			}
		}
		return closedTiles;
	}

	/// <summary>
	/// Closed tiles for which Tile.IsClosedFogTile holds; UpdateManaFog uses them as the board-wide
	/// candidates for a new mana fog.
	/// </summary>
	public List<GameObject> GetBreakableTiles() {
		List<GameObject> breakableTiles = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if (mTiles[row,col].GetComponent<Tile>().IsClosedFogTile())
					breakableTiles.Add(mTiles[row,col]);
			}
		}
		return breakableTiles;
	}


	/// <summary>
	/// Returns the closed tiles among the four orthogonal neighbours, checked in the order row+1,
	/// col+1, row-1, col-1. For example, from (0, 0) only (1, 0) and (0, 1) are inside the grid.
	/// </summary>
	public List<GameObject> GetManaFogNextTile(int nowRow, int nowCol) {
		List<GameObject> breakableTiles = new List<GameObject>();
		int[] dRows = { 1, 0, -1, 0 };
		int[] dCols = { 0, 1, 0, -1 };
		for (int d = 0; d < 4; d++) {
			int newRow = nowRow + dRows[d];
			int newCol = nowCol + dCols[d];
			if (newCol >= 0 && newCol < Labyrinth.kNumCols && newRow >= 0 && newRow < Labyrinth.kNumRows) {
				Tile targetTile = mTiles[newRow, newCol].GetComponent<Tile>();
				if (!targetTile.open) {
					breakableTiles.Add(targetTile.gameObject);
				}
			}
		}
		return breakableTiles;
	}


	/// <summary>
	/// Starts the stage-clear sequence: logs the stage as cleared, applies StageRecovery passives,
	/// saves and plays the clear label. Update waits for the label to stop, then plays the boss
	/// transition or moves to the next floor.
	/// </summary>
	public void PlayStageClear() {
		InGameLogManager.GetInstance().UpdateStageAction(Player.GetInstance().health, true);
		InGameLogManager.GetInstance().AddStageAction(Player.GetInstance().health, ProfileManager.GetInstance().currentProfile.monsterDeck, Player.GetInstance().SerializeBoostValues());

		mbPlayingStageClear = true;
		Player player = Player.GetInstance();
		player.FaceCurrentDirection();
		// Memento: Stage clear recovery
		RemoveSkillWindow();
		// Each monster whose passive is StageRecovery heals the player by its mRecoveryValue and
		// shows its ability popup, so several such monsters stack.
		for( int i = 0; i < player.monsters.Count; ++i ) {
			if( player.monsters[i].GetComponent<Monster>().mPassiveSkill != null && player.monsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.StageRecovery ) {
				player.AddHealth(((PSStageRecovery)player.monsters[i].GetComponent<Monster>().mPassiveSkill).mRecoveryValue, true);
				player.monsters[i].GetComponent<Monster>().ShowPopupForAbility();
			}
		}

		// The save comes after the healing, so the saved game holds the recovered health.
		SerializeManager.GetInstance().SaveGame(false);
		
		mStageClearLabel.SetActive(true);
		mStageClearLabel.GetComponent<SsSprite>().ResetAnimationStatus();
		mStageClearLabel.GetComponent<SsSprite>().PlayCount = 1;
		mStageClearLabel.GetComponent<SsSprite>().Play();
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("StageClear");
		}

		LabyrinthActionJSON action = InGameLogManager.GetInstance().GetLabyrinthAction();
		// With floorNumber 3, the event reports "Stage2" and reads the log's stages[1], so
		// floorNumber has to be at least 2 here to keep the index non-negative.
		int floor = Player.GetInstance().floorNumber - 1;
		FiveRocks.TrackEvent ("ゲーム結果", "ステージクリア", mJSONLabyrinthData.region_id + ":" + mJSONLabyrinthData.name + ":" + mJSONLabyrinthData.id, "Stage" + floor.ToString(), "NumDefeatedEnemies", action.GetNumDefeatedEnemies(floor-1), "NumTurns", action.stages[floor-1].turn_count);
	}

	/// <summary>
	/// Returns null for coordinates outside the 5x6 grid instead of indexing out of range.
	/// </summary>
	public GameObject GetTileForCoordinates(int inRow, int inCol) {
		if (inRow >= 0 && inRow < kNumRows && inCol >= 0 && inCol < kNumCols) {
			return mTiles[inRow, inCol];
		}
		return null;
	}
	
	/// <summary>
	/// Removes the FiveRocks handlers added in Start, so a destroyed Labyrinth receives no
	/// placement callbacks.
	/// </summary>
	private void OnDestroy() {
		FiveRocks.OnPlacementContentNone -= OnPlacementContentNone;
		FiveRocks.OnPlacementContentDismiss -= OnPlacementContentDismiss;
		if(this.mFogController != null)
		{
			mFogController.DestroyManaFog();
		}
		if (instance == this) {
			instance = null;
		}
	}

	/// <summary>
	/// Coroutine that checks once per frame until the Lua manager is ready, because
	/// InitializeLabyrinth calls into Lua.
	/// </summary>
	private IEnumerator Start() {
		while (!QUABERENLuaManager.IsInitialized()) {
			yield return new WaitForSeconds(0.0f);
		}

		// The network object is created before the try block, so GetInGameNetworkManager works
		// during Initialize.
		this.inGameNetworkObject = new GameObject ();
		this.inGameNetworkObject.name = "InGameNetworkObject";
		this.inGameNetworkObject.AddComponent<InGameNetworkManager> ();

		try {
			LoadingIndicator.GetInstance ().showTips = false;

			FiveRocks.OnPlacementContentNone += OnPlacementContentNone;
			FiveRocks.OnPlacementContentDismiss += OnPlacementContentDismiss;
            
			instance = this;
			// When master data is not complete, InitializeLabyrinth runs later as the update
			// request's callback instead of now.
			if (!MasterDataManager.GetInstance ().IsComplete ()) {
				MasterDataManager.GetInstance ().StartUpdateMasterDataRequest (new Action (this.InitializeLabyrinth));
			} else {
				InitializeLabyrinth ();
			}
		} catch (Exception e) {
			// An exception thrown during this setup is sent, with the labyrinth JSON or "null",
			// through RecordException. The alert that returns to the title screen appears only
			// after that request finishes or fails.
			string jsonStr = (mJSONLabyrinthData != null ? JsonMapper.ToJson (mJSONLabyrinthData) : "null");
			string log = "LabyrinthJson = " + jsonStr;
			RecordException ("lastInitializeLabyrinthException", e, log, () => {
				QUABERENAlertView.Show(string.Empty, "ラビリンスに入れませんでした。\nご迷惑をおかけいたします。", "タイトルに戻る", () => {
					if(AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					Application.LoadLevel("TitleScreen");
				}, true, 0);
			});
		}
	}

	/// <summary>
	/// Counts closed tiles, skipping empty grid slots and tiles without a Tile component, so it can
	/// run before the grid is built.
	/// </summary>
	private int GetCurrentFogCount() {
		int count = 0;
		if (this.mTiles != null) {
			for (int row = 0; row < kNumRows; ++row) {
				for (int col = 0; col < kNumCols; ++col) {
					if (this.mTiles[row, col] != null) {
						Tile tile = this.mTiles[row, col].GetComponent<Tile>();
						if (tile != null && !tile.open) {
							++count;
						}
					}
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Seeds mission tracking with the fog count of the first floor; Update adds each later floor's
	/// count through AddTotalFogCount.
	/// </summary>
	public void InitializeLabyrinthMissions() {
		if (LabyrinthMissionManager.GetInstance() != null) {
			int currentFogCount = this.GetCurrentFogCount();
			LabyrinthMissionManager.GetInstance().SetTotalFogCount(currentFogCount);
		}
	}

	/// <summary>
	/// Runs once master data is ready: resets the mana fog switches, creates the Player, builds the
	/// labyrinth or loads a saved game, then starts the entrance fog, the music and the fog colour.
	/// </summary>
	private void InitializeLabyrinth() {
		this.EnableManaFogSystem(true);
		this.OnManaFog(true);
		this.DisableGBGenerateFog(false);
		// Load Player
		Player.CreateInstance();
		// When the LoadOnStart preference is 1 and DebugEditorStatus allows save data, the saved
		// game is loaded instead of calling Initialize, and mission totals are not seeded.
		if (PlayerPrefs.GetInt("LoadOnStart") == 1 && DebugEditorStatus.GetInstance().mbAllowSaveData) {
				SerializeManager.GetInstance().LoadGame();
		}
		else if (Initialize()) {
			this.InitializeLabyrinthMissions();
		} else {
			return;
		}

		// Boss UI
		InitializeBossUI();

		//fog mask
		mTransitionFogGroup.GetComponent<SsSprite>().AnimationFinished = delegate(SsSprite sender) {
			mTransitionFogGroup.SetActive(false);
		};
		// The fog mask plays from frame 130 and hides itself through the finish callback
		// registered just above.
		mTransitionFogGroup.SetActive(true);
		mTransitionFogGroup.GetComponent<SsSprite>().ResetAnimationStatus();
		mTransitionFogGroup.GetComponent<SsSprite>().StartFrame = 130.0f;
		mTransitionFogGroup.GetComponent<SsSprite>().Play();

		// BGM
		PlayBGMForCurrentTheme();

		// Fog color
		SetFogColorForCurrentTheme();

		mbInitializingFloor = false;
		// Frees assets that the rebuilt labyrinth no longer references.
		Resources.UnloadUnusedAssets();

		mbBossUIShown = false;

		// Requests the death placement now, so GameOverSequence can show it without waiting. Raids
		// use the raid id; other labyrinths use the region id.
		if (string.IsNullOrEmpty (mJSONLabyrinthData.raid_id)) {
			mRequestedPlacementContent = "dead@chapter_" + mJSONLabyrinthData.region_id;
		} else {
			mRequestedPlacementContent = "dead@event_" + mJSONLabyrinthData.raid_id;
		}
		FiveRocks.RequestPlacementContent (mRequestedPlacementContent);
	}

	/// <summary>
	/// Boss music is chosen whenever a living boss is on the board outside a monster house.
	/// Otherwise the theme picks the track, and an unknown theme keeps "BGM_Location_001".
	/// </summary>
	public void PlayBGMForCurrentTheme() {
		string bgmName = "BGM_Location_001";
		if (!mbIsMonsterHouse && HasOtherBosses ()) {
			bgmName = "BGM_BossBattle01";
		} else {
			switch (this.mJSONLabyrinthData.theme) {
			case "Forest":
				bgmName = "BGM_Location_006";
				break;
			case "Beach":
				bgmName = "BGM_Location_004";
				break;
			case "Castle":
				bgmName = "BGM_Location_005";
				break;
			case "Castle2":
				bgmName = "BGM_Location_005";
				break;
			case "Volcano":
				bgmName = "BGM_Location_002";
				break;
			case "Crater":
				bgmName = "BGM_Location_002";
				break;
			case "CrystalCave":
				bgmName = "BGM_Location_003";
				break;
			case "Swamp":
				bgmName = "BGM_Location_003";
				break;
			case "Tower":
				bgmName = "BGM_Location_005";
				break;
			case "Cemetery":
				bgmName = "BGM_Location_003";
				break;
			case "PirateShip":
				bgmName = "BGM_Location_003";
				break;
			case "TokinoPolis":
				bgmName = "BGM_Location_002";
				break;
			case "SnowForest":
				bgmName = "BGM_Location_002";
				break;
			}
		}
		AudioManager.GetInstance().PlayBGM(bgmName);
	}

	/// <summary>
	/// Unknown themes keep black as the blend colour; FogColorController applies the colour to its
	/// registered sprites.
	/// </summary>
	public void SetFogColorForCurrentTheme () {
		Color blendColor = Color.black;

		switch (this.mJSONLabyrinthData.theme) {
		case "Forest":
			blendColor = new Color(13.0f / 255.0f, 7.0f / 255.0f, 17.0f / 255.0f, 1.0f);
			break;
		case "Beach":
			blendColor = new Color(30.0f / 255.0f, 25.0f / 255.0f, 0.0f / 255.0f, 1.0f);
			break;
		case "Castle":
			blendColor = new Color(0.0f / 255.0f, 30.0f / 255.0f, 8.0f / 255.0f, 1.0f);
			break;
		case "Castle2":
			blendColor = new Color(96.0f / 255.0f, 96.0f / 255.0f, 34.0f / 255.0f, 1.0f);
			break;
		case "Volcano":
			blendColor = new Color(0.0f / 255.0f, 77.0f / 255.0f, 66.0f / 255.0f, 1.0f);
			break;
		case "Crater":
			blendColor = new Color(0.0f / 255.0f, 77.0f / 255.0f, 66.0f / 255.0f, 1.0f);
			break;
		case "CrystalCave":
			blendColor = new Color(18.0f / 255.0f, 60.0f / 255.0f, 0.0f / 255.0f, 1.0f);
			break;
		case "Swamp":
			blendColor = new Color(139.0f / 255.0f, 48.0f / 255.0f, 48.0f / 255.0f, 1.0f);
			break;
		case "Tower":
			blendColor = new Color(0.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f, 1.0f);
			break;
		case "Cemetery":
			blendColor = new Color(0.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f, 1.0f);
			break;
		case "PirateShip":
			blendColor = new Color(30.0f / 255.0f, 30.0f / 255.0f, 0.0f / 255.0f, 1.0f);
			break;
		case "TokinoPolis":
			blendColor = new Color(10.0f / 255.0f, 40.0f / 255.0f, 30.0f / 255.0f, 1.0f);
			break;
		case "SnowForest":
			blendColor = new Color(0.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f, 1.0f);
			break;
		}

		FogColorController.GetInstance().SetBlendColor(blendColor);
	}

	public InGameNetworkManager GetInGameNetworkManager() {
		return this.inGameNetworkObject.GetComponent<InGameNetworkManager> ();
	}
	
	public void InitializeBossUI() {
		mBossUIGroup.GetComponent<BossUIController>().Init();
	}

	/// <summary>
	/// Copies each monster's starting life into maxLife so that life and maxLife begin equal. This
	/// has to run before InitializeRaidBosses, which overwrites both for the raid boss and its
	/// parts.
	/// </summary>
	private void InitializeEnemyHealth() {
		for (int i = 0; i < this.mJSONLabyrinthData.monsters.Count; i++) {
			this.mJSONLabyrinthData.monsters [i].maxLife = this.mJSONLabyrinthData.monsters [i].life;
		}
	}

	/// <summary>
	/// Splits the shared raid boss life from ProfileManager across the boss and every tile that
	/// holds a boss part. The boss's maxLife plus the maxLife computed for each part tile adds up
	/// to raidBossMaxLife, and the current raidBossLife is poured into them in a fixed order.
	/// </summary>
	private void InitializeRaidBosses() {
		int bossID = -1;
		List<int> bossPartsIDs = new List<int> ();
		// If several monsters are marked isBoss, the last one becomes bossID. Parts are collected
		// by monster index.
		for (int i = 0; i < this.mJSONLabyrinthData.monsters.Count; i++) {
			EnemyData data = this.mJSONLabyrinthData.monsters [i];
			if (data.isBoss) {
				bossID = i;
			} else if (data.isBossParts) {
				bossPartsIDs.Add (i);
			}
		}
		// Without a boss there is nothing to split.
		if (bossID < 0) {
			return;
		}

		// depthCount counts the boss plus each tile occurrence of a part across all stages.
		// depthSum adds up the 0-based stage index of each occurrence.
		int	 depthSum = 0;
		int	 depthCount = 1; // boss
		for (int depth = this.mJSONLabyrinthData.stages.Count - 1; depth >= 0; depth--) {
			for (int row = 0; row < Labyrinth.kNumRows; row++) {
				for (int col = 0; col < Labyrinth.kNumCols; col++) {
					if (bossPartsIDs.Contains(this.mJSONLabyrinthData.stages [depth].tiles [col] [row].m)) {
						depthCount++;
						depthSum += depth;
					}
				}
			}
		}

		int bossLife = ProfileManager.GetInstance().raidBossLife;		
		int bossMaxLife = ProfileManager.GetInstance().raidBossMaxLife;
		// Example: raidBossMaxLife 1000, with one part on stage index 1 and one on stage index 3,
		// gives depthCount 3, depthSum 4 and partsMaxLife 333.
		int partsMaxLife = Mathf.FloorToInt((float)bossMaxLife / (float)depthCount);
		// In the example the boss gets 1000 - 666 + 4 = 338. The parts later get 333 - depth, that
		// is 332 and 330, and 338 + 332 + 330 = 1000.
		this.mJSONLabyrinthData.monsters[bossID].maxLife = bossMaxLife - (partsMaxLife * (depthCount - 1)) + depthSum;
		// Current boss life is clamped to 0..maxLife; whatever exceeds the boss's max overflows
		// into the parts below.
		this.mJSONLabyrinthData.monsters[bossID].life = Mathf.Min (Mathf.Max (bossLife, 0), this.mJSONLabyrinthData.monsters[bossID].maxLife);

		// Running total of maxLife already filled. Parts are visited from the deepest stage
		// upward, so the deepest part fills right after the boss.
		int currentMaxLife = this.mJSONLabyrinthData.monsters[bossID].maxLife;
		for (int depth = this.mJSONLabyrinthData.stages.Count - 1; depth >= 0; depth--) {
			for (int row = 0; row < Labyrinth.kNumRows; row++) {
				for (int col = 0; col < Labyrinth.kNumCols; col++) {
					int enemyID = this.mJSONLabyrinthData.stages [depth].tiles [col] [row].m;
					if (!bossPartsIDs.Contains (enemyID)) {
						continue;
					}
					this.mJSONLabyrinthData.monsters [enemyID].maxLife = partsMaxLife - depth;
					// Continuing the example with raidBossLife 500: the stage-3 part gets 500 -
					// 338 = 162, the total rises to 668, and the stage-1 part gets 0.
					this.mJSONLabyrinthData.monsters [enemyID].life = Mathf.Min (Mathf.Max (bossLife - currentMaxLife, 0), this.mJSONLabyrinthData.monsters [enemyID].maxLife);

					// A part with no life left is removed from its tile (m = -1) and its o flag is
					// set; a living part gets its k flag set instead.
					if (this.mJSONLabyrinthData.monsters [enemyID].life <= 0) {
						this.mJSONLabyrinthData.stages [depth].tiles [col] [row].m = -1;
						this.mJSONLabyrinthData.stages [depth].tiles [col] [row].o = true;
					} else {
						this.mJSONLabyrinthData.stages [depth].tiles [col] [row].k = true;
					}

					currentMaxLife += this.mJSONLabyrinthData.monsters [enemyID].maxLife;
				}
			}
		}
	}

	/// <summary>
	/// Two-step animation. Frames 0-115 play first, then frames 115-199 play while the player moves
	/// to the next floor; the last callback marks the transition finished.
	/// </summary>
	public void ShowBossTransition () {
		mBossUITransition.SetActive(true);
		mBossUITransition.GetComponent<SsSprite>().PlayCount = 1;
		mBossUITransition.GetComponent<SsSprite>().EndFrame = 115.0f;
		mBossUITransition.GetComponent<SsSprite>().StartFrame = 0.0f;
		mBossUITransition.GetComponent<SsSprite>().AnimFrame = 0.0f;
		mBossUITransition.GetComponent<SsSprite>().Play ();
		mBossUITransition.GetComponent<SsSprite> ().AnimationFinished = delegate(SsSprite sender) 
		{
			mBossUITransition.SetActive (true);
			mBossUITransition.GetComponent<SsSprite> ().PlayCount = 1;
			mBossUITransition.GetComponent<SsSprite> ().EndFrame = 199.0f;
			mBossUITransition.GetComponent<SsSprite> ().StartFrame = 115.0f;
			mBossUITransition.GetComponent<SsSprite> ().AnimFrame = 115.0f;
			mBossUITransition.GetComponent<SsSprite> ().Play ();

			// The floor change starts between the two halves, so the new floor is built during the
			// second half.
			Player.GetInstance ().MoveNextFloor ();
			mBossUITransition.GetComponent<SsSprite> ().AnimationFinished = delegate(SsSprite insideSender) {
				mbFinishedBossTransition = true;
				mbPlayingBossTransition = false;
			};
		};

		// The boss track starts 0.5 s after a 0.7 s fade-out begins.
		AudioManager.GetInstance ().FadeOutBGM (0.7f);
		QUABERENActionDelay.Action (0.5f).Play (
			delegate() {
				AudioManager.GetInstance().PlayBGM("BGM_BossBattle01");
		}
		);
	}

	/// <summary>
	/// Opens every boss or boss-part tile on the live grid, along with its child tiles, then shows
	/// the boss UI if a boss enemy was found. Returns true only when the boss UI is shown.
	/// inbOpenTilesOnly opens tiles even while mbDelayOpenBoss is set, but never shows the UI.
	/// </summary>
	public bool OpenBossTilesIfNecessary(bool inbForce = false, bool inbOpenTilesOnly = false) {
		// Held true only while the boss tiles are opened below, and cleared before the boss UI
		// decision.
		mbInitializingFloor = true;
		Enemy hasBoss = null;
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				TileData tileData = mTiles[row, col].GetComponent<Tile>().mTileData;
				if (tileData.m >= 0) {
					bool bEnemyIsBoss = mJSONLabyrinthData.monsters[tileData.m].isBoss || mJSONLabyrinthData.monsters[tileData.m].isBossParts;
					if(bEnemyIsBoss && (!this.mbDelayOpenBoss || inbOpenTilesOnly)) {
						Tile tile = mTiles[row, col].GetComponent<Tile>();
						tile.OpenTile(false, true, false, false, false, false, true);
						// A boss that spans several tiles keeps the extra tiles in mChildTiles;
						// each one is made breakable and opened the same way.
						for(int i = 0; i < tile.mChildTiles.Count; ++i) {
							Tile childTile = tile.mChildTiles[i].GetComponent<Tile>();
							childTile.breakable = true;
							childTile.OpenTile(false, true, false, false, false, false, true);
						}
						if (tile.GetObjectsOfType(TileObjectType.Enemy).Count > 0) {
							hasBoss = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
						}
					}
				}
			}
		}
		mbInitializingFloor = false;
		
		// Launch boss battle if there's one in these Tiles
		if (hasBoss != null && !mbVictory && !inbOpenTilesOnly) {
			if (!mbDelayOpenBoss) {
				// Without a delay, the UI is skipped when boss animation is off and not forced,
				// when it was already shown, or while a save is loading (&& binds before ||). With
				// mbDelayOpenBoss set, the UI is shown without these checks.
				if (!mbAllowBossAnimation && !inbForce || (mbBossUIShown || SerializeManager.GetInstance().mbLoading)) {
					return false;
				}
				ShowBossUI();
			} else {
				ShowBossUI();
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Lists the monsterID of every boss or boss-part tile in the current floor's stage JSON, one
	/// entry per tile, and passes the list to BossUIController. Does nothing for a floor number
	/// outside 1..stages.Count.
	/// </summary>
	private void ShowBossUI() {
		if (Player.GetInstance().floorNumber < 1 || Player.GetInstance().floorNumber > mJSONLabyrinthData.stages.Count) {
			return;
		}

		List<string> bossMonsters = new List<string>();
		StageData stage = mJSONLabyrinthData.stages[Player.GetInstance().floorNumber - 1];
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				TileData tileData = stage.tiles[col][row];
				if (tileData.m >= 0) {
					EnemyData enemyData = mJSONLabyrinthData.monsters[tileData.m];
					if (enemyData.isBoss || enemyData.isBossParts) {
						bossMonsters.Add(enemyData.monsterID);
					}
				}
			}
		}
		
		BossUIController bossUIController = mBossUIGroup.GetComponent<BossUIController>();
		bossUIController.gameObject.SetActive(true);
		bossUIController.Show(bossMonsters);
		mbBossUIShown = true;
	}
	
	///
	/// UTILS
	///
	protected void RecordException (string key, Exception e, string additionalString, Action didFinishDelegate = null) {
		// Builds a text report (local time, message, source, stack trace with file info, extra
		// text) and stores it under key through a warehouse request.
		StackTrace stackTrace = new StackTrace (e, true);
		string str = System.DateTime.Now.ToString ();
		str += "\nException = " + e.Message;
		str += "\nSource = " + e.Source;
		str += "\nStackTrace = " + stackTrace.ToString ();
		str += "\n" + additionalString;
		NetworkRequest req = PLNetworkManager.Instance.WarehouseSetRequest (key, str);
		// Automatic error handling is turned off, and the success and failure callbacks both run
		// didFinishDelegate, so the follow-up (an alert in both callers) appears whether or not
		// the upload worked.
		req.hash ["autoErrorHandling"] = false;
		req.Send (
			delegate(NetworkResponse response) {
				if (didFinishDelegate != null) {
					didFinishDelegate ();
				}
			},
			delegate(NetworkResponse response) {
				if (didFinishDelegate != null) {
					didFinishDelegate ();
				}
			}
		);
	}

	///
	/// INITIALIZE
	/// Initializes player, enemies, and loads stage one.
	///
	public bool Initialize(string inLabyrinthFilename = "", int inStartFromFloor = -1) {
		// Resets the player, chooses the labyrinth JSON, rebuilds the group object and tile art,
		// prepares enemy life, builds the floor, and starts missions and the Lua enter event.
		// Returns false, after showing an error alert, when no JSON source applies.
		Player.GetInstance().Reset();

		this.GetInGameNetworkManager ().ResetExitLabyrinthProgress ();
		// A positive inStartFromFloor resumes at that floor and keeps the in-game log; otherwise
		// the log is cleared for a fresh run.
		if (inStartFromFloor > 0) {
			Player.GetInstance().floorNumber = inStartFromFloor;
		} else {
			InGameLogManager.GetInstance().Clear();
		}

		// initCount carries over from the previous data and grows by one each time a source is
		// loaded, for example 2 becomes 3.
		int numInit = (mJSONLabyrinthData != null) ? mJSONLabyrinthData.initCount : 0;
		// Sources in priority order: a debug test file (used once, then cleared and saved),
		// inLabyrinthFilename, and JSON held by ProfileManager when the LoadLevelFromJSON
		// preference is 1 (also used once).
		if (DebugEditorStatus.GetInstance().mbUseTestJSON && DebugEditorStatus.GetInstance().mLabyrinthJSONFile != null) {
			this.mJSONLabyrinthData = LabyrinthManager.GetInstance().GetLabyrinthFromFile(DebugEditorStatus.GetInstance().mLabyrinthJSONFile);
			this.mJSONLabyrinthData.initCount = numInit + 1;
			DebugEditorStatus.GetInstance().mbUseTestJSON = false;
			DebugEditorStatus.GetInstance().mLabyrinthJSONFile = null;
			DebugEditorStatus.GetInstance().Save();
		} else if (inLabyrinthFilename.Length > 0) {
			this.mJSONLabyrinthData = LabyrinthManager.GetInstance().GetLabyrinthFromFile(inLabyrinthFilename);
			this.mJSONLabyrinthData.initCount = numInit + 1;
		} else if (PlayerPrefs.GetInt("LoadLevelFromJSON") == 1 && ProfileManager.GetInstance().mJSONToLoad != null) {
			this.mJSONLabyrinthData = JsonMapper.ToObject<JSONLabyrinthData>(ProfileManager.GetInstance().mJSONToLoad);
			this.mJSONLabyrinthData.initCount = numInit + 1;
			PlayerPrefs.SetInt("LoadLevelFromJSON", 0);
			PlayerPrefs.Save();
		} else {
			// When none of the three sources applies, already loaded data is not reused; the run
			// stops with a communication error alert and a button back to the title screen.
			if (this.mJSONLabyrinthData != null) {
				this.mJSONLabyrinthData.initCount = numInit + 1;
			}
			FiveRocks.TrackEvent ("エラー","通信エラー","通信に失敗しました:300");
			QUABERENAlertView.Show(string.Empty, "通信に失敗しました:300", "タイトルに戻る", () => {
				if(AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				
				// Before the title scene loads, leftover opening-book and title objects are
				// destroyed, and the Lua state is reset while the tutorial is at ENTER_LABYRINTH.
				if (UnityEngine.Object.FindObjectOfType<OpeningBookController>() != null) {
					UnityEngine.Object.FindObjectOfType<OpeningBookController>().DestroySelf();
				}
				
				if (UnityEngine.Object.FindObjectOfType<TitleScreen>() != null) {
					UnityEngine.Object.FindObjectOfType<TitleScreen>().DestroySelf();
				}
				
				if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH) {
					PLLuaManager.GetInstance().ResetInit();
				}
				Application.LoadLevel("TitleScreen");
			}, true, 0);
			return false;
		}

		// Saving the id here means it is stored only for runs that found a data source.
		PlayerPrefs.SetString("LastLabyrinthID", this.mJSONLabyrinthData.id);
		PlayerPrefs.Save();

		if (InGameLogManager.GetInstance().HasInGameLog()) {
			// in-game 中にオフラインになったケースではインスタンスを破棄しない
			// 破棄した場合UpdateStageActionでExceptionが発生する
		} else {
			InGameLogManager.GetInstance().Initialize(this.mJSONLabyrinthData.id, ProfileManager.GetInstance().currentProfile.monsterDeck, Player.GetInstance().SerializeBoostValues(), this.mJSONLabyrinthData.stages.Count);
		}

		// The previous labyrinth's tiles and overlays are children of this object, so destroying
		// it clears them all at once.
		DestroyImmediate(this.mLabyrinthGroupObject);
		mLabyrinthGroupObject = (GameObject)Instantiate(this.mLabyrinthGroupPrefab);
		mLabyrinthGroupObject.transform.parent = gameObject.transform;
		mLabyrinthGroupObject.transform.localScale = new Vector3(1,1,1);
		mLabyrinthGroupObject.transform.localPosition = new Vector3(0, 0, 0);

		// Theme master data is reloaded only when none is loaded yet, or when the theme is
		// non-empty and the loaded file is not "<theme>Master".
		if (!TileMapManager.GetInstance().mbLoadedMasterData || (mJSONLabyrinthData.theme.Length > 0 && !TileMapManager.GetInstance().mMasterXMLFilename.Equals(mJSONLabyrinthData.theme + "Master"))) {
			TileMapManager.GetInstance().LoadMasterXML(mJSONLabyrinthData.theme + "Master");
		}
		SetFogColorForCurrentTheme();

		// Art for the current floor is loaded here and again after InitializeLabyrinthFloor.
		ReloadStageArtData(mJSONLabyrinthData.stages[Player.GetInstance().floorNumber - 1].stageArtData);
		// During the tutorial's labyrinth entry on floor 1, the Lua level change here and the
		// enter event below are both skipped.
		if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH && Player.GetInstance().floorNumber == 1) {

		} else {
			PLLuaManager.GetInstance().ChangeLevel(mJSONLabyrinthData.lua_id);
		}
		// Enemy life is prepared before the floor is built, so the tiles receive the adjusted
		// values.
		InitializeEnemyHealth();
		if (this.IsRaid()) {
			InitializeRaidBosses ();
		}
		InitializeLabyrinthFloor();
		LabyrinthMissionManager.Reset();
		LabyrinthMissionManager.GetInstance().Init();

		ReloadStageArtData(mJSONLabyrinthData.stages[Player.GetInstance().floorNumber - 1].stageArtData);
		if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH && Player.GetInstance().floorNumber == 1) {

		} else {
			// Unlike the other Lua calls in this class, when OnLabyrinthEnter is not raised the
			// delegate is cleared and PlayStageAnimation does not run here.
			Action func = new Action(() => {
				PlayStageAnimation();
			});
			PLLuaManager.GetInstance().SetDidFinishDialogDelegate(func);
			if (!PLLuaManager.GetInstance().RaiseEvent("OnLabyrinthEnter")) {
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
			}
		}

		// Raid turn counts come from the profile and are set after the floor is built.
		if (this.IsRaid()) {
			Player.GetInstance ().startRaidTurnCount = ProfileManager.GetInstance ().raidStartTurnCount;
			Player.GetInstance ().currentRaidTurnCount = ProfileManager.GetInstance ().raidStartTurnCount;
		}
		
		return true;
	}

	/// <summary>
	/// Shows the stage title animation with the labyrinth name and the floor number, then calls
	/// didFinishDelegate when it ends. If the boss UI has not finished, only the cage attack update
	/// runs and didFinishDelegate is never called.
	/// </summary>
	public void PlayStageAnimation(Action didFinishDelegate = null) {
		Player.GetInstance().GetMonsterCage().UpdateAttack();

		if (mBossUIGroup.GetComponent<BossUIController>().mbFinished) {
			GameObject obj = Instantiate(mStageInfoLabel) as GameObject;
			obj.name = "NewStageInfo";
			obj.SetActive(true);
			obj.transform.parent = mStageInfoLabel.transform.parent;
			obj.transform.localScale = mStageInfoLabel.transform.localScale;
			obj.transform.localPosition = mStageInfoLabel.transform.localPosition;

			obj.GetComponent<SsSprite>().PlayCount = 1;
			obj.GetComponent<SsSprite>().Play();
			
			// The text objects are parented to transforms created for the named animation parts,
			// so they follow those parts; z -1 places them in front of the part.
			SsPart part = obj.GetComponent<SsSprite>().GetPart("LabyrinthTitle");
			Transform t = part.CreateTransform();
			GameObject anchor = Instantiate(mStageTitleLabel) as GameObject;
			anchor.GetComponentInChildren<SysFontText>().Text = mJSONLabyrinthData.name;
			anchor.transform.parent = t;
			anchor.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
			anchor.transform.localScale = Vector3.one;

			SsPart part2 = obj.GetComponent<SsSprite>().GetPart("StageTitle");
			Transform t2 = part2.CreateTransform();
			GameObject anchor2 = Instantiate(mStageLabel) as GameObject;
			anchor2.transform.parent = t2;
			anchor2.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
			anchor2.transform.localScale = Vector3.one;
			anchor2.GetComponentInChildren<SysFontText>().Text = "ステージ" + Player.GetInstance().floorNumber.ToString();

			obj.GetComponent<SsSprite>().AnimationFinished = new SsSprite.AnimationCallback(delegate(SsSprite sender) {
				if(didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
			// The clone named "NewStageInfo" destroys itself at the end; ShowMenuWindow refuses to
			// open while an object with that name exists.
			obj.GetComponent<SsSprite>().DestroyAtEnd = true;

			// Bosses and sub-bosses on the board show their indicators together with the title.
			List<GameObject> boss = GetTileObjectsOfType(TileObjectType.Enemy);
			for (int i = 0; i < boss.Count; ++i) {
				Enemy enemy = boss[i].GetComponent<Enemy>();
				if (enemy.isBoss || enemy.isSubBoss) {
					enemy.PlayBossIndicator();
				}
			}
		}
	
	}

	///
	/// LABYRINTH END
	///

	public void FinishLabyrinth() {
		// Starts the victory sequence: stops input and deck animations, plays the clear jingle and
		// then clear music after 3.7 s, and shows the victory screen. After the screen's
		// animation, the Lua OnFinishLabyrinth event runs before the exit request.
		try {
			LoadingIndicator.GetInstance ().showTips = false;
			mbVictory = true;
			if (GameplayUIController.GetInstance() != null) {
				GameplayUIController.GetInstance().EnableInput(false);
			}
			
			InGameMonsterDeck gDeck = Player.GetInstance().GetMonsterDeck();
			if (gDeck != null) {
				gDeck.StopAllAnimations();
			}
			
			AudioManager.GetInstance().FadeOutBGM(0.5f);
			AudioManager.GetInstance().PlayJingle("LabyrinthClear", false, 0);
			QUABERENActionDelay.Action(3.7f).Play(delegate() {
				AudioManager.GetInstance().PlayBGM("BGM_LabyrinthClear");
			});
			
			mVictoryScreen = Instantiate(mVictoryPrefab) as GameObject;
			mVictoryScreen.transform.parent = GameObject.Find("TopAnchor").transform.Find("Contents");
			mVictoryScreen.transform.localScale = mVictoryPrefab.transform.localScale;
			mVictoryScreen.transform.localPosition = mVictoryPrefab.transform.localPosition;
			mVictoryScreen.SetActive(true);
			
			Victory victory = mVictoryScreen.GetComponentInChildren<Victory>();
			// The exit request is chained behind the victory animation and the Lua dialog; when
			// the event is not raised, func runs at once.
			victory.didFinishAnimationDelegate = new Action(() => {
				Action func = new Action(() => {
					if (!IsRaid ()) {
						this.ExitLabyrinthRequest (result => {
							this.ShowVictoryResult (result);
						}, true, ExitLabyrinthReason.Cleared);
					} else {
						this.ExitRaidRequest (result => {
							this.ShowVictoryResult (result);
						}, true, ExitLabyrinthReason.Cleared);
					}
				});
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(func);
				if (!PLLuaManager.GetInstance().RaiseEvent("OnFinishLabyrinth")) {
					PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
					func();
				}
			});
			
			LabyrinthActionJSON labyrinthAction = InGameLogManager.GetInstance ().GetLabyrinthAction ();
			int startHealth = Player.GetInstance().startingHealth;
			// Remaining health as a percentage rounded down to tens, or 100 when starting health
			// is 0. For example, 57 of 80 gives 5700 / 80 = 71, then 70.
			int restHealth = 100;
			if (startHealth > 0) {
				restHealth = Player.GetInstance ().health * 100 / startHealth;
				restHealth /= 10;
				restHealth *= 10;
			}
			FiveRocks.TrackEvent ("ゲーム結果", "ラビリンスクリア", this.mJSONLabyrinthData.region_id + ":" + this.mJSONLabyrinthData.name + ":" + this.mJSONLabyrinthData.id, "残りHP" + restHealth.ToString() + "％", "NumTurns", labyrinthAction.GetTurnCount(), "NumDefeatedEnemies",  labyrinthAction.GetNumDefeatedEnemies(), "NumContinues", labyrinthAction.continue_count);
			if (labyrinthAction.GetNumDrops() > 0) {
				List<DropJSON> dropList = labyrinthAction.GetDropList();
				for (int i = 0; i < dropList.Count; i++) {
					if (!string.IsNullOrEmpty (dropList [i].monster)) {
						FiveRocks.TrackEvent ("アセット", "モンスターを獲得", this.mJSONLabyrinthData.region_id + ":" + this.mJSONLabyrinthData.name + ":" + this.mJSONLabyrinthData.id, dropList[i].monster + ":" + MonsterManager.GetInstance().GetMonsterArchetypeFromID(dropList[i].monster).mName);
					}
				}
			}
			// Requests the clear placement, keyed by raid id or region id in the same way as the
			// death placement.
			if (string.IsNullOrEmpty (mJSONLabyrinthData.raid_id)) {
				string regionID = this.mJSONLabyrinthData.region_id;
				FiveRocks.RequestPlacementContent ("clear_labyrinth@chapter_" + regionID);
			} else {
				FiveRocks.RequestPlacementContent ("clear_labyrinth@event_" + this.mJSONLabyrinthData.raid_id);
			}
		} catch (Exception e) {
			// Failures are reported with the labyrinth action log, then an alert returns to the
			// title screen.
			string actionStr = JsonMapper.ToJson (InGameLogManager.GetInstance ().GetLabyrinthAction ());
			string log = "LabyrinthAction = " + actionStr;
			RecordException ("lastFinishLabyrinthException", e, log, () => {
				QUABERENAlertView.Show(string.Empty, "ラビリンスを終了できませんでした。\nご迷惑をおかけいたします。", "タイトルに戻る", () => {
					if(AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					Application.LoadLevel("TitleScreen");
				}, true, 0);
			});
		}
	}

	/// <summary>
	/// The rescue UI calls action when it closes.
	/// </summary>
	public void ShowRescueUI(Action action) {
		RaidRescueRequestUIController ui = InGameUIController.GetInstance ().GetRaidRescueRequestUI ();
		ui.didCloseDelegate = action;
		ui.Show (true);
	}

	/// <summary>
	/// Ends a raid that ran out of turns: sends the exit, shows the result, then offers a rescue
	/// request when the result allows it, or a failure alert otherwise; both paths return to the
	/// lobby.
	/// </summary>
	private void TurnOverRaid()
	{
		ExitRaidRequest (result => {
			InGameUIController.GetInstance ().ShowResultUI (result, () => {
				if (result.canRequestRescue) {
					ShowRescueUI(() => {
						InGameUIController.GetInstance ().ReturnToLobby ();
					});
				} else {
					QUABERENAlertView.Show ("討伐失敗！", "ホームに戻ります。", "OK", () => {
						if (AudioManager.GetInstance () != null) {
							AudioManager.GetInstance ().PlaySE ("MenuConfirm");
						}
						InGameUIController.GetInstance ().ReturnToLobby ();
					}, true, 0);
				}
			});
		}, true, ExitLabyrinthReason.RaidTurnOver);
	}
	
	/// <summary>
	/// Shows the result screen, then the raid result screen for raids, then runs the Lua
	/// OnFinishResult event before DidFinishShowingResult(true). Clearing the tutorial labyrinth
	/// while at ENTER_LABYRINTH first advances progress to EXIT_LABYRINTH.
	/// </summary>
	public void ShowVictoryResult(LabyrinthResult result) {
		if (mJSONLabyrinthData.region_id == "tutorial" && AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH) {
			AppInfo.tutorialProgress = (int)AppInfo.TutorialProgress.EXIT_LABYRINTH;
		}
		Action didFinishShowingResultDelegate = () => {
			Action func = new Action(() => {
				DidFinishShowingResult(true);
			});
			PLLuaManager.GetInstance().SetDidFinishDialogDelegate(func);
			if (!PLLuaManager.GetInstance().RaiseEvent("OnFinishResult")) {
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
				func();
			}
		};
		InGameUIController.GetInstance().ShowResultUI(result, () => {
			if (IsRaid()) {
				InGameUIController.GetInstance().ShowRaidResultUI(mJSONLabyrinthData.raid_id, didFinishShowingResultDelegate);
			} else {
				didFinishShowingResultDelegate();
			}
		});
	}
	
	/// <summary>
	/// Saves preferences, then shows the closing dialog. Raids get a success or failure alert; a
	/// suppressed dialog goes straight to the lobby; otherwise the region is fetched to decide
	/// whether a next-labyrinth button is offered.
	/// </summary>
	private void DidFinishShowingResult(bool isVictory) {
		PreferencesManager.GetInstance().SavePreferences(null);
		
		if (IsRaid()) {
			string headingLabelString = string.Empty;
			if (isVictory) {
				headingLabelString = "討伐成功！";
			} else {
				headingLabelString = "討伐失敗！";
			}
			QUABERENAlertView.Show(headingLabelString, "ホームに戻ります。", "OK", () => {
				if(AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				InGameUIController.GetInstance().ReturnToLobby();
			}, true, 0);
			return;
		}

		if (this.isLabyrinthClearDialogSuppressed) {
			InGameUIController.GetInstance().ReturnToLobby();
		} else {
			string title = string.Empty;
			string message = string.Empty;
			if (isVictory) {
				title = "ラビリンスクリア！";
				message = "おめでとう！\n次のラビリンスに挑戦しよう！";
			} else {
				title = "探索失敗！";
				message = "モンスターを強化して\n再挑戦しよう！";
			}
			
			if (mJSONLabyrinthData == null) {
				QUABERENAlertView.Show(title, message,
				                  "ホームへ", QUABERENAlertViewButtonColor.Default, () => {
					if(AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
					InGameUIController.GetInstance().ReturnToLobby();
				}, true, 0);
			} else {
				string regionID = mJSONLabyrinthData.region_id;
				RegionManager.GetInstance().ShowRegionRequest(regionID, delegate (RegionJSON region) {
					// The last labyrinth in the region's list, or a region with no labyrinths,
					// gets only the home button; any other labyrinth also gets a next-labyrinth
					// button.
					if (region.labyrinths == null ||
					    region.labyrinths.Length == 0 ||
					    region.labyrinths[region.labyrinths.Length - 1].id == mJSONLabyrinthData.id) {
						QUABERENAlertView.Show(title, message,
						                  "ホームへ", QUABERENAlertViewButtonColor.Default, () => {
							if(AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							InGameUIController.GetInstance().ReturnToLobby("JumpToContinentViewForRegion", regionID, false);
						}, true, 0);
					} else {
						QUABERENAlertView.Show(title, message,
						                  "次のラビリンスへ", QUABERENAlertViewButtonColor.Default, () => {
							if(AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							InGameUIController.GetInstance().ReturnToLobby("JumpToSpotDetailViewForRegion", regionID, false);
						}, "ホームへ", QUABERENAlertViewButtonColor.Default, () => {
							if(AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							InGameUIController.GetInstance().ReturnToLobby("JumpToContinentViewForRegion", regionID, false);
						}, true, 1);
					}
				});
			}			
		}
	}

	/// <summary>
	/// Makes DidFinishShowingResult return to the lobby without the clear dialog for non-raid runs.
	/// </summary>
	public void SuppressLabyrinthClearDialog() {
		this.isLabyrinthClearDialogSuppressed = true;
	}

	/// <summary>
	/// Updates the stage and labyrinth log, adds missions newly accomplished on a clear, and sends
	/// the log through the network manager. On the response it raises OnExitLabyrinth, sets
	/// mbExitLabyrinth, clears saved data and passes the result to cb.
	/// </summary>
	public void ExitLabyrinthRequest(Action<LabyrinthResult> cb, bool cleared, ExitLabyrinthReason reason = ExitLabyrinthReason.Unknown)
	{
		InGameLogManager.GetInstance().UpdateStageAction(Player.GetInstance().health, cleared);
		InGameLogManager.GetInstance().UpdateLabyrinthAction(Player.GetInstance().continueCount, cleared, reason);
		List<string> completedMissions = new List<string>();
		// Only missions that were not cleared before and are now accomplished are reported, and
		// only when cleared is true.
		if (cleared && mJSONLabyrinthData.missions != null) {
			foreach(MissionJSON mission in mJSONLabyrinthData.missions) {
				if (!mission.cleared && LabyrinthMissionManager.IsAccomplished(mission.class_id, mission.id)) {
					completedMissions.Add(mission.id);
				}
			}
		}
		InGameLogManager.GetInstance().UpdateAccomplishedLabyrinthMissions(completedMissions.ToArray());
		string logJson = InGameLogManager.GetInstance().GetLabyrinthActionJSON();

		GetInGameNetworkManager ().ExitLabyrinth (result => {
			PLLuaManager.GetInstance().RaiseEvent("OnExitLabyrinth", cleared);
			mbExitLabyrinth = true;
			SerializeManager.GetInstance().ClearData();
			cb(result);
		}, cleared, logJson);
	}

	/// <summary>
	/// Logs the run as not cleared and sends the log with the continue request; success and cancel
	/// are passed through unchanged.
	/// </summary>
	public void ContinueLabyrinthRequest(Action<int> success, Action cancel) {
		InGameLogManager.GetInstance().UpdateStageAction(Player.GetInstance().health, false);
		InGameLogManager.GetInstance().UpdateLabyrinthAction(Player.GetInstance().continueCount, false);
		string logJson = InGameLogManager.GetInstance().GetLabyrinthActionJSON();
		GetInGameNetworkManager ().ContinueLabyrinth (success, cancel, logJson);
	}

	/// <summary>
	/// Raid counterpart of ExitLabyrinthRequest, with no mission check and no Lua exit event.
	/// </summary>
	public void ExitRaidRequest(Action<LabyrinthResult> cb, bool cleared, ExitLabyrinthReason reason) {
		InGameLogManager.GetInstance().UpdateStageAction(Player.GetInstance().health, cleared);
		InGameLogManager.GetInstance().UpdateLabyrinthAction(Player.GetInstance().continueCount, cleared, reason);
		string logJson = InGameLogManager.GetInstance().GetLabyrinthActionJSON();

		RaidManager.GetInstance().ExitRaidRequest(mJSONLabyrinthData.raid_id, cleared, logJson, delegate(LabyrinthResult result) {
			mbExitLabyrinth = true;
			SerializeManager.GetInstance().ClearData();
			cb(result);
		});
	}

	/// <summary>
	/// Opens the continue screen with its window hidden, switches to game-over music and starts
	/// GameOverSequence, which ends in DidFinishGameOverSequence.
	/// </summary>
	public void StartGameOver () {
		RemoveSkillWindow();
		mContinueScreen.SetActive(true);
		AudioManager.GetInstance().StopBGM();
		AudioManager.GetInstance().PlayBGM("BGM_GameOver");
		
		ContinueUIController cui = mContinueScreen.GetComponent<ContinueUIController>();
		cui.HideContinueWindow();
		StartCoroutine(GameOverSequence());
	}
	
	/// <summary>
	/// After 1.5 s, shows the death placement if FiveRocks has it ready, or the advice straight
	/// away otherwise. If the placement is still marked as showing 5.5 s later, the advice is shown
	/// then.
	/// </summary>
	private IEnumerator GameOverSequence() {
		yield return new WaitForSeconds(1.5f);
		if (!string.IsNullOrEmpty(this.mRequestedPlacementContent) &&
		    FiveRocks.HasPlacementContent(this.mRequestedPlacementContent)) {
			this.mbSafetyFor5rocksContent = true;
			FiveRocks.ShowPlacementContent(this.mRequestedPlacementContent);
		} else {
			ShowSofiaAdvice();
		}
		yield return new WaitForSeconds(5.5f);
		if (this.mbSafetyFor5rocksContent) {
			ShowSofiaAdvice();
		}
	}
	
	/// <summary>
	/// In a raid with no turns left the run ends through TurnOverRaid; every other case shows the
	/// continue options.
	/// </summary>
	private void DidFinishGameOverSequence() {
		if (IsRaid()) {
			if (Player.GetInstance().currentRaidTurnCount <= 0) {
				TurnOverRaid();
			} else {
				GetInstance().ShowContinue();
			}
		} else {
			GetInstance().ShowContinue();
		}
	}
	
	/// <summary>
	/// Clears the placement guard, then runs the Lua OnDeath event with DidFinishGameOverSequence
	/// as its finish delegate, or calls that method directly if no event is raised.
	/// </summary>
	private void ShowSofiaAdvice() {
		this.mbSafetyFor5rocksContent = false;
		PLLuaManager.GetInstance().SetDidFinishDialogDelegate(DidFinishGameOverSequence);
		if (!PLLuaManager.GetInstance().RaiseEvent("OnDeath")) {
			PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
			DidFinishGameOverSequence();
		}
	}
	
	/// <summary>
	/// Acts only while the continue screen is active, so placement callbacks outside game over are
	/// ignored.
	/// </summary>
	private void OnPlacementContentNone(string placement) {
		if (this.mContinueScreen.activeSelf) {
			ShowSofiaAdvice();
		}
	}
	
	private void OnPlacementContentDismiss(string placement, FiveRocksActionRequest actionRequest) {
		if (this.mContinueScreen.activeSelf) {
			ShowSofiaAdvice();
		}
	}
	
	/// <summary>
	/// Non-raid runs open the continue window; raid runs go straight to the give-up request.
	/// </summary>
	public void ShowContinue() {
		PauseMenuUIController pmui = this.mMenuGroup.GetComponent<PauseMenuUIController>();
		if (pmui != null) {
			pmui.Hide (false);
		}
		mDyingEffect.SetActive(false);
		ContinueUIController cui = mContinueScreen.GetComponent<ContinueUIController>();
		if (!this.IsRaid()) {
			cui.ShowContinueWindow ();
		} else {
			cui.GiveUpRequest();
		}
	}

	public List<GameObject> GetTileGroup(int inTileGroupIndex) {
		return mTileGroups[inTileGroupIndex];
	}

	/// <summary>
	/// Builds the decorative border pieces around the grid under an "EdgeParent" object. It returns
	/// early if the group already has one, so the pieces are added at most once per group object.
	/// </summary>
	public void GenerateOutsideOverlays() {
		if (this.mLabyrinthGroupObject.transform.Find("EdgeParent") != null) {
			return;
		}
		TileMapManager tileMapManager = TileMapManager.GetInstance();

		GameObject edgeParent = new GameObject("EdgeParent");
		edgeParent.AddComponent<UIPanel>();
		edgeParent.transform.parent = this.mLabyrinthGroupObject.transform;
		edgeParent.transform.localPosition = new Vector3(0, 0, -90);
		edgeParent.transform.localScale = new Vector3(1, 1, 1);

		List<string> leftEdgeTiles = new List<string>();
		// A tileset GID of 0 means the tile type is absent. A single OutsideLeftEdge type is
		// preferred, then numbered LeftEdge0, LeftEdge1 and so on until one is missing, then the
		// plain "LeftEdge" name.
		if(tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "OutsideLeftEdge") != 0) {
			leftEdgeTiles.Add("OutsideLeftEdge");
		} else {
			for(int i = 0; tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "LeftEdge" + i.ToString()) != 0; ++i) {
				leftEdgeTiles.Add("LeftEdge" + i.ToString());
			}
			// hard coded fallback
			if(leftEdgeTiles.Count == 0) {
				leftEdgeTiles.Add("LeftEdge");
			}
		}
		mLeftOverlays.Clear();
		for (int col = 0; col < kNumCols; col++) {
			string tileType = leftEdgeTiles[UnityEngine.Random.Range(0, leftEdgeTiles.Count)];
			int gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", tileType);
			GameObject bottomRightCorner = null;
			// With tile-based edges no edge sprite is generated; an empty GameObject keeps the
			// group and the "LeftEdge" child that RemoveBorder looks up.
			if (tileMapManager.tilesets[0].tileBasedEdges) {
				bottomRightCorner = new GameObject();
			} else {
				bottomRightCorner = tileMapManager.GenerateObjectFromGID(gid, 1, 3, true);
			}
			bottomRightCorner.name = "LeftEdge";
			
			GameObject edgeGroup = new GameObject("LeftEdgeGroup");
			edgeGroup.transform.parent = edgeParent.transform;
			edgeGroup.transform.localScale = new Vector3(1, 1, 1);
			edgeGroup.transform.localPosition = new Vector3(0, 0, 0);
			
			bottomRightCorner.transform.parent = edgeGroup.transform;
			bottomRightCorner.transform.localScale = new Vector3(1, 1, 1);
			// One piece per col, 30 units above the tile centre line and 4 units lower in z for
			// each col. For example, col 2 gives y = 289 - 232 + 30 = 87 and z = -8.
			Vector3 edgeLocalPosition = new Vector3(-311.0f, kStartLabyrinthY - col * kTileSize + 30, (float)(-4 * col));
			bottomRightCorner.transform.localPosition = edgeLocalPosition;
			mLeftOverlays.Add(edgeGroup);
			
			// tile-based edges don't use ornaments
			if(tileMapManager.tilesets[0].properties.ContainsKey("GenerateEdgeOrnaments") == false) {
				GameObject ornament = tileMapManager.GenerateOrnamentTile(gid, "OrnamentTile");
				if(ornament != null) {
					// The ornament's z is read before reparenting because reparenting changes its
					// local position; the edge position is then added to its x, y and that saved
					// z.
					float tempZDepth = ornament.transform.localPosition.z;
					ornament.transform.parent = edgeGroup.transform;
					ornament.transform.localScale = new Vector3(1, 1, 1);
					ornament.transform.localPosition = new Vector3(ornament.transform.localPosition.x + edgeLocalPosition.x, ornament.transform.localPosition.y + edgeLocalPosition.y, tempZDepth + edgeLocalPosition.z);
				}
			}
		}

		List<string> rightEdgeTiles = new List<string>();
		if(tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "OutsideRightEdge") != 0) {
			rightEdgeTiles.Add("OutsideRightEdge");
		} else {
			for(int i = 0; tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "RightEdge" + i.ToString()) != 0; ++i) {
				rightEdgeTiles.Add("RightEdge" + i.ToString());
			}
			// hard coded fallback
			if(rightEdgeTiles.Count == 0) {
				rightEdgeTiles.Add("RightEdge");
			}
		}
		mRightOverlays.Clear();
		for (int col = 0; col < kNumCols; col++) {
			string tileType = rightEdgeTiles[UnityEngine.Random.Range(0, rightEdgeTiles.Count)];
			int gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", tileType);
			GameObject bottomLeftCorner = null;
			if (tileMapManager.tilesets[0].tileBasedEdges) {
				bottomLeftCorner = new GameObject();
			} else {
				bottomLeftCorner = tileMapManager.GenerateObjectFromGID(gid, 1, 3, true);
			}
			bottomLeftCorner.name = "RightEdge";

			GameObject edgeGroup = new GameObject("RightEdgeGroup");
			edgeGroup.transform.parent = edgeParent.transform;
			edgeGroup.transform.localScale = new Vector3(1, 1, 1);
			edgeGroup.transform.localPosition = new Vector3(0, 0, 0);
			
			bottomLeftCorner.transform.parent = edgeGroup.transform;
			bottomLeftCorner.transform.localScale = new Vector3(1, 1, 1);
			// Right edge pieces repeat the left ones at x = 271.
			Vector3 edgeLocalPosition = new Vector3(271.0f, kStartLabyrinthY - col * kTileSize + 30, (float)(-4 * col));
			bottomLeftCorner.transform.localPosition = edgeLocalPosition;
			mRightOverlays.Add(edgeGroup);
			
			// tile-based edges don't use ornaments
			if(tileMapManager.tilesets[0].properties.ContainsKey("GenerateEdgeOrnaments") == false) {
				GameObject ornament = tileMapManager.GenerateOrnamentTile(gid, "OrnamentTile");
				if(ornament != null) {
					float tempZDepth = ornament.transform.localPosition.z;
					ornament.transform.parent = edgeGroup.transform;
					ornament.transform.localScale = new Vector3(1, 1, 1);
					ornament.transform.localPosition = new Vector3(ornament.transform.localPosition.x + edgeLocalPosition.x, ornament.transform.localPosition.y + edgeLocalPosition.y, tempZDepth + edgeLocalPosition.z);
				}
			}
		}

		// accumulate a list of middle edge tile type names
		List<string> middleEdgeTileTypes = new List<string>();
		// MiddleEdgeLeft0 is always in the list, even if the tileset lacks it; numbered types from
		// 1 are added until one is missing.
		middleEdgeTileTypes.Add("MiddleEdgeLeft0");
		for(int i = 1; tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "MiddleEdgeLeft" + i.ToString()) != 0; ++i) {
			middleEdgeTileTypes.Add("MiddleEdgeLeft" + i.ToString());
		}

		// top edge
		mTopOverlays.Clear();
		// The loop index steps along x like a row. Seven pieces, from -1 to 5, cover the five rows
		// plus both corners; the pieces at -1 and 5 are not stored, so mTopOverlays[i] lines up
		// with row i.
		for (int col = -1; col <= 5; ++col) {
			string tileType = middleEdgeTileTypes[UnityEngine.Random.Range(0, middleEdgeTileTypes.Count)];
			int gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", tileType);
			GameObject bottomEdge = null;
			if (tileMapManager.tilesets[0].tileBasedEdges) {
				bottomEdge = new GameObject();
			} else {
				bottomEdge = tileMapManager.GenerateObjectFromGID(gid, 2, 3, true);
			}
			bottomEdge.name = "TopEdge";

			GameObject edgeGroup = new GameObject("TopEdgeGroup");
			edgeGroup.transform.parent = edgeParent.transform;
			edgeGroup.transform.localScale = new Vector3(1, 1, 1);
			edgeGroup.transform.localPosition = new Vector3(0, 0, 0);

			bottomEdge.transform.parent = edgeGroup.transform;
			// x = -233 + i * 116 - 50, so -399 for the left corner and 181 for row 4.
			Vector3 spriteLocalPosition = new Vector3(kStartLabyrinthX + col * kTileSize - 50, 450, 81);
			bottomEdge.transform.localScale = new Vector3(1, 1, 1);
			bottomEdge.transform.localPosition = spriteLocalPosition;
			if (col > -1 && col < 5) {
				mTopOverlays.Add(edgeGroup);
			}

			GameObject ornament = tileMapManager.GenerateOrnamentTile(gid, "OrnamentTile");
			if(ornament != null) {
				float tempZDepth = ornament.transform.localPosition.z;
				ornament.transform.parent = edgeGroup.transform;
				ornament.transform.localScale = new Vector3(1, 1, 1);
				// Top and bottom ornaments are generated without checking GenerateEdgeOrnaments,
				// and are offset 30 to the left and 70 up from the edge piece.
				ornament.transform.localPosition = new Vector3(ornament.transform.localPosition.x+spriteLocalPosition.x-30, ornament.transform.localPosition.y+spriteLocalPosition.y+70, tempZDepth+spriteLocalPosition.z);
			}
		}

		// bottom edge
		mBottomOverlays.Clear();
		for (int col = -1; col <= 5; ++col) {
			string tileType = middleEdgeTileTypes[UnityEngine.Random.Range(0, middleEdgeTileTypes.Count)];
			int gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", tileType);
			GameObject bottomEdge = null;
			if (tileMapManager.tilesets[0].tileBasedEdges) {
				bottomEdge = new GameObject();
			} else {
				bottomEdge = tileMapManager.GenerateObjectFromGID(gid, 2, 3, true);
			}
			bottomEdge.name = "BottomEdge";

			GameObject edgeGroup = new GameObject("BottomEdgeGroup");
			edgeGroup.transform.parent = edgeParent.transform;
			edgeGroup.transform.localScale = new Vector3(1, 1, 1);
			edgeGroup.transform.localPosition = new Vector3(0, 0, 0);

			bottomEdge.transform.parent = edgeGroup.transform;
			// Bottom pieces use the same x positions, at y = -379 and z = -40.
			Vector3 spriteLocalPosition = new Vector3(kStartLabyrinthX + col * kTileSize - 50, -379, -40);
			
			bottomEdge.transform.localScale = new Vector3(1, 1, 1);
			bottomEdge.transform.localPosition = spriteLocalPosition;
			if (col > -1 && col < 5) {
				mBottomOverlays.Add(edgeGroup);
			}

			GameObject ornament = tileMapManager.GenerateOrnamentTile(gid, "OrnamentTile");
			if(ornament != null) {
				float tempZDepth = ornament.transform.localPosition.z;
				ornament.transform.parent = edgeGroup.transform;
				ornament.transform.localScale = new Vector3(1, 1, 1);
				ornament.transform.localPosition = new Vector3(ornament.transform.localPosition.x+spriteLocalPosition.x-30, ornament.transform.localPosition.y+spriteLocalPosition.y+70, tempZDepth+spriteLocalPosition.z);
			}
		}
	}
	/// <summary>
	/// An empty name is passed on unchanged; InitializeLabyrinthFloor relies on that when a stage
	/// has no art data.
	/// </summary>
	public void ReloadStageArtData(string inXMLFile = "") {
		TileMapManager.GetInstance().CreateLayersFromXML(inXMLFile);
	}

	/// <summary>
	/// Clones mTilePrefab once as a template and copies it 30 times, giving each tile its own
	/// UIPanel parent, named by row and col, under a new "TileGroup". The template is destroyed
	/// after the loop.
	/// </summary>
	public void ReplaceLabyrinthTiles() {
		GameObject tileBackground = (GameObject)Instantiate(mTilePrefab);
		
		GameObject tileGroup = new GameObject();
		tileGroup.name = "TileGroup";
		tileGroup.transform.parent = this.mLabyrinthGroupObject.transform;
		tileGroup.transform.localPosition = new Vector3(0, 0, 0);
		tileGroup.transform.localScale = new Vector3(1, 1, 1);

		int tileNum = 0;
		for( int col = 0; col < kNumCols; ++col ) {
			for( int row = 0; row < kNumRows; ++row ) {
				GameObject mTile = (GameObject)Instantiate(tileBackground);

				GameObject tileParent = new GameObject(string.Format("TileParentRow{0}Col{1}", row, col));
				tileParent.AddComponent<UIPanel>();
				tileParent.transform.parent = tileGroup.transform;
				tileParent.transform.localPosition = new Vector3(0, 0, 0);
				tileParent.transform.localScale = Vector3.one;
				mTile.transform.parent = tileParent.transform;
				// Row 2, col 3 lands at (-233 + 232, 289 - 348) = (-1, -59).
				mTile.transform.localPosition = new Vector3(kStartLabyrinthX + row * kTileSize, kStartLabyrinthY - col * kTileSize, 0);
				
				mTile.transform.localScale = new Vector3(tileBackground.transform.localScale.x, tileBackground.transform.localScale.y, 1);

				// A Tile's row and col must match its slot in mTiles, because GetClosestPath and
				// GetSurroundingTiles navigate by these fields.
				mTile.GetComponent<Tile>().row = row;
				mTile.GetComponent<Tile>().col = col;

				this.mTiles[row, col] = mTile;
				
				++tileNum;
			}
		}

		DestroyImmediate(tileBackground);
	}

	/// <summary>
	/// Plays the outgoing transition for the exit direction. When it ends, mJumpFloor is set, so
	/// the next Update builds the floor and runs FinishLabyrinthMove.
	/// </summary>
	public void MoveLabyrinth(int inExitRow, int inExitCol, int inDirection) {
		// Without transition sprites, or during a boss transition, the floor jump is posted at
		// once and the move flags are cleared.
		if(mVerticalTransitionMotion == null || mHorizontalTransitionMotion == null || mbPlayingBossTransition) {
			mJumpFloor = Player.GetInstance().floorNumber;
			mbInitializingFloor = false;
			Player.GetInstance ().movingNextFloor = false;
			return;
		}
		SsSprite verticalSprite = mVerticalTransitionMotion.GetComponent<SsSprite>();
		SsSprite horizontalSprite = mHorizontalTransitionMotion.GetComponent<SsSprite>();
		// Both sprites are reset and hidden; only the one for the direction is re-activated below,
		// and Play is then called on both.
		verticalSprite.AnimFrame = 0;
		horizontalSprite.AnimFrame = 0;
		verticalSprite.gameObject.SetActive(false);
		verticalSprite.PlayDirection = SsAnimePlayDirection.Forward;
		horizontalSprite.gameObject.SetActive(false);
		horizontalSprite.PlayDirection = SsAnimePlayDirection.Forward;
		verticalSprite.ResetAnimationStatus();
		horizontalSprite.ResetAnimationStatus();
		// Down plays the vertical motion unflipped and Up flipped; Left plays the horizontal motion
		// unflipped and Right flipped.
		switch (inDirection) {
			case (int)DirectionEnum.Down:
				verticalSprite.gameObject.SetActive (true);
				verticalSprite.vFlip = false;
				verticalSprite.PlayCount = 1;
				verticalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
					mJumpFloor = Player.GetInstance ().floorNumber;
				};
			break;
			case (int)DirectionEnum.Left:
				horizontalSprite.gameObject.SetActive (true);
				horizontalSprite.hFlip = false;
				horizontalSprite.PlayCount = 1;
				horizontalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
					mJumpFloor = Player.GetInstance ().floorNumber;
				};
				break;
			case (int)DirectionEnum.Up:
				verticalSprite.gameObject.SetActive (true);
				verticalSprite.vFlip = true;
				verticalSprite.PlayCount = 1;
				verticalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
					mJumpFloor = Player.GetInstance ().floorNumber;
				};
				break;
			case (int)DirectionEnum.Right:
				horizontalSprite.gameObject.SetActive (true);
				horizontalSprite.hFlip = true;
				horizontalSprite.PlayCount = 1;
				horizontalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
					mJumpFloor = Player.GetInstance ().floorNumber;
				};
				break;
		}
		horizontalSprite.Play ();
		verticalSprite.Play ();
	}

	/// <summary>
	/// Plays the incoming transition in reverse, with the flip opposite to MoveLabyrinth's, based
	/// on the player's current direction. Clears the floor-move flags at once without waiting for
	/// the animation.
	/// </summary>
	public void FinishLabyrinthMove() {
		int direction = (int)Player.GetInstance().currentDirection;
		SsSprite verticalSprite = mVerticalTransitionMotion.GetComponent<SsSprite>();
		SsSprite horizontalSprite = mHorizontalTransitionMotion.GetComponent<SsSprite>();
		verticalSprite.AnimFrame = 0;
		horizontalSprite.AnimFrame = 0;
		verticalSprite.gameObject.SetActive(false);
		verticalSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		horizontalSprite.gameObject.SetActive(false);
		horizontalSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		verticalSprite.ResetAnimationStatus();
		horizontalSprite.ResetAnimationStatus();

		switch (direction) {
		case (int)DirectionEnum.Down:
			verticalSprite.gameObject.SetActive (true);
			verticalSprite.vFlip = true;
			verticalSprite.PlayCount = 1;
			verticalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
				verticalSprite.gameObject.SetActive(false);
			};
			break;
		case (int)DirectionEnum.Left:
			horizontalSprite.gameObject.SetActive(true);
			horizontalSprite.hFlip = true;
			horizontalSprite.PlayCount = 1;
			horizontalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
				verticalSprite.gameObject.SetActive(false);
			};
			break;
		case (int)DirectionEnum.Up:
			verticalSprite.gameObject.SetActive(true);
			verticalSprite.vFlip = false;
			verticalSprite.PlayCount = 1;
			verticalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
				verticalSprite.gameObject.SetActive(false);
			};
			break;
		case (int)DirectionEnum.Right:
			horizontalSprite.gameObject.SetActive(true);
			horizontalSprite.hFlip = false;
			horizontalSprite.PlayCount = 1;
			horizontalSprite.AnimationFinished = delegate(SsSprite SsSprite) {
				verticalSprite.gameObject.SetActive(false);
			};
			break;
		}
		verticalSprite.Play ();
		horizontalSprite.Play ();
		mbInitializingFloor = false;
		Player.GetInstance().movingNextFloor = false;
	}

	/// <summary>
	/// Directions as used here: Left is the left border (row 0), Right the right (row 4), Down the
	/// bottom (col 5) and Up the top. The border piece at that spot is hidden and replaced by exit art.
	/// </summary>
	public void RemoveBorder(int inRow, int inCol, int inDirection) {
		TileMapManager tileMapManager = TileMapManager.GetInstance();
		// Left exits apply only in row 0 and right exits only in row 4, with col inside the
		// overlay list. The matching edge group is hidden and exit art is added next to it.
		if (inRow == 0 && inCol >= 0 && inDirection == (int)DirectionEnum.Left && inCol < this.mLeftOverlays.Count && this.mLeftOverlays[inCol] != null) {
			mLeftOverlays[inCol].SetActive(false);
			
			if(tileMapManager.tilesets[0].tileBasedEdges && tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "LeftExitPrefab") != 0) {
				GameObject exitPrefab = tileMapManager.GenerateObjectFromGID(tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "LeftExitPrefab"), 1, 2);
				// The optional exit prefab is parented to EdgeParent rather than to the hidden
				// group, so it stays visible.
				Vector3 exitPrefabLocalPosition = mLeftOverlays[inCol].transform.Find("LeftEdge").localPosition;
				exitPrefabLocalPosition.y += 40.0f;
				exitPrefab.transform.localPosition = exitPrefabLocalPosition;
				exitPrefab.transform.localScale = new Vector3(1, 1, 1);
				exitPrefab.name = "LeftExit";
				exitPrefab.transform.parent = mLeftOverlays[inCol].transform.parent;
			}

			// The side piece is mirrored with x scale -1 and registered with FogColorController,
			// so it takes the theme blend colour.
			GameObject borderSideG1 = Instantiate(mSideExitPrefab) as GameObject;
			borderSideG1.transform.parent = mLeftOverlays[inCol].transform.parent;
			Vector3 sideLocalPosition = mLeftOverlays[inCol].transform.Find("LeftEdge").localPosition;
			sideLocalPosition.x += 100.0f;
			sideLocalPosition.y -= 60.0f;
			borderSideG1.transform.localPosition = sideLocalPosition;
			borderSideG1.transform.localScale = new Vector3(-1, 1, 1);
			
			FogColorController.GetInstance().AddTargetSprite(borderSideG1);

			// The exit tile's collider is stretched to 1.5 along x and recentred.
			BoxCollider thisCollider = this.mTiles[inRow, inCol].GetComponent<BoxCollider>();
			thisCollider.size = new Vector3(1.5f, 1, 1);
			thisCollider.center = new Vector3(0,0,0);
		}
		else if ( inRow == 4 && inCol >= 0 && inDirection == (int)DirectionEnum.Right && inCol < this.mRightOverlays.Count && this.mRightOverlays[inCol] != null ) {
			mRightOverlays[inCol].SetActive(false);
			
			if(tileMapManager.tilesets[0].tileBasedEdges && tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "RightExitPrefab") != 0) {
				GameObject exitPrefab = tileMapManager.GenerateObjectFromGID(tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "RightExitPrefab"), 1, 2);
				Vector3 exitPrefabLocalPosition = mRightOverlays[inCol].transform.Find("RightEdge").localPosition;
				exitPrefabLocalPosition.y += 40.0f;
				exitPrefabLocalPosition.x += 55.0f;
				exitPrefab.transform.localPosition = exitPrefabLocalPosition;
				exitPrefab.transform.localScale = new Vector3(1, 1, 1);
				exitPrefab.name = "RightExit";
				exitPrefab.transform.parent = mRightOverlays[inCol].transform.parent;
			}

			GameObject borderSideG2 = Instantiate(mSideExitPrefab) as GameObject;
			borderSideG2.transform.parent = mRightOverlays[inCol].transform.parent;
			Vector3 sideLocalPosition = mRightOverlays[inCol].transform.Find("RightEdge").localPosition;
			sideLocalPosition.x -= 21.0f;
			sideLocalPosition.y -= 47.0f;
			borderSideG2.transform.localPosition = sideLocalPosition;
			borderSideG2.transform.localScale = new Vector3(1, 1, 1);
			
			FogColorController.GetInstance().AddTargetSprite(borderSideG2);

			BoxCollider thisCollider = this.mTiles[inRow, inCol].GetComponent<BoxCollider>();
			thisCollider.size = new Vector3(1.5f, 1, 1);
			thisCollider.center = new Vector3(0,0,0);
		}
		else if ( inRow >= 0 && inCol == 5 && inDirection == (int)DirectionEnum.Down && inRow < this.mBottomOverlays.Count && this.mBottomOverlays[inRow] != null ) {
			// Bottom exits apply only in col 5. Without a bottom exit prefab, the "LeftExit" tile
			// type supplies the art; with tile-based edges, the piece is placed at y -380, z 100.
			mBottomOverlays[inRow].SetActive(false);

			GameObject borderTopBottom = null;
			int gid = 0;
			if(tileMapManager.tilesets[0].tileBasedEdges && tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "BottomExitPrefab") != 0) {
				gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "BottomExitPrefab");
				borderTopBottom = tileMapManager.GenerateObjectFromGID(gid, 2, 1);
			} else {
				gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "LeftExit");
				borderTopBottom = tileMapManager.GenerateObjectFromGID(tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "LeftExit"), 2, 3);
			}
			borderTopBottom.name = "BottomExit";
			borderTopBottom.transform.parent = mBottomOverlays[inRow].transform.parent;
			Vector3 localPosition = mBottomOverlays[inRow].transform.Find("BottomEdge").localPosition;
			if(tileMapManager.tilesets[0].tileBasedEdges) {
				localPosition.y = -380.0f;
				localPosition.z = 100.0f;
			}
			borderTopBottom.transform.localPosition = localPosition;
			borderTopBottom.transform.localScale = mBottomOverlays[inRow].transform.localScale;
			GameObject ornament = tileMapManager.GenerateOrnamentTile(gid, "BottomExitOrnament");
			if(ornament) {
				Vector3 ornamentPosition = ornament.transform.localPosition;
				ornament.transform.parent = mBottomOverlays[inRow].transform.parent;
				ornament.transform.localPosition = localPosition+ornamentPosition;
				ornament.transform.localScale = new Vector3(1,1,1);
			}

			// The side piece is flipped vertically (y scale -1) and narrowed to 0.8 in x.
			GameObject borderTopBottomSide = Instantiate(mTopBottomExitPrefab) as GameObject;
			borderTopBottomSide.transform.parent = mBottomOverlays[inRow].transform.parent;
			Vector3 sideLocalPosition = mBottomOverlays[inRow].transform.Find("BottomEdge").localPosition;
			sideLocalPosition.x += 46;
			sideLocalPosition.y = -330;
			sideLocalPosition.z += 5;
			borderTopBottomSide.transform.localPosition = sideLocalPosition;
			borderTopBottomSide.transform.localScale = new Vector3(0.8f, -1, 1);
			
			FogColorController.GetInstance().AddTargetSprite(borderTopBottomSide);
			
			BoxCollider thisCollider = this.mTiles[inRow, inCol].GetComponent<BoxCollider>();
			thisCollider.size = new Vector3(1f, 1.5f, 1);
			thisCollider.center = new Vector3(0,0,0);

		}
		else if ( inDirection == (int)DirectionEnum.Up && inRow < this.mTopOverlays.Count && this.mTopOverlays[inRow] != null ) {
			// Top exits use the row as the index into mTopOverlays. With tile-based edges the art
			// sits at y 350, z 100, and here the side piece is not flipped.
			mTopOverlays[inRow].SetActive(false);
			
			GameObject borderTopBottom = null;
			int gid = 0;
			if(tileMapManager.tilesets[0].tileBasedEdges && tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "TopExitPrefab") != 0) {
				gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "TopExitPrefab");
				borderTopBottom = tileMapManager.GenerateObjectFromGID(tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "TopExitPrefab"), 2, 1);
			} else {
				gid = tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "LeftExit");
				borderTopBottom = tileMapManager.GenerateObjectFromGID(tileMapManager.tilesets[0].GetGIDWithKeyValue("TileType", "LeftExit"), 2, 3);
			}
			borderTopBottom.name = "TopExit";
			borderTopBottom.transform.parent = mTopOverlays[inRow].transform.parent;
			Vector3 localPosition = mTopOverlays[inRow].transform.Find("TopEdge").localPosition;
			if(tileMapManager.tilesets[0].tileBasedEdges) {
				localPosition.y = 350.0f;
				localPosition.z = 100.0f;
			}
			borderTopBottom.transform.localPosition = localPosition;
			borderTopBottom.transform.localScale = mTopOverlays[inRow].transform.localScale;
			GameObject ornament = tileMapManager.GenerateOrnamentTile(gid, "TopExitOrnament");
			if(ornament) {
				Vector3 ornamentPosition = ornament.transform.localPosition;
				ornament.transform.parent = mTopOverlays[inRow].transform.parent;
				ornament.transform.localPosition = localPosition+ornamentPosition;
				ornament.transform.localScale = new Vector3(1,1,1);
			}

			GameObject borderTopBottomSide = Instantiate(mTopBottomExitPrefab) as GameObject;
			borderTopBottomSide.transform.parent = mTopOverlays[inRow].transform.parent;
			Vector3 sideLocalPosition = mTopOverlays[inRow].transform.Find("TopEdge").localPosition;
			sideLocalPosition.x += 46;
			sideLocalPosition.y -= 50;
			sideLocalPosition.z += 5;
			borderTopBottomSide.transform.localPosition = sideLocalPosition;
			borderTopBottomSide.transform.localScale = new Vector3(1, 1, 1);
			
			FogColorController.GetInstance().AddTargetSprite(borderTopBottomSide);

			BoxCollider thisCollider = this.mTiles[inRow, inCol].GetComponent<BoxCollider>();
			thisCollider.size = new Vector3(1f, 1.5f, 1);
			thisCollider.center = new Vector3(0,0,0);
		}
		// Recolours after the new sprites have been registered.
		FogColorController.GetInstance().UpdateColor();
	}

	/// <summary>
	/// Opens the pause menu only when input is enabled and the player is idle in PlayerWait, with
	/// no stage clear, boss transition, continue screen, stage title, victory, actor action, target
	/// selection or monster gambit in progress.
	/// </summary>
	public void ShowMenuWindow() {
		if (!GameplayUIController.GetInstance().IsInputEnabled() || this.mbPlayingStageClear || this.mbPlayingBossTransition || mContinueScreen.activeSelf || GameObject.Find("NewStageInfo") != null || mbVictory || this.mbActioning || Player.GetInstance().selecting || Player.GetInstance().MonstersGambiting() || this.mGameState != GameState.PlayerWait) {
			return;
		}
		AudioManager.GetInstance().PlaySE("MenuConfirm", this.transform.position);
		PauseMenuUIController pmui = this.mMenuGroup.GetComponent<PauseMenuUIController>();
		if (pmui != null) {
			pmui.Show(true);
		}
	}

	/// <summary>
	/// Does nothing unless a gambit is held and the skill window is open. Otherwise it cancels the
	/// gambit, clears it and closes the window, which also ends player selection.
	/// </summary>
	public void RemoveSkillWindow() {
		if (this.selectedGambit == null || !this.mSkillWindow.activeSelf) {
			return;
		}
		if(AudioManager.GetInstance() != null){
			AudioManager.GetInstance().PlaySE("MenuCancel",1.0f,1.0f,0.0f,0.0f);
		}
		if(selectedGambit != null)
		{
			selectedGambit.CancelGambit();
		}
		selectedGambit = null;
		ShowSkillWindow(false, null, true);
	}


	/// <summary>
	/// Picks the player's own collider as the target.
	/// </summary>
	public void YesButtonSkillWindow()
	{
		Player player = Player.GetInstance();
		player.SelectObject(player.mPlayerCollider);

	}

	/// <summary>
	/// Flags the last used item for destruction and forgets it.
	/// </summary>
	public void CleanUpSkillItem() {
		if (mLastSelectedItem != null) {
			mLastSelectedItem.GetComponent<TileObject>().setDestroy = true;
			mLastSelectedItem = null;
		}
	}

	/// <summary>
	/// Opens or closes the skill panel. When opening, inSender must carry a Monster, whose active
	/// skill fills the panel. Self-targeted skills skip enemy highlighting and the grid overlay.
	/// </summary>
	public virtual void ShowSkillWindow(bool inbOpen, GameObject inSender = null, bool inbOverrideAnimation = false) {
		bool bPlayerSprite = false;
		SkillPanelController skillController = this.mSkillWindow.GetComponent<SkillPanelController>();
		if(inbOpen) {
			skillController.Show ();
		} else {
			skillController.Hide ();
		}
		bool bDisableOpeningAnim = true;
		if (inbOpen) {
			if (inSender.GetComponent<Monster>() != null) {
				Monster monster = inSender.GetComponent<Monster>();
				if (monster != null) {
					skillController.SetSelectedMonster(monster);
				
					MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monster.mMonsterData.mID);
					ActiveSkillJSONContainer skill = SkillManager.GetInstance().GetActiveSkillForID(archetype.mActiveSkillID);
					if (skill != null) {
						skillController.SetName(skill.name);
						skillController.SetDescription(skill.description);
						// A target_type of "Self" marks a self-targeted skill, and the panel
						// button is set up from that.
						bPlayerSprite = skill.target_type.Equals("Self");
						skillController.ButtonActivate(bPlayerSprite);
					} else {
						// When no skill JSON is found, the raw skill ID is shown as the name.
						skillController.SetName(archetype.mActiveSkillID);
						skillController.SetDescription("No description.");
					}
				}
			}
		} else {
			Player player = Player.GetInstance();
			player.selecting = false;
		}

		// Enemy skill menus on open tiles are toggled when closing, or when opening for an
		// enemy-targeted skill.
		if(!bPlayerSprite && (!inbOpen || (inbOpen && this.mSelectTarget == SelectTarget.Enemy))) {
			List<GameObject> tilesWithEnemies = GetTilesWithObjectTypes(TileObjectType.Enemy);
			for (int i = 0; i < tilesWithEnemies.Count; i++) {
				Tile tile = tilesWithEnemies[i].GetComponent<Tile>();
				if (tile.open) {
					tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().ActivateSkillMenu(inbOpen);
				}
			}
		}
		if(!bPlayerSprite) {
			if (GameObject.Find("GridUI") != null) {
				GridUIManager gridUIManager = GameObject.Find("GridUI").GetComponent<GridUIManager>();
				if (inbOpen) {
					gridUIManager.Show(0, 0, true);
				} else {
					gridUIManager.Hide(false);
				}
			}
		}

		//ここでアクティブスキル使用を抑止している!
		if (!inbOpen || (inbOpen && !bDisableOpeningAnim)) {
			// bDisableOpeningAnim is set to true above, so the player skill menu is only ever
			// switched off here, never on.
			Player.GetInstance().ActivateSkillMenu(inbOpen);
		}
	}

	/// <summary>
	/// Refreshes the fog display, then reopens fog at every open or breakable tile.
	/// </summary>
	public void RefreshFogController() {
		FogController fogController = GetInstance().mFogController;
		if (fogController) {
			fogController.Refresh();
			for (int row = 0; row < kNumRows; row++) {
				for (int col = 0; col < kNumCols; col++) {
					Tile tile = mTiles[row, col].GetComponent<Tile>();
					if (tile.open || tile.breakable) {
						fogController.Open(row, col, false, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Leaves the monster house: rebuilds the saved floor, reopens saved tiles, restores awake
	/// enemies' wait time and health, clears tiles that were empty, then restores the player's
	/// position and facing. Does nothing without a saved state.
	/// </summary>
	public void ResetFromMonsterHouse() {
		if (this.mOldStageState != null) {
			this.mbIsMonsterHouse = false;
			Player player = Player.GetInstance();
			player.isVictoryAnimation = false;
			InitializeLabyrinthFloor(this.mOldStageState.mPlayerFloor);
			// Set after InitializeLabyrinthFloor, which can leave it false, and kept true while
			// the saved tiles are reopened.
			mbInitializingFloor = true;
			
			// Reload old stage state here
			for (int i = 0; i < this.mOldStageState.mTiles.Count; i++) {
				Tile tile = mTiles[this.mOldStageState.mTiles[i].mRow, this.mOldStageState.mTiles[i].mCol].GetComponent<Tile>();
				tile.OpenTile(false, true, false, true);
				if (this.mOldStageState.mTiles[i].mEnemy != null) {
					// Only awake enemies get their saved state back; sleeping enemies keep the
					// state the rebuilt floor gave them.
					if (this.mOldStageState.mTiles[i].mEnemy.mAwake) {
						tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().WakeEnemy(false, true);
						tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().waitTime = this.mOldStageState.mTiles[i].mEnemy.mWaitTurn;
						tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().health = this.mOldStageState.mTiles[i].mEnemy.mHealth;
					}
				} else if (this.mOldStageState.mTiles[i].mbEmpty) {
					// For a tile saved as empty, every object other than stairs is destroyed;
					// stairs are made visible and their exit border is removed again.
					for (int object_i = 0; object_i < tile.objectStack.Count; object_i++) {
						if (tile.objectStack[object_i].GetComponent<TileObject>().tileObjectType != TileObjectType.StairsDown) {
							Destroy(tile.objectStack[object_i]);
						} else if (tile.objectStack[object_i].GetComponent<TileObject>().tileObjectType == TileObjectType.Chest) {
							tile.objectStack[object_i].GetComponent<UISprite>().spriteName = "tilechestopen01";
						} else {
							// Open not only key status but also generate object.
							tile.objectStack [object_i].GetComponent<UISprite> ().enabled = true;
							this.RemoveBorder (tile.row, tile.col, tile.direction);
						}
					}
				}
			}
			
			// Recomputes breakable and pathable flags before the player is moved back.
			UpdateLabyrinth();
			mbInitializingFloor = false;
			
			player.row = this.mOldStageState.mPlayerRow;
			player.col = this.mOldStageState.mPlayerCol;
			player.playerSprite.transform.position = mTiles[player.row, player.col].transform.position;
			player.currentDirection = this.mOldStageState.mPlayerDirection;
			player.FaceCurrentDirection();
		}
	}
	
	/// <summary>
	/// Resets the player and takes the given data. Posting the player's floor to mJumpFloor makes
	/// the next Update build that floor.
	/// </summary>
	public void InitializeFromLabyrinthData(JSONLabyrinthData inLabyrinthJSONData) {
		Player.GetInstance().Reset();
		this.mJSONLabyrinthData = inLabyrinthJSONData;
		this.mJumpFloor = Player.GetInstance().floorNumber;
	}

	/// <summary>
	/// Enters the monster house: saves every open tile (enemy state or emptiness) and the player's
	/// position, floor and direction into mOldStageState, then builds floor 1 from the
	/// TestMonsterHouse resource along with its border.
	/// </summary>
	public void InitializeFromMonsterHouse() {
		this.mbIsMonsterHouse = true;
		this.mOldStageState = new StageState();
		
		Player player = Player.GetInstance();
		
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (tile.open) {
					TileSerialize ts = new TileSerialize();
					ts.mRow = row;
					ts.mCol = col;
					// Open tiles holding only non-enemy objects are saved with neither an enemy
					// nor the empty mark.
					if (tile.GetObjectsOfType(TileObjectType.Enemy).Count > 0) {
						Enemy enemyCache = tile.GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>();
						EnemySerialize es = new EnemySerialize ();
						es.mAwake = enemyCache.awake;
						es.mHealth = enemyCache.health;
						es.mWaitTurn = enemyCache.waitTime;
						ts.mEnemy = es;
						ts.mbEmpty = false;
					} else if (tile.numTileObjects == 0) {
						ts.mbEmpty = true;
					}
					this.mOldStageState.mTiles.Add(ts);
				}
			}
		}

		this.mOldStageState.mPlayerRow = player.row;
		this.mOldStageState.mPlayerCol = player.col;
		this.mOldStageState.mPlayerFloor = player.floorNumber;
		this.mOldStageState.mPlayerDirection = player.currentDirection;
		// mbIsMonsterHouse is already true here, which makes InitializeLabyrinthFloor read the
		// monster house resource.
		InitializeLabyrinthFloor(-1, 1);
		GenerateOutsideOverlays();
	}

	/// <summary>
	/// Builds a floor: resets turn and queue state, disables input, rebuilds tiles from stage JSON,
	/// places the player and reloads art. It then hands over to the Lua floor event, whose finish
	/// opens boss tiles or plays the stage title before input is enabled again.
	/// </summary>
	public void InitializeLabyrinthFloor(int inFloor = -1, int inMonsterHouseIndex = -1, bool inbSkipStageClear = false) {
		this.mGameState = GameState.PlayerWait;
		mActorQueue.Clear();
		this.mbActioning = false;
		this.mbPassingTurn = false;
		mUpdateItems.Clear();

		// Input stays off until EndEnteringFloor runs.
		BeginEnteringFloor();
		this.OnManaFog(true);//マナフォグ設定をONにしていなかったので。
		this.DisableGBGenerateFog(false);
		this.SetSkipRaidTurnCount(false);
		// DestroyImmediate is needed here: with Destroy the object would still be found by name
		// this frame, and the loop would not end.
		while (GameObject.Find("EF_BossFog(Clone)") != null) {
			DestroyImmediate(GameObject.Find("EF_BossFog(Clone)"));
		}
		mbInitializingFloor = true;
		this.isCancelUpdateEnemies = false;
		Player player = Player.GetInstance();
		player.isVictoryAnimation = false;
		Enemy.ClearBossChestList();
		// Floor choice: the monster house uses index 0 and floor 1; a given inFloor uses inFloor -
		// 1 and sets floorNumber; the default -1 keeps the player's floor and reuses the group
		// object.
		int floorIndex = inFloor - 1;
		if (inMonsterHouseIndex != -1) {
			floorIndex = 0;
		}
		if (floorIndex < 0) {
			floorIndex = player.floorNumber - 1;
		}
		else {
			if (inMonsterHouseIndex == -1)
				player.floorNumber = inFloor;
			else
				player.floorNumber = 1;

			// A new group object is swapped in before the old one is destroyed, so the old tiles
			// and overlays go with it.
			GameObject tileBackground = (GameObject)Instantiate(mLabyrinthGroupPrefab);

			tileBackground.transform.parent = this.transform;
			tileBackground.transform.localScale = new Vector3(1,1,1);
			Vector3 position = new Vector3(0, 0, 0);
			tileBackground.transform.localPosition = position;
			
			GameObject lobj = this.mLabyrinthGroupObject;
			mLabyrinthGroupObject = tileBackground;
			
			DestroyImmediate(lobj);
		}

		FogController fogController = GetInstance().mFogController;
		if (fogController) {
			fogController.Refresh();
		}

		//Replace placeholder tiles with labyrinth generated tiles
		ReplaceLabyrinthTiles();

		StageData stageJSON = this.mJSONLabyrinthData.stages[floorIndex];
		// In a monster house the stage comes from the TestMonsterHouse resource instead of the
		// labyrinth data.
		if(this.mbIsMonsterHouse) {
			TextAsset asset = (TextAsset) FileUtility.LoadResource("TestMonsterHouse");
			stageJSON = JsonMapper.ToObject<StageData>(asset.ToString());
		}

		// Row and col are set to -1 so the code can tell whether tile initialisation placed the
		// player; if it did not, OnLabyrinthEntrance picks an entrance tile.
		player.row = player.col = -1;
		for (int row = 0; row < kNumRows; row++) {
			for (int col = 0; col < kNumCols; col++) {
				mTiles[row, col].GetComponent<Tile>().InitializeFromTileData(stageJSON.tiles[col][row]);
			}
		}
		if (player.row == -1 || player.col == -1) {
			UnityEngine.Debug.Log("No entrance error !");
			OnLabyrinthEntrance();
		}
		
		// Art is chosen from floorNumber rather than floorIndex, so in a monster house the art of
		// stage 1 is used.
		if (this.mJSONLabyrinthData.stages[Player.GetInstance().floorNumber - 1].stageArtData.Length == 0) {
			this.ReloadStageArtData(string.Empty);
		} else {
			ReloadStageArtData(this.mJSONLabyrinthData.stages[Player.GetInstance().floorNumber - 1].stageArtData);
		}

		player.walking = false;
		
		// During the tutorial entry on floor 1, input is enabled again right away, with no Lua
		// floor event.
		if (AppInfo.tutorialProgress == (int)AppInfo.TutorialProgress.ENTER_LABYRINTH && Player.GetInstance().floorNumber == 1) {
			EndEnteringFloor ();
		} else {
			Action func = null;
			func = new Action(() => {
				// If the boss tiles open the boss UI, EndEnteringFloor is not called from here.
				// With mbDelayOpenBoss set, entry ends only when no boss remains on the board.
				if (!this.mbDelayOpenBoss) {
					if (!OpenBossTilesIfNecessary()) {
						if (!inbSkipStageClear) {
							PlayStageAnimation(() => {
								EndEnteringFloor();
							});
						} else {
							EndEnteringFloor();
						}
					} else {
					}
				} else if (!this.HasOtherBosses()) {
					EndEnteringFloor();
				} else {
				}
			});
			
			PLLuaManager.GetInstance().SetDidFinishDialogDelegate(func);
			// func also runs at once when the dialog is hidden, so floor entry does not wait for a
			// dialog that is not shown.
			if (!PLLuaManager.GetInstance().ChangeFloor(Player.GetInstance().floorNumber) || DialogController.GetInstance().IsDialogHidden()) {
				PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
				func();
			}
		}
		player.FaceCurrentDirection();
		player.RemoveStageBuffs();
		// On every floor except the last, a floor whose tile data places no monster gives the
		// player the key at once.
		if(Player.GetInstance().floorNumber != this.mJSONLabyrinthData.stages.Count) {
			List<Tile> placedTiles = new List<Tile>();
			for (int row = 0; row < kNumRows; row++) {
				for (int col = 0; col < kNumCols; col++) {
					if(mTiles[row, col].GetComponent<Tile>().mTileData.m > -1)
					{
						placedTiles.Add(mTiles[row, col].GetComponent<Tile>());
					}
				}
			}
			if(placedTiles.Count == 0)
			{
				Player.GetInstance().mbHasKey = true;
			}
		}
		// Shows floorNumber over stages.Count, for example 2/5.
		this.stageIndicatorLabel.text = string.Format("ステージ {0}/{1}", Player.GetInstance().floorNumber, this.mJSONLabyrinthData.stages.Count);
		// Any mana fog from the previous floor is hidden and its chain reset; UpdateLabyrinth then
		// places a new one from the whole board because the position is (-1, -1).
		mFogController.HideManaFog();
		ResetManaFogSkillBoost();
		SetManaFogPosition(-1, -1);
		UpdateLabyrinth();
	}

	/// <summary>
	/// Picks a random empty tile (no objects and none to create) on the grid border and puts the
	/// player on it facing down. If no border tile qualifies, any qualifying tile is used.
	/// </summary>
	private void OnLabyrinthEntrance() {
		List<GameObject> candidates = new List<GameObject>();
		for (int row = 0; row < kNumRows; ++row) {
			for (int col = 0; col < kNumCols; ++col) {
				if (row != 0 && col != 0 && row != 4 && col != 5) continue;
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (tile.empty && tile.createTileObjectType == TileObjectType.None && tile.objectStack.Count == 0) {
					candidates.Add(mTiles[row, col]);
				}
			}
		}
		if (candidates.Count == 0) {
			for (int row = 0; row < kNumRows; ++row) {
				for (int col = 0; col < kNumCols; ++col) {
					Tile tile = mTiles[row, col].GetComponent<Tile>();
					if (tile.empty && tile.createTileObjectType == TileObjectType.None && tile.objectStack.Count == 0) {
						candidates.Add(mTiles[row, col]);
					}
				}
			}
		}

		int index = UnityEngine.Random.Range(0, candidates.Count);
		Tile entranceTile = candidates[index].GetComponent<Tile>();
		entranceTile.PlayerOnTile(DirectionEnum.Down);
	}


	/// <summary>
	/// Called with the tile just opened. Returns false and resets the chain unless the mana fog is
	/// on and sits on that tile; otherwise it raises the chain level, plays effects and grants
	/// boost, unless a GBBuffDisableSkillCharge buff blocks it.
	/// </summary>
	public bool OpenManaFog(int row, int col) {
		if (!GetInstance().IsEnableManaFogSystem()) {
			this.mFogController.HideManaFog();
			this.SetManaFogPosition(-1, -1);
			this.ResetManaFogSkillBoost();
			return false;
		}
		if (this.manaFogRow != row || this.manaFogCol != col || this.mFogController.IsHideManaFog()) {
			this.ResetManaFogSkillBoost();
			return false;
		}
		bool isDisableChargeEffect = false;
		foreach(Buff buff in Player.GetInstance().buffs) {
			if (buff.buffType == "GBBuffDisableSkillCharge") {
				isDisableChargeEffect = true;
				break;
			}
		}
		if (!isDisableChargeEffect) {
			// ブーストレベルがUPした場合の処理
			++this.addManaFogSkillBoost;
			int playerRow = Player.GetInstance().GetCurrentPositionRow();
			int playerCol = Player.GetInstance().GetCurrentPositionCol();
			
			if(AudioManager.GetInstance() != null) {
				// Pitch rises two semitones per level: level 2 plays at 1.0, level 3 at 2^(1/6) ≈
				// 1.12 and level 4 at 2^(2/6) ≈ 1.26.
				float pitch = Mathf.Pow(2.0f, ((float)(this.addManaFogSkillBoost-2))/12.0f*2.0f);
				AudioManager.GetInstance().PlaySE("BoostLevelUp", 1.0f, pitch, 0.0f, 0.0f);
			}
			
			// Fires one hit effect per level, and each adds one boost through
			// FinishManaFogHitAnimation. The clamp to 4 comes after, so a pickup at level 4 first
			// reaches 5 and fires five effects.
			for (int i = 0; i < this.addManaFogSkillBoost; i++) {
				this.mFogController.FireManaFogGetEffect(row, col, playerRow, playerCol, i + 1, this.FinishManaFogHitAnimation);
			}
			if (this.addManaFogSkillBoost >= 4) {
				this.addManaFogSkillBoost = 4;
			}
			// While the player has no key, GenerateFog closes an empty open tile elsewhere.
			if (!this.IsStairsDownOpened()) {
				GenerateFog();
			}
			this.isGetManaFog = true;
			PLLuaManager.GetInstance().RaiseEvent("OnManaFogOpened", playerRow, playerCol, true);
		} else {
			this.isGetManaFog = false;
		}
		return this.isGetManaFog;
	}
	
	/// <summary>
	/// Runs once for each hit effect when it lands.
	/// </summary>
	private void FinishManaFogHitAnimation(Vector3 position) {
		TopUIEffectController.GetInstance().ShowManaFogGetPopLabel(position);
		Player.GetInstance().ResetIgnoreExperience();
		Player.GetInstance().AddBoostValueForCurrentDeck(1, false);
	}

	/// <summary>
	/// Moves or rerolls the mana fog after the board changes. A pickup keeps the chain and anything
	/// else resets it. If the current fog tile is still closed, the fog stays; after a pickup the
	/// next fog is chosen from the closed neighbours of the old spot, or else from every closed fog
	/// tile.
	/// </summary>
	private void UpdateManaFog(bool isSkipUpdate = false) {
		if (isSkipUpdate || this.isSkipUpdateManaFog) {
			return;
		}
		if (!this.IsEnableManaFogSystem()) {
			this.mFogController.HideManaFog();
			this.SetManaFogPosition(-1, -1);
			return;
		}
		if (this.isGetManaFog) {
			// 踏んでゲットしていた場合は、状態を消す
			this.isGetManaFog = false;
		} else {
			this.ResetManaFogSkillBoost();
		}
		List<GameObject> breakableTiles = null;
		bool isBfsGenerate = false;
		// The board-wide set is used when there is no current fog, when the fog is hidden, or when
		// a reroll is pending.
		if (this.manaFogRow < 0 || this.manaFogCol < 0 || this.mFogController.IsHideManaFog() || isUpdateManaFog) {
			breakableTiles = GetBreakableTiles();
		}else {
			Tile resultTile = this.mTiles[this.manaFogRow, this.manaFogCol].GetComponent<Tile>();
			// The fog tile is still closed, so nothing moves and the pending reroll flag is
			// dropped.
			if (!resultTile.open) {
				this.isUpdateManaFog = false;
				return;
			}
			breakableTiles = GetManaFogNextTile(this.manaFogRow, this.manaFogCol);
			if (breakableTiles.Count == 0) {
				breakableTiles = GetBreakableTiles();
				// Having no closed neighbour ends the chain: the boost goes back to 1 and the
				// choice is made from the whole board.
				this.addManaFogSkillBoost = 1;
			} else {
				isBfsGenerate = true;
			}
		}
		this.isUpdateManaFog = false;
		
		if(breakableTiles != null && breakableTiles.Count > 0) {
			// 死亡罠は除外する
			for (int i = breakableTiles.Count - 1; i >= 0; i--) {
				if (breakableTiles [i].GetComponent<Tile>().IsTileDeath()) {
					breakableTiles.RemoveAt (i);
				}
			}

			// Death-trap tiles have been removed from the candidates; if none are left, the fog is
			// hidden.
			if(breakableTiles.Count > 0){
				int resultRand = UnityEngine.Random.Range(0, breakableTiles.Count);
				GameObject resultObj = breakableTiles[resultRand];
				for (int row = 0; row < Labyrinth.kNumRows; row++) {
					for (int col = 0; col < Labyrinth.kNumCols; col++) {
						if (this.mTiles[row,col] == resultObj) {
							// The fog value passed is the chain level plus one, for example 3
							// after a level-2 pickup. isBfsGenerate is true when the tile was
							// chosen among the neighbours of the previous fog.
							this.mFogController.SetManaFog (row, col, this.addManaFogSkillBoost + 1, isBfsGenerate);
							this.SetManaFogPosition (row, col);
							return;
						}
					}
				}
			}
		}
		this.mFogController.HideManaFog();
		this.SetManaFogPosition(-1, -1);
	}

	/// <summary>
	/// Restores a saved fog position with value 2; a negative row or col hides the fog instead.
	/// </summary>
	public void LoadManaFog(int row, int col) {
		if (!this.IsEnableManaFogSystem()) {
			return;
		}
		if (row >= 0 && col >= 0 && this.IsEnableManaFogSystem()) {
			this.mFogController.SetManaFog(row, col, 2, false);
			this.SetManaFogPosition(row, col);
		} else {
			this.mFogController.HideManaFog();
			this.SetManaFogPosition(-1, -1);
		}
	}

	public void BeginEnteringFloor()
	{
		if (GameplayUIController.GetInstance() != null) {
			GameplayUIController.GetInstance().EnableInput(false);
		}
	}

	/// <summary>
	/// Enables input again and starts the actor queue, so queued actors act once floor entry ends.
	/// </summary>
	public void EndEnteringFloor()
	{
		if (GameplayUIController.GetInstance() != null) {
			GameplayUIController.GetInstance().EnableInput(true);
		}
		ActivateQueue();
	}

	/// <summary>
	/// Lua start used after the opening book: sets the level, then runs the floor event with the
	/// stage title as its finish, or plays the title at once if no event is raised.
	/// </summary>
	public void ActivateEnterLabyrinthLua () {
		UnityEngine.Debug.Log("Started Labyrinth LUA after initial book");
		PLLuaManager.GetInstance().ChangeLevel(this.mJSONLabyrinthData.lua_id);
		Action func = () => {
			PlayStageAnimation();
		};
		
		PLLuaManager.GetInstance().SetDidFinishDialogDelegate(func);
		if (!PLLuaManager.GetInstance().ChangeFloor(Player.GetInstance().floorNumber)) {
			PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
			func();
		}
	}
	
	public List<GameObject> GetUnopenedTiles() {
		List<GameObject> unopenedTiles = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if (!mTiles[row,col].GetComponent<Tile>().open)
					unopenedTiles.Add(mTiles[row,col]);
			}
		}
		return unopenedTiles;
	}

	/// <summary>
	/// Tiles holding at least one object of the type; for TileObjectType.None, tiles whose
	/// numTileObjects is 0. Null slots and tiles without a Tile component are skipped.
	/// </summary>
	public List<GameObject> GetTilesWithObjectTypes(TileObjectType inTileObjectType) {
		List<GameObject> tilesWithObjectTypes = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if( mTiles[row,col] != null && mTiles[row,col].GetComponent<Tile>() != null ) {
					if (mTiles[row,col].GetComponent<Tile>().GetObjectsOfType(inTileObjectType).Count > 0 || (inTileObjectType == TileObjectType.None && mTiles[row,col].GetComponent<Tile>().numTileObjects == 0)) {
						tilesWithObjectTypes.Add(mTiles[row,col]);
					}
				}
			}
		}
		return tilesWithObjectTypes;
	}

	/// <summary>
	/// Tiles whose data names a monster (m other than -1), open or closed, whatever live objects
	/// they hold.
	/// </summary>
	public List<GameObject> GetTilesWithMonsters() {
		List<GameObject> monsterTiles = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if(mTiles[row,col].GetComponent<Tile>().mTileData.m != -1)
					monsterTiles.Add (mTiles[row,col]);
			}
		}
		return monsterTiles;
	}

	public List<GameObject> GetTilesWithTileDataType(string inTileDataType) {
		List<GameObject> monsterTiles = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				// The four arrow symbols form one group: asking for any of them returns every
				// arrow tile that creates StairsDown, so "^" also returns a "v" stairs tile. Other
				// values must match exactly.
				if(inTileDataType.Equals("^") || inTileDataType.Equals(">") || inTileDataType.Equals("<") || inTileDataType.Equals("v")) {
					if(mTiles[row,col].GetComponent<Tile>().mTileData.t.Equals("^") || mTiles[row,col].GetComponent<Tile>().mTileData.t.Equals(">") || mTiles[row,col].GetComponent<Tile>().mTileData.t.Equals("<") || mTiles[row,col].GetComponent<Tile>().mTileData.t.Equals("v")) {
						if(mTiles[row,col].GetComponent<Tile>().createTileObjectType == TileObjectType.StairsDown) {
							monsterTiles.Add (mTiles[row,col]);
						}
					}
				} else if(mTiles[row,col].GetComponent<Tile>().mTileData.t.Equals(inTileDataType)) {
					monsterTiles.Add (mTiles[row,col]);
				}
			}
		}
		return monsterTiles;
	}

	public List<GameObject> GetTilesWithCreateTileType(TileObjectType inTileObjectType) {
		List<GameObject> tilesWithCreateType = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if(mTiles[row,col].GetComponent<Tile>().createTileObjectType == inTileObjectType)
					tilesWithCreateType.Add (mTiles[row,col]);
			}
		}
		return tilesWithCreateType;
	}

	public List<GameObject> GetUnobstructedTiles() {
		List<GameObject> emptyTiles = new List<GameObject>();
		for (int col = 0; col < kNumCols; col++) {
			for (int row = 0; row < kNumRows; row++) {
				if(!mTiles[row,col].GetComponent<Tile>().obstructed)
					emptyTiles.Add (mTiles[row,col]);
			}
		}
		return emptyTiles;
	}
	
	/// <summary>
	/// Collects the matching objects from every tile that has them, in GetTilesWithObjectTypes
	/// order.
	/// </summary>
	public List<GameObject> GetTileObjectsOfType(TileObjectType inTileObjectType) {
		List<GameObject> objectsOfType = new List<GameObject>();
		List<GameObject> tilesWithType = GetTilesWithObjectTypes(inTileObjectType);
		for (int i = 0; i < tilesWithType.Count; i++) {
			List<GameObject> tileObjects = tilesWithType[i].GetComponent<Tile>().GetObjectsOfType(inTileObjectType);
			for (int j = 0; j < tileObjects.Count; j++) {
				objectsOfType.Add(tileObjects[j]);
			}
		}
		return objectsOfType;
	}

	///
	/// UPDATE
	///
	private void Update () {
		// The Android back key opens the pause menu through the same checks as the menu button.
		if (Application.platform == RuntimePlatform.Android && 
			Input.GetKeyDown(KeyCode.Escape)) {
				ShowMenuWindow();
		}

		// At most one of floor jump, monster house entry and monster house return runs per frame,
		// in that priority. After a jump, the new floor's fog count is added to mission totals and
		// the incoming transition plays.
		if (mJumpFloor > -1) {
			mbBossUIShown = false;
			this.InitializeLabyrinthFloor(mJumpFloor);
			mJumpFloor = -1;
			if (LabyrinthMissionManager.GetInstance() != null) {
				int currentFogCount = this.GetCurrentFogCount();
				LabyrinthMissionManager.GetInstance().AddTotalFogCount(currentFogCount);
			}
			FinishLabyrinthMove ();
		} else if (mbJumpToMonsterHouse) {
			this.InitializeFromMonsterHouse();
			mbJumpToMonsterHouse = false;
		} else if (mbResetFromMonsterHouse) {
			this.ResetFromMonsterHouse();
			mbResetFromMonsterHouse = false;
		}
		
		// While an "OpeningPrefab" object exists, stage clear, tap cooldown and taps are not
		// processed.
		if (GameObject.Find("OpeningPrefab") != null) {
			return;
		}

		// When the clear label stops, a floor whose stage data holds a boss or boss part plays the
		// boss transition, which moves floors itself; any other floor moves at once.
		if(mbPlayingStageClear && !mStageClearLabel.GetComponent<SsSprite>().IsPlaying())
		{
			mStageClearLabel.SetActive(false);
			this.mbPlayingStageClear = false;
			if (this.HasBossInStage(Player.GetInstance().floorNumber)) {
				this.mbPlayingBossTransition = true;
				ShowBossTransition();
			}else {
				Player.GetInstance().MoveNextFloor();
			}
		}

		if (mTouchAllow > 0) {
			mTouchAllow -= Time.deltaTime;
		}

		// A tap needs the cooldown spent, input enabled, and no victory, actor action or turn pass
		// in progress.
		if (mTouchAllow <= 0 && GameplayUIController.GetInstance() != null && GameplayUIController.GetInstance().IsInputEnabled() && !mbVictory && !mbActioning && !mbPassingTurn) {
			// While a "MessageBalloon" object exists, taps are ignored unless a "GuideArrow"
			// object also exists.
			if (GameObject.Find("MessageBalloon") == null || GameObject.Find("GuideArrow") != null) {
				if (Input.touchCount > 0) {
					Touch touch = Input.GetTouch(0);
					
					// Only the release of the first touch counts as a tap.
					if (touch.phase == TouchPhase.Ended) {
						// Touched once
						this.ClickTile (touch.position);
					}
				}
				else if (Input.GetMouseButton (0) && UnityEngine.Application.isEditor) {
					// In the editor, a left mouse release takes the place of a touch end.
					if (Input.GetMouseButtonUp (0)) {
						this.ClickTile (Input.mousePosition);
					}
				} 
				else if (Input.GetMouseButtonUp (0) && UnityEngine.Application.isEditor) {
					this.ClickTile (Input.mousePosition);
				}
			}else {
			}
		}

		// An empty queue always leaves the actioning flag cleared.
		if (mActorQueue.Count == 0) {
			this.mbActioning = false;
		}
	}

	/// <summary>
	/// Called by an actor when it is done. Removes it from the queue and starts the next one; when
	/// the queue empties, the state returns to PlayerWait unless a turn is passing, the player is
	/// attacking, or the player still has a move target.
	/// </summary>
	public void FinishActorAction(GameObject inSender) {
		this.mbActioning = false;
		if (this.mActorQueue.Count == 0) {
			if (!this.mbPassingTurn && this.gameState != GameState.PlayerAttacking && Player.GetInstance().mTargetTile == null) {
				gameState = GameState.PlayerWait;				
			}
			return;
		}
		mActorQueue.Remove (inSender);
		mActorQueue.TrimExcess ();
		if ( mActorQueue.Count > 0) {
			ActivateQueue();
		} else if (!this.mbPassingTurn && this.gameState != GameState.PlayerAttacking && Player.GetInstance().mTargetTile == null) {
			gameState = GameState.PlayerWait;
		}
	}

	/// <summary>
	/// Queued actors start only through ActivateQueue.
	/// </summary>
	public void QueueActor (GameObject inActor) {
		mActorQueue.Add (inActor);
	}

	/// <summary>
	/// Starts the head actor with an "ExecuteAction" message unless an actor is already acting, and
	/// an enemy head switches the state to EnemyAttack. A null or destroyed head goes through
	/// FinishActorAction so it is dropped and the next one starts.
	/// </summary>
	public void ActivateQueue () {
		if (mActorQueue.Count > 0 && !this.mbActioning) {
			GameObject actor = mActorQueue[0];
			if(actor != null) {
				this.mbActioning = true;
				actor.SendMessage ("ExecuteAction", null, SendMessageOptions.DontRequireReceiver);
				if (actor.GetComponent<Enemy>() != null) {
					this.gameState = GameState.EnemyAttack;
				}
			} else {
				this.FinishActorAction(actor);
			}
		} else if (mActorQueue.Count == 0 && !this.mbPassingTurn) {
			this.gameState = GameState.PlayerWait;
			this.mbActioning = false;
		}
	}

	// Fog testing stuff
	public void ShowEnemyPositions() {
		// Marks every closed tile whose data names a monster to show a swirl, then refreshes the
		// board.
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (!tile.open && tile.mTileData.m != -1) {
					tile.mbGenerateSwirl = true;
				}
			}
		}
		UpdateLabyrinth();
	}

	/// <summary>
	/// Opens every closed tile whose data names a monster, then refreshes the board.
	/// </summary>
	public void RemoveFogAllEnemy() {
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (tile == null) continue;
				if (!tile.open && tile.mTileData.m != -1) {
					tile.OpenTile(false, true, false, true);
				}
			}
		}
		UpdateLabyrinth();
	}

	/// <summary>
	/// Opens every closed tile with fog animation, passing !isCharge as the sixth OpenTile
	/// argument, then refreshes the board.
	/// </summary>
	public void RemoveFogAll(bool isCharge = false) {
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (tile == null) continue;
				if (!tile.open) {
					tile.OpenTile(false, true, false, true/*fog animation*/, false, !isCharge);
				}
			}
		}
		UpdateLabyrinth();
	}

	/// <summary>
	/// Does nothing once the player has the key; otherwise the key tile gets the boss fog
	/// indicator.
	/// </summary>
	public void ShowKeyPosition () {
		if (Player.GetInstance().mbHasKey) {
			return;
		}
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (tile.mbHasKey) {
					tile.GenerateBossFogIndicator ();
					break;
				}
			}
		}
	}
		
	/// <summary>
	/// Refreshes reachability after the board changes: closed tiles the player can reach become
	/// breakable, closed wall tiles are opened, and the top object of each open tile is marked
	/// pathable or not. Ends with UpdateManaFog unless asked to skip it.
	/// </summary>
	public void UpdateLabyrinth(bool isSkipUpdateManaFog = false) {
		// Needs an "OnDeviceDebugGenerator" object in the scene; its showFogIndicators switch
		// turns on swirls over closed monster tiles in the second pass.
		bool isVisionSettingGuide = GameObject.Find("OnDeviceDebugGenerator").GetComponent<OnDeviceDebugGenerator>().showFogIndicators;
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (!tile.open) {
					// GetClosestPath returns at least the start and end tiles when the tile is
					// reachable, an empty list when it is not, and null for the player's own tile,
					// so Count > 0 means reachable.
					List<GameObject> closestPath = GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, tile.gameObject);
					if (closestPath != null && closestPath.Count > 0) {
						tile.breakable = true;
						tile.DestroySwirl();
					} else if (tile.GetObjectsOfType(TileObjectType.Blocked).Count > 0 && tile.GetObjectsOfType(TileObjectType.Blocked)[0].GetComponent<TileBlocked>().mbIsWall) {
						// A closed tile with a wall object is opened instead of being marked
						// unbreakable.
						tile.OpenTile(false, true, false, false, true, true, false);
					} else {
						tile.breakable = false;
					}
				} else if ( tile.objectStack.Count > 0 && tile.objectStack[0] != null && tile.objectStack[0].GetComponent<TileBlocked>() == null ) {
					List<GameObject> closestPath = GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, tile.gameObject);
					// An object spanning several tiles counts as pathable if the player can reach
					// its reference tile or any of its child tiles.
					if((closestPath == null || closestPath.Count == 0) && (tile.referenceTile != null || tile.mChildTiles.Count > 0)) {
						if(tile.referenceTile != null) {
							closestPath = GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, tile.referenceTile);
						} else if(tile.mChildTiles.Count > 0) {
							for(int i = 0; i < tile.mChildTiles.Count; ++i) {
								closestPath = GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, tile.mChildTiles[i]);
								if(closestPath != null && closestPath.Count > 0) {
									break;
								}
							}
						}
					}
					// The object on the player's own tile is always pathable.
					if ((closestPath != null && closestPath.Count > 0) || Player.GetInstance().GetCurrentTile() == tile) {
						tile.objectStack[0].GetComponent<TileObject>().SetPathable(true);
					} else {
						tile.objectStack[0].GetComponent<TileObject>().SetPathable(false);
					}
				}
			}
		}
		for (int row = 0; row < Labyrinth.kNumRows; row++) {
			for (int col = 0; col < Labyrinth.kNumCols; col++) {
				Tile tile = mTiles[row, col].GetComponent<Tile>();
				if (!tile.open && tile.mTileData.m != -1 && isVisionSettingGuide) {
						tile.GenerateSwirl();
				}
			}
		}
		// Update Mana Fog Value
		if (!isSkipUpdateManaFog) {
			this.UpdateManaFog(false);
		}
	}

	public void SetCancelUpdateEnemies(bool isCancel) {
		this.isCancelUpdateEnemies = isCancel;
	}

	public void SetSkipRaidTurnCount(bool isSkip) {
		this.isSkipRaidTurnCount = isSkip;
	}

	/// <summary>
	/// Ends the player's turn: counts mission and raid turns, adjusts boost, logs the turn,
	/// finishes the player's action, runs player turn updates, enemies and buffs, and raises Lua
	/// OnTurnPassed. Then it restarts the queue and advances tile items.
	/// </summary>
	public void PassTurn() {
		if (LabyrinthMissionManager.GetInstance() != null) {
				LabyrinthMissionManager.GetInstance().AddElapsedTurn(1);
		}
		// A raid turn is spent unless skipping was requested for this turn. Reaching 0 triggers
		// game over while floors remain or a boss lives; on the last floor with every boss dead,
		// play continues.
		if (this.IsRaid() && !this.isSkipRaidTurnCount && Player.GetInstance ().currentRaidTurnCount > 0) {
			--Player.GetInstance ().currentRaidTurnCount;
			if (Player.GetInstance ().currentRaidTurnCount == 0) {
				if (Player.GetInstance ().floorNumber < this.maxFloor || this.HasOtherBosses ()) {
					this.mActorQueue.Clear ();
					this.StartGameOver ();
					return;
				}
			}
		}
		this.isSkipRaidTurnCount = false;
		// Held for the rest of the method so that FinishActorAction and ActivateQueue do not
		// return to PlayerWait midway.
		this.mbPassingTurn = true;
		// Without a mana fog chain, each turn adds one boost; during a chain,
		// ResetIgnoreExperience is called instead.
		if (this.addManaFogSkillBoost == 1) {
			Player.GetInstance().AddBoostValueForCurrentDeck(1, false);
		} else {
			Player.GetInstance().ResetIgnoreExperience();
		}
		InGameLogManager.GetInstance().AddStageActionTurn();

		FinishActorAction(Player.GetInstance().gameObject);
		Player.GetInstance().UpdateTurn();
		
		if (!Player.GetInstance ().invisible && !this.isCancelUpdateEnemies)
			UpdateEnemies ();

		Player.GetInstance().UpdateNormalBuffs();
		// Cancelling enemy updates lasts for one turn only.
		this.isCancelUpdateEnemies = false;

		Action func = () => {
		};
		// func is empty, so only the Lua event's own dialogs run.
		PLLuaManager.GetInstance().SetDidFinishDialogDelegate(func);
		if (!PLLuaManager.GetInstance().RaiseEvent("OnTurnPassed")) {
			PLLuaManager.GetInstance().SetDidFinishDialogDelegate(null);
			func();
		}
		
		// Enemies queued above start now; if none were queued, the player is idle again.
		ActivateQueue();
		this.mbPassingTurn = false;
		if (this.mActorQueue.Count <= 0) {
			this.mbActioning = false;
			GetInstance().gameState = GameState.PlayerWait;
		}

		for(int i = 0; i < this.mUpdateItems.Count; ++i) {
			this.mUpdateItems [i].PassTurn ();
		}
	}

	/// <summary>
	/// Closes one random tile from GetEmptyOpenTiles that allows fog. Tiles that refuse are dropped
	/// until one works or none remain, in which case nothing changes.
	/// </summary>
	public void GenerateFog() {
		List<GameObject> candidates = GetInstance().GetEmptyOpenTiles();
		while (candidates.Count > 0) {
			int index = UnityEngine.Random.Range(0, candidates.Count);
			Tile tile = candidates[index].GetComponent<Tile>();

			if (tile.CanPlaceFog()) {
				tile.CloseTile();
				break;
			} else {
				candidates.Remove(candidates[index]);
			}
		}
	}

	/// <summary>
	/// Skipped while the player walks or after victory. Non-boss enemies update before bosses, then
	/// the queue starts.
	/// </summary>
	public void UpdateEnemies() {
		if (Player.GetInstance().walking || this.mbVictory) {
			return;
		}
		UpdateEnemiesImpl(false);
		UpdateEnemiesImpl(true);
		ActivateQueue();
	}

	public void UpdateEnemiesImpl(bool isBoss) {
		List<GameObject> tilesWithEnemies = GetTilesWithObjectTypes(TileObjectType.Enemy);
		for (int i = 0; i < tilesWithEnemies.Count; i++) {
			Tile tile = tilesWithEnemies[i].GetComponent<Tile>();
			if (tile.open && tile.GetObjectsOfType(TileObjectType.Enemy).Count > 0) {
				tile.UpdateEnemies(isBoss);
			}
		}
	}


	/// <summary>
	/// With inbIgnoreCorners, returns the four orthogonal neighbours in the order row-1, row+1,
	/// col-1, col+1; otherwise all eight around. Cells outside the grid are left out, so (0, 0)
	/// gives 2 and 3 tiles respectively.
	/// </summary>
	public List<GameObject> GetSurroundingTiles(int inRowIndex, int inColIndex, bool inbIgnoreCorners = false) {
		List<GameObject> surroundingTiles = new List<GameObject>();
		if (inbIgnoreCorners) {
			int checkRowIndex = inRowIndex - 1;
			int checkColIndex = inColIndex - 1;
			if (checkRowIndex >= 0) {
				surroundingTiles.Add(mTiles[checkRowIndex, inColIndex]);
			}
			checkRowIndex += 2;
			if (checkRowIndex < kNumRows) {
				surroundingTiles.Add(mTiles[checkRowIndex, inColIndex]);
			}

			if (checkColIndex >= 0) {
				surroundingTiles.Add(mTiles[inRowIndex, checkColIndex]);
			}
			checkColIndex += 2;
			if (checkColIndex < kNumCols) {
				surroundingTiles.Add(mTiles[inRowIndex, checkColIndex]);
			}
		}
		else {
			for (int colIndex = 0; colIndex < 3; ++colIndex) {
				for (int rowIndex = 0; rowIndex < 3; ++rowIndex) {
					int finalRow = inRowIndex - 1 + rowIndex;
					int finalCol = inColIndex - 1 + colIndex;
					bool ignoreTile = false;
					if (finalRow == inRowIndex && finalCol == inColIndex) {
						ignoreTile = true;
					}
					if (!ignoreTile && finalRow >= 0 && finalRow < kNumRows && finalCol >= 0 && finalCol < kNumCols) {
						surroundingTiles.Add(mTiles[finalRow, finalCol]);
					}
				}
			}
		}
		return surroundingTiles;
	}

	/// <summary>
	/// Breadth-first search over orthogonal neighbours from inStartTile to inEndTile through
	/// walkable tiles; only the end tile may be unwalkable. Returns [start, ..., end], an empty
	/// list if the end is unreachable, or null when start equals end.
	/// </summary>
	public List<GameObject> GetClosestPath(GameObject inStartTile, GameObject inEndTile) {
		if (inStartTile == inEndTile) {
			return null;
		}

		List<GameObject> finalPath = new List<GameObject>();

		// Based on pseudocode at https://en.wikipedia.org/wiki/Breadth-first_search
		List<GameObject> S = new List<GameObject>();
		List<GameObject> Q = new List<GameObject>();
		Q.Add(inStartTile);
		// mCameFrom is shared with ReconstructPath and refilled on every call, so only one search
		// can be in progress at a time.
		mCameFrom.Clear();

		Dictionary<GameObject, int> distMap = new Dictionary<GameObject,int>();
		distMap[inStartTile] = 0;
		List<List<GameObject>> paths = new List<List<GameObject>> ();
		while (Q.Count > 0) {
			GameObject n = null;
			n = Q[0];
			Q.RemoveAt(0);
			// Reaching the end records a path and the search keeps expanding, so the end tile can
			// be reached again through another parent and several paths can be collected.
			if (n == inEndTile) {
				finalPath = new List<GameObject>();
				paths.Add(ReconstructPath(finalPath, mCameFrom[n], n));
				if (Q.Count > 0) {
					n = Q[0];
					Q.RemoveAt(0);
					S.Add(n);
				} else {
					break;
				}
			
			} else {
				S.Add(n);
			}
			Tile nTile = n.GetComponent<Tile>();
			// Open surrounding (left) tiles
			List<GameObject> surroundingTiles = GetSurroundingTiles(nTile.row, nTile.col, true);
			for (int i = 0; i < surroundingTiles.Count; ++i) {
				GameObject tile = surroundingTiles[i];
				Tile tileScript = tile.GetComponent<Tile>();
				// Visited tiles are skipped.
				if (S.Contains(tile) || (!tileScript.walkable && tile != inEndTile)) {
					continue;
				}
				int dist = distMap[n] + 1;
				// A tile's parent is set when the tile is first queued, and replaced when a route
				// of equal or lower distance is found while the tile is still queued.
				if (!Q.Contains(tile) || dist <= distMap[tile]) {
					mCameFrom[tile] = n;

					// Tiles next to the end get 90 extra distance per surrounding enemy, so two
					// enemies add 180 and paths through such approaches cost more.
					if(this.GetSurroundingTiles(tileScript.row, tileScript.col, true).Contains(inEndTile)) {
						dist += tileScript.GetNumSurroundingEnemies() * 90;
					}
					distMap[tile] = dist;
					if (!Q.Contains(tile)) {
						Q.Add (tile);
					}
				}
			}
		}
		// With several paths, the one whose tiles have the lowest summed distance wins, and ties
		// keep the earliest path.
		if (paths.Count == 1) {
			return paths [0];
		}
		int minPathIndex = -1;
		int minPathCost = int.MaxValue;
		finalPath = new List<GameObject>();
		for (int i = 0; i < paths.Count; i++) {
			int currentPathCost = 0;
			for (int j = 0; j < paths [i].Count; j++) {
				currentPathCost += distMap [paths [i] [j]];
			}
			
			if (currentPathCost < minPathCost) {
				minPathIndex = i;
				minPathCost = currentPathCost;
			}
		}
		if (minPathIndex != -1) {
			finalPath = paths [minPathIndex];
		}
		return finalPath;
	}

	/// <summary>
	/// Walks parent links back from the end. With A→B→C, ReconstructPath([], B, C) adds C and
	/// recurses with (A, B); A has no parent, so B and A are added and the list is reversed to [A,
	/// B, C].
	/// </summary>
	private List<GameObject> ReconstructPath(List<GameObject> outPath, GameObject cameFromTile, GameObject current_node) {
		if (mCameFrom.ContainsKey(cameFromTile)) {
			outPath.Add (current_node);
			return ReconstructPath(outPath, mCameFrom[cameFromTile], cameFromTile);
		} else {
			outPath.Add (current_node);
			outPath.Add (cameFromTile);
			outPath.Reverse();
			return outPath;
		}
	}

	#region Raid Utility
	/// <summary>
	/// A run is a raid when its data carries a non-empty raid_id.
	/// </summary>
	public bool IsRaid()
	{
		return this.mJSONLabyrinthData != null && !string.IsNullOrEmpty (this.mJSONLabyrinthData.raid_id);
	}
	
	public bool IsRaidTurnOver()
	{
		return this.IsRaid () && Player.GetInstance ().currentRaidTurnCount <= 0;
	}
	#endregion

    /// <summary>
    /// Virtual so other modes can report PvP; this class returns false.
    /// </summary>
    public virtual bool IsPvp() {
        return false;
    }
	/// <summary>
	/// The stairs count as open once the player holds the key.
	/// </summary>
	public bool IsStairsDownOpened()
	{
		return Player.GetInstance().mbHasKey;
	}
}
