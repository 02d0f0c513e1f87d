/*
 * Plays the fusion result sequence and then hands off to the monster info screen and reward
 * dialogs. Initialize works out the base monster's starting level from its experience and builds
 * every layer from prefabs. Update then reveals the result effect, level bar and bar contents as
 * the sprite animations pass set frames, and redraws the bar while the indicator counts.
 * Experience fills one level at a time: StartExpIncreasing and DidFinishExpIncreasing call each
 * other through delays, sharing currentExp, currentLevel, currentLevelExp and nextLevelExp, until
 * ShowMonsterInfo runs. DidPressOverlay jumps straight to the final state.
 */
using UnityEngine;
using System;

public class FusionAnimationController : MonoBehaviour {
	#region events
	/// <summary>
	/// Invoked by CloseMonsterInfo just before this controller's GameObject is destroyed.
	/// </summary>
	public System.Action didFinishDelegate = null;
	#endregion events

	#region members for monster position
	/// <summary>
	/// Its AnimFrame is the clock that Update uses to reveal the result effect and the level bar.
	/// </summary>
	private SsSprite foregroundLayer = null;

	[SerializeField]
	 private GameObject foregroundLayerPivot;
	
	[SerializeField]
	 private GameObject foregroundLayerPrefab;

	[SerializeField]
	 private Vector3 monsterOffset = new Vector3(0.0f, 50.0f, 5.0f);
	
	private UITextureWithURL monsterTexture = null;

	/// <summary>
	/// Indexed by (int)MonsterSize in SetMonsterTexture, so it needs one entry for each size value.
	/// </summary>
	[SerializeField]
	 private float[] monsterTextureScales;

	[SerializeField]
	 private Vector3 materialOffset = new Vector3(0.0f, 0.0f, 15.0f);

	[SerializeField]
	 private Vector3 materialLayoutRadius = new Vector3(200, 100.0f, 10.0f);

	/// <summary>
	/// Degrees added to the starting angle, picked by material count (index materials.Length - 1).
	/// The default five entries cover one to five materials.
	/// </summary>
	[SerializeField]
	 private float[] materialOffsetAngles = new float[]{0.0f, 90.0f, 0.0f, 0.0f, 0.0f};

	/// <summary>
	/// Materials lower on the ring get scales toward maxMaterialScale, and higher ones toward
	/// minMaterialScale.
	/// </summary>
	[SerializeField]
	 private float maxMaterialScale = 1.1f;
	
	[SerializeField]
	 private float minMaterialScale = 0.9f;

	[SerializeField]
	 private GameObject materialPrefab;
	#endregion members for monster position
	
	#region members for fusion result position
	[SerializeField]
	 private GameObject fusionEffectPivot;

	[SerializeField]
	GameObject[] fusionEffectPrefabs;

	private SsSprite fusionResultEffect = null;

	[SerializeField]
	 private GameObject fusionResultEffectPivot;

	[SerializeField]
	 private GameObject[] fusionResultEffectPrefabs;

	/// <summary>
	/// Compared against foregroundLayer.AnimFrame in Update.
	/// </summary>
	[SerializeField]
	private float fusionResultAppearFrame = 168;

	[SerializeField]
	private float levelBarAppearFrame = 176;

	private SsSprite levelBarLayer = null;

	[SerializeField]
	 private GameObject levelBarLayerPivot;

	[SerializeField]
	 private GameObject levelBarLayerPrefab;

	[SerializeField]
	 private GameObject expBar;

	/// <summary>
	/// Compared against levelBarLayer.AnimFrame, which counts from the level bar's own activation.
	/// </summary>
	[SerializeField]
	 private float levelBarContentsAppearFrame = 29;

	[SerializeField]
	 private GameUIDigitIndicatorController expIndicator;

	[SerializeField]
	 private UISysFontLabel levelLabel;

	/// <summary>
	/// X scale of expBar when its fill ratio is 1.
	/// </summary>
	[SerializeField]
	 private float expBarLength = 414;

