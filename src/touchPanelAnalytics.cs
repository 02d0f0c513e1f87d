/*
 * Draws a column of test buttons, each firing one FoxPlugin analytics call with fixed sample
 * arguments. The calls cover session start and end, events, purchase events and user info. Start
 * caches the button size that every button in OnGUI uses. Each A/B pair makes the same call twice:
 * the A button leaves the optional arguments null, and the B button fills them all.
 */
using UnityEngine;

public class touchPanelAnalytics : MonoBehaviour {
	private GUILayoutOption buttonWidth;
	private GUILayoutOption buttonHeight;
	// Use this for initialization
	void Start () {
		buttonWidth  = GUILayout.Width(300);
		buttonHeight = GUILayout.Height(60);
	}
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnGUI () {
		// The area is 600 pixels tall so that eight stacked 60-pixel buttons fit, since no spacing
		// is added between them.
		GUILayout.BeginArea(new Rect(10,10,410,600));
		if(GUILayout.Button("sendStartSession",buttonWidth,buttonHeight)) {
			Debug.Log("start sendStartSession");
			FoxPlugin.sendStartSession();
		}
		if(GUILayout.Button("sendEndSession",buttonWidth,buttonHeight)) {
			Debug.Log("start sendEndSession");
			FoxPlugin.sendEndSession();
		}
		if(GUILayout.Button("sendEventA",buttonWidth,buttonHeight)) {
			Debug.Log("start sendEventA");
			FoxPlugin.sendEvent("eventName",null,null,99);
		}
		if(GUILayout.Button("sendEventB",buttonWidth,buttonHeight)) {
			Debug.Log("start sendEventB");
			FoxPlugin.sendEvent("eventName","action","label",99);
		}
		if(GUILayout.Button("sendEventPurchaseA",buttonWidth,buttonHeight)) {
			Debug.Log("start sendEventPurchaseA");
			// Action, label and the final argument are null here, while sendEventPurchaseB passes
			// "JPY" as the final argument.
			FoxPlugin.sendEventPurchase("eventName",null,null,"orderId","sku","itemName",1.99,1,null);
		}
		if(GUILayout.Button("sendEventPurchaseB",buttonWidth,buttonHeight)) {
			Debug.Log("start sendEventPurchaseB");
			FoxPlugin.sendEventPurchase("eventName","action","label","orderId","sku","itemName",1.99,1,"JPY");
		}
		if(GUILayout.Button("sendUserInfoA",buttonWidth,buttonHeight)) {
			Debug.Log("start sendUserInfoA");
			// Only the user ID is given, and all five attribute slots are null.
			FoxPlugin.sendUserInfo("userId",null,null,null,null,null);
		}
		if(GUILayout.Button("sendUserInfoB",buttonWidth,buttonHeight)) {
			Debug.Log("start sendUserInfoB");
			FoxPlugin.sendUserInfo("userId","userAttr1","userAttr2","userAttr3","userAttr4","userAttr5");
		}
		GUILayout.EndArea();
	}
}
