using UnityEngine;

public class UIRootScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Only screens exactly 1136 pixels tall get this manual height and frame-rate cap.
		if(Screen.height == 1136){
			GetComponent<UIRoot>().manualHeight = 1136;
			Application.targetFrameRate = 9000;
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
