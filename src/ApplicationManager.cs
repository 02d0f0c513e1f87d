/*
 * Loads the server application settings into one cached ApplicationJSON and exposes them through
 * getters. Until ShowApplicationSettings has succeeded, each getter that reads the cache returns a
 * fixed default (0, 1, null, an empty string or Asia/Tokyo) instead of failing. The server
 * timezone feeds GetUtcOffset, and GetLocalDateTime appends that offset to server time strings
 * before parsing, which is how Announcement gets device-local times. Inventory name getters
 * resolve their IDs through InventoryManager.
 */
using System;
using LitJson;


public class ApplicationManager {

	static ApplicationManager instance = null;

	public static ApplicationManager GetInstance () {
		if (instance == null) {
			instance = new ApplicationManager ();
		}
		return instance;
	}

	ApplicationJSON application;

	// MARK: Show Application Settings
	void SetApplicationSetting(NetworkResponse response) {
		JsonData jsonData = JsonMapper.ToObject (response.result);
		application = JsonMapper.ToObject<ApplicationJSON>(jsonData["settings"].ToJson());
	}

	/// <summary>
	/// The request call receives the negation of clearCache.
	/// </summary>
	public void ShowApplicationSettings(Action callback, bool clearCache = false)
	{
		NetworkRequest network_request = PLNetworkManager.Instance.ShowApplicationSettings (!clearCache);
		network_request.Send (
			response => {
				SetApplicationSetting (response);
				callback();
			},
			response => {
				// Any failure resends at once with clearCache false, with no alert and no limit,
				// so callback runs only after a success.
				ShowApplicationSettings(callback, false);
			}
		);
	}

	public int GetStaminaInterval() 
	{
		if (application == null) {
			return 0;
		}
		return application.stamina_interval; 
	}
	public int GetBattleInterval() 
	{
		if (application == null) {
			return 0;
		}
		return application.battle_interval; 
	}
	public int GetDateline() 
	{
		if (application == null) {
			return 0;
		}
		return application.dateline;   
	}

	public int GetContinuePrice() 
	{
		if (application == null) {
			return 0;
		}
		return application.continue_price;   
	}

	/// <summary>
	/// The default is 1 for both same-element bonuses, unlike the 0 used by the integer getters.
	/// </summary>
	public double GetFuseMonsterBonusSameElement()
	{
		if (application == null) {
			return 1;
		}
		return application.fuse_monster_bonus_same_element;   
	}

	public double GetEvoMaterialBonusSameElement()
	{
		if (application == null) {
			return 1;
		}
		return application.evo_material_bonus_same_element;   
	}

	public PresentContentJSONContainer GetFriendBotReward()
	{
		if (application == null) {
			return null;
		}
		return application.friend_bot_reward;
	}
	
	public PresentContentJSONContainer GetNotFriendBotReward()
	{
		if (application == null) {
			return null;
		}
		return application.not_friend_bot_reward;
	}

	public string GetInviteCampaignID()
	{
		if (application == null) {
			return null;
		}
		return application.invite_campaign_id;
	}

	public string GetFriendGachaCurrencyKey()
	{
		if (application == null) {
			return null;
		}
		return application.friend_gacha_currency_key;
	}

	public int GetFriendGachaCurrencyCount()
	{
		if (application == null) {
			return 0;
		}
		return application.friend_gacha_currency_count;
	}




	public string GetRequiredVersion()
	{
		if (application == null) {
			return string.Empty;
		}
		return application.required_version;
	}

	public string GetInivtationAvailableVersion()
	{
		if (application == null) {
			return string.Empty;
		}
		return application.available_invitation_version;
	}

	

	public int GetInitialMonsterBoxCapacity()
	{
		if (application == null) {
			return 0;
		}
		return application.initial_monster_box_capacity;
	}

	public int GetInitialMaterialBoxCapacity()
	{
		if (application == null) {
			return 0;
		}
		return application.initial_material_box_capacity;
	}



	public int GetMaxMonsterBoxCapacityByMenu()
	{
		if (application == null) {
			return 0;
		}
		return application.max_monster_box_capacity_by_menu;
	}
	public int GetMaxMaterialBoxCapacityByMenu()
	{
		if (application == null) {
			return 0;
		}
		return application.max_material_box_capacity_by_menu;
	}




	public string GetServerTimezone ()
	{
		if (application == null) {
			return "Asia/Tokyo";
		}
		return application.server_timezone;
	}

