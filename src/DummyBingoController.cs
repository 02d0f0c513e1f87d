/*
 * Shows one of three fixed sample bingo cards of 25 cells each, and lets buttons flip between the
 * cards and open a mission window for a cell. Start builds the data for every card, stores the
 * cards in m_cardList and draws card 0. Only updateCardDsp points m_cardData at the current card
 * and refreshes the sprites and the card label. The page handlers move m_nCardNum with wrap-around
 * and redraw. Each cell handler passes its index to setPressOverlayCard, which reads whatever card
 * m_cardData currently holds.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ダミービンゴコントローラー
/// </summary>
public class DummyBingoController : MonoBehaviour
{
	/// <summary>
	/// Both sprite arrays are indexed by cell 0 to 24, so each needs at least 25 entries, and every
	/// entry must carry a UISprite.
	/// </summary>
	[SerializeField]
	GameObject[]		m_objListBingoBase	= null;
	[SerializeField]
	GameObject[]		m_objListBingoRed	= null;
	[SerializeField]
	GameObject			m_objPanelMissionWindow	= null;
	[SerializeField]
	UISysFontLabel		m_labelMissionName	= null;
	[SerializeField]
	UISysFontLabel		m_labelMissionClear	= null;
	[SerializeField]
	UISysFontLabel		m_labelMissionCardNum	= null;

	/// <summary>
	/// Index of the shown card in m_cardList; the two page buttons keep it in the range 0 to
	/// nBINGO_CARD_MAX-1.
	/// </summary>
	int					m_nCardNum			= 0;

	const int			nBINGO_CARD_MAX			= 3;
	const int			nBINGO_CARD_PARTS_MAX	= 25;
	/// <summary>
	/// Cell 12 is the middle of the 25 cells; it always draws the Center sprite, and every sample
	/// card marks it clear.
	/// </summary>
	const int			nBINGO_CARD_PARTS_CENTER= 12;

	List<structDummyBingoCardParts[]>
						m_cardList		= new List<structDummyBingoCardParts[]>();
	/// <summary>
	/// Once updateCardDsp has run, this refers to the array in m_cardList at m_nCardNum; before
	/// that it is a separate array of default parts, none of them clear.
	/// </summary>
	structDummyBingoCardParts[]
						m_cardData		= new structDummyBingoCardParts[nBINGO_CARD_PARTS_MAX];
	structDummyBingoCardParts[]
						m_cardData_0	= new structDummyBingoCardParts[nBINGO_CARD_PARTS_MAX];
	structDummyBingoCardParts[]
						m_cardData_1	= new structDummyBingoCardParts[nBINGO_CARD_PARTS_MAX];
	structDummyBingoCardParts[]
						m_cardData_2	= new structDummyBingoCardParts[nBINGO_CARD_PARTS_MAX];

	/// <summary>
	/// Holds one sprite name per eMissionType value below Max; Start fills it.
	/// </summary>
	string[]			m_strMissionType	= new string[(int)eMissionType.Max];

	void Start()
	{
		m_strMissionType[(int)eMissionType.Water]		= "AttributeWater";
		m_strMissionType[(int)eMissionType.Green]		= "AttributeGreen";
		m_strMissionType[(int)eMissionType.LightLight]	= "AttributeLight";
		m_strMissionType[(int)eMissionType.Dark]		= "AttributeDark";
		m_strMissionType[(int)eMissionType.Fire]		= "AttributeFire";
		m_strMissionType[(int)eMissionType.Center]		= "TipsQuene";

		// setData is called on the array element itself, so the struct stored in the array is
		// changed in place, not a copy of it.
		for (int jj = 0; jj < nBINGO_CARD_PARTS_MAX; jj++) {
			m_cardData_0[jj].setData(false, jj, eMissionType.Water);
		}
		// Each card gets the center and two other cells clear: card 0 cells 12, 1 and 24; card 1
		// cells 12, 2 and 23; card 2 cells 12, 3 and 22.
		m_cardData_0[nBINGO_CARD_PARTS_CENTER].m_isClear	= true;
		m_cardData_0[1].m_isClear							= true;
		m_cardData_0[24].m_isClear							= true;

		for (int jj = 0; jj < nBINGO_CARD_PARTS_MAX; jj++) {
			m_cardData_1[jj].setData(false, jj, eMissionType.Dark);
		}
		m_cardData_1[nBINGO_CARD_PARTS_CENTER].m_isClear	= true;
		m_cardData_1[2].m_isClear							= true;
		m_cardData_1[23].m_isClear							= true;

		for (int jj = 0; jj < nBINGO_CARD_PARTS_MAX; jj++) {
			m_cardData_2[jj].setData(false, jj, eMissionType.Green);
		}
		m_cardData_2[nBINGO_CARD_PARTS_CENTER].m_isClear	= true;
		m_cardData_2[3].m_isClear							= true;
		m_cardData_2[22].m_isClear							= true;

		// The order of adding sets the card numbers, so m_cardData_0 is shown as card 1.
		m_cardList.Add(m_cardData_0);
		m_cardList.Add(m_cardData_1);
		m_cardList.Add(m_cardData_2);
		// This first draw indexes both m_strMissionType and m_cardList, so both must be filled
		// before it.
		updateCardDsp();
	}
	/// <summary>
	/// 更新
	/// </summary>
	void Update()
	{
	}
	/// <summary>
	/// カードの描画内容を更新.
	/// </summary>
	void updateCardDsp()
	{
		// Takes the array reference, so later reads through m_cardData see the card held in the
		// list.
		m_cardData = m_cardList[m_nCardNum];
		for (int jj = 0; jj < nBINGO_CARD_PARTS_MAX; jj++) {
			UISprite	pSprite = m_objListBingoBase[jj].GetComponent<UISprite>();
			// The center cell ignores its stored type: on card 1, cell 12 shows "TipsQuene" while
			// the other cells show "AttributeDark".
			if (jj != nBINGO_CARD_PARTS_CENTER) {
				pSprite.spriteName = m_strMissionType[(int)m_cardData[jj].m_eMissionType];
			} else {
				pSprite.spriteName = m_strMissionType[(int)eMissionType.Center];
			}
			// The red overlay always uses the Fire sprite; only whether it is active depends on
			// the cell.
			pSprite = m_objListBingoRed[jj].GetComponent<UISprite>();
			pSprite.spriteName = m_strMissionType[(int)eMissionType.Fire];
			if (m_cardData[jj].m_isClear) {
				m_objListBingoRed[jj].SetActive(true);
			} else {
				m_objListBingoRed[jj].SetActive(false);
			}
		}
		// Shown 1-based, so m_nCardNum 0 reads as カード 1.
		m_labelMissionCardNum.Text = string.Format("カード {0}", m_nCardNum+1);
	}
	/// <summary>
	/// ボタン：次のカードへ.
	/// </summary>
	void DidPressButtonNextCard()
	{
		// Wraps forward: from 2 the increment gives 3, which is not below nBINGO_CARD_MAX, so card
		// 0 is shown.
		if (++m_nCardNum >= nBINGO_CARD_MAX)
		{
			m_nCardNum = 0;
		}
		updateCardDsp();
	}
	/// <summary>
	/// ボタン：前のカードへ.
	/// </summary>
	void DidPressButtonBeforeCard()
	{
		// Wraps backward: from 0 the decrement gives -1, so the last card, index 2, is shown.
		if (--m_nCardNum < 0)
			{
			m_nCardNum = nBINGO_CARD_MAX-1;
		}
		updateCardDsp();
	}
	/// <summary>
	/// ミッションウィンドウ表示.
	/// </summary>
	/// <param name="nIdx">N Index.</param>
	void setPressOverlayCard(int nIdx)
	{
		// nIdx must be 0 to 24 to index m_cardData. The label shows the raw 0-based index, so cell
		// 24 reads ミッション番号 24 while its button summary says カード25.
		m_labelMissionName.Text			= string.Format("ミッション番号 {0}", nIdx);
		m_labelMissionClear.Text		= m_cardData[nIdx].m_isClear ? "クリア" : "未達成";
		m_objPanelMissionWindow.SetActive(true);
	}
	/// <summary>
	/// ボタン：押下ミッションウィンドウ.
	/// </summary>
	void DidPressButtonMissionWindow()
	{
		// Only hides the window; the labels keep their text until the next cell press overwrites
		// it.
		m_objPanelMissionWindow.SetActive(false);
	}
	/// <summary>
	/// ボタン：オーバレイ.
	/// </summary>
	void DidPressOverlay()
	{ }
	/// <summary>
	/// ボタン：カード01.
	/// </summary>
	void DidPressOverlayCard_00()
	{
		setPressOverlayCard(0);
	}
	/// <summary>
	/// ボタン：カード02.
	/// </summary>
	void DidPressOverlayCard_01()
	{
		setPressOverlayCard(1);
	}
	/// <summary>
	/// ボタン：カード03.
	/// </summary>
	void DidPressOverlayCard_02()
	{
		setPressOverlayCard(2);
	}
	/// <summary>
	/// ボタン：カード04.
	/// </summary>
	void DidPressOverlayCard_03()
	{
		setPressOverlayCard(3);
	}
	/// <summary>
	/// ボタン：カード05.
	/// </summary>
	void DidPressOverlayCard_04()
	{
		setPressOverlayCard(4);
	}
	/// <summary>
	/// ボタン：カード06.
	/// </summary>
	void DidPressOverlayCard_05()
	{
		setPressOverlayCard(5);
	}

	/// <summary>
	/// ボタン：カード07.
	/// </summary>
	void DidPressOverlayCard_06()
	{
		setPressOverlayCard(6);
	}
	/// <summary>
	/// ボタン：カード08.
	/// </summary>
	void DidPressOverlayCard_07()
	{
		setPressOverlayCard(7);
	}
	/// <summary>
	/// ボタン：カード09.
	/// </summary>
	void DidPressOverlayCard_08()
	{
		setPressOverlayCard(8);
	}
	/// <summary>
	/// ボタン：カード10.
	/// </summary>
	void DidPressOverlayCard_09()
	{
		setPressOverlayCard(9);
	}

	/// <summary>
	/// ボタン：カード11.
	/// </summary>
	void DidPressOverlayCard_10()
	{
		setPressOverlayCard(10);
	}

	/// <summary>
	/// ボタン：カード12.
	/// </summary>
	void DidPressOverlayCard_11()
	{
		setPressOverlayCard(11);
	}

	/// <summary>
	/// ボタン：カード13.
	/// </summary>
	void DidPressOverlayCard_12()
	{
	}

	/// <summary>
	/// ボタン：カード14.
	/// </summary>
	void DidPressOverlayCard_13()
	{
		setPressOverlayCard(13);
	}
	/// <summary>
	/// ボタン：カード15.
	/// </summary>
	void DidPressOverlayCard_14()
	{
		setPressOverlayCard(14);
	}
	/// <summary>
	/// ボタン：カード16.
	/// </summary>
	void DidPressOverlayCard_15()
	{
		setPressOverlayCard(15);
	}
	/// <summary>
	/// ボタン：カード17.
	/// </summary>
	void DidPressOverlayCard_16()
	{
		setPressOverlayCard(16);
	}

	/// <summary>
	/// ミッションの種類
	/// </summary>
	private enum eMissionType
	{
		Water = 0,
		Green,
		LightLight,
		Dark,
		Fire,
		Center,
		/// <summary>
		/// Max equals the number of real types, six, and sizes m_strMissionType.
		/// </summary>
		Max,
	};
	/// <summary>
	/// カードパーツのデータ
	/// </summary>
	private struct structDummyBingoCardParts
	{
		/// <summary>
		/// A plain value type; setData sets all three fields, and Start fills m_nMissionId with the
		/// cell index.
		/// </summary>
		public bool m_isClear;
		public int m_nMissionId;
		public eMissionType m_eMissionType;
		public void setData(bool isClear, int nMissionId, eMissionType eMissionType)
		{
			m_isClear = isClear;
			m_nMissionId = nMissionId;
			m_eMissionType = eMissionType;
		}
	};
	/// <summary>
	/// ボタン：カード18.
	/// </summary>
	void DidPressOverlayCard_17()
	{
		setPressOverlayCard(17);
	}
	/// <summary>
	/// ボタン：カード19.
	/// </summary>
	void DidPressOverlayCard_18()
	{
		setPressOverlayCard(18);
	}
	/// <summary>
	/// ボタン：カード20.
	/// </summary>
	void DidPressOverlayCard_19()
	{
		setPressOverlayCard(19);
	}
	/// <summary>
	/// ボタン：カード21.
	/// </summary>
	void DidPressOverlayCard_20()
	{
		setPressOverlayCard(20);
	}
	/// <summary>
	/// ボタン：カード22.
	/// </summary>
	void DidPressOverlayCard_21()
	{
		setPressOverlayCard(21);
	}
	/// <summary>
	/// ボタン：カード23.
	/// </summary>
	void DidPressOverlayCard_22()
	{
		setPressOverlayCard(22);
	}
	/// <summary>
	/// ボタン：カード24.
	/// </summary>
	void DidPressOverlayCard_23()
	{
		setPressOverlayCard(23);
	}
	/// <summary>
	/// ボタン：カード25.
	/// </summary>
	void DidPressOverlayCard_24()
	{
		// Last cell; 24 is the highest valid index for setPressOverlayCard.
		setPressOverlayCard(24);
	}
}
