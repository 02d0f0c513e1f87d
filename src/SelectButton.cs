using UnityEngine;

public class SelectButton : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnClick(){
		// Loads by scene name, so Lobby must be listed in build settings.
		Application.LoadLevel("Lobby");
	}


}
