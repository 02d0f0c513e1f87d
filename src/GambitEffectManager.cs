/*
 * Keeps one persistent registry of effect prefabs set up in the Inspector and lets commands look
 * them up by list position or by ID. The first instance to wake becomes the shared one and
 * survives scene loads, while later copies destroy their GameObject. Awake also builds the ID
 * dictionary, and a repeated ID makes Dictionary.Add throw.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GambitEffectEntry{
	
	public string id;
	
	public EffectTag[] tag;
	
	public GameObject effectObject;
}

//エフェクトマネージャ
public class GambitEffectManager : MonoBehaviour {

	private static GambitEffectManager sharedInstance;
	
	//エフェクトを配置するリスト。Inspectorで設定する
	public GambitEffectEntry[] effects;

	//ID管理リスト
	private Dictionary<string,GambitEffectEntry> effectList = new Dictionary<string, GambitEffectEntry>();

	public static GambitEffectManager GetInstance()
	{
		return sharedInstance;
	}


	void OnDestroy()
	{
	}

	void Awake()
	{

		if(sharedInstance != null)
		{
			Destroy(this.gameObject);
			return;
		}

		sharedInstance = this;
		
		DontDestroyOnLoad(this.gameObject);


		foreach(GambitEffectEntry entry in effects)
		{
			effectList.Add(entry.id , entry);
		}
	}

	//インデックスでリストを取得
	public GambitEffectEntry GetEntryByIndex(int index)
	{
		// Out-of-range indexes are logged and return null; the effect commands in this document
		// then fall back to entry 0.
		if(index < 0 || index >= effectList.Count)
		{
			Debug.LogError("Invalid ID = " + index + " Detected");
			return null;
		}

		GambitEffectEntry  entry = effects[index];

		return entry;
	}

	//IDからリソースを取得
	public GambitEffectEntry GetEntryByID(string id)
	{
		GambitEffectEntry effect;
		

		if(effectList.TryGetValue(id,out effect))
		{
			return effect;
		}


		Debug.LogError("Invalid ID = " + id + " Detected");

		return null;
	}

	//IDのリストを返す
	public string[] GetEntryList()
	{
		// IDs are returned in the Inspector order of effects.
		string[] ret = new string[effects.Length];

		for(int i=0 ; i < effects.Length ; i++)
		{
			ret[i] = effects[i].id;
		}

		return ret;
	}
	
}
