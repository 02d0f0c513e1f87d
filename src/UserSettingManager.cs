/*
 * Loads and saves the logged-in user's settings through a lazily created single instance. Loading
 * reads the "settings" object from the response, wraps it in a UserSetting and hands it to the
 * callback. Saving serializes a UserSettingJSON and calls the optional callback on success. Any
 * failure resends the same request with the same arguments, with no alert and no limit on
 * attempts.
 */
using UnityEngine;
using LitJson;

public class UserSettingManager
{
	public UserSettingManager () {}
	
	// Singleton instance of this class
	static UserSettingManager instance = null;

	public static UserSettingManager GetInstance ()
	{
		if(instance == null)
		{
			instance = new UserSettingManager();
		}
		
		return instance;
	}

	public void RequestLoginUserSettings (System.Action<UserSetting> callback)
	{
		NetworkRequest request = PLNetworkManager.Instance.LoginUserSettings();
		request.Send((response) => {
			JsonData responseData = JsonMapper.ToObject(response.result);
			UserSettingJSON settingsJSON = JsonMapper.ToObject<UserSettingJSON>(responseData["settings"].ToJson());
			UserSetting settings = new UserSetting(settingsJSON);
			callback(settings);
		}, (response) => {
			this.RequestLoginUserSettings(callback);
		});
	}

	public void RequestEditLoginUserSettings (UserSettingJSON userSettings, System.Action callback)
	{
		string userSettingsJSON = JsonMapper.ToJson(userSettings);

		NetworkRequest request = PLNetworkManager.Instance.EditLoginUserSettings(userSettingsJSON);
		request.Send((response) => {
			if(callback != null)
			{
				callback();
			}
		}, (response) => {
			this.RequestEditLoginUserSettings(userSettings, callback);
		});
	}
}
