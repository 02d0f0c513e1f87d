/*
 * Carries a campaign ID and serial from an incoming custom URL into PlayerPrefs and later submits
 * them for checking. PrepareToCheckCampaign runs on Start and whenever the app resumes, so a URL
 * that opened or woke the app is captured. CheckCampaign, called from elsewhere, reads the stored
 * pair and hands it to CampaignManager. Both stored keys are removed once the check reports either
 * outcome.
 */
using UnityEngine;
using System;
using LitJson;

public class CampaignHandler: MonoBehaviour {

	enum ActionType {
		None,
		Applink,
		Initial,
		Login,
		InstagramSuccess,
		InstagramFailure,
		NotifyDismiss,
		NotifyComplete
	}
	
	void Start() {
		PrepareToCheckCampaign();
	}
	
	void Update() {
		
	}
	
	void OnApplicationPause(bool pause) {
		if (!pause) {
			PrepareToCheckCampaign();
		}
	}
	
	public void PrepareToCheckCampaign() {
		if (CustomURLScheme.type == CustomURLScheme.Type.Campaign) {
			PlayerPrefs.SetString("CampaignID", CustomURLScheme.parameters["cid"]);
			PlayerPrefs.SetString("CampaignSerial", CustomURLScheme.parameters["serial"]);
			PlayerPrefs.Save();
			// Consuming the URL here keeps a later resume from storing the same pair again.
			CustomURLScheme.Delete();
		}
	}
			
	/// <summary>
	/// Returns false only when either key is missing. True means a check was started or already
	/// failed on an empty value, not that it succeeded.
	/// </summary>
	public bool CheckCampaign(Action didSuceeedDelegate = null, Action didFailDelegate = null) {
		if (!PlayerPrefs.HasKey("CampaignID") || !PlayerPrefs.HasKey("CampaignSerial")) {
			return false; // No campaign
		} else {
			string campaignID = PlayerPrefs.GetString("CampaignID");
			string campaignSerial = PlayerPrefs.GetString("CampaignSerial");			
			
			// Clean up
			Action cleanUpDelegate = delegate {
				PlayerPrefs.DeleteKey("CampaignID");
				PlayerPrefs.DeleteKey("CampaignSerial");
				PlayerPrefs.Save();
			};
			
			if (!string.IsNullOrEmpty(campaignID) && !string.IsNullOrEmpty(campaignSerial)) {
				CampaignManager campaignManager = CampaignManager.GetInstance();
				campaignManager.RegisterCheckRequest(campaignID, campaignSerial, delegate {
					// Succeeded
					cleanUpDelegate();
					
					// Callback
					if (didSuceeedDelegate != null) { didSuceeedDelegate(); }
				}, delegate {
					// Failed
					cleanUpDelegate();
					
					// Callback
					if (didFailDelegate != null) { didFailDelegate(); }
				});
			} else {
				// Failed
				cleanUpDelegate();
				
				// Callback
				if (didFailDelegate != null) { didFailDelegate(); }
			}
			
			return true;
		}
	}

}
