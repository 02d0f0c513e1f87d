/*
 * Plays the evolution sequence for an incomplete evolution. Initialize builds the layered sprites,
 * places the base monster and a ring of material icons, picks effect and background prefabs by
 * result type, and starts the jingle. Update then polls the foreground animation frame to fire
 * later stages in order: moving the monster to its post-evolution pivot, revealing the result
 * effect, showing the EP bar, and filling it. evoPointIndicator drives the fill, and its progress
 * sets the bar length each frame. An overlay press either finishes the fill at once or, once it is
 * done, calls didFinishDelegate and destroys this object.
 */
using System;
using UnityEngine;

/// <summary>
/// 進化素材不足進化演出再生を司るコントローラ
/// </summary>
public class IncompleteEvolutionAnimationController : MonoBehaviour
{
	///
	/// @brief	コンストラクタ
	///
	public IncompleteEvolutionAnimationController () {}
	
	///
	/// @brief	進化演出終了時の処理
	///
	public Action didFinishDelegate = null;
	
	/// <summary>
	/// Created in Initialize; its AnimFrame is the clock that Update compares with the *AppearFrame
	/// thresholds.
	/// </summary>
	private SsSprite foregroundLayer = null;
	
	[SerializeField]
	private GameObject foregroundLayerPivot = null;
	
	[SerializeField]
	private GameObject foregroundLayerPrefab = null;
	
	/// <summary>
	/// Starts under the MonsterPivot_Before part; its parent's name tells Update whether
	/// ShowMonster has already run.
	/// </summary>
	private UITextureWithURL monsterTexture = null;
	
	/// <summary>
	/// Indexed by the archetype's monster size; the chosen value scales the texture's parent.
	/// </summary>
	[SerializeField]
	private float[] monsterTextureScales = null;
	
	[SerializeField]
	private GameObject monsterAppearEffectPivot = null;
	
	/// <summary>
	/// Indexed by the new monster's rarity in ShowMonster.
	/// </summary>
	[SerializeField]
	private GameObject[] monsterAppearEffectPrefabs = null;
	
	[SerializeField]
	private GameObject materialPrefab = null;
	
	private SsSprite incompleteEvolutionResultEffect = null;
	
	[SerializeField]
	private GameObject incompleteEvolutionResultEffectPivot = null;
	
	/// <summary>
	/// Indexed by the result type; a null entry skips this effect. The same holds for
	/// effectPrefabs, but backgroundLayerPrefabs needs an entry for every type.
	/// </summary>
	[SerializeField]
	private GameObject[] incompleteEvolutionResultEffectPrefabs = null;
	
	private SsSprite evoPointBarLayer = null;
	
	[SerializeField]
	private GameObject evoPointBarLayerPivot = null;
	
	[SerializeField]
	private GameObject evoPointBarLayerPrefab = null;
	
	[SerializeField]
	private GameObject evoPointBar = null;
	
	[SerializeField]
	private GameUIDigitIndicatorController evoPointIndicator = null;
	
	/// <summary>
	/// EP of the base monster. The indicator counts from 0, so the displayed EP is this plus the
	/// indicator's value.
	/// </summary>
	private int initialEvoPoint = 0;
	
	private int currentEvoPoint = 0;
	
	private int newEvoPoint = 0;
	
	/// <summary>
	/// Base archetype's required EP, which is the bar's full length; with 0 every rate comes out as
	/// 0.
	/// </summary>
	private int requiredEvoPoint = 0;
	
	[SerializeField]
	private GameObject effectPivot = null;
	
	[SerializeField]
	private GameObject[] effectPrefabs = null;
	
	private SsSprite backgroundLayer = null;
	
	[SerializeField]
	private GameObject backgroundLayerPivot = null;
	
	[SerializeField]
	private GameObject[] backgroundLayerPrefabs = null;
	
	[SerializeField]
	private GameObject monsterInfoUIPrefab = null;
	
	[SerializeField]
	private GameObject monsterInfoUIPivot = null;
	
	private MonsterInfoUIController monsterInfoUI = null;
	
	private ABGAction waitingShowingMonsterInfoAnimation = null;

