/*
 * Debug page that mirrors the active bingo card in the shared debug array and shows it as a 5x5
 * grid of buttons. Start creates the styles and requests the active card from BingoManager;
 * GUIMain draws nothing until that request succeeds or fails. The card is copied only when its id
 * differs from the stored CardId or a refresh was requested, so marks made here persist while the
 * same card stays active.
 */
using UnityEngine;

/// <summary>
/// OnDeviceDebugItem_Bingo.
/// </summary>
public class OnDeviceDebugItem_Bingo : OnDeviceDebugItem {

	public OnDeviceDebugItem_Bingo()
    {
    }
	
	private void Start()
	{
		if(initGUI == false)
		{
			// データseting.
			DebBingoData.GetInstance();
			//StyleSetup
			btnStyle = new GUIStyle("Button");
	    	btnStyle.fontSize = 16;
			tglStyle = new GUIStyle("Toggle");
			tglStyle.fontSize = 24;
			lblStyle = new GUIStyle("Label");
			lblStyle.fontSize = 16;
			
			string cardId = BingoManager.GetInstance().activeCardID;
			// With no active card id no request is made and initGUI stays false, so the page stays
			// blank.
			if (cardId != null && !string.IsNullOrEmpty(cardId))
			{
            	BingoManager.GetInstance().GetBingoCard(cardId, (card) =>
                {
					if((card.id != DebBingoData.GetInstance().CardId)
				    || DebBingoData.GetInstance().RefreshReq == true)
					{
						if(DebBingoData.GetInstance().RefreshReq == true)
						{
							DebBingoData.GetInstance().RefreshReq = false;
						}
						DebBingoData.GetInstance().CardId = card.id;
						// Every cell is reset to NotYet first, so only the card's cleared cells
						// end up marked.
						DebBingoData.GetInstance().InitDebData();
						foreach(BingoCellData cell in card.cells)
						{
							// Card coordinates are 1-based and stored row-major: x=3, y=2 gives 2
							// + 5 = 7.
							int index = cell.x - 1 + (cell.y - 1) * 5;
							if(cell.status == BingoCellStatus.Cleared)
							{
								DebBingoData.GetInstance().DebStatusAry[index] = DebBingoStatus.Cleared;
							}
						}
					}
					initGUI = true;
                }, () =>
                {
                    Debug.LogWarning("activeCard Failed.");
					initGUI = true;
                }, false);
			}
		}
	}
	
	bool initGUI = false;
	
	public override void GUIMain()
	{
		if(this.initGUI == false)
		{
			return;
		}
		// Counts 0 to 24 across the nested loops in the same row-major order used when copying the
		// card.
		int index = 0;
		
		GUILayout.BeginArea(new Rect(120, 180, 300, 90));
		// Both branches do the same toggle; only the ON or OFF label differs.
		if(DebBingoData.GetInstance().IsDebEnable == true)
		{
			DebBingoData.GetInstance().IsDebEnable = GUILayout.Toggle(DebBingoData.GetInstance().IsDebEnable, "【デバッグデータON】", tglStyle);
		}
		else
		{
			DebBingoData.GetInstance().IsDebEnable = GUILayout.Toggle(DebBingoData.GetInstance().IsDebEnable, "【デバッグデータOFF】", tglStyle);
		}
		GUILayout.EndArea();
		
		GUILayout.BeginArea(new Rect(140, 260, 450, 450));
        GUILayout.BeginVertical();
		for(int i = 0; i < 5; ++i)
        {
            GUILayout.BeginHorizontal();
            for(int j = 0; j < 5; ++j)
            {
				string buttonText = ""+"　　　";
				if(DebBingoData.GetInstance().DebStatusAry[index] == DebBingoStatus.Cleared)
				{
					buttonText = "　"+ "済" +"　";
				}
				if(DebBingoData.GetInstance().DebStatusAry[index] == DebBingoStatus.NowClear)
				{
					buttonText = "クリア";
				}
	    		if(GUILayout.Button(buttonText, btnStyle, GUILayout.Height(85)))
				{
					// Clicks switch between NotYet and NowClear; cells marked Cleared from the
					// card do not change.
					if(DebBingoData.GetInstance().DebStatusAry[index] == DebBingoStatus.NotYet)
					{
						DebBingoData.GetInstance().DebStatusAry[index] = DebBingoStatus.NowClear;
					}
					else if(DebBingoData.GetInstance().DebStatusAry[index] == DebBingoStatus.NowClear)
					{
			    		DebBingoData.GetInstance().DebStatusAry[index] = DebBingoStatus.NotYet;
					}
				}
				index++;
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
		GUILayout.EndArea();

		// カードID
		GUILayout.BeginArea(new Rect(140, 800, 450, 90));
		GUILayout.BeginHorizontal();
		string cardId = "car id : " + DebBingoData.GetInstance().CardId;
		GUILayout.Label(cardId, lblStyle);
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	
	GUIStyle btnStyle;
	GUIStyle tglStyle;
	GUIStyle lblStyle;
	
	private void Update()
	{
	}
}
