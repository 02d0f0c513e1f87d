/*
 * Drives one 5×5 bingo card on screen. InitDsp must run first. It finds the 25 active cell objects
 * and each cell's check mark and label among the children, shows the remaining time, and stores
 * the card container that the position helpers use. LoadingImage then starts the texture
 * downloads, and a shared counter raises the loaded flag once 25 check-mark loads have finished.
 * SetCheckMark updates one cell and can play a single scale animation at a time. Per-cell press
 * handlers pass the card number and cell index to the parent controller.
 */
using System;
using UnityEngine;

/// <summary>
/// ビンゴカード
/// </summary>
public class BingoCard : MonoBehaviour {

	#region Member Variables

	/// <summary>ビンゴマスの数</summary>
	private const int				nBINGO_MASU_MAX				= 25;			// マジックナンバー
	/// <summary>無期限</summary>
	public const int				nYUUKOU_KIGEN_NOTHING		= -1;

	// ビンゴカードのテクスチャ
	[SerializeField]
	private UITextureWithURL		m_texBingoCard;
	// 残り期間の表示ラベル
	[SerializeField]
	private UISysFontLabel			m_labelRemainingTime;

	/// <summary>ビンゴカード番号</summary>
	[SerializeField]
	private int						m_nNumber;

	/// <summary>
	/// Receives cell presses; when it is null, presses are ignored.
	/// </summary>
	[SerializeField]
	private BingoCardViewController	m_classParent;

	/// <summary>自ビンゴカードのコンテナを保持しておく</summary>
	private GameObject				m_objBingoCardContainer			= null;
	/// <summary>ビンゴマスのコンテナを保持しておく</summary>
	private GameObject				m_objBingoMasuContainer			= null;

	/// <summary>ビンゴマス</summary>
	private GameObject[]			m_objListBingoMasu				= new GameObject[nBINGO_MASU_MAX];
	/// <summary>ビンゴチェックマーク</summary>
	private GameObject[]			m_objListBingoCheckMark			= new GameObject[nBINGO_MASU_MAX];
	/// <summary>ビンゴラベル</summary>
	private GameObject[]			m_objListBingoLabel				= new GameObject[nBINGO_MASU_MAX];

	/// <summary>ロード済み回数</summary>
	private int						m_nLoadCnt;
	/// <summary>ロード済みフラグ</summary>
	private bool					m_bLoadEnd;

	/// <summary>
	/// The cell scale animation that is currently running, or null. Keeping it lets a new animation
	/// stop the previous one, and the completion callback clears it.
	/// </summary>
	private ABGAction				m_showingBingoMasu;

	#endregion // Member Variables

	void Start () {
	}
	
	void Update () {
	}

	#region Public Functions

	/// <summary>
	/// 表示組み立て
	/// </summary>
	public void InitDsp(
		TimeSpan			time,
		GameObject			objBingoCardContainer)
	{
		int		i = 0;

		// Only active descendants are returned, and the card itself is included. Exactly 25 active
		// objects named BingoMasu are needed: a 26th throws IndexOutOfRangeException, and fewer
		// leave null slots that the next loop dereferences. Slot order follows hierarchy order.
		Transform[]	f = this.gameObject.GetComponentsInChildren<Transform>( false );

		foreach( Transform x in f )
		{	// ビンゴマス重複解消
			if( x.name == "BingoMasu" )
			{
				m_objListBingoMasu[i] = x.gameObject;
				i++;
			}
			else if( x.name == "BingoMasuContainer" )
			{
				m_objBingoMasuContainer = x.gameObject;
			}
		}
		// Searches each cell's active descendants; if several share a name, the last one found
		// wins.
		for( i=0; i<nBINGO_MASU_MAX; i++ )
		{
			Transform[]	g = m_objListBingoMasu[i].GetComponentsInChildren<Transform>( false );

			foreach( Transform y in g )
			{	// チェックマーク、ラベル設定
				if( y.name == "BingoCheckmark" )
				{
					m_objListBingoCheckMark[i] = y.gameObject;
				}
				if( y.name == "Label" )
				{
					m_objListBingoLabel[i] = y.gameObject;
				}
			}
		}

		SetYuukouKigen( time );

		// Until this is set, GetMasuLocalPositionBase0 throws NullReferenceException.
		m_objBingoCardContainer = objBingoCardContainer;
	}

