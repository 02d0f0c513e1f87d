/*
 * Saves and restores player preferences through a server warehouse entry named "preferences".
 * Saving takes the current profile's preferences, copies a PlayerPrefs string into them,
 * serializes them to JSON and sends them. Loading fetches the stored body and checks it against
 * its MD5 hash. It then resets any properties queued for clearing and writes the result to
 * PlayerPrefs, the Lua context and the current profile. A five-minute timer, reset on each
 * successful save, drives NeedsToSave.
 */
using LitJson;
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The stored entry as returned by the server: a JSON body plus its hash, which has the form "md5:"
/// followed by the digest.
/// </summary>
public class WarehouseJSON
{
	public string body;

	public string hash;
}

public class PreferencesJSON
{
	/// <summary>
	/// Defaults for a fresh object, used when there is no current profile.
	/// </summary>
	public PreferencesJSON()
	{
		this.serializedLuaFlags = string.Empty;
		this.favoriteMonsters = new string[0];
		this.newReceivedMonsters = new string[0];
		this.newReceivedMaterials = new string[0];
		this.monsterSortOrder = 0;
		this.materialSortOrder = 0;
		this.encyclopediaMonsterSortOrder = 8;
		this.monsterFilterBitMask = (int)FilterDialogUIContoller.GetDefaultBit();
		this.materialFilterBitMask = (int)FilterDialogUIContoller.GetDefaultBit();
		this.chosenMonsterID = string.Empty;
		this.activeBingoCardID = string.Empty;
		this.pvpProgressID = string.Empty;
		this.pvpPrevProgressID = string.Empty;
		this.pvpProgressIDLastUpdated = string.Empty;
		this.pvpTicketUnused = false;
		this.skillCutin = true;
		this.storyReplay = false;
		this.lastReceivedPvpDailyReward = null;
		this.pvpLastRanked = string.Empty;
		this.pvpActiveGachaTabIndex = -1;
		this.pvpActiveOpponentTabIndex = 0;
		this.pvpAutoTurn = true;
		this.pvpAutoSkill = true;
		this.pvpPlaySpeed = 0;
	}

	public string serializedLuaFlags { get; set; }

	public string[] favoriteMonsters { get; set; }

	public string[] newReceivedMonsters { get; set; }

	public string[] newReceivedMaterials { get; set; }

	public int monsterSortOrder { get; set; }

	public int materialSortOrder { get; set; }

	public int encyclopediaMonsterSortOrder { get; set; }

	public int monsterFilterBitMask { get; set; }

	public int materialFilterBitMask { get; set; }

	public string chosenMonsterID { get; set; }

	public string activeBingoCardID { get; set; }

	public string pvpProgressID { get; set; }

	public string pvpPrevProgressID { get; set; }

	public string pvpProgressIDLastUpdated { get; set; }

	public bool pvpTicketUnused { get; set; }

	public bool skillCutin { get; set; }

	public bool storyReplay { get; set; }

	public ContentJSON lastReceivedPvpDailyReward { get; set; }

	public string pvpLastRanked { get; set; }

	public int pvpActiveGachaTabIndex { get; set; }

	public int pvpActiveOpponentTabIndex { get; set; }

	public bool pvpAutoTurn { get; set; }

	public bool pvpAutoSkill { get; set; }

	public int pvpPlaySpeed { get; set; }
}

public class PreferencesManager
{
	public static PreferencesManager GetInstance()
	{
		if (PreferencesManager.instance == null)
		{
			PreferencesManager.instance = new PreferencesManager();
		}
		return PreferencesManager.instance;
	}

	public bool NeedsToSave()
	{
		// lastSavedTime starts at DateTime.MinValue, so this is true until the first successful
		// save, and again whenever more than five minutes have passed since one.
		return DateTime.Now - this.lastSavedTime > this.savingInterval;
	}

	public PreferencesJSON CreatePreferencesFromCurrentProfile()
	{
		PreferencesJSON preferencesJSON = null;
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		if (currentProfile != null)
		{
			// Returns the profile's own instance, so the flag string set below is also written
			// into the profile's stored preferences.
			preferencesJSON = currentProfile.preferences;
		}
		else
		{
			preferencesJSON = new PreferencesJSON();
		}
		preferencesJSON.serializedLuaFlags = PlayerPrefs.GetString("advertizemental");
		return preferencesJSON;
	}

