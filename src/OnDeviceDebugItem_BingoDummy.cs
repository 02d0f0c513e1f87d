/*
 * Debug page for editing the shared dummy bingo array: a toggle for IsDmyEnable, a 5x5 grid whose
 * buttons step each cell through its statuses, and three buttons that set all 25 cells at once.
 * Start marks the page ready immediately, so unlike the card-backed page it needs no fetch before
 * drawing.
 */
using UnityEngine;

/// <summary>
/// OnDeviceDebugItem_BingoDummy.
/// </summary>
public class OnDeviceDebugItem_BingoDummy : OnDeviceDebugItem {

	public OnDeviceDebugItem_BingoDummy()
    {
    }
	
	private void Start()
	{
		if(initGUI == false)
		{
			initGUI = true;
			// データseting.
			DebBingoData.GetInstance();
			//StyleSetup
			btnStyle = new GUIStyle("Button");
	    	btnStyle.fontSize = 16;
			tglStyle = new GUIStyle("Toggle");
			tglStyle.fontSize = 24;		
		}
	}
	
	bool initGUI = false;
	GUIStyle btnStyle;
	GUIStyle tglStyle;
	
	public override void GUIMain()
	{
		if(this.initGUI == false)
		{
			return;
		}
		// Runs 0 to 24 in row-major order, one step per button.
		int index = 0;
		
		GUILayout.BeginArea(new Rect(120, 180, 300, 90));
		// Both branches do the same toggle; only the ON or OFF label differs.
		if(DebBingoData.GetInstance().IsDmyEnable == true)
		{
			DebBingoData.GetInstance().IsDmyEnable = GUILayout.Toggle(DebBingoData.GetInstance().IsDmyEnable, "【ダミーデータON】", tglStyle);
		}
		else
		{
			DebBingoData.GetInstance().IsDmyEnable = GUILayout.Toggle(DebBingoData.GetInstance().IsDmyEnable, "【ダミーデータOFF】", tglStyle);
		}
		GUILayout.EndArea();
		
		GUILayout.BeginArea(new Rect(140, 260, 450, 450));
        GUILayout.BeginVertical();
		for(int i = 0; i < 5; ++i)
        {
            GUILayout.BeginHorizontal();
            for(int j = 0; j < 5; ++j)
            {
				// Blank unless the cell is Cleared (済) or NowClear (クリア).
				string buttonText = ""+"　　　";
				if(DebBingoData.GetInstance().DmyStatusAry[index] == DebBingoStatus.Cleared)
				{
					buttonText = "　"+ "済" +"　";
				}
				if(DebBingoData.GetInstance().DmyStatusAry[index] == DebBingoStatus.NowClear)
				{
					buttonText = "クリア";
				}
	    		if(GUILayout.Button(buttonText, btnStyle, GUILayout.Height(85)))
				{
					// Steps to the next enum value; any value past NowClear wraps back to NotYet,
					// so repeated clicks cycle through the statuses.
					DebBingoData.GetInstance().DmyStatusAry[index]+= 1;
					if(DebBingoData.GetInstance().DmyStatusAry[index] > DebBingoStatus.NowClear)
					{
			    		DebBingoData.GetInstance().DmyStatusAry[index] = DebBingoStatus.NotYet;
					}
				}
				index++;
            }
            GUILayout.EndHorizontal();
        }
        GUILayout.EndVertical();
		GUILayout.EndArea();
		
		GUILayout.BeginArea(new Rect(140, 780, 450, 90));
		GUILayout.BeginHorizontal();
		// 初期化 resets all cells to NotYet, 全 済 sets all to Cleared and 全クリ all to NowClear; each
		// touches only the dummy array.
		if(GUILayout.Button("初期化", btnStyle, GUILayout.Height(50)))
		{
			for(int j = 0; j < 25; ++j)
            {
				DebBingoData.GetInstance().DmyStatusAry[j] = DebBingoStatus.NotYet;
			}
		}
		if(GUILayout.Button("全 済", btnStyle, GUILayout.Height(50)))
		{
			for(int j = 0; j < 25; ++j)
            {
				DebBingoData.GetInstance().DmyStatusAry[j] = DebBingoStatus.Cleared;
			}
		}
		if(GUILayout.Button("全クリ", btnStyle, GUILayout.Height(50)))
		{
			for(int j = 0; j < 25; ++j)
            {
				DebBingoData.GetInstance().DmyStatusAry[j] = DebBingoStatus.NowClear;
			}
		}
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
	}
	
	private void Update()
	{
	}
}
