/*
 * Models one cell of the labyrinth grid. It holds a bit-flag state (open, locked, breakable,
 * blocked), a stack of GameObjects standing on the cell, and the row and column that Labyrinth,
 * FogController and Player use to address it. InitializeFromTileData runs first with the level's
 * TileData: it picks which object to create later, places the player on the entry cell, links the
 * cells of multi-cell enemies and opens cells that start revealed. OpenTile clears the fog,
 * spreads the opening to grouped and child cells, feeds the combo and mission counters, and
 * creates the pending object once. ClickTile routes a tap into movement, target selection or
 * object clicks, while Update runs delayed opens and removes objects flagged for destruction.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tile : MonoBehaviour
{
    /// <summary>
    /// Object kind that OpenTile asks TileObjectFactory to build the first time the tile opens;
    /// None until InitializeFromTileData picks one.
    /// </summary>
    private TileObjectType mCreateTileObjectType = TileObjectType.None;
    /// <summary>
    /// Text payload that goes with mCreateTileObjectType: the m value as text for stairs and
    /// enemies, the dI string for items, the dG value as text for coins.
    /// </summary>
    private string         mCreateTileData = string.Empty;
    public GameObject mLockedPrefab;
    public GameObject mLightPrefab;
    /// <summary>
    /// Level data for this cell; obstructed and the reference-tile code read it, so
    /// InitializeFromTileData must have set it before those run.
    /// </summary>
    public TileData   mTileData;

    /// <summary>
    /// Bit flags combined with | and cleared with &amp; ~; open, locked, breakable and blocked each
    /// test one bit.
    /// </summary>
    private TileState mTileState = TileState.None;

    private TileCornerFlags mTileCornerFlags = TileCornerFlags.All;
                                   
    /// <summary>
    /// Stays -1 until InitializeFromTileData sets it from an arrow value: 0 for "^", 1 for "&gt;",
    /// 2 for "v", 3 for "&lt;".
    /// </summary>
    private int       mDirection = -1;
    public bool       mbHasKey = false;
    /// <summary>
    /// Grid coordinates, -1 until assigned; they are the keys passed to FogController and
    /// GetSurroundingTiles and copied into the player's position.
    /// </summary>
    private int       mRow = -1;
    private int       mCol = -1;
    
    private Vector3   mOpenRotationAxis = Vector3.zero;
    private float     mOpenRotationDegrees = 0;
    
    /// <summary>
    /// -1 means no group; any other value is passed to Labyrinth.GetTileGroup so that opening this
    /// tile opens every tile in the group.
    /// </summary>
    private int       mTileGroupIndex = -1;
    
    /// <summary>
    /// Other tiles whose referenceTile points here; InitializeFromTileData on those tiles fills
    /// this list, and they are opened together with this one.
    /// </summary>
    public List<GameObject> mChildTiles = new List<GameObject>();
    /// <summary>
    /// Tile that owns the enemy covering this cell, or null; walkable, pushable, ClickTile,
    /// ClickObjects and WakeChanceEnemies all look through it.
    /// </summary>
    private GameObject mReferenceTile;

    /// <summary>
    /// Set once OpenTile has made its creation attempt, so reopening never spawns the pending
    /// object twice.
    /// </summary>
    public bool mbCreatedObjects = false;

    /// <summary>
    /// Objects on the tile. The last element is treated as the top by locked and PopObjectStack,
    /// and entries may be null or lack a TileObject component.
    /// </summary>
    private List<GameObject> mObjectStack   = new List<GameObject>();
    /// <summary>
    /// Within this class it is only destroyed, together with the tile, in OnDestroy.
    /// </summary>
    private List<GameObject> mInactiveStack = new List<GameObject>();

    private GameObject mSwirlObject;
    private GameObject mBossFogIndicator;

    /// <summary>
    /// Must be true for GenerateSwirl to create anything.
    /// </summary>
    public bool mbGenerateSwirl = false;

    /// <summary>
    /// Set by OpenTile outside floor initialization; the next Update hides every child of the tile
    /// and clears it.
    /// </summary>
    private bool mbFading = false;
    private const float kOpenWakeRate = 0.3f;
    private const float kTileFadeRate = 0.05f;
    /// <summary>
    /// Together with mbWaitDelay this schedules a delayed open. OpenTile with inbWaitToOpen arms
    /// it, and Update counts the delay down in seconds and then calls OpenTile(true).
    /// </summary>
    private bool mbWaitToOpen = false;
    private float mbWaitDelay = 0;

    [SerializeField] private GameObject comboIndicatorPrefab;

    [SerializeField] private GameObject skillChargeIndicatorPrefab;

    public string createTileData {
        get { return mCreateTileData; }
        set { mCreateTileData = value; }
    }

    public TileCornerFlags tileCornerFlags
    {
        get { return mTileCornerFlags; }
        set { mTileCornerFlags = value; }
    }

    public int tileGroupIndex
    {
        get { return mTileGroupIndex; }
        set { mTileGroupIndex = value; }
    }

    public GameObject referenceTile
    {
        get { return mReferenceTile; }
		set { mReferenceTile = value; }
	}

    public List<GameObject> objectStack
    {
        get { return mObjectStack; }
        set { mObjectStack = value; }
    }

    public List<GameObject> inactiveStack
    {
        get { return mInactiveStack; }
        set { mInactiveStack = value; }
    }

    public int row
    {
        get { return mRow; }
        set { mRow = value; }
    }

    public int col
    {
        get { return mCol; }
        set { mCol = value; }
    }

    /// <summary>
    /// Raw list length, which includes null entries and objects without a TileObject;
    /// CountObjectStack counts only the valid ones.
    /// </summary>
    public int numTileObjects
    {
        get { return mObjectStack.Count; }
    }

    public TileObjectType createTileObjectType
    {
        get { return mCreateTileObjectType; }
        set { mCreateTileObjectType = value; }
    }

    public TileState tileState
    {
        get { return mTileState; }
        set { mTileState = value; }
    }

    public int direction
    {
        get { return mDirection; }
        set { mDirection = value; }
    }

    public Vector3 openRotationAxis
    {
        get { return mOpenRotationAxis; }
        set { mOpenRotationAxis = value; }
    }    

    public float openRotationDegrees
    {
        get { return mOpenRotationDegrees; }
        set { mOpenRotationDegrees = value; }
    }

    public bool open
    {
        // Tests only the Open bit; a locked or blocked tile can still report open.
        get { return (mTileState & TileState.Open) != 0; }
    }

    public bool blocked
    {
        get { return (mTileState & TileState.Blocked) != 0; }
    }

    public bool empty
    {
        // A stairs tile whose only object is the stairs, with its border still in place, counts as
        // empty. For example, one StairsDown entry with mbBorderRemoved false gives true even
        // though the stack holds one object.
        get {
            if(createTileObjectType == TileObjectType.StairsDown)
            {
                if(mObjectStack.Count == 1 && !mObjectStack[0].GetComponent<StairsDown>().mbBorderRemoved)
                {
                    return true;
                }
            }
            return mObjectStack.Count == 0; 
        }
    }

    public bool pathable
    {
        get
        {
            // Asks Labyrinth for a route from the player's current tile; a null or empty route
            // means unreachable, unless the player already stands here.
            List<GameObject> path = Labyrinth.GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, gameObject);

            if((path != null && path.Count > 0) || Player.GetInstance().GetCurrentTile() == this)
            {
                return true;
            }

            return false;
        }
    }

    public bool walkable
    {
        get
        {
            // Returns true only when every condition fails: the tile is open and unlocked, not
            // obstructed, and free of enemies both here and on the reference tile, so no cell of a
            // multi-cell enemy is walkable.
            if ((mTileState & TileState.Locked) != 0 || (mTileState & TileState.Open) == 0 || obstructed || GetObjectsOfType(TileObjectType.Enemy).Count > 0 || 
               (mReferenceTile != null && mReferenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0))
            {
                return false;
            }

            return true;
        }
    }

    public bool pushable {
        get {
            // Refuses when an enemy stands here or on the reference tile, or when the stack holds
            // a Chest or Blocked object; the open and locked bits are not checked.
            if (GetObjectsOfType(TileObjectType.Enemy).Count > 0 || (mReferenceTile != null &&
                mReferenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0)
                || GetObjectsOfType(TileObjectType.Chest).Count > 0
                || GetObjectsOfType(TileObjectType.Blocked).Count > 0) {
                return false;
            }

            return true;
        }
    }

    public bool breakable
    {
        get { return (mTileState & TileState.Breakable) != 0; }
        // The flag changes even on an open tile, but FogController only updates its fog cell while
        // the tile is still closed.
        set
        {
            if (value)
            {
                mTileState |= TileState.Breakable;
            }
            else
            {
                mTileState &= ~TileState.Breakable;
            }
            if (!((mTileState & TileState.Open) != 0))
            {
                FogController fogController = Labyrinth.GetInstance().mFogController;
                if (fogController)
                {
                    if (value)
                    {
                        fogController.SetBreakable(mRow, mCol);
                    }
                    else
                    {
                        fogController.SetUnbreakable(mRow, mCol);
                    }
                }
            }
        }
    }

    public bool locked
    {
        get { return (mTileState & TileState.Locked) != 0; }
        set
        {
            bool current = (mTileState & TileState.Locked) != 0;

            // Acts only on a real change, so setting the same value twice adds no second lock
            // object.
            if (current != value)
            {
                if (value)
                {
                    mTileState |= TileState.Locked;
                }
                else
                {
                    mTileState &= ~TileState.Locked;
                }
                if (value)
                {
                    // Locking pushes a lock sprite onto the top of mObjectStack. It is parented
                    // beside the tile at the tile's x and y, with local z -95, depth 37 and a
                    // 116x116 scale.
                    GameObject lockObject = (GameObject)GameObject.Instantiate(mLockedPrefab);
                    mObjectStack.Add(lockObject);
                    lockObject.transform.parent = transform.parent;
                    lockObject.GetComponent<UISprite>().depth = 37;
                    lockObject.transform.localScale = new Vector3(116, 116, 1.0f);
                    lockObject.transform.position = new Vector3(transform.position.x, transform.position.y, 0.0f);
                    lockObject.transform.localPosition = new Vector3(lockObject.transform.localPosition.x, lockObject.transform.localPosition.y, -95);
                }
                else
                {
                    // Unlocking destroys and removes whatever is last in mObjectStack, so this
                    // relies on the lock object still being the top entry; nothing else may be
                    // pushed while the tile is locked.
                    GameObject.Destroy(mObjectStack[mObjectStack.Count - 1]);
                    mObjectStack.RemoveAt(mObjectStack.Count - 1);
                }
            }
        }
    }

    public bool obstructed
    {
        get
        {
            // Needs mTileData to be set; true for a pending Blocked object or when t equals "W",
            // "CB" or "B".
            if (createTileObjectType == TileObjectType.Blocked || mTileData.t.Equals("W") || mTileData.t.Equals("CB") || mTileData.t.Equals("B"))
            {
                return true;
            }

            return false;
        }
    }
    
    public bool IsClosedFogTile() {
        // True only when neither the breakable bit nor the open bit is set.
        if ((mTileState & TileState.Breakable) == 0 
            && (mTileState & TileState.Open) == 0) {
            return true;
        }
        
        return false;
    }

    public bool HasSwirl()
    {
        return mSwirlObject != null;
    }

    public bool EnemyNear()
    {
        // Only the first enemy on each open neighbor is checked; a living enemy that is still
        // asleep makes the answer true.
        List<GameObject> surroundingTiles = Labyrinth.GetInstance().GetSurroundingTiles(mRow, mCol, false);

        for(int i=0; i<surroundingTiles.Count; i++)
        {
            Tile tile = surroundingTiles[i].GetComponent<Tile>();

            if(tile.open)
            {
                List<GameObject> enemyObjects = tile.GetObjectsOfType(TileObjectType.Enemy);

                if(enemyObjects.Count > 0 && !enemyObjects[0].GetComponent<Enemy>().IsDead() && !enemyObjects[0].GetComponent<Enemy>().awake)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void GenerateSwirl()
    {
        // Does nothing when a swirl already exists or mbGenerateSwirl is false.
        if(mSwirlObject == null && mbGenerateSwirl)
        {
            GameObject swirl = GameObject.Instantiate(FileUtility.LoadResource("effect_003_mist_swirl_ssa")) as GameObject;
            // Starts the animation at a random frame in [0, EndFrame), so neighboring swirls do
            // not play in step.
            swirl.GetComponent<SsSprite>().AnimFrame = UnityEngine.Random.Range(0, swirl.GetComponent<SsSprite>().EndFrame);

            swirl.transform.parent = transform.parent;
            // Placed under the tile's parent at the tile's local position, raised 25 units, at z
            // -200.
            Vector3 newPos = transform.localPosition;
            newPos.z = -200.0f;
            newPos.y += 25.0f;
            swirl.transform.localPosition = newPos;
            swirl.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            mSwirlObject = swirl;
        }
    }

    public void GenerateBossFogIndicator() {
        // A tile holds at most one boss fog indicator, placed the same way as the swirl.
        if (mBossFogIndicator == null) {
            GameObject bossFog = GameObject.Instantiate(FileUtility.LoadResource("EF_BossFog_ForSkill")) as GameObject;

            bossFog.transform.parent = transform.parent;
            Vector3 newPos = transform.localPosition;
            newPos.z = -200.0f;
            newPos.y += 25.0f;
            bossFog.transform.localPosition = newPos;
            bossFog.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            mBossFogIndicator = bossFog;
        }
    }

    public void CloseTile()
    {
        // Refuses for a closed or blocked tile, the player's own tile, after victory, or a tile
        // where the player has a meat shield.
        if(open && !blocked && Player.GetInstance().GetCurrentTile() != this 
			&& !Labyrinth.GetInstance().mbVictory && !Player.GetInstance().HasMeatShieldOnTile(this))
        {
            // Open is cleared at once, so checks made during the fog animation already see a
            // closed tile. The fog cell, the enemy notification, the labyrinth update and the
            // mission count run only in the callback after ShowSpawnFogEffect.
            mTileState &= ~TileState.Open;
            FogController fogController = FindObjectOfType<FogController>();
            fogController.ShowSpawnFogEffect(mRow, mCol, delegate {
                fogController.CreateFog(mRow, mCol);

                if (GetObjectsOfType(TileObjectType.Enemy).Count > 0) {
                    GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().CloseTile();
                }

                Labyrinth.GetInstance().UpdateLabyrinth(true);

                if (LabyrinthMissionManager.GetInstance() != null)
                {
                    LabyrinthMissionManager.GetInstance().AddTotalFogCount(1);
                }
            });
        }
    }

    public void CloseTile2() {
        // Same as CloseTile, except that blocked tiles may also be closed.
        if (open && Player.GetInstance().GetCurrentTile() != this
            && !Labyrinth.GetInstance().mbVictory && !Player.GetInstance().HasMeatShieldOnTile(this)) {
            mTileState &= ~TileState.Open;
            FogController fogController = FindObjectOfType<FogController>();
            fogController.ShowSpawnFogEffect(mRow, mCol, delegate {
                fogController.CreateFog(mRow, mCol);

                if (GetObjectsOfType(TileObjectType.Enemy).Count > 0) {
                    GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().CloseTile();
                }

                Labyrinth.GetInstance().UpdateLabyrinth(true);

                if (LabyrinthMissionManager.GetInstance() != null) {
                    LabyrinthMissionManager.GetInstance().AddTotalFogCount(1);
                }
            });
        }
    }

    public int GetNumSurroundingEnemies()
    {
        // Mirrors EnemyNear but counts enemies that are awake; a neighbor counts at most once
        // because only its first enemy is checked.
        List<GameObject> surroundingTiles = Labyrinth.GetInstance().GetSurroundingTiles(mRow, mCol, false);
        int numEnemies = 0;

        for (int i = 0; i < surroundingTiles.Count; i++)
        {
            Tile tile = surroundingTiles[i].GetComponent<Tile>();

            if (tile.open)
            {
                List<GameObject> enemyObjects = tile.GetObjectsOfType(TileObjectType.Enemy);

                if (enemyObjects.Count > 0 && !enemyObjects[0].GetComponent<Enemy>().IsDead() && enemyObjects[0].GetComponent<Enemy>().awake)
                {
                    numEnemies++;
                }
            }
        }

        return numEnemies;
    }

    public void DestroySwirl()
    {
        // Clearing the field lets GenerateSwirl create a new swirl later.
        GameObject.Destroy(mSwirlObject);
        mSwirlObject = null;
    }

    public void DestroyBossFogIndicator() {
        GameObject.Destroy(mBossFogIndicator);
        mBossFogIndicator = null;
    }

    public void InitializeFromTileData(TileData inTileData)
    {
        // UIPanel components on the parent and on the tile are removed with DestroyImmediate, so
        // they are already gone for any later code in the same frame.
        if(transform.parent.GetComponent<UIPanel>())
        {
            DestroyImmediate(transform.parent.GetComponent<UIPanel>());
        }
        if(transform.GetComponent<UIPanel>())
        {
            DestroyImmediate(transform.GetComponent<UIPanel>());
        }

        mTileData = inTileData;

		// An arrow value on the edge it points toward makes stairs: ">" at row 4, "<" at row 0,
		// "v" at column 5, "^" at column 0. && binds tighter than ||, so the last pair without
		// parentheses groups like the others.
		if ((inTileData.t.Equals(">") && mRow == 4) || (inTileData.t.Equals("<") && mRow == 0) || (inTileData.t.Equals("v") && mCol == 5) || inTileData.t.Equals("^") && mCol == 0)
		{
			mCreateTileObjectType = TileObjectType.StairsDown;
			mCreateTileData = inTileData.m.ToString ();

			if(inTileData.t.Equals("^"))
			{
                // The rotation axis and angle are stored in openRotationAxis and
                // openRotationDegrees; ">" keeps the zero axis and the zero angle.
                mDirection = 0;
                mOpenRotationAxis = Vector3.forward;
			    mOpenRotationDegrees = 90;
			}
			else if(inTileData.t.Equals(">"))
			{
				mDirection = 1;
			}
			else if(inTileData.t.Equals("<"))
			{
				mDirection = 3;
                mOpenRotationAxis = Vector3.forward;
                mOpenRotationDegrees = 180;
			}
			else if(inTileData.t.Equals("v"))
			{
                mDirection = 2;
                mOpenRotationAxis = Vector3.forward;
                mOpenRotationDegrees = 270;
			}
		}
        else if((inTileData.t.Equals(">") && mRow == 0) || (inTileData.t.Equals("<") && mRow == 4) || (inTileData.t.Equals("v") && mCol == 0) || inTileData.t.Equals("^") && mCol == 5)
        {
            // An arrow on the opposite edge marks the entry cell: ">" at row 0, "<" at row 4, "v"
            // at column 0, "^" at column 5. The player sprite moves here and keeps its own z, the
            // player's row, column and facing follow the arrow, and the tile opens without a fog
            // animation or a turn.
            Vector3 newPosition = transform.position;
            Player player = Player.GetInstance();
            GameObject playerSprite = player.playerSprite;

            newPosition.z = playerSprite.transform.position.z;
            playerSprite.transform.position = newPosition;
            player.row = mRow;
            player.col = mCol;

            if(inTileData.t.Equals("^"))
            {
                player.currentDirection = DirectionEnum.Up;
                mDirection = 0;
            }
            else if(inTileData.t.Equals(">"))
            {
                player.currentDirection = DirectionEnum.Right;
                mDirection = 1;
            }
            else if(inTileData.t.Equals("<"))
            {
                player.currentDirection = DirectionEnum.Left;
                mDirection = 3;
            }
            else
            {
                player.currentDirection = DirectionEnum.Down;
                mDirection = 2;
            }

            // Child 0 is hidden first, and then the loop hides every child, child 0 included.
            transform.GetChild(0).gameObject.SetActive(false);
            mTileState |= TileState.Open;

            for (int i = 0; i < transform.childCount; i++) {
                transform.GetChild(i).gameObject.SetActive(false);
            }

            // Fog, swirl and boss indicator are removed only when the labyrinth has a
            // FogController.
            FogController fogController = Labyrinth.GetInstance().mFogController;
            if(fogController)
            {
                fogController.RemoveFog(mRow, mCol);
                DestroySwirl();
                if (mBossFogIndicator != null) GameObject.Destroy(mBossFogIndicator);
            }
        }
        else if(inTileData.m > -1)
        {
            // The branches are exclusive and checked in order: stairs, entry, enemy (m above -1),
            // item, coin, then the "B", "W"/"CB" and "N" kinds. For example, a cell with m 2 and
            // dG 10 gets only the enemy.
            mCreateTileObjectType = TileObjectType.Enemy;
            mCreateTileData = inTileData.m.ToString();
        }
        else if (inTileData.dI != null && inTileData.dI.Length > 0)
        {
            // When items are disallowed, a non-empty dI still takes this branch, so the tile gets
            // no pending object even if dG is positive.
            if (AppInfo.isAllowItems) {
                mCreateTileObjectType = TileObjectType.Item;
                mCreateTileData = inTileData.dI;
            }
        }
        else if (inTileData.dG > 0)
        {
            mCreateTileObjectType = TileObjectType.Coin;
            mCreateTileData = inTileData.dG.ToString();
        }
        else if(inTileData.t.Equals("B"))
        {
            mCreateTileObjectType = TileObjectType.Blocked;
        }
        else if(inTileData.t.Equals("W") || inTileData.t.Equals("CB"))
        {
            mCreateTileObjectType = TileObjectType.Blocked;
        }
		else if (inTileData.t.Equals ("N")) 
		{
			mCreateTileObjectType = TileObjectType.NPC;
		}

        // A positive mppx or mppy points back to the owning tile. For example, at row 3, column 2
        // with mppx 1 and mppy 0, the reference is (2, 2).
        if(inTileData.mppx > 0 || inTileData.mppy > 0)
        {
            int refRow = mRow;
            if(inTileData.mppx > 0) refRow -= inTileData.mppx;
            int refCol = mCol;
            if (inTileData.mppy > 0) refCol -= inTileData.mppy;

            referenceTile = Labyrinth.GetInstance().GetTileForCoordinates(refRow, refCol);

            // If the owner is already open, this cell opens with it without an effect: override
            // state, no fog animation, no in-game log, no spawning.
            if(referenceTile.GetComponent<Tile>().open)
            {
                OpenTile(false, true, false, false, true, false, true);
            }

            Tile reference = referenceTile.GetComponent<Tile>();
            // The link is kept only when the owner's m is above -1; otherwise referenceTile is
            // cleared again, though the open above may already have happened.
            if(reference.mTileData.m > -1)
            {
                reference.mChildTiles.Add(gameObject);
            }
            else
            {
                referenceTile = null;
            }
        }

        mbHasKey = inTileData.k;

        bool isBoss = false;
        bool isBossParts = false;

        // Boss flags are read only when m is a valid index into the floor's monster list, so a
        // negative or out-of-range m leaves both false.
        if (inTileData.m >= 0 && inTileData.m < Labyrinth.GetInstance().mJSONLabyrinthData.monsters.Count) {
            EnemyData enemyData = Labyrinth.GetInstance().mJSONLabyrinthData.monsters[inTileData.m];

            isBoss = enemyData.isBoss;
            isBossParts = enemyData.isBossParts;
        }

        // Opens at load when o is set, for "W" cells, and for boss or boss-part cells unless the
        // labyrinth delays boss opening.
        if (inTileData.o || inTileData.t.Equals("W") || ((isBoss || isBossParts) && !Labyrinth.GetInstance().mbDelayOpenBoss))
        {
            OpenTile(false, true, false, false, true, false, true);

            List<GameObject> enemies = GetObjectsOfType(TileObjectType.Enemy);

            if (enemies.Count > 0 && !enemies[0].GetComponent<Enemy>().IsDead())
            {
                Enemy enemy = enemies[0].GetComponent<Enemy>();
                // Wake roll: with wakeupPercent 30 the threshold is 0.3, so a roll from Range(0,
                // 1.01) at or below 0.3 wakes the enemy at once and refreshes its wait time.
                float wakeTest = UnityEngine.Random.Range(0.0f, 1.01f);
                if (wakeTest <= (enemy.mEnemyData.wakeupPercent * 0.01f))
                {
                    enemy.WakeEnemy(false, true);
                    enemy.UpdateWaitTime(true);
                }
            }
        }
    }

    public void PlayerOnTile(DirectionEnum direction)
    {
        // Same placement as the entry branch of InitializeFromTileData, but facing is always Up
        // and mDirection 0, whatever direction is passed in.
        Vector3 newPosition = transform.position;
        Player player = Player.GetInstance();
        GameObject playerSprite = player.playerSprite;
        
        newPosition.z = playerSprite.transform.position.z;
        playerSprite.transform.position = newPosition;
        player.row = mRow;
        player.col = mCol;

        player.currentDirection = DirectionEnum.Up;
        mDirection = 0;

        transform.GetChild(0).gameObject.SetActive(false);
        mTileState |= TileState.Open;

        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(false);
        }

        FogController fogController = Labyrinth.GetInstance().mFogController;
        if (fogController) {
            fogController.RemoveFog(mRow, mCol);
            DestroySwirl();
            if (mBossFogIndicator != null) GameObject.Destroy(mBossFogIndicator);
        }
    }

    public List<GameObject> GetObjectsOfType(TileObjectType inTileObjectType)
    {
        // Returns a new list in stack order; null entries and objects without a TileObject are
        // skipped, and an empty stack gives an empty list.
        List<GameObject> typeObjects = new List<GameObject>();

        for(int i=0; i<mObjectStack.Count; i++)
        {
            if(mObjectStack[i] != null && mObjectStack[i].GetComponent<TileObject>() != null && mObjectStack[i].GetComponent<TileObject>().tileObjectType == inTileObjectType)
            {
                typeObjects.Add(mObjectStack[i]);
            }
        }

        return typeObjects;
    }

    public List<GameObject> PopObjectsOfType(TileObjectType inTileObjectType)
    {
        List<GameObject> popObjects = new List<GameObject>();

        // Walks backward so that RemoveAt does not shift entries not yet visited; the result
        // therefore comes out in reverse stack order, top first.
        for (int i = mObjectStack.Count - 1; i >= 0; i--)
        {
            if (mObjectStack[i] != null && mObjectStack[i].GetComponent<TileObject>() != null && mObjectStack[i].GetComponent<TileObject>().tileObjectType == inTileObjectType)
            {
                popObjects.Add(mObjectStack[i]);
                mObjectStack.RemoveAt(i);    
            }
        }

        return popObjects;
    }

    public int CountObjectStack()
    {
        // Can be lower than numTileObjects when entries are null or lack a TileObject.
        int count = 0;

        for (int i = 0; i < mObjectStack.Count; i++)
        {
            if (mObjectStack[i] != null && mObjectStack[i].GetComponent<TileObject>() != null)
            {
                count++;
            }
        }

        return count;
    }

    public void AddObjectStack(List<GameObject> stack)
    {
        foreach(GameObject obj in stack)
        {
            mObjectStack.Add(obj);
        }
    }

    void OnDestroy()
    {
        // Tearing the tile down also destroys every object it holds, active and inactive.
        for (int i = 0; i < mObjectStack.Count; i++)
        {
            Destroy(mObjectStack[i]);
        }

        for (int i = 0; i < mInactiveStack.Count; i++)
        {
            Destroy(mInactiveStack[i]);
        }
    }

    public void PopObjectStack()
    {
        // Throws on an empty stack; it destroys and removes the top entry, whatever kind it is.
        GameObject.Destroy(mObjectStack[mObjectStack.Count - 1]);
		mObjectStack.RemoveAt(mObjectStack.Count - 1);
    }

    public void UpdateEnemies(bool isBoss)
    {
        for (int i = 0; i < mObjectStack.Count; i++)
        {
            if (mObjectStack[i] != null && mObjectStack[i].GetComponent<TileObject>() != null && mObjectStack[i].GetComponent<TileObject>().tileObjectType == TileObjectType.Enemy)
            {
                Enemy enemy = mObjectStack[i].GetComponent<Enemy>();
                // Refreshes the wait time only for enemies whose isBoss equals the argument, so
                // bosses and regular enemies can be updated separately.
                if (isBoss == enemy.isBoss)
                {
                    enemy.UpdateWaitTime(true);
                }
            }
        }
    }

    public void AddTileState(TileState inTileState)
    {
        mTileState |= inTileState;
    }

    /// <summary>
    /// Shared by all tiles: the coordinates of the tile most recently opened through OpenTile, read
    /// by IsLastOpenTile and therefore by CanPlaceFog.
    /// </summary>
    private static int lastOpenRow = -1;
    private static int lastOpenCol = -1;

    public bool IsLastOpenTile() {
        if (row == lastOpenRow && col == lastOpenCol) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// inbPassTurn spends a turn and may trigger mana fog. inbOverrideState opens any closed tile
    /// regardless of the lock and breakable bits. inbPlayFogEffect chooses an animated open over a
    /// plain fog removal. inbSkipInGameLog skips the mission count and the log. inbSpawnObjects
    /// controls healing, the combo indicator, wake rolls and whether a new pending enemy survives.
    /// </summary>
    public void OpenTile(bool inbPassTurn, bool inbOverrideState = false,
                         bool inbWaitToOpen = false, bool inbPlayFogEffect = true,
                         bool inbSkipInGameLog = false, bool inbSkipCombo = false,
                         bool inbSpawnObjects = true)
    {
        mbWaitToOpen = inbWaitToOpen;

        // A deferred open stores FogController.challengeOpenDelay and returns. Update later calls
        // OpenTile(true) with the other arguments at their defaults, so the deferred open succeeds
        // only if the tile is then breakable and unlocked.
        if(mbWaitToOpen) {
            FogController fogController = (FindObjectOfType(typeof(FogController)) as FogController);
            mbWaitDelay = fogController.challengeOpenDelay;
            return;
        }

        // Opens when the tile is closed, unlocked and breakable, or when override is set and it is
        // closed; an open tile is never reopened.
        if ((((mTileState & TileState.Open) == 0) && ((mTileState & TileState.Locked) == 0) &&
            ((mTileState & TileState.Breakable) != 0)) || ((inbOverrideState) && ((mTileState & TileState.Open) == 0)))
        {
            // The open bit is set before grouped and child tiles are opened, so when their opening
            // reaches back here the check above fails and the recursion stops.
            mTileState |= TileState.Open;
            lastOpenCol = col;
            lastOpenRow = row;

            bool isFogForFogSkill = false;
            if (!Labyrinth.GetInstance().mbInitializingFloor && inbPassTurn) {
                // Mana fog is tested only for turn-passing opens during play; a true result
                // suppresses the combo effects below.
                isFogForFogSkill = Labyrinth.GetInstance().OpenManaFog(row, col);
            }

            if (inbPassTurn)
            {
                Labyrinth.GetInstance().PassTurn();
            }

            if(mTileGroupIndex != -1)
            {
                List<GameObject> tileGroup = Labyrinth.GetInstance().GetTileGroup(mTileGroupIndex);

                for(int i=0; i<tileGroup.Count; i++)
                {
                    Tile tile = tileGroup[i].GetComponent<Tile>();

                    // Every other group member is made breakable and opened with override,
                    // inheriting the fog-effect choice but passing no turn.
                    if(tile != this)
                    {
                        tile.breakable = true;
                        tile.OpenTile(false, true, false, inbPlayFogEffect, false, false, true);
                    }
                }
            }

            for(int i=0; i<mChildTiles.Count; i++)
            {
                Tile tile = mChildTiles[i].GetComponent<Tile>();

                tile.breakable = true;
                tile.OpenTile(false, true, false, inbPlayFogEffect, false, false, true);
           }

            // During floor initialization none of the fading, combo, healing or wake logic runs.
            if (!Labyrinth.GetInstance().mbInitializingFloor)
            {
                mbFading = true;
                Player player = Player.GetInstance();

                if(!inbSkipCombo) {
                    if (!Labyrinth.GetInstance().IsGetManaFog()) {
                        Player.GetInstance().AddCombo(true);
                    }

                    // The large combo effect plays exactly when the combo equals 11, unless this
                    // open came from mana fog.
                    if (Player.GetInstance().currentCombo == 11 && !isFogForFogSkill) {
                        TopUIEffectController.GetInstance().PlayComboLargeDisplayEffect(transform.localPosition.y);
                    }
                }

                if (inbSpawnObjects) {
                    // Each party monster with the FogRecovery passive heals the player by its
                    // mRecoveryValue on every opened tile and shows its ability popup.
                    for (int i = 0; i < player.monsters.Count; i++) {
                        if (player.monsters[i].GetComponent<Monster>().mPassiveSkill != null &&
                            player.monsters[i].GetComponent<Monster>().mPassiveSkill.skillType == PassiveSkillType.FogRecovery) {
                            player.AddHealth(((PSFogRecovery)player.monsters[i].GetComponent<Monster>().mPassiveSkill).mRecoveryValue,
                                             true, Element.None, null, null, 0, null, false, false);
                            player.monsters[i].GetComponent<Monster>().ShowPopupForAbility();
                        }
                    }

                    if (player.currentCombo >= 1 && !isFogForFogSkill) {
                        ShowComboIndicator(player.currentCombo);
                    }

                    WakeChanceEnemies();
                }
            }
            else if (Labyrinth.GetInstance().mbVictory)
            {
                // Reached only during initialization after victory; child 0 is hidden directly
                // instead of through mbFading.
                transform.GetChild(0).gameObject.SetActive(false);
            }

            // The pending object is created only when the stack is empty and no earlier attempt
            // was made.
            if (mObjectStack.Count == 0 && !mbCreatedObjects)
            {
                GameObject createdObject = null;
                if(GetObjectsOfType(mCreateTileObjectType).Count == 0) {
                    createdObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(this, mCreateTileObjectType);
                }

                // When spawning is off, a newly created enemy is destroyed at once, and
                // mbCreatedObjects is still set, so the enemy is never recreated.
                if(!inbSpawnObjects && mCreateTileObjectType == TileObjectType.Enemy) {
                    DestroyImmediate(createdObject);
                }

                mbCreatedObjects = true;
            }
            else if (GetObjectsOfType(TileObjectType.Enemy).Count > 0)
            {
                // A tile that already holds an enemy informs that enemy of the open instead.
                GetObjectsOfType(TileObjectType.Enemy)[0].GetComponent<Enemy>().OpenTile();
            }

            if (!Labyrinth.GetInstance().mbInitializingFloor)
            {
                Labyrinth.GetInstance().UpdateLabyrinth(false);

                if (!inbSkipInGameLog && LabyrinthMissionManager.GetInstance() != null)
                {
                    LabyrinthMissionManager.GetInstance().AddBrokenFogCount(1);
                }
            }

            // An open tile draws no fog corners.
            mTileCornerFlags = TileCornerFlags.None;

            FogController fogController = Labyrinth.GetInstance().mFogController;
            if (fogController)
            {
                if(inbPlayFogEffect) {
                    // The animated path also pops the fog line and resets the slow-fog flag; the
                    // plain path only removes the fog cell. The swirl goes in both cases.
                    fogController.Open(mRow, mCol, false, !isFogForFogSkill);
                    TopUIEffectController.GetInstance().PopFogLine(this);
                    fogController.mbNextFogSlow = false;
                } else {
                    fogController.RemoveFog(mRow, mCol);
                }

                DestroySwirl();
            }

            if (!inbSkipInGameLog)
            {
                InGameLogManager.GetInstance().AddOpenTile(mRow, mCol);
            }
        }
    }

    public void WakeChanceEnemies()
    {
        // Visits open neighbors only; for a cell of a multi-cell enemy, the enemy is found through
        // its reference tile.
        List<GameObject> surroundingTiles = Labyrinth.GetInstance().GetSurroundingTiles(mRow, mCol, false);

        for (int i = 0; i < surroundingTiles.Count; i++)
        {
            Tile tile = surroundingTiles[i].GetComponent<Tile>();

            if (tile.open)
            {
                List<GameObject> objects = tile.GetObjectsOfType(TileObjectType.Enemy);

                if(objects.Count == 0 && tile.referenceTile != null) {
                    objects = tile.referenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy);
                }

                if (objects.Count > 0 && !objects[0].GetComponent<Enemy>().IsDead() && !objects[0].GetComponent<Enemy>().awake)
                {
                    Vector3 position = objects[0].transform.position;
                    position.z = -150;
                    // Copies the scene's DamageLabel next to the sleeping enemy with local z -110
                    // and a 50 scale, and starts a small upward tween.
                    GameObject effectTextCopy = GameObject.Instantiate(GameObject.Find("DamageLabel"), position, Quaternion.identity) as GameObject;
                    effectTextCopy.transform.parent = GameObject.Find("DamageLabel").transform.parent;
                    effectTextCopy.transform.position = new Vector3(position.x, position.y, -110);
                    effectTextCopy.transform.localPosition = new Vector3(effectTextCopy.transform.localPosition.x, effectTextCopy.transform.localPosition.y, -110);
                    effectTextCopy.transform.localScale = new Vector2(50, 50);

                    position.y += 0.1f;
                    iTween.MoveTo(effectTextCopy, iTween.Hash("y", position.y, "time", 2.0f));

                    GameObject.Destroy(effectTextCopy);

                    // Same roll as in InitializeFromTileData. A waking enemy also refreshes its
                    // wait time and shows a popup with its archetype name; otherwise PlaySafe
                    // runs.
                    float wakeTest = UnityEngine.Random.Range(0.0f, 1.01f);
                    Enemy enemy = objects[0].GetComponent<Enemy>();
                    if (wakeTest <= (enemy.mEnemyData.wakeupPercent * 0.01f))
                    {
                        enemy.WakeEnemy(false, true);
                        enemy.UpdateWaitTime(true);

                        MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(enemy.monsterID);

                        InGameUIController.GetInstance().ShowPopup(string.Empty, string.Format("*{0}* がこちらに気づいた！", monsterArchetype.mName), 0f,
                            -1f, null, false, true);

                    }
                    else
                    {
                        enemy.PlaySafe();
                    }
                }

                // Runs for any living first enemy, including one just woken above.
                if(objects.Count > 0 && !objects[0].GetComponent<Enemy>().IsDead())
                {
                    Enemy enemy = objects[0].GetComponent<Enemy>();
                    if (enemy != null)
                    {
                        enemy.CheckInactiveSleep();
                    }
                }
            }
        }
    }

    private void ShowComboIndicator(int comboCount)
    {
        // No indicator unless the ratio for this combo is at least 1.1; Show receives one less
        // than the combo count.
        float showAttackRatio = PlayerAttackCalculator.GetShowAttackRatio(comboCount);
        if (showAttackRatio < 1.1f) {
            return;
        }

        GameObject comboIndicatorCopy = GameObject.Instantiate(comboIndicatorPrefab) as GameObject;
        comboIndicatorCopy.transform.parent = transform.parent;
        comboIndicatorCopy.transform.localScale = comboIndicatorPrefab.transform.localScale;
        // Placed at the tile's local position with z -300, keeping the prefab's scale.
        comboIndicatorCopy.transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -300);

        ComboIndicator indicator = comboIndicatorCopy.GetComponent<ComboIndicator>();
        indicator.Show(comboCount - 1, showAttackRatio);
    }

    public void ClickTile()
    {
        Player player = Player.GetInstance();

        // Clicks are ignored outside the PlayerWait state.
        if (Labyrinth.GetInstance().gameState != GameState.PlayerWait)
        {
            return;
        }

        if (player.selecting) {
            // In selection mode the tile itself is selected when the target kind is Tile, Fog on a
            // closed tile, or EmptyOpenTile on an open, walkable tile.
            if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Tile ||
                (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Fog && !open) ||
                (Labyrinth.GetInstance().mSelectTarget == SelectTarget.EmptyOpenTile && walkable && open)) {
                player.SelectObject(gameObject);
                return;
            }
        }

        // Clicking an open tile while selecting fog does nothing.
        if (player.selecting && Labyrinth.GetInstance().mSelectTarget == SelectTarget.Fog && open)
        {
            return;
        }

        // An ordinary click on unlocked, breakable fog makes it the movement target.
        if ((((mTileState & TileState.Open) == 0) && ((mTileState & TileState.Locked) == 0) &&
            ((mTileState & TileState.Breakable) != 0)) && !player.selecting)
        {
            Player.GetInstance().SetTargetTile(gameObject, false, false);
        }
        else if (mReferenceTile != null)
        {
            Tile refTile = mReferenceTile.GetComponent<Tile>();
            // For a cell of a multi-cell enemy, the shortest non-empty path from the player's tile
            // to any of the owner's child cells is found; on a tie the earliest child wins.
            GameObject tileObject = Labyrinth.GetInstance().mTiles[Player.GetInstance().row, Player.GetInstance().col];

            List<GameObject> closestPath = null;
            int closestPathIndex = -1;

            for (int i=0; i < refTile.mChildTiles.Count; i++) {
                List<GameObject> path = Labyrinth.GetInstance().GetClosestPath(tileObject, refTile.mChildTiles[i]);
                if(path != null && path.Count > 0) {
                    if (closestPath == null || path.Count < closestPath.Count) {
                        closestPath = path;
                        closestPathIndex = i;
                    }
                }
            }

            if (closestPathIndex >= 0 && !player.selecting)
            {
                player.SetTargetTile(refTile.mChildTiles[closestPathIndex], false, false);
            }
            else if(player.selecting && 
                (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Tile ||
                (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Fog && !open) ||
                (Labyrinth.GetInstance().mSelectTarget == SelectTarget.EmptyOpenTile &&  open && walkable))) {
                // Without a reachable child, a click in selection mode stores this tile as the
                // selected object, and any other click goes to the owner's objects.
                Labyrinth.GetInstance().selectedObject = gameObject;
            }
            else
            {
                refTile.ClickObjects();
            }
        }
        else if (mChildTiles.Count > 0 && GetObjectsOfType(TileObjectType.Enemy).Count > 0)
        {
            // The owner cell of a multi-cell enemy does the same search over its own child cells.
            GameObject tileObject = Labyrinth.GetInstance().mTiles[Player.GetInstance().row, Player.GetInstance().col];

            List<GameObject> closestPath = null;
            int closestPathIndex = -1;

            for (int i=0; i < mChildTiles.Count; i++) {
                List<GameObject> path = Labyrinth.GetInstance().GetClosestPath(tileObject, mChildTiles[i]);
                if(path != null && path.Count > 0) {
                    if (closestPath == null || path.Count < closestPath.Count) {
                        closestPath = path;
                        closestPathIndex = i;
                    }
                }
            }

            if (closestPathIndex >= 0 && !player.selecting)
            {
                player.SetTargetTile(mChildTiles[closestPathIndex], false, false);
            }
            else if(Player.GetInstance().selecting && 
                (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Tile ||
                (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Fog && !open))) {
                Labyrinth.GetInstance().selectedObject = gameObject;
            }
            else
            {
                ClickObjects();
            }
        }
        else
        {
            // Reachability and the selection flag are read once, before any object OnClick runs,
            // and the rest of this branch uses those values.
            bool posPathable = pathable;
            bool tempSelecting = player.selecting;

            bool clickEnable = true;

            if (mObjectStack.Count > 0 && (mTileState & TileState.Locked) == 0 && open)
            {
                // allowAret becomes true when any non-overlay object's OnClick reports it took the
                // action; in selection mode only enemies are offered, and only when the target
                // kind is Enemy.
                bool allowAret = false;
                for (int i = 0; i < mObjectStack.Count; i++)
                {
                    if (mObjectStack[i] != null && mObjectStack[i].GetComponent<TileObject>() != null) {
                        if(tempSelecting)
                        {
                            if (Labyrinth.GetInstance().mSelectTarget == SelectTarget.Enemy && mObjectStack[i].GetComponent<Enemy>() != null)
                            {
                                Player.GetInstance().SelectObject(mObjectStack[i]);
                            }
                        }
                        else if (mObjectStack[i].GetComponent<TileObject>().isOverlay == false)
                        {
                            allowAret |= mObjectStack[i].GetComponent<TileObject>().OnClick();
                        }
                    }
                }

                // If no object handled the click, an open or breakable tile that is not obstructed
                // becomes the movement target.
                if (allowAret == false && tempSelecting == false)
                {
                    if (breakable || open)
                    {
                        if (!obstructed)
                        {
                            Player.GetInstance().SetTargetTile(gameObject, true, true);
                        }
                    }
                }
                else if(allowAret == true && posPathable == false && blocked == false && tempSelecting == false)
                {
                    // An object handled the click but the tile cannot be reached: the can't-go
                    // popup shows here, and clickEnable is cleared so the check below does not
                    // show it a second time.
                    clickEnable = false;
					InGameUIController.GetInstance().ShowPopup(string.Empty, "そこへは行けません！", 0f, -1f, null, false, true ); 
                }
            }
            else if(!player.selecting) {
                if (breakable || open)
                {
                    if (!obstructed)
                    {
                        Player.GetInstance().SetTargetTile(gameObject, true, true);
                    }
                }
            }

            string noCanGoMessage = "そこへは行けません！";
            // An open, unreachable tile clicked outside selection mode gets the popup, unless one
            // with the same message is already on screen.
            if (clickEnable && open && tempSelecting == false && posPathable == false &&
                !InGameUIController.GetInstance().ContainsPopupWithMessage(noCanGoMessage))
            {
                InGameUIController.GetInstance().ShowPopup(string.Empty, noCanGoMessage, 0f,
					-1f, null, false, true );
            }
            return;
        }
    }

    public void ClickObjects()
    {
        // A linked cell forwards to its owner's ClickTile, not ClickObjects, so the owner's path
        // search runs again.
        if (mReferenceTile != null)
        {
            mReferenceTile.GetComponent<Tile>().ClickTile();
            return;
        }

        // A locked tile passes clicks to no object. In selection mode every valid object is
        // offered to SelectObject; otherwise each non-overlay object's OnClick runs.
        if (mObjectStack.Count > 0 && (mTileState & TileState.Locked) == 0)
        {
            bool allowAction = false;
            for (int i = 0; i < mObjectStack.Count; i++)
            {
                if (mObjectStack[i] != null && mObjectStack[i].GetComponent<TileObject>() != null)
                {
                    if (Player.GetInstance().selecting)
                    {
                        Player.GetInstance().SelectObject(mObjectStack[i]);
                    }
                    else if (mObjectStack[i].GetComponent<TileObject>().isOverlay == false)
                    {
                        if(mObjectStack[i].GetComponent<TileObject>().OnClick()) allowAction |= true;
                    }
                }
            }
        }
    }

    void Update()
    {
        // Counts mbWaitDelay down by the frame time and fires the deferred open once it reaches
        // zero or below.
        if(mbWaitToOpen) {
            mbWaitDelay -= Time.deltaTime;
            if(mbWaitDelay <= 0) {
                mbWaitToOpen = false;
                OpenTile(true);
            }
        }

        // Walks backward so that RemoveAt does not skip entries. Each object marked setDestroy is
        // removed from the stack and destroyed after its destroyDelay.
        for (int i = mObjectStack.Count - 1; i >= 0; i--)
        {
            if (mObjectStack[i] != null && mObjectStack[i].GetComponent<TileObject>() != null && mObjectStack[i].GetComponent<TileObject>().setDestroy)
            {
                bool destroy = true;
                
                // An enemy whose gambitPlayer is still running stays in the stack and is checked
                // again on the next frame.
                if(mObjectStack[i].GetComponent<Enemy>() != null && mObjectStack[i].GetComponent<Enemy>().gambitPlayer != null && mObjectStack[i].GetComponent<Enemy>().gambitPlayer.Running)
                {
                    destroy = false;
                }

                if(destroy)
                {
                    Destroy(mObjectStack[i], mObjectStack[i].GetComponent<TileObject>().destroyDelay);
                    mObjectStack.RemoveAt(i);
                }
            }
        }

        if (mbFading)
        {
            // Hides every child of the tile after an open.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
                mbFading = false;
            }
        }
    }

    public bool CanPlaceFog() {
        // Besides walkable, excludes the most recently opened tile, tiles holding items, the
        // player's current and target tiles, and tiles with a meat shield.
        int itemCount = this.GetObjectsOfType(TileObjectType.Item).Count;

        return walkable && !IsLastOpenTile() && itemCount <= 0 && this != Player.GetInstance().GetCurrentTile()
            && gameObject != Player.GetInstance().mTargetTile && !Player.GetInstance().HasMeatShieldOnTile(this);
    }

    public bool CanPlaceFog2() {
        // Same as CanPlaceFog but without the last-opened and item checks.
        return walkable && this != Player.GetInstance().GetCurrentTile()
            && gameObject != Player.GetInstance().mTargetTile && !Player.GetInstance().HasMeatShieldOnTile(this);
    }

    public bool IsTileDeath() {
        // True only when every surrounding tile returned holds a Blocked object; an empty
        // surrounding list also yields true.
        List<GameObject> tiles = Labyrinth.GetInstance().GetSurroundingTiles(mRow, mCol, true);
        foreach(GameObject tile in tiles) {
            Tile t = tile.GetComponent<Tile>();
            if(t.GetObjectsOfType(TileObjectType.Blocked).Count == 0) {
                return false;
            }
        }
        return true;
    }

    public Tile Clone() {
        // MemberwiseClone makes a shallow copy, so the clone shares the same lists, such as
        // mObjectStack and mChildTiles, with this tile.
        return (Tile)MemberwiseClone ();
    }
}
