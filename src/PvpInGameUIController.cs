/*
 * Drives the in-battle PvP HUD: the player and opponent status panels, the done button, the result
 * screen, the play-speed button and the auto-turn toggle. Calls that take a PvPTeamId go to the
 * player panel for PlayerTeamId and to the opponent panel for any other id. Play speed and
 * auto-turn are stored in the current profile's preferences. isInputEnabled, set through
 * EnableInput, gates both the speed and auto-turn buttons. Turn states reach this controller
 * through GetInstance, for example to wait on IsPopupHidden or to show the stun popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PvpInGameUIController : InGameUIController
{
	[SerializeField]
	private PvpStatusUIController	playerStatusUI;
	[SerializeField]
	private PvpStatusUIController	opponentStatusUI;

	[SerializeField]
	private GameObject				doneButton;
	/// <summary>
	/// The running done-button show or hide animation; both methods stop it before starting a new
	/// one.
	/// </summary>
	private ABGAction				showingDoneButtonAnimation;
	/// <summary>
	/// True only while an animated hide is running; the button is still active then, so
	/// ShowDoneButton checks this flag to allow showing it again.
	/// </summary>
	private bool					isHidingDoneButton;

	[SerializeField]
	private GameObject				actionSelectorPivot;
	[SerializeField]
	private GameObject				effectPivot;

	[SerializeField]
	private GameObject				pvpResultUIPrefab;
	[SerializeField]
	private GameObject				transporter;
	private PvpResultUIController	pvpResultUI;

	[SerializeField]
	private GameObject				playSpeedButton;
	[SerializeField]
	private float[]					playSpeeds;

	[SerializeField]
	private GameObject				autoTurnButton;
	[SerializeField]
	[Obsolete]
	private GameObject				autoSkillButton;

	/// <summary>
	/// Starts false, so speed and auto-turn presses are ignored until EnableInput(true) is called.
	/// </summary>
	private bool					isInputEnabled;

	public GameObject GetPlayerStatus()
	{
		return playerStatusUI.gameObject;
	}

	public GameObject GetOpponentStatus()
	{
		return opponentStatusUI.gameObject;
	}

	public GameObject GetActionSelectorPivot()
	{
		return actionSelectorPivot;
	}

	public GameObject GetEffectPivot()
	{
		return effectPivot;
	}

	public static PvpInGameUIController GetInstance()
	{
		// The as cast yields null when the shared instance is some other InGameUIController
		// subclass.
		return InGameUIController.sharedInstance as PvpInGameUIController;
	}

	private void Start()
	{
		// ステータス表示を隠す.
		playerStatusUI.Hide( false );
		opponentStatusUI.Hide( false );

		// 待機アニメーションをストップさせておく.
		LoadingIndicator.GetInstance().SetBehaviorForIdling();

		// 完了ボタンを非表示に
		HideDoneButton( false );

		// 自動で進むボタンを表示するかどうか決める
		UpdateAutoTurnButton();
	}

	private void Update()
	{
		CheckReturnToLobby();
	}

	/// <summary>
	/// ステータス表示(プレイヤー)
	/// </summary>
	public void ShowPvpPlayerStatus( bool animated )
	{
		playerStatusUI.Show( animated );
	}

	/// <summary>
	/// ステータス表示(相手)
	/// </summary>
	public void ShowPvpOpponentStatus( bool animated )
	{
		opponentStatusUI.Show( animated );
	}

	/// <summary>
	/// プレイヤーステータスを更新
	/// </summary>
	public void UpdatePlayerStatus()
	{
		playerStatusUI.SetUp( ProfileManager.GetInstance().currentProfile );
	}

	/// <summary>
	/// 相手ステータスを更新
	/// </summary>
	public void UpdateOpponentStatus()
	{
		opponentStatusUI.SetUp( PvPLabyrinth.GetInstance().mJSONLabyrinthData.pvpOpponent );
	}

	/// <summary>
	/// Skillポイントを設定する
	/// </summary>
	public void SetSkillPoints( PvPTeamId pvpTeamId, float value, bool withEffect = false )
	{
		if ( pvpTeamId == PvPTeamId.PlayerTeamId )
		{
			playerStatusUI.SetSkillPoints( value, withEffect );
		}
		else
		{
			opponentStatusUI.SetSkillPoints( value, withEffect );
		}
	}

	/// <summary>
	/// 控えモンスターを設定する
	/// </summary>
	public void SetUpSpareMonsters( PvPTeamId pvpTeamId, List<MonsterJSON> monsters )
	{
		if ( pvpTeamId == PvPTeamId.PlayerTeamId )
		{
			playerStatusUI.SetUpSpareMonsters( monsters );
		}
		else
		{
			opponentStatusUI.SetUpSpareMonsters( monsters );
		}
	}

	/// <summary>
	/// 控えモンスターを削除する
	/// </summary>
	public void RemoveSpareMonsterAtIndex( PvPTeamId pvpTeamId, int index )
	{
		if ( pvpTeamId == PvPTeamId.PlayerTeamId )
		{
			playerStatusUI.RemoveSpareMonsterAtIndex( index );
		}
		else
		{
			opponentStatusUI.RemoveSpareMonsterAtIndex( index );
		}
	}

	/// <summary>
	/// 完了ボタンの表示.
	/// </summary>
	public void ShowDoneButton( bool animated )
	{
		// An already visible button returns early unless a hide animation is still running.
		if ( doneButton.activeSelf && !isHidingDoneButton )
		{
			return;
		}
		// Stopping the previous animation keeps a half-finished hide tween from running alongside
		// the show tween.
		if ( showingDoneButtonAnimation != null )
		{
			showingDoneButtonAnimation.Stop();
		}
		isHidingDoneButton = false;
		doneButton.SetActive( true );
		var normalScale = Vector3.one;
		if ( animated )
		{
			// Fades to alpha 1 and scales back to (1, 1, 1) over 0.2 seconds with easeOutQuint;
			// the non-animated branch sets both at once.
			float displayingDuration = 0.2f;
			showingDoneButtonAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlphaRecursive.ActionTo( doneButton, displayingDuration, 1f ),
				ABGActioniTween.Action( doneButton, "ScaleTo", new object[]
				{
					"time", displayingDuration, "scale", normalScale, "islocal", true,
					"easetype", iTween.EaseType.easeOutQuint
				} )
			).Play();
		}
		else
		{
			GameUIUtility.SetAlphaRecursively( doneButton, 1f );
			doneButton.transform.localScale = normalScale;
		}
	}

	/// <summary>
	/// 完了ボタンの非表示.
	/// </summary>
	public void HideDoneButton( bool animated = true )
	{
		if ( !doneButton.activeSelf )
		{
			return;
		}
		if ( showingDoneButtonAnimation != null )
		{
			showingDoneButtonAnimation.Stop();
		}
		// Only an animated hide marks the button as hiding; its completion callback clears the
		// flag and deactivates the button.
		isHidingDoneButton = animated;
		// The hidden state is half scale on x and y at alpha 0.001, which ShowDoneButton restores
		// to full scale and alpha 1.
		var	smallScale = new Vector3( 0.5f, 0.5f, 1 );
		if ( animated )
		{
			float displayingDuration = 0.2f;
			showingDoneButtonAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlphaRecursive.ActionTo( doneButton, displayingDuration, 0.001f ),
				ABGActioniTween.Action( doneButton, "ScaleTo", new object[]
				{
					"time", displayingDuration, "scale", smallScale, "islocal", true,
					"easetype", iTween.EaseType.easeOutQuint
				} )
			).Play( () =>
			{
				isHidingDoneButton = false;
				doneButton.SetActive( false );
			} );
		}
		else
		{
			GameUIUtility.SetAlphaRecursively( doneButton, 0.001f );
			doneButton.transform.localScale = smallScale;
			doneButton.SetActive( false );
		}
	}

	/// <summary>
	/// 完了ボタンが押された
	/// </summary>
	private void DidPressDoneButton()
	{
		// The press is forwarded to the labyrinth as the EvPressDoneButton event, with this
		// controller's GameObject as the sender.
		PvPLabyrinth.GetInstance().CallEvent( gameObject, "EvPressDoneButton" );
	}

	/// <summary>
	/// PvP結果の表示
	/// </summary>
	public void ShowPvpResultUI( bool isVictory )
	{
		// The result UI is created on first use and reused afterwards. It is parented under
		// Contents of the object named TopAnchor. Assigning transform.parent keeps the world
		// transform, so the prefab's local scale and position are copied back afterwards.
		if ( pvpResultUI == null )
		{
			pvpResultUI = (GameObject.Instantiate( pvpResultUIPrefab ) as GameObject).GetComponent<PvpResultUIController>();
			pvpResultUI.transform.parent = UnityEngine.GameObject.Find( "TopAnchor" ).transform.Find( "Contents" );
			pvpResultUI.transform.localScale = pvpResultUIPrefab.transform.localScale;
			pvpResultUI.transform.localPosition = pvpResultUIPrefab.transform.localPosition;
		}
		pvpResultUI.Show( isVictory, true );
	}

	/// <summary>
	/// PvP結果の表示
	/// </summary>
	public void ShowPvpResult( LabyrinthResult result, Action didFinishShowingResultDelegate = null )
	{
		// 初回勝利の場合か -> ランクが違うならupdate/ranking が呼ばれた.
		bool isVictoryFirstly = (result.pvpResult.pvprewards != null && result.pvpResult.pvprewards.won != null)
									  || result.pvpResult.npc_reward != null;

		// pvpResultUI is created only by ShowPvpResultUI, so that method has to run first.
		// isVictoryFirstly is true when pvprewards has a non-null won, or when npc_reward is set;
		// with both null it is false.
		pvpResultUI.pvpRewards = result.pvpResult.pvprewards;
		pvpResultUI.npcReward = result.pvpResult.npc_reward;
		pvpResultUI.rankingResult = result.pvpResult.pvpdailyranking;
		pvpResultUI.opponentDetail = result.pvpResult.pvpopponent_detail;
		pvpResultUI.SetBingoRewards( result.prevBingoCardData, result.newBingoCardData, result.receivedBingoRewards );
		pvpResultUI.didFinishShowingResultDelegate = didFinishShowingResultDelegate;
		pvpResultUI.ShowResult( isVictoryFirstly );
	}

	/// <summary>
	/// ポップアップを表示する.
	/// </summary>
	public override void ShowPopup( string title, string message, float delay = 0.0f, float showingDuration = -1.0f, Action didCloseDelegate = null, bool forcesToShow = false, bool autoHide = true )
	{
		ShowPopupAt( PopupUIWindowPosition.Center, title, message, true, delay, showingDuration, didCloseDelegate, forcesToShow, autoHide );
	}

	public override void ShowPopupWithIcon( object iconData, string title, string message, float delay = 0.0f, float showingDuration = -1.0f, Action didCloseDelegate = null, bool forcesToShow = false, bool autoHide = true )
	{
		ShowPopupWithIconAt( iconData, PopupUIIconPosition.Left, PopupUIWindowPosition.Center, title, message, true, delay, showingDuration, didCloseDelegate, forcesToShow, autoHide);
	}

	/// <summary>
	/// 再生速度のインデックスを取得/設定.
	/// </summary>
	public int playSpeedIndex
	{
		// The index is stored in the current profile's preferences, not in this controller.
		get
		{
			return ProfileManager.GetInstance().currentProfile.preferences.pvpPlaySpeed;
		}
		set
		{
			ProfileManager.GetInstance().currentProfile.preferences.pvpPlaySpeed = value;
		}
	}

	/// <summary>
	/// 再生速度が押された.
	/// </summary>
	private void TogglePlaySpeed()
	{
		if ( !isInputEnabled )
		{
			return;
		}
		if ( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "MenuConfirm" );
		}
		// Wraps back to the first speed after the last one; with three speeds the index goes 0, 1,
		// 2, 0. playSpeeds needs at least one entry, or the modulo divides by zero.
		playSpeedIndex = (playSpeedIndex + 1) % playSpeeds.Length;
		SetPlaySpeedAtIndex( playSpeedIndex );
	}

	public void SetPlaySpeedAtIndex( int index )
	{
		// 再生速度.
		SetPlaySpeed( playSpeeds[ playSpeedIndex ] );
	}

	public void SetPlaySpeed( float speed )
	{
		// Time.timeScale also scales every WaitForSeconds used by the turn states, so their dialog
		// polls and delays get shorter at higher speeds.
		Time.timeScale = speed;

		// ボタンの見た目.
		for ( int ii = 0; ii < playSpeedButton.transform.childCount; ++ii )
		{
			// Only the child at playSpeedIndex stays active, so the button's children must be in
			// the same order as playSpeeds.
			playSpeedButton.transform.GetChild( ii ).gameObject.SetActive ( ii == playSpeedIndex );
		}
	}

	/// <summary>
	/// 対人戦を終了する.
	/// 相手に不戦勝表示
	/// </summary>
	private void AbortPvP()
	{
		// 再生速度を戻す.
		SetPlaySpeed( 1.0f );
		// Time scale is already back to 1 when the labyrinth handles the abort.
		PvPLabyrinth.GetInstance().AbortPvP();
	}

	/// <summary>
	/// 自動で進む状態かどうか取得/設定する
	/// </summary>
	public bool isAutoTurnEnabled
	{
		get
		{
			// Reads false whenever CanEnableAutoTurnButton is false, whatever the stored
			// preference; in that case the setter ignores writes and the preference stays
			// unchanged.
			return ProfileManager.GetInstance().currentProfile.preferences.pvpAutoTurn && CanEnableAutoTurnButton();
		}
		set
		{
			if ( CanEnableAutoTurnButton() == false )
			{
				return;
			}
			ProfileManager.GetInstance().currentProfile.preferences.pvpAutoTurn = value;
		}
	}

	/// <summary>
	/// 自動で進む状態切り替えボタンが押された
	/// </summary>
	private void DidPressAutoTurnButton()
	{
		if ( !isInputEnabled )
		{
			return;
		}
		if ( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "MenuConfirm" );
		}
		// The toggle reads the effective value, so when the button cannot be enabled the write is
		// dropped and nothing changes.
		isAutoTurnEnabled = !isAutoTurnEnabled;
		
		// 作戦会議中、自動ターンオンなら作戦会議を終了させる。
		// 自動ターンオフの場合は作戦会議中の表示を解除する。
		if ( PvPLabyrinth.GetInstance().playerTeam.IsMakingTactics )
		{
			if ( isAutoTurnEnabled )
			{
				PvPLabyrinth.GetInstance().playerTeam.PlanTurnActionsForActors();
			}
			else
			{
				// ターン決定完了.
				PvPLabyrinth.GetInstance().CallEvent( this.gameObject, "EvTapScreen" );
			}
		}

		UpdateAutoTurnButton();
	}

	/// <summary>
	/// 自動で進める状態切り替えボタンの表示を更新する.
	/// </summary>
	public void UpdateAutoTurnButton()
	{
		// The button is shown only while CanEnableAutoTurnButton holds; child 0 is the off look
		// and child 1 the on look, and any further children stay hidden.
		autoTurnButton.SetActive( CanEnableAutoTurnButton() );

		for ( int ii = 0; ii < autoTurnButton.transform.childCount; ++ii )
		{
			autoTurnButton.transform.GetChild( ii ).gameObject.SetActive (
				(isAutoTurnEnabled == false && ii == 0) || (isAutoTurnEnabled == true && ii == 1)
			);
		}
	}

	/// <summary>
	/// PvPLabyrinth's bool conversion makes this false when no labyrinth exists. Otherwise it is
	/// true from turnCount 1 onward, or at any turn while the opponent team is current; at
	/// turnCount 0 with the player team current it is false.
	/// </summary>
	public bool CanEnableAutoTurnButton()
	{
		// 1ターン目を超えたら何もしない 　（common jsonを上書きするので）
        // ただし、防衛側は行動選択しないので、「1ターン目を超えたら」をかけると、2ターン目に適用されてしまうので「1ターン目を超えたら」をやめている
        return PvPLabyrinth.GetInstance() && ( PvPLabyrinth.GetInstance().turnCount >= 1 || PvPLabyrinth.GetInstance().mCurrentTeam.teamId == PvPTeamId.OpponentTeamId);
	}


	/// <summary>
	/// 自動スキル発動を取得/設定
	/// </summary>
	[Obsolete]
	public bool isAutoSkillEnabled
	{
		get
		{
			// Unlike isAutoTurnEnabled, this preference is read and written with no turn or team
			// condition.
			return ProfileManager.GetInstance().currentProfile.preferences.pvpAutoSkill;
		}
		set
		{
			ProfileManager.GetInstance().currentProfile.preferences.pvpAutoSkill = value;
		}
	}

	/// <summary>
	/// 自動スキル発動切り替えボタンが押された
	/// </summary>
	[Obsolete]
	private void DidPressAutoSkillButton()
	{
		if ( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "MenuConfirm" );
		}
		isAutoSkillEnabled = !isAutoSkillEnabled;
		UpdateAutoSkillButton();
	}

	/// <summary>
	/// 自動スキル発動切り替えボタンの表示を更新する.
	/// </summary>
	[Obsolete]
	private void UpdateAutoSkillButton()
	{
		// Uses the same two-child off/on layout as the auto-turn button.
		for ( int ii = 0; ii < autoSkillButton.transform.childCount; ++ii )
		{
			autoSkillButton.transform.GetChild( ii ).gameObject.SetActive (
				(isAutoSkillEnabled == false && ii == 0) || (isAutoSkillEnabled == true && ii == 1)
			);
		}
	}

	public void EnableInput ( bool isEnabled )
	{
		isInputEnabled = isEnabled;
	}
}