	[SerializeField]
	 private float expIncreaseDuration = 1;

	/// <summary>
	/// The fields below hold the bar's progress. initialExp is the base experience, and the
	/// indicator's values are counted relative to it. currentLevelExp and nextLevelExp bound the
	/// current level's window of total experience.
	/// </summary>
	private string tableID;
	private int currentLevel;
	private int maxLevel;
	private int initialExp;
	private int currentExp;
	private int newExp;
	private int currentLevelExp;
	private int nextLevelExp;

	private SsSprite levelUpLayer = null;

	[SerializeField]
	 private GameObject levelUpLayerPivot;

	[SerializeField]
	 private GameObject levelUpLayerPrefab;
	
	/// <summary>
	/// Pending pause between level segments. DidPressOverlay stops it when the sequence is skipped.
	/// </summary>
	private ABGAction waitingNextLevelSequenceAnimation = null;
	[SerializeField]
	 private float nextLevelSequenceDelay = 0.3f;
	#endregion members for fusion result position

	#region members for background position
	private SsSprite backgroundLayer = null;
	
	[SerializeField]
	 private GameObject backgroundLayerPivot;

	[SerializeField]
	  private GameObject[] backgroundLayerPrefabs;
	#endregion members for background position

	#region members for monster info
	[SerializeField]
	private GameObject monsterInfoUIPrefab;

	[SerializeField]
	private GameObject monsterInfoUIPivot;
	
	private MonsterInfoUIController monsterInfoUI = null;

	private ABGAction waitingShowingMonsterInfoAnimation = null;
	[SerializeField]
	 private float showingMonsterInfoDelay = 0.3f;
	#endregion members for monster info

	private MonsterData baseMonsterData;
	private MonsterData newMonsterData;

	/// <summary>
	/// Set true once the fill starts. The first overlay press clears it, so the skip runs at most
	/// once.
	/// </summary>
	private bool		isInputEnabled		= false;

	void Start(){
	}

	void Update(){
		// SsSpriteは新インスペクタではAnimfpsプレイヤ基準でしか表示が更新されないためDisableで配置している
		// 表示タイミングは手動で制御する
		if(foregroundLayer != null){
			// Each layer is activated once, when the foreground first passes its frame. The
			// activeSelf check keeps the activation from repeating every frame.
			if(foregroundLayer.AnimFrame >= fusionResultAppearFrame &&
			   fusionResultEffect != null &&
			   !fusionResultEffect.gameObject.activeSelf){
				fusionResultEffect.gameObject.SetActive(true);
			}
			if(foregroundLayer.AnimFrame >= levelBarAppearFrame &&
			   levelBarLayer != null &&
			   !levelBarLayer.gameObject.activeSelf){
				levelBarLayer.gameObject.SetActive(true);
			}
		}

		if(levelBarLayer != null){
			// ShowLevelBarContents activates expBar, so the inactive check makes the fade-in start
			// only once.
			if(levelBarLayer.AnimFrame >= levelBarContentsAppearFrame){
				if(!expBar.gameObject.activeSelf){
					ShowLevelBarContents();
				}
			}
		}

		if(expIndicator.IsInProgress()){
			// The indicator counts experience gained since the start, so adding initialExp gives
			// the absolute value. With alignsMin true, a value equal to currentLevelExp draws an
			// empty bar.
			SetExpBarLength(initialExp + (int)expIndicator.GetCurrentValue(), true);
		}
	}
	
	/// <summary>
	/// materials must hold between one and materialOffsetAngles.Length ids. An empty array makes
	/// the angle lookup index -1.
	/// </summary>
	public void Initialize(MonsterData baseMonsterData, MonsterData newMonsterData, string[] materials, FusionResultType resultType){
		this.baseMonsterData = baseMonsterData;
		this.newMonsterData = newMonsterData;

		initialExp = baseMonsterData.mExperience;
		currentExp = initialExp;
		newExp = newMonsterData.mExperience;

		MonsterArchetype ma = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseMonsterData.mID);
		tableID = ma.mTNLTableID;
		maxLevel = ma.mMaxLevel;
		currentLevel = 1;
		currentLevelExp = 0;
		nextLevelExp = 0;

