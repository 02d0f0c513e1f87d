// Stand-in for NGUI 2.x's Localization: one shared instance that keeps the current language.
using UnityEngine;

public class Localization : MonoBehaviour
{
	static Localization mInstance;

	string mLanguage;

	public static Localization instance
	{
		get
		{
			if (mInstance == null) {
				GameObject go = new GameObject("_Localization");
				DontDestroyOnLoad(go);
				mInstance = go.AddComponent<Localization>();
			}
			return mInstance;
		}
	}

	public string currentLanguage
	{
		get { return mLanguage; }
		set { mLanguage = value; }
	}
}
