/*
 * Maintains a grid of fog objects with 6 rows and 5 columns under this object, the mana-mist
 * display with its skill charge indicator, and vertex and index lists for a fog edge mesh. Awake
 * allocates the grid and calls Generate, which resets existing fogs and creates missing ones with
 * CreateFog. Open queues a cell's fog with a countdown that Update runs down, then spawns a break
 * effect and destroys the fog; RemoveFog destroys a fog at once. Cell positions come from
 * gridScale: columns run along +x, rows along −y, and each row has its own z from GetFogZPosition.
 * InitIndexes records opened cells in opendIndexList, InitEdgeIndexes and InitCornerFog read that
 * list, and Refresh clears it and regenerates the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The attribute only lists the component in the editor's Add Component menu under this path; it
/// has no effect at runtime.
/// </summary>
[AddComponentMenu("Rendering/SetRenderQueue")]
public class FogController : MonoBehaviour
{
    MeshFilter meshFilter = null;
    /// <summary>
    /// Indexed [row, column], that is [y, x], with rows 0–5 and columns 0–4. A null slot, or one
    /// whose fog Unity has destroyed, means the cell is open, which is exactly what FogOpened
    /// tests.
    /// </summary>
    GameObject[,] fogArray = null;

    private Object fog = null; 

    [SerializeField]
    private float kFogZChange = 1.49f;   //マスごとの霧のz座標の変更量
    [SerializeField]
    private float kFogRemoveTime = 0.5f; //霧消えるまでのアニメーション時間
    [SerializeField]
    private float gridScale = 0f;
    [SerializeField]
    private GameObject fogObject = null;
    [SerializeField]
    private GameObject fogBreakObject = null;

    [SerializeField]
    private float edgeWidth = 0.0f;
    [SerializeField]
    private float edgeHeight = 0.0f;

    /// <summary>
    /// Holds cell numbers in a lattice 7 cells wide and 8 tall, numbered y × 7 + x, where lattice
    /// cell (x+1, y+1) is grid cell (x, y) and lattice columns 0 and 6 and rows 0 and 7 form the
    /// outer margin. Values are boxed ints, so Contains compares by value.
    /// </summary>
    private System.Collections.ArrayList opendIndexList = new System.Collections.ArrayList();
    [SerializeField]
    private FogShadow dropShadow = null;

    [SerializeField]
    private float edgeRate = 0.3f;
    [SerializeField]
    private GameObject fogOpenEffect = null;

    [SerializeField]
    private GameObject fogSpawnEffect = null;

    [SerializeField]
    private GameObject manaFogMistPrefab = null;    //マナを表示する霧のプレハブ
    [SerializeField]
    private GameObject manaFogLightPrefab = null;   //マナを表示する光のプレハブ
    [SerializeField]
    private GameObject manaMistAnchorObject = null; //マナ形成霧用の親オブジェクト
    [SerializeField]
    private GameObject manaFogGetEffectPrefab = null;   //回収エフェクト用プレハブ
    [SerializeField]
    private GameObject manaFogSkillUpPrefab = null; //回収時の演出

    /// <summary>
    /// The clone must carry a SkillChargeIndicator component, which ShowSkillChargeIndicator
    /// fetches and calls without a null check.
    /// </summary>
    [SerializeField]
    private GameObject skillChargeIndicatorPrefab = null;   //チャージ状態を示す円のプレハブ

    [SerializeField]
    private GameObject edges = null;
    private Mesh edgeMesh = null;
    /// <summary>
    /// Where the last indicator was placed. The next animated indicator starts here; before the
    /// first call it is the default zero vector.
    /// </summary>
    private Vector3 skillChargeIndicatorPosition;

    private GameObject manaFogObject = null;    //マナを表示しているuGUIの親オブジェクト
    private GameObject indicatorObject = null;  //スキルチャージ状態を示す円のオブジェクト
    private bool isActiveManaFog = false;       //マナ霧の表示状態
    private ABGAction moveAnimation = null;     //マナ霧移動アルゴリズム用
    private ABGAction skillChargeIndicatorMoveAnimation = null; //スキルチャージ状態を示す円移動アルゴリズム用
    private EF_ManaMistGetController manaGetEffectObject = null;    //回収エフェクト制御クラス

    /// <summary>
    /// destroyFogs and destroyFogTimes are parallel lists: entry i of one belongs to entry i of the
    /// other. Open adds to both and Update removes from both at the same index, so they must always
    /// change in pairs.
    /// </summary>
    private List<GameObject> destroyFogs = new List<GameObject>();
    private List<float> destroyFogTimes = new List<float>();

    /// <summary>
    /// Picks the longer challenge delay in animated Open and the challenge playback speed for the
    /// break effect. Update reads the flag when a countdown ends, not when the fog was queued.
    /// </summary>
    public bool mbNextFogSlow = false;

	/// <summary>
	/// Flat grid numbers, gridY × 5 + gridX, of cells opened through InitIndexes; cell (2, 3) is
	/// stored as 17. Refresh clears it.
	/// </summary>
	private ArrayList openedGridIndex = new ArrayList();

    [SerializeField] private float kChallengeRemoveFogTime = 0.25f;
    [SerializeField] private float kChallengeFogRemoveSpeed = 0.5f;
    [SerializeField] private float kChallengeOpenDelay = 1.0f;

    public float challengeOpenDelay { get { return kChallengeOpenDelay; } }

    public GameObject playerFogOpenEffect {
        get { return fogOpenEffect; }
    }

    private Object mist_deep = null;
    /// <summary>
    /// Deep-mist animation, loaded once by Generate and reused by CreateFog and SetUnbreakable, so
    /// both rely on Generate having run first.
    /// </summary>
    private SsAnimation effectMistDeep;

    // Use this for initialization
    void Awake()
    {
        // Every slot starts null, so the Generate call below creates all 30 fogs. Other components
        // can call FogOpened or Open only after this Awake has run.
        fogArray = new GameObject[6, 5];
        Generate();

    }

    /// <summary>
    /// The callback runs about one second later on this component's coroutine. Deactivating or
    /// destroying this GameObject first stops the coroutine, and then the callback never runs.
    /// </summary>
    public void ShowSpawnFogEffect(int col, int row, System.Action action) {
        StartCoroutine(ShowSpawnFogEffectSequence(col, row, action));
    }

    /// <summary>
    /// The effect is registered with FogColorController before it is parented, placed at the cell's
    /// centre, and destroyed after the same one second the coroutine waits before calling back.
    /// </summary>
    private IEnumerator ShowSpawnFogEffectSequence(int col, int row, System.Action action) {
        var obj = Instantiate(fogSpawnEffect) as GameObject;
        FogColorController.GetInstance().AddTargetSprite(obj);
        FogColorController.GetInstance().UpdateColor();
        obj.transform.parent = gameObject.transform;
        obj.transform.localScale = Vector3.one;
        // GetFogPosition takes the row first, so row and col are passed in that order here.
        obj.transform.localPosition = GetFogPosition(row, col);

        Object.Destroy(obj, 1.0f);

        yield return new WaitForSeconds(1.0f);

        // A null action is allowed; the effect still plays and nothing is called.
        if (action != null) {
            action();
        }
    }

    //霧のz座標を取得
    private float GetFogZPosition(int y) {
        // Returns a fixed z for rows 0–5, more negative for lower rows (row 3 gives −16). Any
        // other value, including a negative or out-of-range row, falls through every branch and
        // returns 0.
        float zPos = 0;
        if (y == 0) 
        	zPos = -11f;
        else if (y == 1) 
        	zPos = -12.50f;
        else if (y == 2) 
        	zPos = -15f;
        else if (y == 3) 
        	zPos = -16f;
        else if (y == 4) 
        	zPos = -19f;
        else if (y == 5) 
        	zPos = -22f;
        	
        return zPos;
    }
    
    //霧を配置する座標を取得
    public Vector3 GetFogPosition(int y, int x)
    {
        // Returns the cell centre: x = gridScale × (column + 0.5) and y = gridScale × (0.5 − row).
        // With gridScale 100, row 1 and column 2 give (250, −50, −12.5).
        float zPos = GetFogZPosition(y);
        return new Vector3(gridScale / 2 + gridScale * x, gridScale / 2 - gridScale * y, zPos);
    }

    //霧を生成する
    public void Generate()
    {
        // Loads the shared deep animation only on the first call. It must be loaded before the
        // loop, because CreateFog assigns it to new fogs.
        if(effectMistDeep == null)
        {
            effectMistDeep = FileUtility.LoadResource("effect_001_mist_deep_ssa") as SsAnimation;
        }

        float zChange = kFogZChange;
        // For each of the 30 cells, an existing fog is reset to its closed state and a missing one
        // is created, so after Generate the whole grid is fogged again.
        for (int y = 0; y < 6; y++)
        {
            for (int x = 0; x < 5; x++)
            {
                if (fogArray[y,x] != null)
                {
                    // Puts the deep animation back on child 1, which undoes the shallow look that
                    // SetBreakable applies.
                    SsSprite mistDeepSprite = fogArray[y, x].transform.GetChild(1).GetComponent<SsSprite>();
                    mistDeepSprite.Animation = effectMistDeep;

                    // If the first tileset uses tile-based edges, the side sprite is hidden;
                    // otherwise only the outer columns place it, offset 0.23 outward and pushed
                    // back by row.
                    if (TileMapManager.GetInstance().tilesets[0].tileBasedEdges)
                    {
                        fogArray[y, x].transform.GetChild(0).gameObject.SetActive(false);
                    }
                    else
                    { 
                        if (x == 0 )
                        {
                            fogArray[y, x].transform.GetChild(0).transform.localPosition = new Vector3(-0.23f, -0.05f, -64 - y * zChange);
                            FogColorController.GetInstance().AddTargetSprite(fogArray[y, x].transform.GetChild(0).gameObject);
                            FogColorController.GetInstance().UpdateColor();
                        }
                        else if (x == 4)
                        {
                            fogArray[y, x].transform.GetChild(0).transform.localPosition = new Vector3(0.23f, -0.05f, -64 - y * zChange);
                            FogColorController.GetInstance().AddTargetSprite(fogArray[y, x].transform.GetChild(0).gameObject);
                            FogColorController.GetInstance().UpdateColor();
                        }
                        else
                        {
                            fogArray[y, x].transform.GetChild(0).gameObject.SetActive(false);
                        }
                    }

                    // Any child named "NewTopFog" is removed. Object.Destroy takes effect at the
                    // end of the frame, so the child is still present for the rest of this loop.
                    if(fogArray[y,x].transform.Find("NewTopFog") != null)
                    {
                        Object.Destroy(fogArray[y, x].transform.Find("NewTopFog").gameObject);
                    }

                    // Whatever the branches above set, child 0 of a reused fog ends up inactive
                    // here. Only fogs freshly built by CreateFog keep that sprite active.
                    fogArray[y, x].transform.GetChild(0).gameObject.SetActive(false);
                }
                else
                {
                    // CreateFog takes the column first, the reverse of the array's [y, x] order.
                    CreateFog(x, y);
                }
            }
        }

        // Also tears down any mana mist. moveAnimation is then cleared without being stopped.
        DestroyManaFog();   //残っていたら削除
        moveAnimation = null;
    }

    /// <summary>
    /// 階層が上の霧のチェック
    /// </summary>
    public void ActivateUpperFog(int gridX, int gridY) {
    }

	
	/// <summary>
	/// Queues the fog for destruction by Update and leaves the array slot set, so FogOpened stays
	/// false until the fog is actually destroyed. Without animation the delay is 0 and the fog goes
	/// on the next Update. With animation it waits kFogRemoveTime, or kChallengeRemoveFogTime while
	/// mbNextFogSlow is set. An open cell is ignored, but a second call before the fog is destroyed
	/// queues the same object again.
	/// </summary>
	public void Open(int gridX, int gridY, bool isAnimation = false,bool isEffect = true)
    {
        if(fogArray[gridY, gridX] != null)
        {
            if (isEffect) {
                TopUIEffectController.GetInstance().ShowFogExplodeEffect(gridX, gridY);
            }
            destroyFogs.Add(fogArray[gridY, gridX]);

            if (!isAnimation)
            {
                if (mbNextFogSlow) {
                    destroyFogTimes.Add(0f);
                }
                else {
                    destroyFogTimes.Add(0f);
                }
            }
            else
            {
                if (mbNextFogSlow)
                {
                    destroyFogTimes.Add(kChallengeRemoveFogTime); 
                }
                else
                {
                    destroyFogTimes.Add(kFogRemoveTime);
                }
            }

        }
    }

    //霧を瞬間的に削除する
    public void RemoveFog(int gridX, int gridY)
    {
        // Destroys the fog with no break effect and nulls the slot, so FogOpened is true at once.
        // If the same fog is also queued by Open, Update later finds that reference null.
        if (fogArray[gridY, gridX] != null)
        {
            Object.Destroy(fogArray[gridY,gridX]);
            fogArray[gridY, gridX] = null;
        }
    }

    //霧を置く
    public void CreateFog(int x, int y)
    {
        // Does nothing for a cell that already has a fog, so repeat calls are harmless.
        if (fogArray[y, x] == null)
        {
            float zChange = kFogZChange;
            
			// The cast to Object selects the general Instantiate overload, and the clone is cast
			// back to GameObject.
			GameObject fogObj = Instantiate((Object)fogObject) as GameObject;
			fogObj.transform.parent = gameObject.transform;
			
            //座標設定
			float zPos = GetFogZPosition(y);
            // Same cell-centre formula as GetFogPosition, with the column as x.
            fogObj.transform.localPosition = new Vector3(gridScale / 2 + gridScale * x, gridScale / 2 - gridScale * y, zPos);
			
			Vector3 scale = fogObj.transform.localScale;
			// Only z scale is forced to 1; x and y keep the prefab's values, which SetSize later
			// tweens.
			scale.z = 1f;
			fogObj.transform.localScale = scale;
			
            fogArray[y, x] = fogObj;
            SsSprite spriteFogDeep = fogArray[y, x].transform.GetChild(1).GetComponent<SsSprite>();
            spriteFogDeep.Animation = effectMistDeep;
            // Random.Range on floats includes both ends, so each fog starts its deep animation
            // somewhere in frames 0–180 and neighbouring fogs do not move in step.
            float randomFrame = Random.Range(0f, 180f);
            spriteFogDeep.AnimFrame = randomFrame;
            fogArray[y, x].transform.GetChild(0).gameObject.SetActive(true);

            // Unlike the deep animation, the half-mist animation is loaded again on every
            // CreateFog call.
            SsAnimation effectMistHalfDeep = (Object)FileUtility.LoadResource("effect_002_Half_mist_deep_ssa") as SsAnimation;
            fogArray[y, x].transform.GetChild(0).GetComponent<SsSprite>().Animation = effectMistHalfDeep;

            // tilesets is checked for null here, but indexing [0] still needs at least one entry.
            if (TileMapManager.GetInstance().tilesets != null && TileMapManager.GetInstance().tilesets[0].tileBasedEdges)
            {
                fogArray[y, x].transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                if (x == 0)
                {
                    fogArray[y, x].transform.GetChild(0).transform.localPosition = new Vector3(-0.23f, -0.05f, -64 - y * zChange);
                }
                else if (x == 4)
                {
                    fogArray[y, x].transform.GetChild(0).transform.localPosition = new Vector3(0.23f, -0.05f, -64 - y * zChange);
                }
                else
            	{
            		fogArray[y, x].transform.GetChild(0).gameObject.SetActive(false);
            	}
            }
        }
    }

	/// <summary>
	/// Shows the mana mist, chargeCount light objects and a charge indicator over grid cell (x, y),
	/// where x is the column and y is the row, replacing anything shown before.
	/// </summary>
	public void SetManaFog( int x,  int y, int chargeCount = 2,  bool isAnimation = false)
	{
		// This must be computed before HideManaFog, which clears isActiveManaFog. The indicator
		// animates only when a mana fog was already showing and isAnimation is true, so it slides
		// from the previous cell.
		bool shouldShowAnim = !IsHideManaFog() && isAnimation;
		HideManaFog();	//一応前の情報はけしておく
	

        // HideManaFog has just nulled manaFogObject, so this branch always runs and a fresh mist
        // is made on every call.
        if(manaFogObject == null)
        {
            manaFogObject = Instantiate((Object)manaFogMistPrefab) as GameObject;
            manaFogObject.transform.parent = manaMistAnchorObject.transform;
            manaFogObject.transform.localPosition = Vector3.zero;
            manaFogObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            manaFogObject.SetActive(true);
        }

        for(int index = 0; index < chargeCount; index++)
        {
            GameObject manaFogLightObject = Instantiate((Object)manaFogLightPrefab) as GameObject;
            manaFogLightObject.transform.parent = manaMistAnchorObject.transform;
            manaFogLightObject.transform.localPosition = Vector3.zero;
            manaFogLightObject.transform.localScale = new Vector3(20.0f, 20.0f, 0f);
            // Integer division: with chargeCount 2, 180 / 2 = 90 gives angles 0 and 90; with 7,
            // 180 / 7 = 25 gives 0, 25, 50 and so on. With chargeCount 0 or less the loop body
            // never runs, so there is no division by zero.
            float rotationValue = (360/2/chargeCount)*index;
            manaFogLightObject.transform.localRotation = Quaternion.Euler(0,rotationValue,rotationValue);
        }
        
		if(moveAnimation != null)
		{
			moveAnimation.Stop();
			moveAnimation = null;
		}
		
		// The anchor sits at the cell centre raised by 20 units and at z −1200; uiPos repeats the
		// same point for the indicator.
		manaMistAnchorObject.transform.localPosition = new Vector3(gridScale / 2 + gridScale * x, gridScale / 2 - gridScale * y + 20f, -1200f);
		
        var uiPos = new Vector3(gridScale / 2 + gridScale * x, gridScale / 2 - gridScale * y + 20f, -1200f);
		
		ShowSkillChargeIndicator( chargeCount, uiPos, shouldShowAnim );

        isActiveManaFog = true;
	}
	
	/// <summary>
	/// Creates a new indicator on each call and overwrites indicatorObject. Callers must remove the
	/// previous one first, as SetManaFog does through HideManaFog. When animated, the indicator
	/// starts at the last stored position and eases to newPos over 0.2 seconds; otherwise it snaps
	/// to newPos.
	/// </summary>
	private void ShowSkillChargeIndicator( int chargeCount, Vector3 newPos, bool isAnim )
	{
        indicatorObject = Instantiate((Object)skillChargeIndicatorPrefab) as GameObject;
        indicatorObject.transform.parent = gameObject.transform;
        indicatorObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		if( isAnim )
		{
			float dur = 0.2f;
			indicatorObject.transform.localPosition = skillChargeIndicatorPosition;
	        // The handle is kept so HideManaFog can stop the move if the mana fog is hidden before
	        // the tween ends.
	        skillChargeIndicatorMoveAnimation = ABGActionSet.Action(
				new ABGAction[]{
						ABGActioniTween.Action(indicatorObject, "MoveTo", 
			        	new object[] { "time", dur, 
			            "position",newPos, 
			            "islocal", true, 
			            "easetype",iTween.EaseType.easeInOutSine })
					}).Play();
		}
		else
			indicatorObject.transform.localPosition = newPos;
			
			
		SkillChargeIndicator indicator = indicatorObject.GetComponent<SkillChargeIndicator>();
		// Show receives the previous position, so the stored position is overwritten only after
		// this call.
		indicator.Show(chargeCount, skillChargeIndicatorPosition, newPos, isAnim);
		skillChargeIndicatorPosition = newPos;
	}
    
    //回収ために発射する
    //startRow 0 - 4, startCol 0 - 5
    public void FireManaFogGetEffect(int startRow, int startCol, int endRow, int endCol, float duration, System.Action<Vector3> hitDelegate = null)
    {
        // Despite their names, startRow and endRow are used as column (x) values and startCol and
        // endCol as row (y) values, which matches the ranges in the comment above.
        // manaGetEffectObject keeps only the most recent effect.
        GameObject manaFogGetEffect = Instantiate(manaFogGetEffectPrefab) as GameObject;
        manaGetEffectObject = manaFogGetEffect.GetComponent<EF_ManaMistGetController>();
        manaGetEffectObject.gameObject.SetActive(false);
        manaGetEffectObject.transform.parent = gameObject.transform;
        Vector3 scale = manaGetEffectObject.transform.localScale;
        scale.x = scale.y = scale.z = 1f;
        manaGetEffectObject.transform.localScale = scale;
        
        // Both points use the cell-centre formula, and both take their z from the start point's
        // row.
        var startPos = new Vector3(gridScale / 2 + gridScale * startRow, gridScale / 2 - gridScale * startCol, GetFogZPosition(startCol));
        var endPos = new Vector3(gridScale / 2 + gridScale * endRow, gridScale / 2 - gridScale * endCol, GetFogZPosition(startCol));
        int dirX = 0, dirY = 0;
        // Gives the outward direction of the start cell: x −1 in column 0 and +1 in column 4 or
        // above; y −1 in row 0 and +1 in row 5 or above; 0 otherwise. For example, start (0, 3)
        // gives (−1, 0, 0).
        if(startRow == 0)
            dirX = -1;
        else if(startRow >= 4)
            dirX = 1;
        if(startCol == 0)
            dirY = -1;
        else if(startCol >= 5)
            dirY = 1;
            
        var dir = new Vector3(dirX,dirY,0);
        manaGetEffectObject.Initialize(startPos, endPos, dir, duration, hitDelegate);
    }
    
    /// <summary>
    /// Removes the mist and every child of the anchor, including the lights, but unlike HideManaFog
    /// leaves the charge indicator and its tween in place.
    /// </summary>
    public void DestroyManaFog()
    {
        if(manaFogObject != null)
        {
            Object.Destroy(manaFogObject);
            manaFogObject = null;
        }
        
        // Destroying children while looping over the transform is fine, because Object.Destroy is
        // deferred to the end of the frame and the child list does not change during the loop.
        foreach(Transform childTransform in manaMistAnchorObject.transform)
        {
            Object.Destroy(childTransform.gameObject);
        }
        
        isActiveManaFog = false;
    }
  
    /// <summary>
    /// Clears everything SetManaFog creates: mist, lights, the indicator tween and the indicator
    /// itself.
    /// </summary>
    public void HideManaFog()
    {
        if(manaFogObject != null)
        {
            Object.Destroy(manaFogObject);
            manaFogObject = null;
        }

        foreach(Transform childTransform in manaMistAnchorObject.transform)
        {
            Object.Destroy(childTransform.gameObject);
        }
		
		if(skillChargeIndicatorMoveAnimation != null)
		{
			skillChargeIndicatorMoveAnimation.Stop();
			skillChargeIndicatorMoveAnimation = null;
		}
		if( indicatorObject != null)
		{
			// The indicator goes 0.01 seconds later, but the reference is cleared now, so a new
			// indicator can be assigned in the same frame.
			Object.Destroy(indicatorObject, 0.01f);
			indicatorObject = null;
		}

        isActiveManaFog = false;
    }

    /// <summary>
    /// Also true before SetManaFog has ever been called, since isActiveManaFog starts false.
    /// </summary>
    public bool IsHideManaFog()
    {
        return !isActiveManaFog;
    }
    
    /// <summary>
    /// Reads the prefab's local scale before reparenting and puts it back afterwards. Setting
    /// transform.parent keeps the world transform, which would otherwise change localScale under
    /// this object.
    /// </summary>
    public void ManaGetPopLabel(Vector3 position)
    {
        GameObject skillUpObj = Instantiate(manaFogSkillUpPrefab) as GameObject;
        ManaFogSkillUpController skillUp = skillUpObj.GetComponent<ManaFogSkillUpController>();
        Vector3 skillUpScale = skillUp.transform.localScale;
        skillUp.transform.parent = this.gameObject.transform;
        skillUp.transform.localScale = skillUpScale;
        
        skillUp.Init(position);
    }

    // Update is called once per frame
    void Update()
    {
		// Loops backwards so RemoveAt does not shift entries that have not been visited yet. A
		// zero-delay entry fires on its first Update.
		for(int index = destroyFogs.Count-1; index >= 0; index--)
		{
            destroyFogTimes[index] -= Time.deltaTime;
            if (destroyFogTimes[index] <= 0f)
            {
                GameObject obj = Instantiate((Object)fogBreakObject) as GameObject;
                SsSprite ssSprite = obj.GetComponent<SsSprite>();
                // If the break prefab has no SsSprite, the play count, speed and destroy-at-end
                // settings are all skipped.
                if( ssSprite != null ) {
                    ssSprite.PlayCount = 1;
                    if( mbNextFogSlow ) {
                        ssSprite.Speed = kChallengeFogRemoveSpeed;
                    }
                    ssSprite.DestroyAtEnd = true;
                }

                // The queued fog may already be destroyed by RemoveFog or a duplicate Open. The
                // break effect is then neither reparented nor moved to a fog position.
                if(destroyFogs[index] != null)
                {
                    // Parenting comes first so the world position copied next puts the effect
                    // exactly on the fog under the same parent; the local scale is then reset to
                    // 1.
                    obj.transform.parent = destroyFogs[index].transform.parent;
                    obj.transform.position = destroyFogs[index].transform.position;
                }
                obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				
				Vector3 objPos = obj.transform.localPosition;
				obj.transform.localPosition = objPos;
				
				FogColorController.GetInstance().AddTargetSprite(obj);
				FogColorController.GetInstance().UpdateColor();
				
                // The array slot still holds this fog. Once Unity destroys it at the end of the
                // frame, the slot compares equal to null and FogOpened reports the cell open.
                Object.Destroy(destroyFogs[index]);
                destroyFogs.RemoveAt(index);
                destroyFogTimes.RemoveAt(index);
            }
		}
    }

    //霧がひらいてるかどうか
    public bool FogOpened(int gridX, int gridY)
    {
        // Unity's overloaded equality makes a destroyed fog compare equal to null here, as well as
        // a slot nulled by RemoveFog.
        return (fogArray[gridY, gridX] == null);
    }

    /// <summary>
    /// Plays a 0.3-second pulse on a closed cell: x and y scale ease out to 621 over 0.15 seconds,
    /// then after a 0.15-second delay ease back to 511. Z scale is not in either table, so it stays
    /// as it was. An open cell is ignored. inbLarge is not read.
    /// </summary>
    public void SetSize(bool inbLarge, int gridX, int gridY)
    {
        if (fogArray[gridY, gridX] == null) return;

        Hashtable param = new Hashtable();
        param.Add("isLocal", true);
        param.Add("time", 0.15f);
        param.Add("x", 621.0f);
        param.Add("y", 621.0f);
        param.Add("easeType", iTween.EaseType.easeOutSine);
        iTween.ScaleTo(fogArray[gridY, gridX], param);

        param = new Hashtable();
        param.Add("isLocal", true);
        param.Add("time", 0.15f);
        param.Add("delay", 0.15f);
        param.Add("x", 511.0f);
        param.Add("y", 511.0f);
        param.Add("easeType", iTween.EaseType.easeInSine);
        iTween.ScaleTo(fogArray[gridY, gridX], param);
    }

    /// <summary>
    /// Loads the shallow animation on each call and puts it on the named deep-mist child, hides
    /// child 0 if it is showing, gives child 0 a random frame, and registers the named sprite with
    /// FogColorController. An open cell is ignored.
    /// </summary>
    public void SetBreakable(int gridX, int gridY)
    {
        if (fogArray[gridY, gridX] != null)
        {
            SsAnimation effectMistShallow = FileUtility.LoadResource("effect_002_mist_shallow_ssa") as SsAnimation;
            fogArray[gridY, gridX].transform.Find("effect_001_mist_deep_ssa").GetComponent<SsSprite>().Animation = effectMistShallow;


            if (fogArray[gridY, gridX].transform.GetChild(0).gameObject.activeSelf)
            {
                fogArray[gridY, gridX].transform.GetChild(0).gameObject.SetActive(false);
            }

            Vector3 childPos = fogArray[gridY, gridX].transform.localPosition;
            fogArray[gridY, gridX].transform.localPosition = childPos;

            float randomFrame = Random.Range(0f, 180f);
            fogArray[gridY, gridX].transform.GetChild(0).GetComponent<SsSprite>().AnimFrame = randomFrame;

            FogColorController.GetInstance().AddTargetSprite(fogArray[gridY, gridX].transform.Find("effect_001_mist_deep_ssa").GetComponent<SsSprite>());
            FogColorController.GetInstance().UpdateColor();
        }
    }
	
	/// <summary>
	/// Puts the cached deep animation back on the named child and re-randomises child 0's frame,
	/// but does not reactivate child 0, which SetBreakable may have hidden.
	/// </summary>
	public void SetUnbreakable( int gridX, int gridY)
	{		
        if (fogArray[gridY, gridX] != null)
        {
            fogArray[gridY, gridX].transform.Find("effect_001_mist_deep_ssa").GetComponent<SsSprite>().Animation = effectMistDeep;


            Vector3 childPos = fogArray[gridY, gridX].transform.localPosition;
            fogArray[gridY, gridX].transform.localPosition = childPos;
            float randomFrame = Random.Range(0f, 180f);
            fogArray[gridY, gridX].transform.GetChild(0).GetComponent<SsSprite>().AnimFrame = randomFrame;

            FogColorController.GetInstance().AddTargetSprite(fogArray[gridY, gridX].transform.Find("effect_001_mist_deep_ssa").GetComponent<SsSprite>());
            FogColorController.GetInstance().UpdateColor();
        }
	} 
    
    /// <summary>
    /// Appends 72 vertices in a lattice 8 wide and 9 tall, numbered y × 8 + x, without clearing the
    /// lists first. Outer lattice lines sit at 0 and at the far margin; inner lines at margin +
    /// gridScale × (index − 1). For example, x = 3 with gridScale 100 and edgeWidth 20 gives 220.
    /// Ring vertices get alpha 0 and inner ones 255, so the margin fades out, and UVs span 0–1 over
    /// x/7 and y/8.
    /// </summary>
    public void InitVertex(ref System.Collections.ArrayList verts, ref System.Collections.ArrayList uvs, ref System.Collections.ArrayList colors)
    {
        for (int y = 0; y < 9; y++)
        {
            for (int x = 0; x < 8; x++)
            {
                float xPos = 0;
                if (x == 0)
                    xPos = 0;
                else if (x == 7)
                    xPos = gridScale * 5 + edgeWidth * 2f;
                else
                    xPos = gridScale * (x - 1) + edgeWidth;

                float yPos = 0;
                if (y == 0)
                    yPos = 0;
                else if (y == 8)
                    yPos = gridScale * 6 + edgeHeight * 2f;
                else
                    yPos = gridScale * (y - 1) + edgeHeight;

                verts.Add(new Vector3(xPos, yPos, 0f));
				
				
				if( x == 0 || y == 0 || x == 7 || y == 8 )
					colors.Add(new Color32(255, 255, 255, 0));
				else
                	colors.Add(new Color32(255, 255, 255, 255));
				
				
                uvs.Add(new Vector2(x / 7.0f, y / 8.0f));
            }
        }
    }

    /// <summary>
    /// Rebuilds the index list with two triangles per lattice cell, skipping cells in
    /// opendIndexList so they become holes. Lattice cell (x+1, y+1), which is grid cell (gridX,
    /// gridY), is added to the open set together with the margin cells next to it. Margin cells
    /// earlier in the scan, such as the ones above or to the left, already got triangles in this
    /// pass and become holes only on the next call. A cell that is already open is skipped at the
    /// top, so repeat calls add nothing.
    /// </summary>
    private bool InitIndexes(ref System.Collections.ArrayList indexes, int gridX, int gridY)
    {
        int cnt = 0;
        bool isBridge = false;
        indexes.Clear();

        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 7; x++)
            {
                if (opendIndexList.Contains(cnt))
                {
                    cnt++;
                    continue;
                }
                if ((gridX + 1) == x && (gridY + 1) == y)
                {
                    opendIndexList.Add(cnt);
					// Grid cell (gridX, gridY) is stored as a flat number, so cell (2, 3) becomes
					// 17.
					openedGridIndex.Add( gridY * 5 + gridX );

                    // Lattice row 1 is the top grid row: the margin cell directly above opens, and
                    // in the first or last grid column so does the lattice corner cell, 0 or 6.
                    // Only this case makes the method return true. For example, grid (0, 0) is
                    // cell 8 and also opens cells 1, 0 and 7.
                    if (((int)(cnt / 7)) == 1)
                    {//上袖
                        opendIndexList.Add(cnt - 7);
                        if ((cnt % 7) == 1)
                        {
                            opendIndexList.Add(0);
                        }
                        else if ((cnt % 7) == 5)
                        {
                            opendIndexList.Add(6);
                        }
                        isBridge = true;
                    }
                    // Lattice row 6 is the bottom grid row: the margin cell below opens, and in
                    // the first or last grid column so does the lattice corner cell, 49 or 55.
                    if (((int)(cnt / 7)) == 6)
                    {//下袖
                        opendIndexList.Add(cnt + 7);

                        if ((cnt % 7) == 1)
                        {
                            opendIndexList.Add(49);
                        }
                        else if ((cnt % 7) == 5)
                        {
                            opendIndexList.Add(55);
                        }
                    }
                    if ((cnt % 7) == 1)
                    {//左袖
                        opendIndexList.Add(cnt - 1);
                    }
                    if ((cnt % 7) == 5)
                    {//右袖
                        opendIndexList.Add(cnt + 1);
                    }

                    cnt++;
                    continue;
                }

                // The lattice cell's lowest-numbered corner vertex is cnt + y = y × 8 + x in
                // InitVertex's numbering; for x 2 and y 3 that is 23 + 3 = 26. The two triangles
                // are (v, v+1, v+8) and (v+1, v+9, v+8).
                indexes.Add(cnt + y);
                indexes.Add(cnt + 1 + y);
                indexes.Add(cnt + 8 + y);
                indexes.Add(cnt + 1 + y);
                indexes.Add(cnt + 9 + y);
                indexes.Add(cnt + 8 + y);
                cnt++;
            }
        }
        return isBridge;
    }

    /// <summary>
    /// Appends 16 vertices for each of the 30 grid cells, in cell order y × 5 + x, so cell n starts
    /// at vertex 16 × n. There are four strips of four vertices each: low-y at z 0, high-y at 0.1,
    /// low-x at 0.2 and high-x at 0.3. Each strip has alpha 255 on the cell border and fades to 0
    /// across edgeRate × gridScale. Every strip reuses the cell's full UV rectangle. The index list
    /// is then filled by InitEdgeIndexes.
    /// </summary>
    public void InitEdgeVertex(ref System.Collections.ArrayList verts, ref System.Collections.ArrayList uvs, ref System.Collections.ArrayList colors, ref System.Collections.ArrayList indexes)
    {
        int cnt = 0;

        for (int y = 0; y < 6; y++)
        {
            for (int x = 0; x < 5; x++)
            {
                float xPos = gridScale * x + edgeWidth;
                float yPos = gridScale * y + edgeHeight;
                verts.Add(new Vector3(xPos, yPos, 0.0f));
                verts.Add(new Vector3(xPos + gridScale, yPos, 0.0f));
                verts.Add(new Vector3(xPos, yPos + gridScale * edgeRate, 0.0f));
                verts.Add(new Vector3(xPos + gridScale, yPos + gridScale * edgeRate, 0.0f));

                colors.Add(new Color32(255, 255, 255, 255));
                colors.Add(new Color32(255, 255, 255, 255));
                colors.Add(new Color32(255, 255, 255, 0));
                colors.Add(new Color32(255, 255, 255, 0));
                uvs.Add(new Vector2(x / 7f, (y / 8f)));
                uvs.Add(new Vector2((x + 1) / 7f, (y / 8f)));
                uvs.Add(new Vector2(x / 7f, (y + 1) / 8f));
                uvs.Add(new Vector2((x + 1) / 7f, (y + 1) / 8f));


                verts.Add(new Vector3(xPos, yPos + gridScale * (1f - edgeRate), 0.1f));
                verts.Add(new Vector3(xPos + gridScale, yPos + gridScale * (1f - edgeRate), 0.1f));
                verts.Add(new Vector3(xPos, yPos + gridScale, 0.1f));
                verts.Add(new Vector3(xPos + gridScale, yPos + gridScale, 0.1f));

                colors.Add(new Color32(255, 255, 255, 0));
                colors.Add(new Color32(255, 255, 255, 0));
                colors.Add(new Color32(255, 255, 255, 255));
                colors.Add(new Color32(255, 255, 255, 255));
                uvs.Add(new Vector2(x / 7f, y / 8f));
                uvs.Add(new Vector2((x + 1) / 7f, y / 8f));
                uvs.Add(new Vector2(x / 7f, (y + 1) / 8f));
                uvs.Add(new Vector2((x + 1) / 7f, (y + 1) / 8f));

                verts.Add(new Vector3(xPos, yPos, 0.2f));
                verts.Add(new Vector3(xPos + gridScale * edgeRate, yPos, 0.2f));
                verts.Add(new Vector3(xPos, yPos + gridScale, 0.2f));
                verts.Add(new Vector3(xPos + gridScale * edgeRate, yPos + gridScale, 0.2f));

                colors.Add(new Color32(255, 255, 255, 255));
                colors.Add(new Color32(255, 255, 255, 0));
                colors.Add(new Color32(255, 255, 255, 255));
                colors.Add(new Color32(255, 255, 255, 0));
                uvs.Add(new Vector2(x / 7f, y / 8f));
                uvs.Add(new Vector2((x + 1) / 7f, y / 8f));
                uvs.Add(new Vector2(x / 7f, (y + 1) / 8f));
                uvs.Add(new Vector2((x + 1) / 7f, (y + 1) / 8f));

                verts.Add(new Vector3(xPos + gridScale * (1f - edgeRate), yPos, 0.3f));
                verts.Add(new Vector3(xPos + gridScale, yPos, 0.3f));
                verts.Add(new Vector3(xPos + gridScale * (1f - edgeRate), yPos + gridScale, 0.3f));
                verts.Add(new Vector3(xPos + gridScale, yPos + gridScale, 0.3f));
                colors.Add(new Color32(255, 255, 255, 0));
                colors.Add(new Color32(255, 255, 255, 255));
                colors.Add(new Color32(255, 255, 255, 0));
                colors.Add(new Color32(255, 255, 255, 255));
                uvs.Add(new Vector2(x / 7f, y / 8f));
                uvs.Add(new Vector2((x + 1) / 7f, y / 8f));
                uvs.Add(new Vector2(x / 7f, (y + 1) / 8f));
                uvs.Add(new Vector2((x + 1) / 7f, (y + 1) / 8f));

                cnt++;
            }
        }

        InitEdgeIndexes(ref indexes);
    }

    /// <summary>
    /// Appends triangles from the InitEdgeVertex layout. Margin cells are skipped without moving
    /// closeCnt, so closeCnt = 16 × ((y − 1) × 5 + (x − 1)) lines up with the vertex blocks. Each
    /// open inner cell draws the strip on every side whose neighbour is closed, which also covers
    /// sides facing margin cells that InitIndexes did not open. Closed cells draw nothing but still
    /// use up their 16 vertices. For example, if only grid (2, 3) is open, drawCnt 31 maps to
    /// closeCnt 272 and all four strips are drawn.
    /// </summary>
    public void InitEdgeIndexes(ref System.Collections.ArrayList indexes)
    {
        int closeCnt = 0;
        int genCnt = 0;
        int drawCnt = 0;

        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 7; x++)
            {
                if (x == 0 || x == 6 || y == 0 || y == 7)
                {
                    drawCnt++;
                    continue;
                }
                if (opendIndexList.Contains(drawCnt))
                {
                    // The neighbour checks run in the order −7, +7, −1, +1, which matches the
                    // strip order low-y, high-y, low-x, high-x. Each side's closeCnt step of 4
                    // happens whether or not its quad is drawn.
                    if (!opendIndexList.Contains(drawCnt - 7))
                    {
                        indexes.Add(closeCnt);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 2);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 3);
                        indexes.Add(closeCnt + 2);
                    }
                    closeCnt += 4;

                    if (!opendIndexList.Contains(drawCnt + 7))
                    {
                        indexes.Add(closeCnt);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 2);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 3);
                        indexes.Add(closeCnt + 2);
                    }
                    closeCnt += 4;

                    if (!opendIndexList.Contains(drawCnt - 1))
                    {
                        indexes.Add(closeCnt);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 2);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 3);
                        indexes.Add(closeCnt + 2);
                    }
                    closeCnt += 4;

                    if (!opendIndexList.Contains(drawCnt + 1))
                    {
                        indexes.Add(closeCnt);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 2);
                        indexes.Add(closeCnt + 1);
                        indexes.Add(closeCnt + 3);
                        indexes.Add(closeCnt + 2);
                    }
                    closeCnt += 4;
                }
                else
                {
                    closeCnt += 16;
                }
                genCnt++;
                drawCnt++;
            }
        }
    }

    //霧の角を描画
    private void InitCornerFog(ref System.Collections.ArrayList verts, ref System.Collections.ArrayList uvs, ref System.Collections.ArrayList colors, ref System.Collections.ArrayList indexes)
    {
		// Appends one fading triangle per qualifying corner of each open lattice cell, with alpha
		// 255 at the corner and 0 on the two short legs. Each vertex's z is the vertex count
		// before it is added, divided by 100, so later triangles sit slightly deeper. cnt advances
		// in both branches and stays equal to y × 7 + x, the numbering opendIndexList uses.
		int vertCnt = 0;
        int cnt = 0;

        for (int y = 0; y < 8; y++)
        {
            for (int x = 0; x < 7; x++)
            {
                float xPos = 0;
                if (x == 0)
                    xPos = 0;
                else if (x == 7)
                    xPos = gridScale * 5 + edgeWidth * 2f;
                else
                    xPos = gridScale * (x - 1) + edgeWidth;

                float yPos = 0;
                if (y == 0)
                    yPos = 0;
                else if (y == 8)
                    yPos = gridScale * 6 + edgeHeight * 2f;
                else
                    yPos = gridScale * (y - 1) + edgeHeight;

                // An inner open cell gets a corner triangle only where both side neighbours on
                // that corner are open and the diagonal one is closed. Its legs are edgeRate ×
                // gridScale long.
                if (x != 0 && x != 6 && y != 0 && y != 7)
                {
                    if (opendIndexList.Contains(cnt))
                    {
                        //左上角オープン
                        if (!opendIndexList.Contains(cnt - 7 - 1) 
                        && opendIndexList.Contains(cnt - 1)
                        && opendIndexList.Contains(cnt - 7))
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos, yPos, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridScale * edgeRate, yPos, verts.Count / 100f));
                            verts.Add(new Vector3(xPos, yPos + gridScale * edgeRate, verts.Count / 100f));

                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x) / 7.0f, (y) / 8.0f));
                            uvs.Add(new Vector2(((x + edgeRate)) / 7.0f, (y) / 8.0f));
                            uvs.Add(new Vector2((x) / 7.0f, ((y + edgeRate)) / 8.0f));

                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }

                        //右上角オープン
                        if (!opendIndexList.Contains(cnt - 7 + 1) 
                        && opendIndexList.Contains(cnt + 1)
                        && opendIndexList.Contains(cnt - 7))
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos + gridScale, yPos, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridScale, yPos + gridScale * edgeRate, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridScale - gridScale * edgeRate, yPos, verts.Count / 100f));
                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x) / 7.0f, (y) / 8.0f));
                            uvs.Add(new Vector2(((x)) / 7.0f, ((y + edgeRate)) / 8.0f));
                            uvs.Add(new Vector2(((x - edgeRate)) / 7.0f, (y) / 8.0f));

                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }

                        //左下角オープン
                        if (!opendIndexList.Contains(cnt + 7 - 1) 
                        && opendIndexList.Contains(cnt + 7)
                        && opendIndexList.Contains(cnt - 1))
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos, yPos + gridScale, verts.Count / 100f));
                            verts.Add(new Vector3(xPos, yPos + gridScale - gridScale * edgeRate, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridScale * edgeRate, yPos + gridScale, verts.Count / 100f));
                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x) / 7.0f, (y + 1) / 8.0f));
                            uvs.Add(new Vector2(((x)) / 7.0f, (y + 1 - edgeRate) / 8.0f));
                            uvs.Add(new Vector2(((x + edgeRate)) / 7.0f, (y + 1) / 8.0f));

                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }

                        //右下角オープン
                        if (!opendIndexList.Contains(cnt + 7 + 1) 
                        && opendIndexList.Contains(cnt + 7)
                        && opendIndexList.Contains(cnt + 1))
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos + gridScale, yPos + gridScale, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridScale - gridScale * edgeRate, yPos + gridScale, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridScale, yPos + gridScale - gridScale * edgeRate, verts.Count / 100f));
                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x + 1) / 7.0f, (y + 1) / 8.0f));
                            uvs.Add(new Vector2((x + 1 - edgeRate) / 7.0f, (y + 1) / 8.0f));
                            uvs.Add(new Vector2((x + 1) / 7.0f, (y + 1 - edgeRate) / 8.0f));

                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }
                    }
                    cnt++;
                }
                else
                {
                    float gridXScale; 
                    float gridYScale;
                    float uvXScale = 1f;
                    float uvYScale = 1f;
                    
                    
                    // In a margin column or row, the leg along the margin is shortened by edgeRate
                    // and the leg across it spans the whole margin; in a lattice corner cell both
                    // legs are shortened.
                    if( x == 0 || x == 6 )
                    {
                    	gridXScale = edgeWidth;
                    	uvYScale = edgeRate;
                    }
                    else 
                    {
                    	gridXScale = gridScale;
                    	uvYScale = 1f;
                    }
                    
                    
                    if( y == 0 || y == 7 )
                    {
                    	gridYScale = edgeHeight;
                    	uvXScale = edgeRate;
                    }
                    else 
                    {
                    	gridYScale = gridScale;
                    	uvXScale = 1f;
                    }
                    
                    if (opendIndexList.Contains(cnt))
                    {
                        //左上角オープン
                        if (!opendIndexList.Contains(cnt - 7 - 1) && x!=0 && y!=0)
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos, yPos, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridXScale * uvXScale, yPos, verts.Count / 100f));
                            verts.Add(new Vector3(xPos, yPos + gridYScale * uvYScale, verts.Count / 100f));

                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x) / 7.0f, (y) / 8.0f));
                            uvs.Add(new Vector2(((x + uvXScale)) / 7.0f, (y) / 8.0f));
                            uvs.Add(new Vector2((x) / 7.0f, ((y + uvYScale)) / 8.0f));

                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }

                        //右上角オープン
                        if (!opendIndexList.Contains(cnt - 7 + 1) && x!=6 && y!=0)
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos + gridXScale, yPos, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridXScale, yPos + gridYScale*uvYScale, verts.Count/100f));
                            verts.Add(new Vector3(xPos + gridXScale - gridXScale * uvXScale, yPos, verts.Count/100f));
                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x) / 7.0f, (y) / 8.0f));
                            uvs.Add(new Vector2(((x)) / 7.0f, ((y + uvYScale)) / 8.0f));
                            uvs.Add(new Vector2(((x - uvXScale)) / 7.0f, (y) / 8.0f));

                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }
                        
                        //左下角オープン
                        if (!opendIndexList.Contains(cnt + 7 - 1) && x!=0 && y!=7)
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos, yPos + gridYScale, verts.Count / 100f));
                            verts.Add(new Vector3(xPos, yPos + gridYScale - gridYScale * uvYScale, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridXScale*uvXScale, yPos + gridYScale, verts.Count/100f));
                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x) / 7.0f, (y + 1) / 8.0f));
                            uvs.Add(new Vector2(((x)) / 7.0f, (y + 1 - uvYScale) / 8.0f));
                            uvs.Add(new Vector2(((x + uvXScale)) / 7.0f, (y + 1) / 8.0f));

                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }
                        
                        //右下角オープン
                        if (!opendIndexList.Contains(cnt + 7 + 1) && x!=6 && y!=7)
                        {
            				vertCnt = verts.Count;
                            verts.Add(new Vector3(xPos + gridXScale, yPos + gridYScale, verts.Count / 100f));
                            verts.Add(new Vector3(xPos + gridXScale - gridXScale * uvXScale, yPos + gridYScale, verts.Count/100f));
                            verts.Add(new Vector3(xPos + gridXScale, yPos + gridYScale - gridYScale * uvYScale, verts.Count / 100f));
                            colors.Add(new Color32(255, 255, 255, 255));
                            colors.Add(new Color32(255, 255, 255, 0));
                            colors.Add(new Color32(255, 255, 255, 0));
                            uvs.Add(new Vector2((x + 1) / 7.0f, (y + 1) / 8.0f));
                            uvs.Add(new Vector2((x + 1 - uvXScale) / 7.0f, (y + 1) / 8.0f));
                            uvs.Add(new Vector2((x + 1) / 7.0f, (y + 1 - uvYScale) / 8.0f));
                            
                            indexes.Add(vertCnt);
                            indexes.Add(vertCnt + 1);
                            indexes.Add(vertCnt + 2);
                        }
                    }
                    cnt++;
                }
            }
        }
    }

	/// <summary>
	/// Clears both opened-cell lists and calls Generate, which refogs every cell and resets
	/// existing fogs to deep mist. The mesh lists are not rebuilt here; they come only from the
	/// Init methods.
	/// </summary>
	public void Refresh()
	{
		openedGridIndex.Clear();
		opendIndexList.Clear();
		Generate();
	}
}