		// Walks the level table upward from level 1. Example: thresholds of 100 for level 2 and
		// 250 for level 3, with 180 exp, give level 2 and a window of 100 to 250. At maxLevel the
		// loop ends with nextLevelExp equal to currentLevelExp.
		while(currentLevel < maxLevel){
			nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(tableID, currentLevel + 1);

			if(currentExp < nextLevelExp){
				break;
			}

			currentLevel += 1;
			currentLevelExp = nextLevelExp;
		}

		GameObject foregroundLayerInstance = (GameObject)GameObject.Instantiate(foregroundLayerPrefab);
		foregroundLayerInstance.transform.parent = foregroundLayerPivot.transform;
		foregroundLayerInstance.transform.localScale = foregroundLayerPrefab.transform.localScale;
		foregroundLayerInstance.transform.localPosition = Vector3.zero;
		foregroundLayer = foregroundLayerInstance.GetComponent<SsSprite>();
		foregroundLayer.gameObject.SetActive(true);

		// The monster becomes a child of the transform that the "MonsterPivot" part provides,
		// offset by monsterOffset.
		SsPart monsterPivot = foregroundLayer.GetPart("MonsterPivot");
		Transform monsterTransform = monsterPivot.CreateTransform();

		GameObject monsterInstance = new GameObject();
		monsterInstance.transform.parent = monsterTransform;
		monsterInstance.transform.localPosition = monsterOffset;
		
		monsterTexture = monsterInstance.AddComponent<UITextureWithURL>();
		SetMonsterTexture(monsterTexture, baseMonsterData.mID);

		/// Parts名を利用して配置するとパーツが削除・名称変更されるとエラーになるが
		/// 限られたプロジェクト内の誰かが改修するという条件のため採用した
		SsPart materialLayoutTransform = foregroundLayer.GetPart("MaterialPivot");
		Transform materialTransform = materialLayoutTransform.CreateTransform();
		
		// Materials are spaced evenly around an ellipse, starting at 3π/2 (sin = -1) plus the
		// per-count offset. Example: two materials with a 90° offset start at 2π, giving one at x
		// = 200 and the next, after π, at x = -200.
		float angleOffset = 2.0f * Mathf.PI / materials.Length;
		float angle = Mathf.PI * 3.0f / 2.0f + materialOffsetAngles[materials.Length - 1] / 180.0f * Mathf.PI;
		
		for(int i = 0; i < materials.Length; i++){
			GameObject material = GameObject.Instantiate(materialPrefab) as GameObject;
			material.transform.parent = materialTransform;

			// sin = -1 maps to maxMaterialScale and sin = 1 to minMaterialScale. The z position
			// also follows sin, so lower materials sit at smaller z.
			float ratio = (maxMaterialScale - minMaterialScale) * (1 - Mathf.Sin(angle)) / 2 + minMaterialScale;
			material.transform.localScale = materialPrefab.transform.localScale * ratio;

			float x = Mathf.Cos(angle) * materialLayoutRadius.x;
			float y = Mathf.Sin(angle) * materialLayoutRadius.y;
			float z = Mathf.Sin(angle) * materialLayoutRadius.z;
			material.transform.localPosition = new Vector3(x, y, z) + materialOffset;
			
			// This local shadows the monsterTexture field and refers only to the texture inside
			// this material instance.
			UITextureWithURL monsterTexture = material.GetComponentInChildren<UITextureWithURL>();
			if(monsterTexture != null){
				string monsterId = materials[i];

				MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterId);

				// Larger monsters get a smaller parent scale so they fit the material frame.
				if(archetype.mMonsterSize == MonsterSize.Large){
					monsterTexture.transform.parent.localScale = Vector3.one * 0.6f;
				}
				else if(archetype.mMonsterSize == MonsterSize.Medium){
					monsterTexture.transform.parent.localScale = Vector3.one * 0.75f;
				}
				else{
					monsterTexture.transform.parent.localScale = Vector3.one * 0.8f;
				}

				monsterTexture.BeginLoadingImage(FileUtility.MonsterTextureURL(monsterId));
			}

