/*
 * PvP battle controller. It registers itself as the shared Labyrinth instance, so every state
 * reaches it through GetInstance. Start creates the network receiver, records the win streak and
 * enters PvPMainState, whose Init builds both teams and the background. The turn count is checked
 * against Lua's PvP.maxTurnCount to fire an event and to gate fog generation. Win and Lose let a
 * Lua event show dialogs before ExitPvpLabyrinth reports to the network layer. ShowPvpResult then
 * displays rewards and returns to the lobby.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using LitJson;

public class PvPLabyrinth : Labyrinth
{
	[SerializeField]
	bool isLoopDebug;
	
	[SerializeField]
	bool isSkillDisabled;
	
	/// <summary>
	/// Init clears this flag and AbortPvP sets it. The turn-prepare states read it through IsAbort
	/// to stop early.
	/// </summary>
	bool isAbort = false;
	
	[SerializeField]
	GameObject	pvpTeamPrefab;
	
	[SerializeField]
	GameObject	labyrinthGroup;
	
	[SerializeField]
	GameObject	opponentField;	
	
	[SerializeField]
	GameObject	playerField;		
	
	[SerializeField]
	UISysFontLabel	turnMessage;
	
	[SerializeField]
	public GameObject	fogPrefab;
	
	[SerializeField]
	public GameObject targetScope;
	
	[SerializeField]
	public GameObject readyObject;
	
	[SerializeField]
	public GameObject fightObject;
	
	[SerializeField]
	public GameObject YouWinObject;
	
	[SerializeField]
	public GameObject YourLossObject;
	
	[SerializeField]
	GameObject	backgroundPivot;
	
	[SerializeField]
	UITextureWithURL	backgroundTexture;
	
	[SerializeField]
	string				backgroundTextureName;
	
	[SerializeField]
	GameObject[]		backgroundEffects;
	
	/// <summary>
	/// Raised by IncTurn and shown in brackets in the turn message.
	/// </summary>
	int mTurnCount = 0;
		
	// PvP結果  
	public PvpResultType	pvpResultType;
	
	// 連勝記録
	int consecutiveWinAtStart;
	/// <summary>
	/// Multiplier derived from the streak at start, for example a 20 percent bonus gives 1.2.
	/// </summary>
	float consecutiveWinBonus;
	
	// プレイヤー/対戦相手 AIテスト
	public PvPTeam playerTeam;			
	public PvPTeam opponentTeam;
	/// <summary>
	/// Set by the turn-prepare states; the opponent prepare state sets it to opponentTeam.
	/// targetTeam is derived from it.
	/// </summary>
	public PvPTeam mCurrentTeam = null;
	
	/////////////////////////////////////////////////////////////////////////////
	
	/// <summary>
	/// DispProperty::isLoopDebug
	/// </summary>
	public bool IsLoopDebug ()
	{
		return isLoopDebug;
	}
	
	
	/// <summary>
	/// DispProperty::isSkillDisabled
	/// </summary>
	public bool IsSkillDisabled ()
	{
		return isSkillDisabled;
	}
	
	/// <summary>
	/// DispProperty::isAbort
	/// </summary>
	public bool IsAbort ()
	{
		return isAbort;
	}

	
	public float ConsecutiveWinBonus {
		get {
			return consecutiveWinBonus;
		}
	}
	
	
	
	/// <summary>
	/// DispPvPLabyrinth::GetTargetTeam
	/// </summary>
	public PvPTeam GetTargetTeam (PvPTeamId id)
	{
		// Returns the side opposite to id: the player id gives opponentTeam, and any other id
		// gives playerTeam.
		return id != playerTeam.teamId ? playerTeam : opponentTeam;
	}
	
	
	/// <summary>
	/// DispPvPLabyrinth::GetTeam
	/// </summary>
	public PvPTeam GetTeam (PvPTeamId id)
	{
		// Any id other than the player's maps to opponentTeam.
		return id == playerTeam.teamId ? playerTeam : opponentTeam;
	}
	
	public int turnCount {
		get {
			return mTurnCount;
		}
		
		set {
			mTurnCount = value;
		}
	}
	
	
	public PvPTeam currentTeam {
		get {
			return mCurrentTeam;
		}
		
		set {
			mCurrentTeam = value;
		}
	}
	
	public PvPTeam targetTeam {
		get {
			// currentTeam must be set before this is read.
			return GetTargetTeam (currentTeam.teamId);
		}		
	}
	
	/// <summary>
	/// DispPvPLabyrinth::HideField
	/// </summary>
	public void HideField ()
	{
	}
	
	
	/// <summary>
	/// DispPvPLabyrinth::ShowField
	/// </summary>
	public void ShowField ()
	{
	}
	
	
	/// <summary>
	/// DispPvPLabyrinth::GetInstance
	/// </summary>
	public static PvPLabyrinth GetInstance ()
	{
		// Casts Labyrinth's static instance, so this returns null if that instance is not a
		// PvPLabyrinth.
		return instance as PvPLabyrinth;
	}

	// Use this for initialization
	void Start ()
	{
		// Registration has to happen before any state calls GetInstance.
		Labyrinth.instance = this;
		
		// 1P/2Pネットワークデータ受信オブジェクト作成
		inGameNetworkObject = new GameObject ();
		inGameNetworkObject.name = "InGameNetworkObject";
		inGameNetworkObject.AddComponent<InGameNetworkManager> ();
		
		// Debug builds show the turn label and override Lua values: fog cost per skill point 1, 10
		// starting skill points for each side, and a test health multiplier of 50.
		if (AppInfo.isDebugMode) {
			turnMessage.gameObject.SetActive (true);
			PLLuaManager.GetInstance ().luaContext.DoString ("PvP.fogCostPerSkillPoint = 1");
			PLLuaManager.GetInstance ().luaContext.DoString ("PvP.initialPlayerSkillPoint = 10");
			PLLuaManager.GetInstance ().luaContext.DoString ("PvP.initialOpponentSkillPoint = 10");
			PLLuaManager.GetInstance ().luaContext.DoString ("_testPvpHealthMultiplier = function() return 50 end");
		}
		
		// 連勝記録
		consecutiveWinAtStart = AppInfo.consecutiveWin;
		AppInfo.consecutiveWin = 0;
		// A bonus percent of 20 gives 20 * 0.01 + 1 = 1.2.
		consecutiveWinBonus = AppInfo.GetConsecutiveWinBonusPercent (consecutiveWinAtStart) * 0.01f + 1f;
		AppInfo.consecutiveWin = 0;
		PLLuaManager.GetInstance ().RaiseEvent ("OnEnterToPvP");
			
		// PvPMainState calls Init, so the teams exist only after this transition.
		ChangeSubState ("PvPMainState");
	}
	
	// 消耗感を減らして対戦の読み合いを楽しんでもらう為FOW:
	public void IncTurn ()
	{
		// The event fires only on the increment that equals the maximum exactly, and only while
		// both teams still have live actors. With a maximum of 10 it fires on the tenth call. If
		// the value is missing, the default 0 is never matched.
		++turnCount;
		if (turnCount == PLLuaManager.GetInstance ().GetIntValue ("PvP.maxTurnCount", 0) && playerTeam.GetLivePvPActors ().Count > 0 && opponentTeam.GetLivePvPActors ().Count>0) {
			PLLuaManager.GetInstance ().RaiseEvent ("OnReachedToMaxTurn");
		}
	}
	
	
	public bool IsAbleToGenerateFog ()
	{
		// With a maximum of 10, turn counts 0 to 9 allow fog. If the value is missing, the default
		// 0 allows none.
		return turnCount < PLLuaManager.GetInstance ().GetIntValue ("PvP.maxTurnCount", 0);
	}
	
	/// <summary>
	/// DispPvPLabyrinth::SetTurnMessage
	/// </summary>
	public void SetTurnMessage (string message)
	{
		// For example "PvPIntroState[3]" when turnCount is 3.
		turnMessage.Text = message + "[" + turnCount.ToString () + "]";
	}
	
	/// <summary>
	/// DispPvPLabyrinth::AddTurnMessage
	/// </summary>
	public void AddTurnMessage (string message)
	{
		// Appends after the existing text, including the turn bracket.
		turnMessage.Text = turnMessage.Text + message;
	}
	
	
	public void InitializeBackground ()
	{
		string elementSuffix = string.Empty;
		string buffElementName = PLLuaManager.GetInstance ().GetStringValue ("PvP.stadiumBuffElement", string.Empty);
		
		// An empty name or "None" leaves the suffix empty, so the base texture name is used.
		if (!string.IsNullOrEmpty (buffElementName) && buffElementName != "None") {
			elementSuffix = "_" + buffElementName;
		}
		
		var imageURL = FileUtility.ResourceURL ("Textures", backgroundTextureName, elementSuffix, "jpg");
		
		backgroundTexture.gameObject.SetActive (true);
		
		// The object can still be inactive in the hierarchy when a parent is inactive. In that
		// case loading is left to the texture's awake, using the stored URL.
		if (backgroundTexture.gameObject.activeInHierarchy) {
			backgroundTexture.beginLoadingOnAwake = false;
			backgroundTexture.BeginLoadingImage (imageURL);
		}
		else {
			backgroundTexture.beginLoadingOnAwake = true;
			backgroundTexture.imageURL = imageURL;
		}
		
		// If Enum.Parse throws, for an empty or unknown name, id stays 0 and the first effect is
		// shown.
		int id = 0;
		try {
			id = (int)Enum.Parse (typeof (Element), buffElementName);
		}
		catch {}
		
		// The effect whose index equals the element's numeric value is active and all others are
		// off. No effect is active if id is outside the array.
		for (int i = 0; i < backgroundEffects.Length; i++) {
			backgroundEffects [i].SetActive (i == id);
		}
	}

		
	public void Init (Action didFinishDelegate = null)
	{
		// Reapplies the stored play speed to the UI.
		PvpInGameUIController.GetInstance ().SetPlaySpeedAtIndex (PvpInGameUIController.GetInstance ().playSpeedIndex);
		
		isAbort = false;
		
		HideField ();
		
		InitializeBackground ();
		
		// Resets exit progress from any earlier battle before new data is loaded.
		GetInGameNetworkManager ().ResetExitLabyrinthProgress ();

		// デバッグ用
		if ((PlayerPrefs.GetInt ("LoadLevelFromJSON") == 1) && (ProfileManager.GetInstance ().mJSONToLoad != null)) {
			mJSONLabyrinthData = JsonMapper.ToObject<JSONLabyrinthData> (ProfileManager.GetInstance ().mJSONToLoad);
			PlayerPrefs.SetInt ("LoadLevelFromJSON", 0);
			PlayerPrefs.Save ();
		}
		
		GameObject prefab;
		
		// 対戦相手/プレイヤーデータ初期化
		prefab = (GameObject)Instantiate (pvpTeamPrefab);
		opponentTeam = prefab.GetComponent<PvPTeam> ();
		opponentTeam.Init (opponentField, PvPTeamId.OpponentTeamId);
		opponentTeam.LoadOpponentData ();

		prefab = (GameObject)Instantiate (pvpTeamPrefab);
		playerTeam = prefab.GetComponent<PvPTeam> ();
		playerTeam.Init (playerField, PvPTeamId.PlayerTeamId);
		playerTeam.LoadPlayerData ();
		
		// 対戦状態UI更新
		PvpInGameUIController.GetInstance ().UpdatePlayerStatus ();
		PvpInGameUIController.GetInstance ().UpdateOpponentStatus ();		
		
		// 初期化アニメーションを待ったフェーズ移行
		if (didFinishDelegate != null) {
			didFinishDelegate ();
		}
		
		// The label is "vs NPC" when npclv_id is at least 1. Otherwise it compares rank_tmp: a
		// larger own value is logged as facing a higher ranker, any other value as facing a lower
		// ranker.
		FiveRocksUnity.FiveRocks.TrackEvent ("PvP","対戦開始", mJSONLabyrinthData.pvpOpponent.npclv_id >= 1 ? "NPCと対戦" : ProfileManager.GetInstance ().currentProfile.pvp.dailyranking.rank_tmp > mJSONLabyrinthData.pvpOpponent.pvp.dailyranking.rank_tmp ? "上位ランカーと対戦" : "下位ランカーと対戦");
	}
	
	/// <summary>
	/// DispPvPLabyrinth::Quit
	/// </summary>
	public void Quit ()
	{
		// Null checks let Quit run even if Init never created the teams.
		if (opponentTeam != null)
			opponentTeam.Quit ();
		if (playerTeam != null)
			playerTeam.Quit ();
	}
	
	/// <summary>
	/// DispPvPLabyrinth::ShowReadyMessage
	/// </summary>
	public float ShowReadyMessage ()
	{
		{
			// Ready slides from x = -600 to the centre in 0.5 s and then to +600 in 0.5 s.
			float animationTime = 1.0f;
			
			float slideOutDistance = 600;
			Vector3 originalPosition = readyObject.transform.localPosition;
			Vector3 fromPosition = new Vector3 (-slideOutDistance, originalPosition.y, originalPosition.z);
			Vector3 centerPosition = new Vector3 (0, originalPosition.y, originalPosition.z);
			Vector3 toPosition = new Vector3 (slideOutDistance, originalPosition.y, originalPosition.z);
			
			// The object is placed off screen before it is activated, so it never flashes at its
			// authored position.
			readyObject.transform.localPosition = fromPosition;
			readyObject.SetActive (true);
			
			ABGActionSequential.Action (new ABGAction[]{
				ABGActioniTween.Action (readyObject, "MoveTo", "time", animationTime / 2, "position", centerPosition, "islocal", true, "easetype", iTween.EaseType.easeOutQuint),
				ABGActioniTween.Action (readyObject, "MoveTo", "time", animationTime / 2, "position", toPosition, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
			}).Play (() => {
				readyObject.SetActive (false);
				
				// originalPosition is reused to hold fightObject's scale. fightObject starts at
				// scale 10 and shrinks toward one while its alpha fades in over 0.5 s.
				originalPosition = fightObject.transform.localScale;
				fromPosition = new Vector3 (10, 10, originalPosition.z);
				centerPosition = new Vector3 (originalPosition.x, originalPosition.y, originalPosition.z);
				
				fightObject.transform.localScale = fromPosition;
				fightObject.SetActive (true);
				
				ABGActionSet.Action (new ABGAction[]{
					ABGActionNGUITweenColorAlphaRecursive.Action (fightObject, animationTime / 2, 0.001f, 1f),
					ABGActioniTween.Action (fightObject, "ScaleTo", "time", 0.5f, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
				}).Play ();
				
				// fightObject is hidden 1 s after its animation starts.
				ABGActionDelay.Action (animationTime).Play (() => {
					fightObject.SetActive (false);
				});
			});
		}
		
		// Returns the fixed 1.0 s of the ready slide. The fight animation continues for another
		// second after that.
		return 1.0f;
	}
	
	
	public override bool IsPvp ()
	{
		return true;
	}
	
	/// <summary>
	/// DispPvPLabyrinth::Win
	/// </summary>
	public void Win ()
	{
		LoadingIndicator.GetInstance ().showTips = false;
		AudioManager.GetInstance ().FadeOutBGM (0.5f);
		AudioManager.GetInstance ().PlayJingle ("LabyrinthClear");
		
		// The clear BGM starts 3.7 s after the jingle begins.
		ABGActionDelay.Action (3.7f).Play (() => AudioManager.GetInstance ().PlayBGM ("BGM_LabyrinthClear"));
		
		ShowPvpResultUI (true);
		
		// Reports the win with the player's total damage, or 0 without a team, and shows the
		// server result.
		Action didFinishSceneEventDelegate = () => {
			ExitPvpLabyrinth ((result) => {
				ShowPvpResult (result);
			}, PvpResultType.Won, playerTeam != null ? playerTeam.TotalDamage : 0);
		};
		
		// The delegate is registered so a dialog opened by OnWinPvP can call it when it closes.
		// When RaiseEvent returns false, the delegate is cleared and run directly, so it still
		// runs exactly once.
		PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (didFinishSceneEventDelegate);
		// Restores the captured streak plus one, for example 3 becomes 4.
		AppInfo.consecutiveWin = consecutiveWinAtStart + 1;

		if (!PLLuaManager.GetInstance ().RaiseEvent ("OnWinPvP")) {
			PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (null);
			didFinishSceneEventDelegate ();
		}
	}
	
	
	public void Lose ()
	{
		LoadingIndicator.GetInstance ().showTips = false;
		AudioManager.GetInstance ().StopBGM ();
		AudioManager.GetInstance ().PlayBGM ("BGM_GameOver");
		
		ShowPvpResultUI (false);
		
		Action didFinishSceneEventDelegate = () => {
			ExitPvpLabyrinth ((result) => {
				ShowPvpResult (result);
			}, PvpResultType.Died, playerTeam != null ? playerTeam.TotalDamage : 0);
		};
		
		PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (didFinishSceneEventDelegate);
		
		// A loss leaves the streak at zero, the value it got in Start.
		AppInfo.consecutiveWin = 0;
		
		if (!PLLuaManager.GetInstance ().RaiseEvent ("OnLosePvP")) {
			PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (null);
			didFinishSceneEventDelegate ();
		}
	}
	
	
	public void ExitPvpLabyrinth (Action<LabyrinthResult> cb, PvpResultType pvpResultType, int damage)
	{
		// The network callback raises OnExitLabyrinth with the win flag, marks the labyrinth as
		// exited, clears serialized data and only then hands the result to cb.
		GetInGameNetworkManager ().ExitPvpLabyrinth ((result) => {
			PLLuaManager.GetInstance ().RaiseEvent ("OnExitLabyrinth", pvpResultType == PvpResultType.Won);
			mbExitLabyrinth = true;
			SerializeManager.GetInstance ().ClearData ();	
			
			cb (result);
		}, pvpResultType, damage);
	}
	
	
	public void ShowPvpResultUI (bool isVictory)
	{
		PvpInGameUIController.GetInstance ().ShowPvpResultUI (isVictory);
	}
	
	
	public void ShowPvpResult (LabyrinthResult result)
	{
		// && binds tighter than ||. Victory therefore needs pvpResult and either a won reward
		// block or an NPC reward.
		bool isVictory = result.pvpResult != null && (result.pvpResult.pvprewards != null && result.pvpResult.pvprewards.won != null || result.pvpResult.npc_reward != null);
		Action didFinishShowingResultDelegate = () => {
			Action didFinishSceneEventDelegate = () => {
				DidFinishShowingResult (isVictory);
			};
			
			PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (didFinishSceneEventDelegate);

			if (!PLLuaManager.GetInstance ().RaiseEvent ("OnFinishResult")) {
				PLLuaManager.GetInstance ().SetDidFinishDialogDelegate (null);
				didFinishSceneEventDelegate ();
			}
		};
		
		// The finish delegate runs before SetPvp(false). If no Lua handler runs, ReturnToLobby is
		// reached first.
		PvpInGameUIController.GetInstance ().ShowPvpResult (result, () => {
			didFinishShowingResultDelegate ();
			
			PvpDataMngr.GetInstance ().SetPvp (false);
		});
	}
	
	
	void DidFinishShowingResult (bool isVictory)
	{
		PreferencesManager.GetInstance ().SavePreferences ();
		InGameUIController.GetInstance ().ReturnToLobby ("JumpToPvpView", false);
	}
	
	
	/// <summary>
	/// DispPvPLabyrinth::AbortPvP
	/// </summary>
	public void AbortPvP ()
	{
		// Only sets the flag; the turn-prepare states act on it.
		isAbort = true;
	}
	
	
	void DidPressBackground ()
	{
		// Forwards a background tap to the state machine as EvTapScreen.
		GetInstance ().CallEvent (gameObject, "EvTapScreen");
	}

	/// <summary>
	/// DispPvPLabyrinth::mSelectTarget
	/// </summary>
	public override SelectTarget mSelectTarget {
		get {
			return _mSelectTarget;
		}
		set {
			_mSelectTarget = value;
		}
	}
	
	/// <summary>
	/// DispPvPLabyrinth::selectedGambit
	/// </summary>
	public override GambitCommand selectedGambit {
		get {
			return mSelectedGambitCallback;
		}
		set {
			// Only clearing to null cancels the current gambit; assigning a new one replaces it
			// without cancelling. The bare test uses UnityEngine.Object's implicit bool.
			if (value == null && mSelectedGambitCallback) {
				mSelectedGambitCallback.CancelGambit ();
			}

			mSelectedGambitCallback = value;
		}
	}

	/// <summary>
	/// DispPvPLabyrinth::ShowSkillWindow
	/// </summary>
	public override void ShowSkillWindow (bool inbOpen, GameObject inSender = null, bool inbOverrideAnimation = false)
	{
		SkillPanelController skillPanelController = mSkillWindow.GetComponent<SkillPanelController> ();
		
		// When opening, inSender must be given, because GetComponent is called on it directly.
		if (inbOpen) { // ウィンドウを開く
			// A sender without a PvPActor still shows the panel with its previous name and
			// description.
			if (inSender.GetComponent<PvPActor> () != null) {
				PvPActor actor = inSender.GetComponent<PvPActor> ();
				if (actor != null) {
					skillPanelController.SetSelectedMonster (actor);
					
					MonsterArchetype playerMonsterArchetype = MonsterManager.GetInstance ().GetMonsterArchetypeFromID (actor.monsterID);
					// The skill ID stands in for the name, with an empty description, when no
					// active skill matches.
					string skillName = playerMonsterArchetype.mActiveSkillID;
					string skillDescription = string.Empty;
					
					var activeSkill = SkillManager.GetInstance ().GetActiveSkillForID (playerMonsterArchetype.mActiveSkillID);
					if (activeSkill != null) {
						skillName = activeSkill.name;
						
						// The actor's own description is preferred over the skill's generic one.
						if (!string.IsNullOrEmpty (actor.activeSkillData.description_)) {
							skillDescription = actor.activeSkillData.description_;
						}
						else {
							skillDescription = activeSkill.description;
						}
					}
					
					skillPanelController.SetName (skillName);
					skillPanelController.SetDescription (skillDescription);
				}
			}
			
			skillPanelController.Show (true);
		} else {
			skillPanelController.Hide (true);
		}
	}
}
