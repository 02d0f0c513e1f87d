/*
 * Shows a 5-column by 6-row overlay of coloured cells over the labyrinth while the player holds a
 * finger (or, in the editor, the mouse) on a tile, and hides it again on release. Update turns
 * touches into Show and Hide calls. Show starts a coroutine that waits, colours every cell from
 * the current tile, enemy and selection state in InitGridColor, opens the cells outward from the
 * touched one, then fades in the frame and overlays. Hide cancels a pending show and fades or
 * snaps everything away. The didShow flag keeps Show and Hide from running twice in a row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Manages the drawing and Position of the "hues" that line grids it is:
///  - A Canvas Sprite that shows up where a player could walk (not where he has walked)
/// </summary>
public class GridUIManager : MonoBehaviour {

	/// <summary>
	/// Per-cell tints chosen in InitGridColor; each unit also keeps the chosen colour in its col
	/// field, whose alpha decides whether it fades in and blinks.
	/// </summary>
	public Color32 walkableAreaColor;
	public Color32 notProceedAreaColor;
	public Color32 enemyAreaColor;
	public Color32 playerAreaColor;
	public Color32 safeAreaColor;
	public Color32 enemyExpectedAreaColor;

	/// <summary>
	/// Indexed [h][w], row first, 6 rows by 5 columns; public because each GridUIUnitController
	/// reaches its neighbours through it in ShowNext.
	/// </summary>
	public GridUIUnitController[][] gridUnitControllerArray;
	/// <summary>
	/// Same [h][w] layout as the unit array, so a cell's status view sits over its coloured unit.
	/// </summary>
	private EnemyStatusViewController[][] enemyStatusViewArray;

	public GameObject enemyStatusPrefab;
	public GameObject enemyStatusBase;

	public GameObject gridUnitPrefab;

	public GameObject playerStatusPrefab;
	private PlayerStatusViewController playerStatusViewController;

	//A Single Sprite of walkable Area
	public UITiledSprite frame;
	/// <summary>
	/// Captured in Awake; the fade tweens lerp from transparent black up to this colour, so it is
	/// the fully shown value.
	/// </summary>
	private Color32 defaultFrameColor;
	public UISprite[] overlay;
	private Color32 defaultOverlayColor;

	// A Reference to the Plane that houses the Grid
	// This plane will be hidden from the Scene in runtime
	public GameObject gridUnitPivot;

	/// <summary>
	/// These three values are copied into each unit only once, in Awake, so later changes here
	/// don't reach units already created.
	/// </summary>
	public float openDuration = 0.05f;
	public float blinkDuration = 1.0f;
	public float blinkAlpha = 0.3f;
	
	/// <summary>
	/// Set by Show and read by ShowGridSequence to decide whether to skip the initial delay.
	/// </summary>
	private bool isSkipGridOpenDelay;

	// A bool to determine if the Grid has been drawn out already
	private bool didShow = true;

	public float delay = 1.0f;														// Delay (In Seconds) b4 a Walkable Grid is Shown

	/// <summary>
	/// Cell the grid opens from, stored by Show so the coroutine, which takes no arguments, can
	/// pass it on to StartShowGrid.
	/// </summary>
	int startW, startH;


	/// <summary>
	/// Builds every view object once and leaves them inactive, so showing and hiding later only
	/// toggles and recolours them.
	/// </summary>
	void Awake() {

		// 初始化
		gridUnitControllerArray = new GridUIUnitController[6][];
		enemyStatusViewArray = new EnemyStatusViewController[6][];

		for( int i=0; i<6; i++ ) {
			gridUnitControllerArray[i] = new GridUIUnitController[5];
			enemyStatusViewArray[i] = new EnemyStatusViewController[5];
		}

		// enemy status のインスタンス生成
		for( int y=0; y<6; y++ ) {
			for( int x=0; x<5; x++ ) {
				GameObject obj = (GameObject)(GameObject.Instantiate(enemyStatusPrefab));
				obj.transform.parent = enemyStatusBase.transform.parent;

				// Cells are 116 units apart; y is negated so row 0 is at the top and rows run
				// downward from enemyStatusBase.
				obj.transform.localPosition = enemyStatusBase.transform.localPosition + new Vector3(x * 116, y * -116, 0.0f);
				obj.transform.localScale = Vector3.one;
				obj.name += y.ToString () + x.ToString ();
				enemyStatusViewArray[y][x] = obj.GetComponent<EnemyStatusViewController>();

				obj.SetActive(false);
			}
		}

		// player statusのインスタンス生成
		GameObject player_obj = (GameObject)(GameObject.Instantiate (playerStatusPrefab));
		player_obj.transform.parent = enemyStatusBase.transform.parent;

		player_obj.transform.localScale = Vector3.one;

		// A single player status view, placed over the player's cell each time StartShowGrid runs.
		playerStatusViewController = player_obj.GetComponent<PlayerStatusViewController>();



		// Instantiate and store reference to the 30 or so GridUIElements that forms out grid.
		GameObject grid_pivot_obj = transform.Find("PlaneGroup").gameObject;
		for (int h = 0; h < 6; h++) {
			for (int w = 0; w < 5; w++) {
				GameObject go = (GameObject)(GameObject.Instantiate (gridUnitPrefab));
				go.name = "GridUIUnit" + w.ToString () + h.ToString ();
				go.transform.parent = grid_pivot_obj.transform;
				// Scale 120 against a 116 spacing makes neighbouring units overlap by 4 units.
				go.transform.localScale = new Vector3 (120, 120, 1);
				go.transform.localPosition = new Vector3 (w*116, h*-116, 0);
				GridUIUnitController controller = go.GetComponent<GridUIUnitController>();
				controller.h = h;
				controller.w = w;
				gridUnitControllerArray [h] [w] = controller;
				// Units start inactive; GridUIUnitController.StartShow returns early on an active
				// unit, so this is what lets the first open spread.
				gridUnitControllerArray [h] [w].gameObject.SetActive (false);
				gridUnitControllerArray[h][w].openDuration = this.openDuration;
				gridUnitControllerArray[h][w].blinkAlpha = this.blinkAlpha;
				gridUnitControllerArray[h][w].blinkDuration = this.blinkDuration;
			}
		}

		// Cache the default frame and overlay colors
		defaultFrameColor = frame.color;

		// overlay needs at least one entry, and every overlay fades toward overlay[0]'s colour.
		defaultOverlayColor = overlay[0].color;
	}
	
	void Start() {
		// didShow starts true so that this call isn't skipped: it snaps frame and overlays to
		// transparent, deactivates units and status views, and leaves didShow false so the first
		// Show can go ahead.
		Hide(false);
	}
	
	/// <summary>
	/// Function to show all of the GridUIElements according to given grid y and x coordinate.
	/// </summary>
	/// <param name="w">Grid's current Width.</param>
	/// <param name="h">Grid's current Height.</param>
	/// <param name="isSkipDelay">true if isSkipDelay, then do not wait for animation.</param>
	public void Show(int w, int h, bool isSkipDelay = false) {
		// Only shows once per press and only while the labyrinth is in the move-map state.
		if (didShow || Labyrinth.GetInstance().gameState != LabyrinthMapState.MoveMap)
				return;
		startW = w;
		startH = h;
		isSkipGridOpenDelay = isSkipDelay;
		// Started by name so Hide's StopCoroutine with the same string can cancel it during the
		// delay.
		StartCoroutine("ShowGridSequence");
	}
	
	/// <summary>
	/// Grid Sequence: Delay -> Compute Grid Colors -> Show Grid -> Show Frame
	/// </summary>
	IEnumerator ShowGridSequence() {

		if(!isSkipGridOpenDelay)
		{
		    yield return new WaitForSeconds(delay);
		}
	    // Set only after the wait, so a Hide during the delay finds didShow false and just stops
	    // the coroutine.
	    didShow = true;

		// Colours go first because StartShow and StartFlushAnimation read each unit's col alpha
		// and touchable flag.
		InitGridColor();



		//Call the start Show of the controller
		StartShowGrid(startW, startH);

		ShowFrame();
	}
	
	/// <summary>
	/// Hides all of the GridUIElements
	/// </summary>
	public void Hide(bool isAnimation = true) {
		// Stopping first also covers a press released before the delay ends, when nothing is shown
		// yet.
		StopCoroutine("ShowGridSequence");
		if (!didShow) return;
		
		didShow = false;
		
		HideFrame(isAnimation);
		HideGrid(isAnimation);
	}

	/// <summary>
	/// Visits all 30 cells. Each cell starts walkable and touchable, and then its state decides the
	/// final colour, its touchable flag and col. The colour goes both on the UISprite and into the
	/// controller's col, since the unit's tweens scale alpha from col.
	/// </summary>
	public void InitGridColor() {
		//Init All GridController for status and default color
		for (int h = 0; h < 6; h++) {
			for (int w = 0; w < 5; w++) {

				// mTiles is indexed [w, h], the reverse of the controller arrays.
				Tile tmpTile = Labyrinth.GetInstance().mTiles[w, h].GetComponent<Tile>();
				//First init open tile
				gridUnitControllerArray[h][w].GetComponent<UISprite>().color = walkableAreaColor;
				gridUnitControllerArray[h][w].col = walkableAreaColor;
				
				// A path is looked up for every cell; only the non-selecting branch uses it, where
				// null or empty means the cell can't be reached.
				List<GameObject> walkablePath = Labyrinth.GetInstance().GetClosestPath(Player.GetInstance().GetCurrentTile().gameObject, tmpTile.gameObject);
				
				gridUnitControllerArray[h][w].touchable = true;
				
				// 選択中の場合は選択対象をターゲット色で表示
				if(Player.GetInstance().selecting){
					// While selecting, only the targets named by mSelectTarget stand out; an
					// unlisted target falls to default and leaves the cell walkable and touchable.
					switch(Labyrinth.GetInstance().mSelectTarget){
					case SelectTarget.Player:
						if(Player.GetInstance().GetCurrentTile() == tmpTile){
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = playerAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = playerAreaColor;
						}else{
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = notProceedAreaColor;
						}
						break;
					case SelectTarget.Enemy:
					case SelectTarget.AllEnemies:
						// An open, unblocked cell holding an enemy gets the enemy colour and a
						// status view showing its first enemy. A cell whose referenceTile holds an
						// enemy belongs to a large enemy: it is tinted but gets no status view.
						// Any other cell is marked not proceedable.
						if(tmpTile.open && !tmpTile.blocked){
							//エネミー表示
							List<GameObject> enemies = tmpTile.GetObjectsOfType(TileObjectType.Enemy);
							if(enemies.Count > 0)
							{
								gridUnitControllerArray[h][w].GetComponent<UISprite>().color = enemyAreaColor;
								gridUnitControllerArray[h][w].col = enemyAreaColor;
								gridUnitControllerArray[h][w].touchable = true;
								enemyStatusViewArray[h][w].gameObject.SetActive(true);
								enemyStatusViewArray[h][w].InitStatus(enemies[0].GetComponent<Enemy>());
								// 大型対応
								if(tmpTile.mChildTiles.Count > 0 ){
									for(int j=0; j<tmpTile.mChildTiles.Count; j++){
										Tile tmpChildTile = tmpTile.mChildTiles[j].GetComponent<Tile>();
										gridUnitControllerArray[tmpChildTile.col][tmpChildTile.row].GetComponent<UISprite>().color = enemyAreaColor;
										gridUnitControllerArray[h][w].col = enemyAreaColor;
										gridUnitControllerArray[h][w].touchable = true;
									}
								}
							}else if(tmpTile.referenceTile!=null && tmpTile.referenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0)
							{
								// 大型は生成地点のみ
								gridUnitControllerArray[h][w].GetComponent<UISprite>().color = enemyAreaColor;
								gridUnitControllerArray[h][w].touchable = true;
								gridUnitControllerArray[h][w].col = enemyAreaColor;
							}else
							{
								gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
								gridUnitControllerArray[h][w].touchable = false;
								gridUnitControllerArray[h][w].col = notProceedAreaColor;
							}
						}else{
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = notProceedAreaColor;
						}
						break;
					// Any cell can be picked, so every cell turns safe-coloured and touchable.
					case SelectTarget.Tile:
						gridUnitControllerArray[h][w].GetComponent<UISprite>().color = safeAreaColor;
						gridUnitControllerArray[h][w].touchable = true;
						gridUnitControllerArray[h][w].col = safeAreaColor;
						break;
					case SelectTarget.Fog:
						// Unopened, unblocked cells are highlighted; every cell, highlighted or
						// not, is left untouchable.
						if(!tmpTile.open && !tmpTile.blocked){
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = playerAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = playerAreaColor;
						}else{
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = notProceedAreaColor;
						}
						break;
					case SelectTarget.EmptyOpenTile:
						if(tmpTile.open && tmpTile.walkable){
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = playerAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = playerAreaColor;
						}else{
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = notProceedAreaColor;
						}
						break;
					default:
						break;
					}
				}
				else
				{
					// Normal movement. An open cell that holds no enemy and is reachable keeps the
					// walkable colour. The player's own cell is checked last so it overrides enemy
					// or unreachable colouring.
					if (tmpTile.open && !tmpTile.blocked) {
						List<GameObject> enemies = tmpTile.GetObjectsOfType(TileObjectType.Enemy);
						if(enemies.Count > 0)
						{
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = enemyAreaColor;
							gridUnitControllerArray[h][w].col = enemyAreaColor;
							gridUnitControllerArray[h][w].touchable = true;
							enemyStatusViewArray[h][w].gameObject.SetActive(true);
							enemyStatusViewArray[h][w].InitStatus(enemies[0].GetComponent<Enemy>());
							// 大型対応
							if(tmpTile.mChildTiles.Count > 0 ){
								for(int j=0; j<tmpTile.mChildTiles.Count; j++){
									Tile tmpChildTile = tmpTile.mChildTiles[j].GetComponent<Tile>();
									gridUnitControllerArray[tmpChildTile.col][tmpChildTile.row].GetComponent<UISprite>().color = enemyAreaColor;
									gridUnitControllerArray[h][w].col = enemyAreaColor;
									gridUnitControllerArray[h][w].touchable = true;
								}
							}
						}else if(tmpTile.referenceTile!=null && tmpTile.referenceTile.GetComponent<Tile>().GetObjectsOfType(TileObjectType.Enemy).Count > 0)
						{
							// 大型は生成地点のみ
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = enemyAreaColor;
							gridUnitControllerArray[h][w].touchable = true;
							gridUnitControllerArray[h][w].col = enemyAreaColor;
						}else if (walkablePath == null || walkablePath.Count == 0) {
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = notProceedAreaColor;
						}
						
						if (Player.GetInstance().GetCurrentTile() == tmpTile) {
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = playerAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = playerAreaColor;
						}
						
					} else if (tmpTile.breakable && !tmpTile.blocked) {
						
						// A cell that is not open but breakable and unblocked: a swirl marks an
						// expected enemy, an unreachable one is blocked, otherwise it is safe and
						// touchable.
						if (tmpTile.HasSwirl()) {
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = enemyExpectedAreaColor;
							gridUnitControllerArray[h][w].touchable = true;
							gridUnitControllerArray[h][w].col = enemyExpectedAreaColor;
						} else if (walkablePath == null || walkablePath.Count == 0) {
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
							gridUnitControllerArray[h][w].touchable = false;
							gridUnitControllerArray[h][w].col = notProceedAreaColor;
						} else {
							gridUnitControllerArray[h][w].GetComponent<UISprite>().color = safeAreaColor;
							gridUnitControllerArray[h][w].touchable = true;
							gridUnitControllerArray[h][w].col = safeAreaColor;
						}
						
					} else {
						gridUnitControllerArray[h][w].GetComponent<UISprite>().color = notProceedAreaColor;
						gridUnitControllerArray[h][w].touchable = false;
						gridUnitControllerArray[h][w].col = notProceedAreaColor;
					}
				}
			}
		}
	}
	
	// Recursively calls ShowNext (in every direction) after delay
	public void StartShowGrid(int w, int h) {
		// Opening the touched cell starts a chain in which each unit opens its four neighbours
		// after openDuration. The blink is then started on every cell, reached or not yet reached.
		gridUnitControllerArray[h][w].StartShow();

		//All of control starts flush animation
		for (int row = 0; row < 6; row++) {
			for (int col = 0; col < 5; col++) {
				gridUnitControllerArray[row][col].StartFlushAnimation();
			}
		}

		// Initial player status
		if(!Player.GetInstance().selecting){
			playerStatusViewController.gameObject.SetActive(true);
			// Player.row is used as the column and col as the row, matching the tile row/col order
			// used in Update.
			playerStatusViewController.transform.localPosition = enemyStatusBase.transform.localPosition + new Vector3(Player.GetInstance().row * 116, Player.GetInstance().col * -116, 0.0f);
			playerStatusViewController.Initialize();
		}
	}
	
	/// <summary>
	/// Begin hiding all of the GridUIElement 
	/// </summary>
	public void HideGrid(bool isAnimation) {
		for (int row = 0; row < 6; row++) {
			for (int col = 0; col < 5; col++) {
				// Status views are turned off only here, so a cell that held an enemy keeps its
				// view until the next Hide.
				gridUnitControllerArray[row][col].Hide(isAnimation);
				enemyStatusViewArray[row][col].gameObject.SetActive(false);
			}
		}
		playerStatusViewController.gameObject.SetActive(false);
	}

	/// <summary>
	/// iTween calls the named methods on this object with values from 0 to 1 over 0.3 s. The
	/// strings must match the method names exactly, including "UpdateOvelayColor".
	/// </summary>
	public void ShowFrame() {
		// Show Frame
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, 
		                                       "to", 1.0f, 
		                                       "onupdate", "UpdateFrameColor", 
		                                       "time", 0.3f, 
		                                       "easetype", iTween.EaseType.linear));
		
		// Show Overlay
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, 
		                                       "to", 1.0f, 
		                                       "onupdate", "UpdateOvelayColor", 
		                                       "time", 0.3f, 
		                                       "easetype", iTween.EaseType.linear));
	}

	public void HideFrame(bool isAnimation) {
		if (isAnimation) {
			// Animated hide runs 1 to 0 over 0.5 s; DidHideFrame is called when the overlay tween
			// completes.
			iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, 
			                                       "to", 0.0f, 
			                                       "onupdate", "UpdateFrameColor", 
			                                       "time", 0.5f));
			
			iTween.ValueTo(gameObject, iTween.Hash("from", 1.0f, 
			                                       "to", 0, 
			                                       "onupdate", "UpdateOvelayColor", 
			                                       "oncompletetarget", gameObject, 
			                                       "oncomplete", "DidHideFrame", 
			                                       "time", 0.5f));
		} else {
			DidHideFrame();
			// A lerp factor of 0 returns the first colour, so the frame and overlays become fully
			// transparent black at once.
			frame.color = Color32.Lerp(new Color32(0, 0, 0, 0), defaultFrameColor, 0);
			foreach (UISprite ol in overlay) {
				ol.color = Color32.Lerp(new Color32(0, 0, 0, 0), defaultOverlayColor, 0);
			}
		}
	}
	
	/// <summary>
	/// Ignored while the player is selecting a target. The first touch beginning on a tile shows
	/// the grid from that tile, and its end hides it. In the editor, the left mouse button does the
	/// same.
	/// </summary>
	void Update() {
		if (Labyrinth.GetInstance() != null) {
			if( Player.GetInstance().selecting ) return;
			if (Input.touchCount > 0) {
				Touch touch = Input.GetTouch(0);
				if (touch.phase == TouchPhase.Began) {
					GameObject tile = Labyrinth.GetInstance().GetTileForPosition(touch.position);
					if(tile != null){
						Tile tmp_tile = tile.GetComponent<Tile>();
						
						// The tile's row is passed as the column w and its col as the row h.
						Show(tmp_tile.row, tmp_tile.col);
					}
				} else if (touch.phase == TouchPhase.Ended) {
					Hide();
				}
			}else if (Input.GetMouseButton(0) && Application.isEditor){
				if(Input.GetMouseButtonDown(0)){
					GameObject tile = Labyrinth.GetInstance().GetTileForPosition(Input.mousePosition);
					if(tile != null){
						Tile tmp_tile = tile.GetComponent<Tile>();
						
						Show(tmp_tile.row, tmp_tile.col);
					}
				}else if(Input.GetMouseButtonUp(0)){
					Hide();
				}
			}else if(Input.GetMouseButtonUp(0) && Application.isEditor){
					// Catches the editor mouse release so the grid still hides when the button is
					// let go.
					Hide();
			}
		}
	}

	/// <summary>
	/// Callback for the last overlay's OnHide animation
	/// </summary>
	void DidHideFrame() {
	}

	#region Color Interpolation Updates -- Applies Frame and Overlays Color
	/// <summary>
	/// Each channel is lerped, so with a default alpha of 200 and val 0.5 the frame alpha becomes
	/// 100.
	/// </summary>
	void UpdateFrameColor(float val) {
		frame.color = Color32.Lerp(new Color32(0, 0, 0, 0), defaultFrameColor, val);
	}
	void UpdateOvelayColor(float val) {
		foreach (UISprite ol in overlay) {
			ol.color = Color32.Lerp(new Color32(0, 0, 0, 0), defaultOverlayColor, val);
		}
	}

	#endregion
}
