/*
 * Shows bingo cards in one of three modes: Home pages through the fetched cards and lets the
 * player choose one to challenge, Pause shows only the active card, and Result draws the previous
 * state, stamps the newly opened cells one by one and then shows each line reward received. The
 * matching GetBingoDataFor call must fill m_cardDataList, and for Result the before and after
 * cards, before that mode starts, because drawing reads them. Only Home mode uses more than the
 * first BingoCard object; the other modes always draw into index 0.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ビンゴカード画面
/// Opened from the home tab (every card on offer, with the choice of the card to play), from the
/// pause menu (the active card only) and from the result screen (the cells just opened are
/// stamped one by one and the line rewards follow).
/// </summary>
public class BingoCardViewController : GameUIController {

	#region Member Variables

	/// <summary>ビンゴマスの一辺の数</summary>
	private const int				nBINGO_MASU_LINE			= 5;
	/// <summary>マスを押してから次のマスを押すまでの間隔</summary>
	private const float				fSTAMP_INTERVAL				= 0.4f;

	/// <summary>
	/// Set by the InitStart and ShowFromResult calls; it decides which BingoCard object is drawn
	/// into, which buttons show and how closing works.
	/// </summary>
	private enum eOpenMode
	{
		Home,
		Pause,
		Result,
	}

	/// <summary>ビンゴカード（m_nNumber順）</summary>
	[SerializeField]
	private BingoCard[]				m_bingoCards;
	[SerializeField]
	private UISysFontLabel			m_labelCardName;
	// カード切り替え
	[SerializeField]
	private GameObject				m_objPrevButton;
	[SerializeField]
	private GameObject				m_objNextButton;
	// 挑戦するカードの選択
	[SerializeField]
	private GameObject				m_objSelectButton;
	[SerializeField]
	private GameObject				m_objActiveMark;
	// ミッションウィンドウ
	[SerializeField]
	private GameObject				m_objMissionWindow;
	[SerializeField]
	private UISysFontLabel			m_labelMissionName;
	[SerializeField]
	private UISysFontLabel			m_labelMissionNote;
	[SerializeField]
	private UISysFontLabel			m_labelMissionClear;
	// テクスチャ
	[SerializeField]
	private string					m_strImageDirectory			= "Bingo";
	[SerializeField]
	private string					m_strCheckMarkFilename		= "BingoCheckmark";

	private GameUINavigationController	m_navigationUI;
	private eOpenMode				m_eOpenMode;
	/// <summary>
	/// Starts empty, so Show draws nothing until data arrives.
	/// </summary>
	private BingoCardData[]			m_cardDataList				= new BingoCardData[0];
	/// <summary>
	/// The index into m_cardDataList; in Home mode it is also the index of the BingoCard object
	/// used.
	/// </summary>
	private int						m_nCurrentCard;
	private Action					m_didCloseDelegate;

	// リザルト用
	private BingoCardData			m_prevCardData;
	private BingoCardData			m_newCardData;
	/// <summary>
	/// Shown one after another once the stamping ends; null means no reward dialogs.
	/// </summary>
	private BingoLineRewardJSON[]	m_receivedRewards;

	/// <summary>
	/// The stamping sequence while it runs; it is stopped on hide or destroy, so queued stamps do
	/// not touch a hidden view.
	/// </summary>
	private QUABERENAction			m_showingAnimation;

	#endregion // Member Variables

	void Start () {
	}

	void Update () {
	}

	void OnDestroy () {
		if( m_showingAnimation != null )
		{
			m_showingAnimation.Stop();
		}
	}

	#region GameUIController Methods

	/// <summary>
	/// The card is drawn here, once the view is active, because BingoCard looks up only active
	/// cells.
	/// </summary>
	public override void Show( bool animated, Action didFinishDelegate = null )
	{
		gameObject.SetActive( true );
		// With no card data at this index, only the base show runs.
		if( m_nCurrentCard < m_cardDataList.Length )
		{
			DrawCard( m_nCurrentCard );
		}
		base.Show( animated, didFinishDelegate );
	}

	public override void Hide( bool animated, Action didFinishDelegate = null )
	{
		if( m_showingAnimation != null )
		{
			m_showingAnimation.Stop();
			m_showingAnimation = null;
		}
		// 非表示のときはアニメーションしない
		if( !gameObject.activeSelf )
		{
			if( didFinishDelegate != null )
			{
				didFinishDelegate();
			}
			return;
		}
		// The GameObject is deactivated only after the base hide finishes, and IsHidden follows
		// activeSelf.
		base.Hide( animated, () => {
			gameObject.SetActive( false );
			if( didFinishDelegate != null )
			{
				didFinishDelegate();
			}
		} );
	}

	public override void HideToOppositeSide( bool animated, Action didFinishDelegate = null )
	{
		Hide( animated, didFinishDelegate );
	}

	public override bool IsHidden()
	{
		return !gameObject.activeSelf;
	}

	#endregion // GameUIController Methods

	#region Public Functions

	public void SetNavigationUI( GameUINavigationController navigationUI )
	{
		m_navigationUI = navigationUI;
	}

	public void Init()
	{
		InitializeLayout();
		// The mission window and the whole view start hidden.
		m_objMissionWindow.SetActive( false );
		gameObject.SetActive( false );
	}

	/// <summary>
	/// ホーム用データ取得：配信中のビンゴカード一覧
	/// </summary>
	public void GetBingoDataForHome( Action didSucceedDelegate, Action didFailDelegate )
	{
		BingoManager.GetInstance().GetBingoCardList(
			( BingoCardData[] cards ) => {
				// An empty or missing list shows an alert and reports failure only after OK is
				// pressed.
				if( cards == null || cards.Length < 1 )
				{
					QUABERENAlertView.Show( string.Empty, "挑戦できるビンゴカードがありません。", "OK", () => {
						if( AudioManager.GetInstance() != null )
						{
							AudioManager.GetInstance().PlaySE( "MenuConfirm" );
						}
						didFailDelegate();
					} );
					return;
				}
				m_cardDataList = cards;
				didSucceedDelegate();
			},
			didFailDelegate );
	}

	/// <summary>
	/// ポーズ用データ取得：挑戦中のビンゴカード
	/// </summary>
	public void GetBingoDataForPause( Action didSucceedDelegate, Action didFailDelegate )
	{
		// With no active card there is nothing to show in the pause menu.
		string cardID = BingoManager.GetInstance().activeCardID;
		if( string.IsNullOrEmpty( cardID ) )
		{
			didFailDelegate();
			return;
		}
		BingoManager.GetInstance().GetBingoCard( cardID,
			( BingoCardData card ) => {
				if( card == null )
				{
					didFailDelegate();
					return;
				}
				// The list holds only the active card, so index 0 is that card.
				m_cardDataList = new BingoCardData[] { card };
				didSucceedDelegate();
			},
			didFailDelegate,
			true );
	}

	/// <summary>
	/// リザルト用データ取得：今回開いたマスがあるときだけ成功
	/// </summary>
	public void GetBingoDataForResult( BingoCardData prevCardData, BingoCardData newCardData, BingoLineRewardJSON[] receivedRewards, Action didSucceedDelegate, Action didFailDelegate )
	{
		// Fails when either card is missing or no cell status differs between them, so the result
		// screen is skipped when nothing new opened.
		if( prevCardData == null || newCardData == null || newCardData.cells == null || newCardData.CompareCellsTo( prevCardData ).Length < 1 )
		{
			didFailDelegate();
			return;
		}
		m_prevCardData = prevCardData;
		m_newCardData = newCardData;
		m_receivedRewards = receivedRewards;
		// The old state is drawn first so that the stamps are added on top of it.
		m_cardDataList = new BingoCardData[] { prevCardData };
		didSucceedDelegate();
	}

	/// <summary>
	/// Starts at the active card: FindIndex gives -1 when no active card is in the list, and Max
	/// turns that into 0. This mode does not call Show itself.
	/// </summary>
	public void InitStartFromHome()
	{
		m_eOpenMode = eOpenMode.Home;
		m_didCloseDelegate = null;
		// 挑戦中のカードから表示する
		m_nCurrentCard = Mathf.Max( 0, Array.FindIndex( m_cardDataList, item => item.id == BingoManager.GetInstance().activeCardID ) );
	}

	public void InitStartFromPause( Action didCloseDelegate )
	{
		m_eOpenMode = eOpenMode.Pause;
		m_didCloseDelegate = didCloseDelegate;
		m_nCurrentCard = 0;
		// Pause mode shows at once; index 0 is the only card that GetBingoDataForPause stored.
		Show( true );
	}

	/// <summary>
	/// 前回の状態で表示し、今回開いたマスを順に押してから報酬を表示する
	/// </summary>
	public void ShowFromResult( Action didCloseDelegate )
	{
		m_eOpenMode = eOpenMode.Result;
		m_didCloseDelegate = didCloseDelegate;
		m_nCurrentCard = 0;
		// Every child collider is disabled so the view cannot be closed or used during stamping
		// and rewards; ShowReceivedRewards turns them back on at the end.
		EnableCloseInput( false );

		Show( true, () => {
			// The cells of the new card whose status differs from the old one, in the new card's
			// row order.
			BingoCellData[] openedCells = m_newCardData.CompareCellsTo( m_prevCardData );
			QUABERENActionSequential sequence = QUABERENActionSequential.Action();
			foreach( BingoCellData cell in openedCells )
			{
				BingoCellData openedCell = cell;
				// Each cell gets a pause and then a stamp: with three opened cells the stamps fall
				// at about 0.4, 0.8 and 1.2 seconds.
				sequence.AddAction( QUABERENActionDelay.Action( fSTAMP_INTERVAL ) );
				sequence.AddAction( QUABERENActionMethod.Action( () => {
					// Stamps the cell with its new status; only this call passes true as the last
					// argument, unlike the calls in DrawCard.
					m_bingoCards[0].SetCheckMark( GetMasuIndex( openedCell ), openedCell.status, GetMasuLabel( openedCell ), true );
				} ) );
			}
			m_showingAnimation = sequence.Play( () => {
				m_showingAnimation = null;
				// After stamping the list switches to the new data, so the mission windows show
				// the new state.
				m_cardDataList = new BingoCardData[] { m_newCardData };
				ShowReceivedRewards( 0 );
			} );
		} );
	}

	/// <summary>
	/// ミッションウィンドウ表示
	/// </summary>
	public void DrawMissionInfoWindow( int nCardNumber, int nMasuIdx )
	{
		// Only Home mode has more than one card; the other modes read card 0 whatever number the
		// cell sends.
		int nCard = ( m_eOpenMode == eOpenMode.Home ) ? nCardNumber : 0;
		if( nCard < 0 || nCard >= m_cardDataList.Length )
		{
			return;
		}
		// The index maps back to a 1-based (x, y); a position with no cell in the data shows
		// nothing.
		BingoCellData cell = GetCellAtMasuIndex( m_cardDataList[nCard], nMasuIdx );
		if( cell == null )
		{
			return;
		}
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "MenuConfirm" );
		}
		m_labelMissionName.Text		= ( cell.mission != null ) ? cell.mission.name : string.Empty;
		m_labelMissionNote.Text		= cell.note;
		m_labelMissionClear.Text	= ( cell.status == BingoCellStatus.Cleared ) ? "クリア" : "未達成";
		m_objMissionWindow.SetActive( true );
	}

	#endregion // Public Functions

	#region Private Functions

	/// <summary>
	/// カードの描画内容を更新
	/// </summary>
	private void DrawCard( int nCard )
	{
		// Any open mission window is closed when a card is redrawn.
		m_objMissionWindow.SetActive( false );

		for( int i = 0; i < m_bingoCards.Length; i++ )
		{
			// Only the BingoCard object for this card stays active; outside Home mode that is
			// object 0.
			m_bingoCards[i].gameObject.SetActive( i == ( ( m_eOpenMode == eOpenMode.Home ) ? nCard : 0 ) );
		}
		BingoCard bingoCard = m_bingoCards[( m_eOpenMode == eOpenMode.Home ) ? nCard : 0];
		// nCard indexes the data list, and in Home mode it also indexes m_bingoCards.
		BingoCardData cardData = m_cardDataList[nCard];

		// 挑戦中は有効期限、未挑戦は配信終了まで
		DateTime limit = cardData.isStarted ? cardData.expireDateTime : cardData.distributionEndDateTime;
		// The time left is the limit minus the local time now; an open-ended limit of MaxValue
		// turns the expiry display off just below.
		bingoCard.InitDsp( limit - DateTime.Now, bingoCard.transform.parent.gameObject );
		if( limit == DateTime.MaxValue )
		{
			bingoCard.IsYuukouKigenActive( false );
		}
		bingoCard.LoadingImage( m_strImageDirectory, cardData.cardID, m_strImageDirectory, m_strCheckMarkFilename );
		foreach( BingoCellData cell in cardData.cells )
		{
			int nMasuIdx = GetMasuIndex( cell );
			// Cells that fall outside the 25 positions are skipped; for example (x 1, y 6) gives
			// 25 and is not drawn.
			if( nMasuIdx >= 0 && nMasuIdx < nBINGO_MASU_LINE * nBINGO_MASU_LINE )
			{
				bingoCard.SetCheckMark( nMasuIdx, cell.status, GetMasuLabel( cell ) );
			}
		}

		m_labelCardName.Text = cardData.name;

		bool isActive = ( cardData.id == BingoManager.GetInstance().activeCardID );
		m_objActiveMark.SetActive( isActive );
		m_objSelectButton.SetActive( m_eOpenMode == eOpenMode.Home && !isActive );
		m_objPrevButton.SetActive( m_eOpenMode == eOpenMode.Home && nCard > 0 );
		// Next shows only while a further card exists in both arrays. Example: 3 cards and 5
		// objects give a minimum of 3, so Next shows on cards 0 and 1.
		m_objNextButton.SetActive( m_eOpenMode == eOpenMode.Home && nCard < Mathf.Min( m_cardDataList.Length, m_bingoCards.Length ) - 1 );
	}

	/// <summary>
	/// 座標は(1, 1)から。左上から行ごとに並ぶ
	/// </summary>
	private int GetMasuIndex( BingoCellData cell )
	{
		// Example: x 3 and y 2 give 2 + 1 x 5 = 7.
		return ( cell.x - 1 ) + ( cell.y - 1 ) * nBINGO_MASU_LINE;
	}

	private BingoCellData GetCellAtMasuIndex( BingoCardData cardData, int nMasuIdx )
	{
		// The inverse of GetMasuIndex: index 7 gives x = 7 % 5 + 1 = 3 and y = 7 / 5 + 1 = 2.
		return cardData.GetCellAt( nMasuIdx % nBINGO_MASU_LINE + 1, nMasuIdx / nBINGO_MASU_LINE + 1 );
	}

	private string GetMasuLabel( BingoCellData cell )
	{
		// The note takes precedence over the mission name; with neither, the label is empty.
		if( !string.IsNullOrEmpty( cell.note ) )
		{
			return cell.note;
		}
		return ( cell.mission != null && cell.mission.name != null ) ? cell.mission.name : string.Empty;
	}

	private void ShowReceivedRewards( int nIndex )
	{
		// Past the last reward, or with no rewards, the close input is enabled again and the chain
		// ends.
		if( m_receivedRewards == null || nIndex >= m_receivedRewards.Length )
		{
			EnableCloseInput( true );
			return;
		}
		BingoLineRewardJSON reward = m_receivedRewards[nIndex];
		RewardDialogController.GetInstance().SetType( RewardDialogController.Type.Normal );
		// Each dialog's close callback opens the next one, so the rewards appear one at a time in
		// array order.
		RewardDialogController.ShowWithContent( reward.content, true, "ビンゴ達成！", null, true, 0f, null, () => {
			ShowReceivedRewards( nIndex + 1 );
		} );
	}

	private void EnableCloseInput( bool isEnabled )
	{
		// Inactive children are included, so colliders under hidden objects are switched as well.
		foreach( Collider collider in GetComponentsInChildren<Collider>( true ) )
		{
			collider.enabled = isEnabled;
		}
	}

	private void Close()
	{
		// The delegate is cleared before hiding, so a second Close during the animation cannot
		// call it again.
		Action didCloseDelegate = m_didCloseDelegate;
		m_didCloseDelegate = null;
		Hide( true, () => {
			if( didCloseDelegate != null )
			{
				didCloseDelegate();
			}
		} );
	}

	#endregion // Private Functions

	#region delegate

	private void DidPressCloseButton()
	{
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "MenuCancel" );
		}
		// From Home the navigation controller pops this view; otherwise the view hides itself and
		// then calls the stored close delegate.
		if( m_eOpenMode == eOpenMode.Home && m_navigationUI != null )
		{
			m_navigationUI.PopUI( true );
		}
		else
		{
			Close();
		}
	}

	private void DidPressButtonNextCard()
	{
		// Bounded by both the data and the BingoCard arrays, because in Home mode the index picks
		// the object too.
		if( m_nCurrentCard + 1 >= Mathf.Min( m_cardDataList.Length, m_bingoCards.Length ) )
		{
			return;
		}
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "PageTurn" );
		}
		DrawCard( ++m_nCurrentCard );
	}

	private void DidPressButtonBeforeCard()
	{
		if( m_nCurrentCard <= 0 )
		{
			return;
		}
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "PageTurn" );
		}
		DrawCard( --m_nCurrentCard );
	}

	/// <summary>
	/// 表示中のカードに挑戦する
	/// </summary>
	private void DidPressSelectButton()
	{
		if( AudioManager.GetInstance() != null )
		{
			AudioManager.GetInstance().PlaySE( "MenuConfirm" );
		}
		// The index is captured now, so the reply updates the card that was chosen even if the
		// player pages away before it arrives.
		int nCard = m_nCurrentCard;
		BingoManager.GetInstance().SelectBingoCard( m_cardDataList[nCard].id,
			( BingoCardData card ) => {
				// A null reply leaves the view unchanged; the failure callback does nothing
				// either.
				if( card == null )
				{
					return;
				}
				m_cardDataList[nCard] = card;
				DrawCard( nCard );
				QUABERENAlertView.Show( string.Empty, "このビンゴカードに挑戦します。", "OK", () => {
					if( AudioManager.GetInstance() != null )
					{
						AudioManager.GetInstance().PlaySE( "MenuConfirm" );
					}
				} );
			},
			() => {
			} );
	}

	private void DidPressButtonMissionWindow()
	{
		m_objMissionWindow.SetActive( false );
	}

	#endregion // delegate
}
