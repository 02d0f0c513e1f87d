/*
 * Draws a test panel whose buttons send a conversion and LTV calls through FoxPlugin. Start caches
 * the button sizes and spacing that OnGUI reads on every pass. OnGUI both draws the controls and
 * handles their clicks. Two text fields hold editable IDs that the LTV buttons read.
 */
using UnityEngine;

public class touchPanel : MonoBehaviour {
	private GUILayoutOption buttonWidth;
	private GUILayoutOption buttonHeight;
	private int spaceHeight;
	private string cvId = "207";
	private string adId = "ad43721890";
	// Use this for initialization
	void Start () {
		// Cached once so every OnGUI pass reuses the same layout options.
		buttonWidth  = GUILayout.Width(300);
		buttonHeight = GUILayout.Height(60);
		spaceHeight  = 10;
	}
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnGUI () {
		GUILayout.BeginArea(new Rect(10,10,410,450));
		if(GUILayout.Button("sendConversion",buttonWidth,buttonHeight)) {
			Debug.Log("start sendConversion");
			FoxPlugin.sendConversion("http://www.yahoo.co.jp");
		}
		GUILayout.Space(spaceHeight);
		GUILayout.BeginHorizontal();
		// TextField returns the edited text, so assigning it back keeps the user's edits between
		// OnGUI calls.
		cvId = GUILayout.TextField(cvId,GUILayout.Width(200),GUILayout.Height(30));
		adId = GUILayout.TextField(adId,GUILayout.Width(200),GUILayout.Height(30));
		GUILayout.EndHorizontal();
		GUILayout.Space(spaceHeight);
		if(GUILayout.Button("sendLtv",buttonWidth,buttonHeight)) {
			Debug.Log("start sendLtv");
			// int.Parse throws FormatException when cvId is empty or not an integer, and then no
			// LTV call is made.
			FoxPlugin.sendLtv(int.Parse(cvId),adId);
		}
		GUILayout.Space(spaceHeight);
		if(GUILayout.Button("sendLtv parm add",buttonWidth,buttonHeight)) {
			Debug.Log("start sendLtv parm add");
			FoxPlugin.addParameter("parmsample","val4317289");
			// Overwriting adId also changes what its text field shows from the next pass on.
			adId = "436278194632718";
			FoxPlugin.sendLtv(int.Parse(cvId),adId);
		}
		GUILayout.Space(spaceHeight);
		// This button has the same label as the one above, so only its log message tells them
		// apart.
		if(GUILayout.Button("sendLtv parm add",buttonWidth,buttonHeight)) {
			Debug.Log("start sendLtv parm add two");
			FoxPlugin.addParameter("parmsample2","valtu9rqhtugiqr");
			FoxPlugin.addParameter("parmsample3","val437151");
			adId = "5734829";
			FoxPlugin.sendLtv(int.Parse(cvId),adId);
		}
		GUILayout.EndArea();
	}
}