			angle += angleOffset;
		}

		if(fusionEffectPrefabs[(int)resultType] != null){
			GameObject fusionEffectInstance = (GameObject)GameObject.Instantiate(fusionEffectPrefabs[(int)resultType]);
			fusionEffectInstance.transform.parent = fusionEffectPivot.transform;
			fusionEffectInstance.transform.localScale = fusionEffectPrefabs[(int)resultType].transform.localScale;
			fusionEffectInstance.transform.localPosition = Vector3.zero;
		}

		if(fusionResultEffectPrefabs[(int)resultType] != null){
			GameObject fusionResultEffectInstance = (GameObject)GameObject.Instantiate(fusionResultEffectPrefabs[(int)resultType]);
			fusionResultEffectInstance.transform.parent = fusionResultEffectPivot.transform;
			fusionResultEffectInstance.transform.localScale = fusionResultEffectPrefabs[(int)resultType].transform.localScale;
			fusionResultEffectInstance.transform.localPosition = Vector3.zero;
			fusionResultEffect = fusionResultEffectInstance.GetComponent<SsSprite>();
			// Kept inactive until Update sees the foreground reach fusionResultAppearFrame.
			fusionResultEffect.gameObject.SetActive(false);
		}
	
		GameObject levelBarLayerInstance = (GameObject)GameObject.Instantiate(levelBarLayerPrefab);
		levelBarLayerInstance.transform.parent = levelBarLayerPivot.transform;
		levelBarLayerInstance.transform.localScale = levelBarLayerPrefab.transform.localScale;
		levelBarLayerInstance.transform.localPosition = Vector3.zero;
		levelBarLayer = levelBarLayerInstance.GetComponent<SsSprite>();
		// Kept inactive until Update sees the foreground reach levelBarAppearFrame.
		levelBarLayer.gameObject.SetActive(false);
		
		// Unlike the two effect arrays, this entry is used without a null check.
		GameObject backgroundLayerInstance = (GameObject)GameObject.Instantiate(backgroundLayerPrefabs[(int)resultType]);
		backgroundLayerInstance.transform.parent = backgroundLayerPivot.transform;
		backgroundLayerInstance.transform.localScale = backgroundLayerPrefabs[(int)resultType].transform.localScale;
		backgroundLayerInstance.transform.localPosition = Vector3.zero;
		backgroundLayer = backgroundLayerInstance.GetComponent<SsSprite>();
		backgroundLayer.gameObject.SetActive(true);

		// The indicator shows gained experience, so it starts at 0 rather than at initialExp.
		expIndicator.SetValue(0.0f);

		// At maxLevel, alignsMin is false and the window is empty, so the bar is drawn full.
		SetExpBarLength(currentExp, currentLevel < maxLevel);
		levelLabel.Text = currentLevel.ToString();
		
		// Hidden until ShowLevelBarContents. expBar's active state is also the once-only flag that
		// Update checks.
		expBar.gameObject.SetActive(false);
		expIndicator.gameObject.SetActive(false);
		levelLabel.gameObject.SetActive(false);
		
		// 効果音再生
		if(AudioManager.GetInstance() != null){
			AudioManager.GetInstance().PlayJingle("Fusion");
		}
	}

	public void SetMonsterTexture(UITextureWithURL texture, string monsterID){
		if(texture == null){
			return;
		}

		MonsterArchetype baseMonsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterID);
		float scale = monsterTextureScales[(int)baseMonsterArchetype.mMonsterSize];
		texture.transform.parent.localScale = new Vector3(scale, scale, 1.0f);
		
		string textureURL = FileUtility.MonsterTextureURL(monsterID);
		texture.gameObject.SetActive(true);
		texture.BeginLoadingImage(textureURL);
	}

	#region methods for fusion result position
	/// <summary>
	/// Fades in the bar and label over 0.15 s. The first fill is then capped at nextLevelExp, so
	/// each fill segment stops at a level boundary.
	/// </summary>
	private void ShowLevelBarContents(){
		expBar.gameObject.SetActive(true);
		levelLabel.gameObject.SetActive(true);

		float duration = 0.15f;

		ABGSequence sequence = ABGActionSet.Action(ABGActionNGUITweenColorAlpha.Action(expBar.gameObject, duration, 0.0f, 1.0f),
		                                           ABGActionNGUITweenColorAlpha.Action(levelLabel.gameObject, duration, 0.0f, 1.0f));
		sequence.Play(delegate(){
			StartExpIncreasing(Mathf.Min(newExp, nextLevelExp));
		});
	}

	/// <summary>
	/// At maxLevel there is nothing to fill, so the sequence goes straight to the monster info.
	/// </summary>
	private void StartExpIncreasing(int toValue){
		if(currentLevel >= maxLevel){
			ShowMonsterInfo(showingMonsterInfoDelay);
			return;
		}

		isInputEnabled = true;

		expIndicator.gameObject.SetActive(true);
		
		float duration = 0.0f;
		// Duration scales with the share of the bar being filled. Example: with a window of 100 to
		// 250, currentExp 130 and toValue 250, the duration is 1 × (1 - 30/150) = 0.8 s. A toValue
		// of 200 instead gives 100/150 ≈ 0.67 s.
		if(toValue >= nextLevelExp){
			duration = expIncreaseDuration * (1.0f - ExpRateAgainstNextLevelExp(currentExp, true));
		}
		else{
			duration = expIncreaseDuration * ExpRateAgainstNextLevelExp(toValue, true);
		}

		expIndicator.didFinishDelegate = delegate() {
			DidFinishExpIncreasing();
		};
		// The target is relative to initialExp, matching how Update and DidFinishExpIncreasing
		// read the indicator back.
		expIndicator.StartProgress(duration, toValue - initialExp);
	}

	/// <summary>
	/// Reads the indicator's final value back into currentExp, so that a level reached exactly at
	/// the threshold counts as a level-up.
	/// </summary>
	private void DidFinishExpIncreasing(){
		currentExp = initialExp + (int)expIndicator.GetCurrentValue();
		SetExpBarLength(currentExp, false);

		if(currentExp >= nextLevelExp){
			currentLevel += 1;
			ShowLevelUp();
			
			// Moves on only while levels remain and gained experience is left. After the delay,
			// the window shifts up one level, and the bar redraws empty because currentExp now
			// equals currentLevelExp.
			if(currentLevel < maxLevel && currentExp < newExp){
				waitingNextLevelSequenceAnimation = ABGActionDelay.Action(nextLevelSequenceDelay).Play(delegate() {
					currentLevelExp = nextLevelExp;
					nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(tableID, currentLevel + 1);
					
					SetExpBarLength(currentExp, true);
					
					StartExpIncreasing(Mathf.Min(newExp, nextLevelExp));
				});
			}
			else{
				ShowMonsterInfo(showingMonsterInfoDelay);
			}
		}
		else{
			ShowMonsterInfo(showingMonsterInfoDelay);
		}
	}

	private float GetExpBarLength(int exp, bool alignsMin = false){
		return expBarLength * ExpRateAgainstNextLevelExp(exp, alignsMin);
	}

	private void SetExpBarLength(int exp, bool alignsMin = false){
		expBar.transform.localScale = new Vector3(GetExpBarLength(exp, alignsMin), expBar.transform.localScale.y, expBar.transform.localScale.z);
	}

	/// <summary>
	/// Example: with a window of 100 to 250, exp 175 gives 0.5. The ratio is not clamped, so exp
	/// 300 gives about 1.33.
	/// </summary>
	private float ExpRateAgainstNextLevelExp(int exp, bool alignsMin = false){
		// 経験値が0や、次のレベルまでの必要経験値が0の場合、alignsMinにより挙動が変わる。trueの場合は0、falseの場合は1を返される
		return nextLevelExp > currentLevelExp && exp > currentLevelExp ? (float)(exp - currentLevelExp) / (float)(nextLevelExp - currentLevelExp) : (alignsMin ? 0.0f : 1.0f);
	}

	/// <summary>
	/// Destroys any level-up layer still on screen so that back-to-back level-ups don't stack. The
	/// label then pops from scale 2 back to 1 with an elastic ease.
	/// </summary>
	private void ShowLevelUp(){
		if(levelUpLayer != null){
			GameObject.DestroyImmediate(levelUpLayer.gameObject);
		}
		
		levelLabel.Text = currentLevel.ToString();

		GameObject levelLabelGO = levelLabel.transform.parent.gameObject;
		levelLabelGO.transform.localScale = Vector3.one * 2;

		float duration = 0.15f;
		ABGActioniTween.Action(levelLabelGO, "ScaleTo", new object[]{"time", duration, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutElastic}).Play();

		GameObject levelUpLayerInstance = (GameObject)GameObject.Instantiate(levelUpLayerPrefab);
		levelUpLayerInstance.transform.parent = levelUpLayerPivot.transform;
		levelUpLayerInstance.transform.localScale = levelUpLayerPrefab.transform.localScale;
		levelUpLayerInstance.transform.localPosition = Vector3.zero;
		levelUpLayer = levelUpLayerInstance.GetComponent<SsSprite>();
		levelUpLayer.gameObject.SetActive (true);

		// The layer removes itself once its animation ends and clears the field, so the next
		// level-up starts fresh.
		levelUpLayer.AnimationFinished = delegate (SsSprite sender) {
			GameObject.DestroyImmediate (sender.gameObject);
			levelUpLayer = null;
		};

		MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(baseMonsterData.mID);
		// Sends one analytics event per level-up shown.
		FiveRocksUnity.FiveRocks.TrackEvent("アセット", "モンスターレベルアップ", "合成", baseMonsterData.mID + ":" + archetype.mName);

		// 効果音再生
		if(AudioManager.GetInstance() != null){
			AudioManager.GetInstance().PlayJingle("FusionLevelUp");
		}
	}

	/// <summary>
	/// Stops any pending show before scheduling a new one, so repeated calls lead to a single
	/// display. The info UI is created on first use and reused afterwards.
	/// </summary>
	private void ShowMonsterInfo(float delay = 0.0f){
		if(waitingShowingMonsterInfoAnimation != null){
			waitingShowingMonsterInfoAnimation.Stop();
		}

		waitingShowingMonsterInfoAnimation = ABGActionDelay.Action(delay).Play(delegate() {
			if(monsterInfoUI == null){
				GameObject monsterInfoUIInstance = (GameObject)GameObject.Instantiate(monsterInfoUIPrefab);
				monsterInfoUIInstance.transform.parent = monsterInfoUIPivot.transform;
				monsterInfoUIInstance.transform.localScale = monsterInfoUIPrefab.transform.localScale;
				monsterInfoUIInstance.transform.localPosition = Vector3.zero;
				monsterInfoUI = monsterInfoUIInstance.GetComponent<MonsterInfoUIController>();
				monsterInfoUI.Init();
				monsterInfoUI.mParentCallback = this.gameObject;
			}

			MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
			monsterInfoUI.EnableFavoriteButton(true);
			// The evolved-monster button is enabled only when the new monster's archetype names a
			// next evolution.
			monsterInfoUI.EnableEvolvedMonsterButton(!string.IsNullOrEmpty(archetype.mNextEvolutionID));

			monsterInfoUI.Show(baseMonsterData, newMonsterData);
			// After the info is shown, the awaken dialog runs and then the skill dialog.
			ShowAwakenEffect (0.3f);
		});
	}

	/// <summary>
	/// 覚醒演出
	/// </summary>
	/// <param name="delay">表示までの遅延秒数</param>
	private void ShowAwakenEffect(float delay = 0.0f){
		// 覚醒したか
		if( newMonsterData.awakenedCount > baseMonsterData.awakenedCount ){
			// Gains scale with the number of awakenings. Example: going from awakenedCount 1 to 3
			// adds 2 × awakenedHealth HP and 2 × awakenedAttack attack.
			int awakendCount = newMonsterData.awakenedCount - baseMonsterData.awakenedCount;
			MonsterArchetype archetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(newMonsterData.mID);
			int _health  = archetype.awakenedHealth * awakendCount;
			int _attack  = archetype.awakenedAttack * awakendCount;
			string _message = awakendCount > 1 ? string.Format("{0}回覚醒した！", awakendCount) : "覚醒した！";
			// 表示する
			RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Awakened);
			RewardDialogController.Show(
				_message,
				string.Format("HPが {0} 増えた！\n攻撃力が {1} 増えた！",_health,_attack), 
				true, 
				delay, 
				null, 
				 () => 
				{
					// When an awaken dialog is shown, the skill dialog is passed in its last
					// callback with no delay. Otherwise it gets the original delay directly.
					ShowSkillLevelUpEffect(0.0f);
				});	
		}else{
			ShowSkillLevelUpEffect(delay);	
		}
	 }

	/// <summary>
	/// スキルレベルアップ演出
	/// </summary>
	/// <param name="delay">表示までの遅延秒数</param>
	private void ShowSkillLevelUpEffect(float delay = 0.0f){
		// スキルレベルが上がったか
		if( newMonsterData.mActiveSkillLevel > baseMonsterData.mActiveSkillLevel ){
			// A dialog appears only when the active skill level rises. The stock increase shown is
			// the difference in skill level.
			string _mainText  = string.Format("スキルレベルが{0}になった！", newMonsterData.mActiveSkillLevel );
			string _subText  = string.Format("スキルのストック数が {0} 増えた！", newMonsterData.mActiveSkillLevel - baseMonsterData.mActiveSkillLevel );
			// 表示する
			RewardDialogController.GetInstance().SetType(RewardDialogController.Type.SkillLevelUp);
			RewardDialogController.Show(
				_mainText,
				_subText, 
				true, 
				delay, 
				null, 
				() => {});	
		}
	}

	/// <summary>
	/// Notifies the listener first, then destroys this controller's whole GameObject.
	/// </summary>
	private void CloseMonsterInfo() {
		if(didFinishDelegate != null) {
			didFinishDelegate();
		}
		
		GameObject.Destroy(this.gameObject);
	}
	#endregion methods for fusion result position

	/// <summary>
	/// Skips to the end: stops the counting and any pending level segment, then draws the final
	/// state.
	/// </summary>
	private void DidPressOverlay(){
		if(isInputEnabled == false) return;
		isInputEnabled = false;

		if(expIndicator.IsInProgress()){
			expIndicator.StopProgress();
		}

		if(waitingNextLevelSequenceAnimation != null){
			waitingNextLevelSequenceAnimation.Stop();
		}

		// The window comes from the final level in newMonsterData, not from stepping through the
		// table.
		currentLevelExp = MonsterManager.GetInstance().GetExpForLevel(tableID, newMonsterData.mLevel);
		nextLevelExp = MonsterManager.GetInstance().GetExpForLevel(tableID, newMonsterData.mLevel + 1);
		
		// Sets the indicator to the total gain and draws the bar with alignsMin false, so an empty
		// window shows as full.
		expIndicator.SetValue(newExp - initialExp);
		SetExpBarLength(newExp, false);

		// The level-up effect plays only if the animated level had not yet reached the final
		// level.
		if(currentLevel < newMonsterData.mLevel){
			currentLevel = newMonsterData.mLevel;
			ShowLevelUp();
		}
		
		// No delay here. ShowMonsterInfo cancels any show that is already scheduled, so the info
		// appears once.
		ShowMonsterInfo();
	}
}
