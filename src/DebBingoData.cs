/*
 * Shared debug bingo state held by a lazily created singleton whose GameObject survives scene
 * loads: a 25-cell status array and flag each for dummy and debug data, plus a card id and refresh
 * flag.
 */
using UnityEngine;

public class DebBingoData : MonoBehaviour {
	private static DebBingoData instance = null;
	public bool IsDmyEnable;
	public DebBingoStatus[] DmyStatusAry = new DebBingoStatus[25];
	public bool IsDebEnable;
	public DebBingoStatus[] DebStatusAry = new DebBingoStatus[25];
	public string CardId;
	public bool RefreshReq;
	
	// Singletone
	public static DebBingoData GetInstance()
	{
		// The first call builds the object and runs Init, setting every cell to NotYet.
		if(instance == null)
		{
			// GameObject作成
			GameObject go = new GameObject("DebBingoData");
			// コンポーネントはコルーチン用に、モノビヘィビアで。
			instance = go.AddComponent<DebBingoData>();
			// Scene遷移で削除しないように
			DontDestroyOnLoad(instance.gameObject);
			// Init呼ぶ
			instance.Init();
		}
		return instance;
	}
	
	public void InitDebData()
	{
		// Only the debug array is reset; dummy data stays.
		for(int i = 0; i < 25; ++i)
		{
			DebStatusAry[i] = DebBingoStatus.NotYet;
		}
	}
	
	public void RefreshRequest()
	{
		this.RefreshReq = true;
	}
	
	private void Init()
	{
		this.CardId = string.Empty;
		this.RefreshReq = false;
		
		IsDmyEnable = false;
		IsDebEnable = false;
		for(int i = 0; i < 25; ++i)
		{
			DmyStatusAry[i] = DebBingoStatus.NotYet;
			DebStatusAry[i] = DebBingoStatus.NotYet;
		}
	}
}
