/*
 * Awake adapts one component to ScreenUtility.ScreenScale, checking in order for a UIRoot, a
 * GUITexture, a UITexture and finally the plain transform; only the first one found is changed.
 */
using UnityEngine;

public class GameUIScale : MonoBehaviour {

	public bool guiTextureFitsHeight;
	
	void Awake() {
		float scale = ScreenUtility.ScreenScale();
		
		// UIRoot
		UIRoot uiRoot = GetComponent<UIRoot>();
		if(uiRoot) {
			uiRoot.automatic = false;
			if(Mathf.Approximately(scale, 1.0f) == false) {
				uiRoot.scalingStyle = UIRoot.Scaling.FixedSize;
			}
			// Example: a 1920-pixel-high screen at scale 2 gives a manual height of 960.
			uiRoot.manualHeight = (int)(Screen.height / scale);
			return;
		}
		
		// GUITexture
		GUITexture guiTexture = GetComponent<GUITexture>();
		if(guiTexture) {
			Rect inset = guiTexture.pixelInset;
			
			// To make sure height is filled completely.
			if(guiTextureFitsHeight) {
				// The scale is replaced so that the inset height becomes exactly the screen
				// height.
				scale = Screen.height / inset.height;
				guiTexture.pixelInset = new Rect(inset.x * scale, inset.y * scale, inset.width * scale, inset.height * scale);
			}
			else {
				guiTexture.pixelInset = new Rect(inset.x * scale, inset.y * scale, inset.width * scale, inset.height * scale);
			}
			
			return;
		}
		
		// UITexture
		UITexture uiTexture = GetComponent<UITexture>();
		if(uiTexture) {
			// For 4:3
			if(ScreenUtility.DefaultAspectWidth() > ScreenUtility.ReferenceAspectWidth()) {
				Vector3 localScale = uiTexture.transform.localScale;
				scale = ScreenUtility.ReferenceHeight() / localScale.y;
				uiTexture.transform.localScale = new Vector3(localScale.x * scale, localScale.y * scale, localScale.z);
			}
			return;
		}
		
		// GameObject
		transform.localScale = new Vector3(scale, scale, scale);
	}
}