	public string GetUtcOffset ()
	{
		string server_timezone = GetServerTimezone();
		string utc_offset = string.Empty;

		try {
			var timeZone = TimeZoneInfo.FindSystemTimeZoneById(server_timezone);
			// BaseUtcOffset ignores daylight saving. An offset of nine hours gives "+09:00", and a
			// zero offset gives "+00:00".
			utc_offset = (timeZone.BaseUtcOffset >= TimeSpan.Zero ? "+" : string.Empty) + string.Format("{0:00}:{1:00}", timeZone.BaseUtcOffset.Hours, timeZone.BaseUtcOffset.Minutes);
		}
		catch (TimeZoneNotFoundException) {
			// Only an unknown zone is caught. The result is then empty, so GetLocalDateTime parses
			// the string with no offset.
			UnityEngine.Debug.Log ("GetUtcOffset: Time zone '" + server_timezone + "' not found.");
		}

		return utc_offset;
	}

	public DateTime GetLocalDateTime (string serverDateTimeString)
	{
		if (!string.IsNullOrEmpty (serverDateTimeString)) {
			// With "+09:00" appended, a server time of 12:00 is read as 03:00 UTC, and
			// DateTime.Parse returns it converted to the device's local time.
			return DateTime.Parse (serverDateTimeString + GetUtcOffset ());
		} else {
			// A null or empty string yields the current device time rather than an error.
			return DateTime.Now;
		}
	}

	public DateTime GetLocalDateTime (string serverDateTimeString, DateTime defaultDateTime)
	{
		if (!string.IsNullOrEmpty (serverDateTimeString)) {
			// Delegates so that non-empty strings get the same offset handling, and only the empty
			// case differs.
			return GetLocalDateTime (serverDateTimeString);
		} else {
			return defaultDateTime;
		}
	}






	public MonsterManagementUICommentsJSON GetMonsterManagementUIComments()
	{
		if (application == null) {
			return null;
		}
		return application.monster_management_ui_comments;
	}






	public string GetMonsterFusePointInventoryID()
	{
		if (application == null)
			return string.Empty;
		
		return application.monster_fuse_point_inventory;
	}

	/// <summary>
	/// Passes the ID on even when it is empty because settings have not loaded yet.
	/// </summary>
	public string GetMonsterFusePointInventoryName()
	{
		string inventoryID = GetMonsterFusePointInventoryID();
		return InventoryManager.GetInstance().GetInventoryName(inventoryID);
	}



	public string GetMonsterSellPointInventoryID()
	{
		if (application == null)
			return string.Empty;

		return application.monster_sell_point_inventory;
	}
	
	public string GetMonsterSellPointInventoryName()
	{
		string inventoryID = GetMonsterSellPointInventoryID();
		return InventoryManager.GetInstance().GetInventoryName(inventoryID);
	}



	/// <summary>
	/// A fixed inventory ID, not read from the server settings.
	/// </summary>
	public string GetSkillBoosterInventoryID()
	{
		return "IN0027";
	}

	public int GetSkillBoosterInventoryRequirement()
	{
		return 1;
	}

	public string GetSkillBoosterInventoryName()
	{
		string inventoryID = GetSkillBoosterInventoryID();
		return InventoryManager.GetInstance().GetInventoryName(inventoryID);
	}



	public string GetPvpEntryTicketInventoryID()
	{
		return "IN0029";
	}

	public int GetPvpEntryTicketInventoryRequirement()
	{
		return 1;
	}

	public string GetPvpEntryTicketInventoryName()
	{
		string inventoryID = GetPvpEntryTicketInventoryID();
		return InventoryManager.GetInstance().GetInventoryName(inventoryID);
	}

	/// <summary>
	/// The package values are fixed as well: a count of 5 for a price of 1.
	/// </summary>
	public string GetPvpEntryTicketPackageID()
	{
		return "pvp_entry_ticket_x_5";
	}

	public int GetPvpEntryTicketPackageCount()
	{
		return 5;
	}

	public int GetPvpEntryTicketPackagePrice()
	{
		return 1;
	}



	[System.Obsolete]
	public string GetPvpGachaTicketInventoryID()
	{
		return "IN0030";
	}
	
	[System.Obsolete]
	public int GetPvpGachaTicketInventoryRequirement()
	{
		return 1;
	}
	
	[System.Obsolete]
	public string GetPvpGachaTicketInventoryName()
	{
		string inventoryID = GetPvpGachaTicketInventoryID();
		return InventoryManager.GetInstance().GetInventoryName(inventoryID);
	}
}