	private MonsterData mBaseMonsterData;
	private MonsterData mNewMonsterData;
	
	[SerializeField]
	private float monsterAppearFrame = 338f;
	
	[SerializeField]
	private Vector3 monsterOffset = new Vector3 (0f, 0f, -10f);
	
	[SerializeField]
	private Vector3 materialOffset = new Vector3 (0f, 0f, -5f);
	
	[SerializeField]
	private Vector3 materialLayoutRadius = new Vector3 (200f, 100f, 10f);
	
	/// <summary>
	/// Extra start angle in degrees, indexed by material count minus one, so five entries cover one
	/// to five materials.
	/// </summary>
	[SerializeField]
	private float[] materialOffsetAngles = {0, 90, 0, 0, 0};
	
	[SerializeField]
	private float maxMaterialScale = 1.1f;
	
	[SerializeField]
	private float minMaterialScale = 0.9f;
	
	[SerializeField]
	private float incompleteEvolutionResultAppearFrame = 347f;
	
	[SerializeField]
	private float evoPointBarAppearFrame = 370f;
	
	/// <summary>
	/// Compared with the EP bar layer's own animation frame, not the foreground's.
	/// </summary>
	[SerializeField]
	private float evoPointBarContentsAppearFrame = 29f;
	
	/// <summary>
	/// Bar scale in x when EP equals the required amount.
	/// </summary>
	[SerializeField]
	private float evoPointBarLength = 394f;
	
	[SerializeField]
	private float evoPointIncreaseDuration = 1f;
	
	/// <summary>
	/// Stays false until the fill starts, so overlay presses before then do nothing.
	/// </summary>
	private bool isInputEnabled = false;
	
	///
	/// @brief 起動初回処理
	///
	private void Start ()
	{
	}
	
	///
	/// @brief	更新処理
	///
	private void Update ()
	{
		if (foregroundLayer != null) {
			// The parent-name test limits ShowMonster to one call, because ShowMonster moves the
			// texture under MonsterPivot_After.
			if (foregroundLayer.AnimFrame >= monsterAppearFrame && monsterTexture != null && monsterTexture.transform.parent.gameObject.name == "MonsterPivot_Before") {
				ShowMonster ();
			}
			// The activeSelf checks make each stage fire once, even though the frame stays past
			// its threshold.
			if (foregroundLayer.AnimFrame >= incompleteEvolutionResultAppearFrame && incompleteEvolutionResultEffect != null && ! incompleteEvolutionResultEffect.gameObject.activeSelf) {
				incompleteEvolutionResultEffect.gameObject.SetActive (true);
			}
			if (foregroundLayer.AnimFrame >= evoPointBarAppearFrame && evoPointBarLayer != null && ! evoPointBarLayer.gameObject.activeSelf) {
				ShowEvoPointBar ();
			}
		}
		if (evoPointBarLayer != null && evoPointBarLayer.AnimFrame >= evoPointBarContentsAppearFrame && ! evoPointBar.gameObject.activeSelf) {
			ShowEvoPointBarContents ();
		}
		// While the count runs, the bar follows the indicator each frame.
		if (evoPointIndicator.IsInProgress ()) {
			SetEvoPointBarLength (initialEvoPoint + (int)evoPointIndicator.GetCurrentValue ());
		}
	}
	