	public void SavePreferences(Action didFinishDelegate = null)
	{
		PreferencesJSON data = this.CreatePreferencesFromCurrentProfile();
		string initialWarehouseData = JsonMapper.ToJson(data);
		NetworkRequest networkRequest = PLNetworkManager.Instance.WarehouseSetRequest("preferences", initialWarehouseData);
		networkRequest.hash["autoErrorHandling"] = false;
		// Both outcomes call didFinishDelegate, but only success moves lastSavedTime, so after a
		// failed save NeedsToSave stays true.
		networkRequest.Send(delegate(NetworkResponse response)
		{
			this.lastSavedTime = DateTime.Now;
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}, delegate(NetworkResponse response)
		{
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}, null);
	}

	public void RestorePreferencesToCurrentProfile(PreferencesJSON preferences)
	{
		// The flag string is persisted locally first, then executed as Lua code in the running
		// context when the Lua manager reports it is initialized.
		PlayerPrefs.SetString("advertizemental", preferences.serializedLuaFlags);
		PlayerPrefs.Save();
		if (QUABERENLuaManager.IsInitialized())
		{
			PLLuaManager.GetInstance().luaContext.DoString(preferences.serializedLuaFlags);
		}
		Profile currentProfile = ProfileManager.GetInstance().currentProfile;
		if (currentProfile != null)
		{
			// Replaces the profile's preferences object and saves the profile; with no current
			// profile, only the local steps above happen.
			currentProfile.preferences = preferences;
			ProfileManager.GetInstance().Save();
		}
	}

	public void LoadPreferences(Action didSucceedDelegate = null, Action didFailDelegate = null)
	{
		NetworkRequest req = PLNetworkManager.Instance.WarehouseGetRequest("preferences");
		req.Send(delegate(NetworkResponse response)
		{
			PreferencesJSON preferencesJSON = this.CreatePreferencesFromResponse(response);
			// A null result means the stored entry was missing or failed the hash check; nothing
			// is restored, but didSucceedDelegate still runs.
			if (preferencesJSON != null)
			{
				// A comma-separated list of PreferencesJSON property names to reset. Names that
				// match no public property are skipped, and the key is deleted after one pass so
				// the reset happens once.
				string @string = PlayerPrefs.GetString("preferenceKeysWillBeCleared", string.Empty);
				if (!string.IsNullOrEmpty(@string))
				{
					string[] array = @string.Split(new char[]
					{
						','
					});
					string[] array2 = array;
					for (int i = 0; i < array2.Length; i++)
					{
						string name = array2[i];
						PropertyInfo property = typeof(PreferencesJSON).GetProperty(name);
						if (property != null)
						{
							// Numeric properties are reset to 0, all others to null.
							if (property.PropertyType == typeof(int) || property.PropertyType == typeof(float) || property.PropertyType == typeof(double))
							{
								property.SetValue(preferencesJSON, 0, null);
							}
							else
							{
								property.SetValue(preferencesJSON, null, null);
							}
						}
					}
					PlayerPrefs.DeleteKey("preferenceKeysWillBeCleared");
				}
				this.RestorePreferencesToCurrentProfile(preferencesJSON);
			}
			if (didSucceedDelegate != null)
			{
				didSucceedDelegate();
			}
		}, delegate(NetworkResponse response)
		{
			// On failure the alert offers two choices: retry, which starts the whole load again
			// with the same callbacks, or cancel, which runs didFailDelegate.
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました。", response.error, delegate
			{
				this.LoadPreferences(didSucceedDelegate, didFailDelegate);
			}, delegate
			{
				if (didFailDelegate != null)
				{
					didFailDelegate();
				}
			});
		}, null);
	}

	private PreferencesJSON CreatePreferencesFromResponse(NetworkResponse response)
	{
		JsonData jsonData = JsonMapper.ToObject(response.result);
		// Each failed check logs a warning and returns null instead of throwing.
		if (!jsonData.Keys.Contains("warehouse"))
		{
			Debug.LogWarning("Invalid response.");
			return null;
		}
		WarehouseJSON warehouseJSON = JsonMapper.ToObject<WarehouseJSON>(jsonData["warehouse"].ToJson());
		if (warehouseJSON.hash == null)
		{
			Debug.LogWarning("Key doesn't exist.");
			return null;
		}
		// The hash is recomputed over the raw body string and must equal the stored value exactly,
		// prefix included.
		string text = "md5:" + PLNetworkManager.ComputeMD5Hash(warehouseJSON.body);
		if (text != warehouseJSON.hash)
		{
			Debug.LogWarning("Hash doesn't match. " + text);
			return null;
		}
		return JsonMapper.ToObject<PreferencesJSON>(warehouseJSON.body);
	}

	private static PreferencesManager instance = null;

	private TimeSpan savingInterval = new TimeSpan(0, 5, 0);

	private DateTime lastSavedTime = DateTime.MinValue;
}
