/*
 * Lazily created singleton holding a PvP-mode flag; GetInstance builds a persistent GameObject on
 * first call, SetPvp and IsPvp write and read the flag.
 */
using UnityEngine;

public class PvpDataMngr : MonoBehaviour
{
	private bool bPvp = false;

	static PvpDataMngr instance = null;
	public static PvpDataMngr GetInstance()
	{
		if (instance == null)
		{
			instance = new GameObject("PvpDataMngr").AddComponent<PvpDataMngr>();
			DontDestroyOnLoad(instance.gameObject);
			instance.Init();
		}

		return instance;
	}

	void Init()
	{

		bPvp = false;
	}

	public void SetPvp(bool ispvp)
	{
		bPvp = ispvp;
	}
	
	public bool IsPvp()
	{
		return bPvp;
	}


	public void LoadingStart()
	{


	}

}