	/// <summary>
	/// 期間設定
	/// </summary>
	public void SetYuukouKigen(
		TimeSpan		time )
	{
		string		strNokoriJikan;

		// Shows the largest nonzero unit only. For example, 1 day 5 h gives "1日", 3 h 40 m gives
		// "3時間", and 45 m gives "45分". A negative span falls through to minutes, so −30 m shows
		// "-30分".
		if( time.Days > 0 )
		{	// 日がある場合は日数で表示
			strNokoriJikan = string.Format( "{0}日", time.Days );
		}
		else if( time.Hours > 0 )
		{	// 時間(HHのみ)
			strNokoriJikan = string.Format( "{0}時間", time.Hours );
		}
		else
		{	// ない場合は分で表示
			strNokoriJikan = string.Format( "{0}分", time.Minutes );
		}

		m_labelRemainingTime.Text	= strNokoriJikan;
		// Setting a time always makes the label visible again, even if it was hidden before.
		IsYuukouKigenActive( true );
	}

	/// <summary>
	/// 旬期限表示切替
	/// </summary>
	/// <param name="isActive">true:表示する false:非表示</param>
	public void IsYuukouKigenActive( bool isActive )
	{
		m_labelRemainingTime.gameObject.SetActive( isActive );
	}

	/// <summary>
	/// ビンゴテクスチャをロードする
	/// </summary>
	public void LoadingImage(
		string				dirCard,
		string				filenameCard,
		string				dirCheckMark,
		string				filenameCheckMark )
	{
		string						strCardURL	= FileUtility.ResourceURL(
			dirCard,
			filenameCard,
			string.Empty,
			"png" );

		m_texBingoCard.BeginLoadingImage( strCardURL, null );

		for( int i=0; i<nBINGO_MASU_MAX; i++ )
		{
			// Builds the same URL for every cell, so all 25 check marks share one image.
			string					strMarkURL	= FileUtility.ResourceURL(
				dirCheckMark,
				filenameCheckMark,
				string.Empty,
				"png" );

			UITextureWithURL		texMark		= m_objListBingoCheckMark[i].GetComponent<UITextureWithURL>();
			// Every check mark is activated here. SetCheckMark later hides the marks of cells that
			// are not cleared.
			m_objListBingoCheckMark[i].SetActive( true );

			// Only check-mark loads report back; the card texture gets a null callback, so the
			// loaded flag tracks the 25 check marks alone.
			texMark.BeginLoadingImage( strMarkURL, didFinishLoadingImage );
		}
	}

	/// <summary>
	/// The counter is never reset, so once it reaches 25 the flag stays true, even across later
	/// LoadingImage calls.
	/// </summary>
	private void didFinishLoadingImage()
	{
		// 今までロードした数にプラス１（いまロードした一枚）
		if( ++m_nLoadCnt >= nBINGO_MASU_MAX )
		{
			m_bLoadEnd = true;
		}
	}

	/// <summary>
	/// ロード完了状態取得
	/// </summary>
	/// <returns>false:NO true:YES</returns>
	public bool IsLoadingEnd()
	{
		return m_bLoadEnd;
	}

	/// <summary>
	/// ビンゴマスのステータスに応じてチェックマークを表示し、ラベルを設定する
	/// </summary>
	/// <param name="nMasuIdx">ビンゴマス  インデックス番号</param>
	/// <param name="eStatus">ビンゴマスのステータス</param>
	/// <param name="strLabel">ビンゴマスのラベル文字列</param>
	/// <param name="isAnime">ビンゴマスを拡大アニメーションで表示するかどうか</param>
	public void SetCheckMark(
		int nMasuIdx,
		BingoCellStatus eStatus,
		string strLabel,
		bool isAnime = false )
	{
		// The mark shows only for Cleared; any other status hides it.
		m_objListBingoCheckMark[nMasuIdx].SetActive( eStatus == BingoCellStatus.Cleared ? true : false );
		m_objListBingoLabel[nMasuIdx].GetComponent<UISysFontLabel>().Text	= strLabel;

		// チェックマークの表示の後に実行する
		if( isAnime )
		{
			// Stops the running animation so that only one cell animates at a time.
			if( m_showingBingoMasu != null )
			{
				m_showingBingoMasu.Stop();
				m_showingBingoMasu = null;
			}
			
			// Scales the cell from zero to full size over 0.2 s with ease-out, then clears the
			// field when the animation finishes.
			m_showingBingoMasu = ABGActionNGUITweenScale
				.Action( m_objListBingoMasu[nMasuIdx], 0.2f, Vector3.zero, Vector3.one, UITweener.Method.EaseOut )
				.Play( () => m_showingBingoMasu = null );
		}
	}

