using UnityEngine;

public class Loader : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// A very high target, so this setting does not cap the frame rate.
		Application.targetFrameRate = 9000;
		LoadLocalization();
		CreateInstances();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	private void LoadLocalization() {

		Localization localization = Localization.instance;
		// The name must match an available language.
		localization.currentLanguage = "JapanesePokeRabi";
	}

	private void CreateInstances() {
		// no code
	}

}