	///
	/// @brief	初期化
	/// @param	baseMonsterData		ベースのモンスターデータ
	/// @param	newMonsterData		後のモンスターデータ
	/// @param	materials			素材マテリアルのIDの配列
	/// @param	resultType			成功演出の種類
	///
	public void Initialize (MonsterData baseMonsterData, MonsterData newMonsterData, string[] materials, IncompleteEvolutionResultType resultType)
	{
		mBaseMonsterData = baseMonsterData;
		mNewMonsterData = newMonsterData;
		initialEvoPoint = baseMonsterData.mEvolutionPoints;
		currentEvoPoint = initialEvoPoint;
		newEvoPoint = newMonsterData.mEvolutionPoints;
		MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (baseMonsterData.mID);
		requiredEvoPoint = baseMonsterArchetype.mEvolutionPointsRequired;
		
		// 前面
		GameObject instance = Instantiate (foregroundLayerPrefab) as GameObject;
		instance.transform.parent = foregroundLayerPivot.transform;
		instance.transform.localScale = foregroundLayerPrefab.transform.localScale;
		instance.transform.localPosition = Vector3.zero;
		foregroundLayer = instance.GetComponent<SsSprite> ();
		foregroundLayer.gameObject.SetActive (true);

		// モンスター
		SsPart part = foregroundLayer.GetPart ("MonsterPivot_Before");
		Transform pivot = part.CreateTransform ();
		
		instance = new GameObject ();
		instance.transform.parent = pivot;
		instance.transform.localPosition = monsterOffset;
		
		monsterTexture = instance.AddComponent<UITextureWithURL> ();
		SetMonsterTexture (monsterTexture, baseMonsterData.mID);
		
		// マテリアル
		part = foregroundLayer.GetPart ("MaterialPivot");
		pivot = part.CreateTransform ();
		
		// Materials are spread evenly round an ellipse, starting at 1.5π (the bottom, where sin is
		// -1) plus the per-count offset. With two materials the step is π and the start is 2π, so
		// they land at (200, 0) and (-200, 0).
		float angleOffset = 2f * Mathf.PI / materials.Length;
		float angle = 1.5f * Mathf.PI + (materialOffsetAngles [materials.Length - 1] / 180f) * Mathf.PI;
		for (int i = 0; i < materials.Length; i ++) {
			instance = Instantiate (materialPrefab) as GameObject;
			instance.transform.parent = pivot;
			// Scale goes from maxMaterialScale at the bottom (sin -1) to minMaterialScale at the
			// top (sin 1), and z also follows sin, so lower icons are larger and have lower z; at
			// sin 0 the default limits give a scale of 1.0.
			float scale = (maxMaterialScale - minMaterialScale) * (1f - Mathf.Sin (angle)) / 2f + minMaterialScale;
			instance.transform.localScale = materialPrefab.transform.localScale * scale;
			float x = Mathf.Cos (angle) * materialLayoutRadius.x;
			float y = Mathf.Sin (angle) * materialLayoutRadius.y;
			float z = Mathf.Sin (angle) * materialLayoutRadius.z;
			instance.transform.localPosition = new Vector3 (x, y, z) + materialOffset;
			UITextureWithURL materialTexture = instance.GetComponentInChildren<UITextureWithURL> ();
			if (materialTexture != null) {
				string materialId = materials[i];
				// The icon's parent scale is reset to one before the image loads.
				materialTexture.transform.parent.localScale = Vector3.one;
				materialTexture.BeginLoadingImage (FileUtility.EvolutionMaterialTextureURL (materialId));
			}
			angle += angleOffset;
		}
		
		// The result effect is created inactive and is revealed by Update at its frame.
		if (effectPrefabs[(int)resultType] != null) {
			// 進化エフェクト
			instance = Instantiate (effectPrefabs [(int)resultType]) as GameObject;
			instance.transform.parent = effectPivot.transform;
			instance.transform.localScale = effectPrefabs [(int)resultType].transform.localScale;
			instance.transform.localPosition = Vector3.zero;
		}
		
		if (incompleteEvolutionResultEffectPrefabs[(int)resultType] != null) {
			// 進化素材不足進化演出
			instance = Instantiate (incompleteEvolutionResultEffectPrefabs [(int)resultType]) as GameObject;
			instance.transform.parent = incompleteEvolutionResultEffectPivot.transform;
			instance.transform.localScale = incompleteEvolutionResultEffectPrefabs [(int)resultType].transform.localScale;
			instance.transform.localPosition = Vector3.zero;
			incompleteEvolutionResultEffect = instance.GetComponent<SsSprite> ();
			incompleteEvolutionResultEffect.gameObject.SetActive (false);
		}
		
		// 背景
		instance = Instantiate (backgroundLayerPrefabs [(int)resultType]) as GameObject;
		instance.transform.parent = backgroundLayerPivot.transform;
		instance.transform.localScale = backgroundLayerPrefabs [(int)resultType].transform.localScale;
		instance.transform.localPosition = Vector3.zero;
		backgroundLayer = instance.GetComponent<SsSprite> ();
		backgroundLayer.gameObject.SetActive (true);
		
		// EP増加バー
		instance = Instantiate (evoPointBarLayerPrefab) as GameObject;
		instance.transform.parent = evoPointBarLayerPivot.transform;
		instance.transform.localScale = evoPointBarLayerPrefab.transform.localScale;
		instance.transform.localPosition = Vector3.zero;
		evoPointBarLayer = instance.GetComponent<SsSprite> ();
		// The bar layer, bar and indicator start hidden. The bar is already sized to the base's
		// EP, so it shows that level when revealed.
		evoPointBarLayer.gameObject.SetActive (false);
		evoPointIndicator.SetValue (0);
		SetEvoPointBarLength (currentEvoPoint);
		evoPointBar.gameObject.SetActive (false);
		evoPointIndicator.gameObject.SetActive (false);
		
		// サウンド再生
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlayJingle ("Evolution", false, 0f);
		}
	}
	
	///
	/// @brief	モンスターテクスチャ設定
	/// @param	texture		指定するテクスチャ
	/// @param	monsterID	モンスターのID
	///
	public void SetMonsterTexture (UITextureWithURL texture, string monsterID)
	{
		if (texture == null) {
			return;
		}
	
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (monsterID);
		// The size enum value is used directly as an index into monsterTextureScales.
		float textureScale = monsterTextureScales [(int)monsterArchetype.mMonsterSize];
		texture.transform.parent.localScale = new Vector3 (textureScale, textureScale, 1f);
		
		string textureURL = FileUtility.MonsterTextureURL (monsterID);
		texture.gameObject.SetActive (true);
		texture.BeginLoadingImage (textureURL);
	}
	
	///
	/// @brief	モンスター表示
	///
	private void ShowMonster ()
	{
		SsPart part = foregroundLayer.GetPart ("MonsterPivot_After");
		Transform pivot = part.CreateTransform ();
		// The same texture object moves to the post-evolution pivot; the appear effect is picked
		// by the new monster's rarity.
		monsterTexture.transform.parent = pivot;
		monsterTexture.transform.localPosition = monsterOffset;
		
		monsterTexture.MakePixelPerfect ();
		MonsterData monsterData = mNewMonsterData;
		MonsterArchetype monsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (monsterData.mID);
		Rarity rarity = monsterArchetype.mRarity;
		GameObject instance = Instantiate (monsterAppearEffectPrefabs[(int)rarity]) as GameObject;
		instance.transform.parent = monsterAppearEffectPivot.transform;
		instance.transform.localScale = monsterAppearEffectPrefabs[(int)rarity].transform.localScale;
		instance.transform.localPosition = Vector3.zero;
	}
	
	///
	/// @brief	EP増加バー表示
	///
	private void ShowEvoPointBar ()
	{
		if (evoPointBarLayer == null) {
			return;
		}
		
		evoPointBarLayer.gameObject.SetActive (true);
	}
	
	///
	/// @brief	EP増加バーの中身表示
	///
	private void ShowEvoPointBarContents ()
	{
		evoPointBar.gameObject.SetActive (true);
		float duration = 0.15f;
		ABGActionSet.Action (new ABGAction[] {
			ABGActionNGUITweenColorAlpha.Action (evoPointBar.gameObject, duration, 0f, 1f)
		}).Play (()=>{
			// After the 0.15 s fade-in, the fill runs from the current EP to the new EP, capped at
			// the required amount.
			StartEvoPointIncreasing (currentEvoPoint, Mathf.Min (newEvoPoint, requiredEvoPoint));
		});
	}
	
	///
	/// @brief	EP増減制御中処理 開始
	/// @param	fromValue		初期値
	/// @param	toValue			終了値
	///
	private void StartEvoPointIncreasing (int fromValue, int toValue)
	{
		// Input is enabled as the fill starts, so the first press can skip it.
		isInputEnabled = true;
		evoPointIndicator.gameObject.SetActive (true);
		// Duration is proportional to the share of the bar still to cover. Example: required 100,
		// from 40, to 70 gives 1 × (0.7 − 0.4) = 0.3 s, and the indicator counts from 0 to 30.
		float duration = evoPointIncreaseDuration * ((float)toValue / (float)requiredEvoPoint - EvoPointRateAgainstRequiredEvoPoint (fromValue));
		evoPointIndicator.didFinishDelegate = () => {
			DidFinishEvoPointIncreasing ();
		};
		evoPointIndicator.StartProgress (duration, toValue - initialEvoPoint);
	}
	
	///
	/// @brief	EP増加演出終了時の処理
	///
	private void DidFinishEvoPointIncreasing ()
	{
		// Turns the indicator's final count back into absolute EP.
		currentEvoPoint = initialEvoPoint + (int)evoPointIndicator.GetCurrentValue ();
		SetEvoPointBarLength (currentEvoPoint);
	}
	
	///
	/// @brief	EP増加バーの長さ操作
	/// @param	evo		EP値
	///
	private void SetEvoPointBarLength (int evo)
	{
		evoPointBar.transform.localScale = new Vector3 (evoPointBarLength * EvoPointRateAgainstRequiredEvoPoint (evo), evoPointBar.transform.localScale.y, evoPointBar.transform.localScale.z);
	}
	
	///
	/// @brief	EP増加バーのEP値から必要EP値への比率計算
	/// @param	evo		EP値
	/// @return	EP値から必要EP値への比率
	///
	private float EvoPointRateAgainstRequiredEvoPoint (int evo)
	{
		// A required amount of 0 gives a rate of 0, an empty bar, instead of a division by zero.
		return requiredEvoPoint > 0 ? (float)evo / (float)requiredEvoPoint : 0f;
	}
	
	///
	/// @brief	モンスター情報表示
	/// @param	delay	ディレイ秒数
	///
	private void ShowMonsterInfo (float delay = 0f)
	{
		// A pending delayed show is stopped first, so only the latest call takes effect. The panel
		// is created on the first call only; later calls just refresh its buttons and data.
		if (waitingShowingMonsterInfoAnimation != null) {
			waitingShowingMonsterInfoAnimation.Stop ();
		}
		waitingShowingMonsterInfoAnimation = ABGActionDelay.Action (delay).Play (()=>{
			if (monsterInfoUI == null) {
				GameObject instance = Instantiate (monsterInfoUIPrefab) as GameObject;
				instance.transform.parent = monsterInfoUIPivot.transform;
				instance.transform.localScale = monsterInfoUIPrefab.transform.localScale;
				instance.transform.localPosition = Vector3.zero;
				monsterInfoUI = instance.GetComponent<MonsterInfoUIController> ();
				monsterInfoUI.Init ();
				monsterInfoUI.mParentCallback = gameObject;
			}
			MonsterArchetype monsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (mNewMonsterData.mID);
			monsterInfoUI.EnableFavoriteButton (true);
			// The evolved-monster button is enabled only when the new archetype names another
			// evolution.
			monsterInfoUI.EnableEvolvedMonsterButton (! string.IsNullOrEmpty (monsterArchetype.mNextEvolutionID));
			monsterInfoUI.Show (mBaseMonsterData, mNewMonsterData);
		});
	}
	
	///
	/// @brief	進化演出終了時の処理
	///
	private void CloseMonsterInfo ()
	{
		if (didFinishDelegate != null) {
			didFinishDelegate ();
		}
		Destroy (gameObject);
	}
	
	///
	/// @brief	演出スキップ制御
	///
	private void DidPressOverlay ()
	{
		if (! isInputEnabled) {
			return;
		}
		isInputEnabled = false;
		
		// A press during the fill jumps to the end, setting the indicator to the full gain and the
		// bar to newEvoPoint, and re-enables input for a second press. A press after the fill has
		// finished calls didFinishDelegate and destroys this object, as CloseMonsterInfo does.
		if (evoPointIndicator.IsInProgress ()) {
			evoPointIndicator.StopProgress ();
			evoPointIndicator.SetValue (newEvoPoint - initialEvoPoint);
			SetEvoPointBarLength (newEvoPoint);
			isInputEnabled = true;
		} else {
			if (didFinishDelegate != null) {
				didFinishDelegate ();
			}
			Destroy (gameObject);
		}
	}
}