	/// <summary>
	/// w/コンテナ中の、ビンゴマスの位置を取得する
	/// </summary>
	/// <param name="nMasuIdx">ビンゴマスのインデックス</param>
	/// <returns>w/コンテナ中のビンゴマス位置Ｐ</returns>
	public Vector3 GetMasuLocalPosition(
		int					nMasuIdx )
	{
		// The position is relative to the cell's direct parent.
		return m_objListBingoMasu[nMasuIdx].transform.localPosition;
	}

	/// <summary>
	/// 自ビンゴカード、w/自コンテナ中のビンゴマスの位置取得
	/// </summary>
	/// <param name="nMasuIdx">ビンゴマスのインデックス</param>
	/// <returns>自ビンゴカードの原点から、ビンゴマスの位置</returns>
	public Vector3 GetMasuLocalPositionBase0(
		int					nMasuIdx )
	{
		Vector3				v;

		// Adds three raw local offsets, which assumes the parents are neither rotated nor scaled.
		// For example, cell (10,20,0) plus masu container (0,-50,0) plus card container (100,0,0)
		// gives (110,-30,0).
		v	= GetMasuLocalPosition(nMasuIdx);
		v	+= GetBingoMasuContainerPosition();
		v	+= m_objBingoCardContainer.transform.localPosition;

		return v;
	}

	public Vector3 GetBingoMasuContainerPosition()
	{
		// This is null when InitDsp found no BingoMasuContainer, so the offset is zero.
		if( m_objBingoMasuContainer != null )
		{
			return		m_objBingoMasuContainer.transform.localPosition;
		}
		return	new Vector3( 0.0f, 0.0f, 0.0f );
	}

	private void setPressBingoMasu( int nIdx )
	{
		if( m_classParent != null )
		{
			// Passes the card number along so that the parent can tell which card the cell belongs
			// to.
			m_classParent.DrawMissionInfoWindow(
				m_nNumber,			// デリゲートからの配信のため、引き継ぎ
				nIdx );
		}
	}

	#region delegate
	/// <summary>
	/// ビンゴマスが押下された
	/// 末尾の番号は対象ビンゴマスのインデックス番号
	/// </summary>
	private void DidPressBingoMasu_00()						{ this.setPressBingoMasu( 0 ); }
	private void DidPressBingoMasu_01()						{ this.setPressBingoMasu( 1 ); }
	private void DidPressBingoMasu_02()						{ this.setPressBingoMasu( 2 ); }
	private void DidPressBingoMasu_03()						{ this.setPressBingoMasu( 3 ); }
	private void DidPressBingoMasu_04()						{ this.setPressBingoMasu( 4 ); }
	private void DidPressBingoMasu_05()						{ this.setPressBingoMasu( 5 ); }
	private void DidPressBingoMasu_06()						{ this.setPressBingoMasu( 6 ); }
	private void DidPressBingoMasu_07()						{ this.setPressBingoMasu( 7 ); }
	private void DidPressBingoMasu_08()						{ this.setPressBingoMasu( 8 ); }
	private void DidPressBingoMasu_09()						{ this.setPressBingoMasu( 9 ); }
	private void DidPressBingoMasu_10()						{ this.setPressBingoMasu( 10 ); }
	private void DidPressBingoMasu_11()						{ this.setPressBingoMasu( 11 ); }
	private void DidPressBingoMasu_12()						{ this.setPressBingoMasu( 12 ); }
	private void DidPressBingoMasu_13()						{ this.setPressBingoMasu( 13 ); }
	private void DidPressBingoMasu_14()						{ this.setPressBingoMasu( 14 ); }
	private void DidPressBingoMasu_15()						{ this.setPressBingoMasu( 15 ); }
	private void DidPressBingoMasu_16()						{ this.setPressBingoMasu( 16 ); }
	private void DidPressBingoMasu_17()						{ this.setPressBingoMasu( 17 ); }
	private void DidPressBingoMasu_18()						{ this.setPressBingoMasu( 18 ); }
	private void DidPressBingoMasu_19()						{ this.setPressBingoMasu( 19 ); }
	private void DidPressBingoMasu_20()						{ this.setPressBingoMasu( 20 ); }
	private void DidPressBingoMasu_21()						{ this.setPressBingoMasu( 21 ); }
	private void DidPressBingoMasu_22()						{ this.setPressBingoMasu( 22 ); }
	private void DidPressBingoMasu_23()						{ this.setPressBingoMasu( 23 ); }
	/// <summary>
	/// Index 24 is the last cell, nBINGO_MASU_MAX − 1.
	/// </summary>
	private void DidPressBingoMasu_24()						{ this.setPressBingoMasu( 24 ); }
	#endregion	// delegate

	#endregion	// Public Functions
}
