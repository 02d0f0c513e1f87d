/// <summary>
/// Plain data classes that mirror server JSON payloads for the world map (continents, spots and
/// regions), in-app purchase and shop listings, raid events and application-wide settings. They
/// hold public fields and no logic. The snake_case field names follow the payload keys, which a
/// name-based mapper such as LitJson's JsonMapper needs in order to fill them. Times are kept as
/// raw strings, so parsing them and handling time zones are left to the code that reads them.
/// </summary>
public class RegionJSON
{
	public string id;
	public string name;
	public string description;
	public string spot_id;
	public string url_scheme;
	public string image_url;
	public bool quest;
	public bool cleared;
	public bool attendable;
	/// <summary>
	/// Uses the same reward shape that Content works on, so Content.IsEmpty and
	/// Content.GetContentName can summarize a region's bonus.
	/// </summary>
	public ContentJSON bonus;
	public string icon;
	public string display_time;
	public string open_time;
	public string close_time;
	public LabyrinthJSON[] labyrinths;
	public RaidJSON[] raids;
	public int level;
}

public class ContinentJSON
{
	public string id;
	public string name;
	public int required_rank;
	public bool attendable;
	public bool cleared;
	public int region_count;
	public int region_cleared_count;
	public SpotJSON[] spots;
}

public class SpotJSON
{
	public string id;
	public string name;
	public string icon;
	public string continent_id;
	public bool attendable;
	public int region_count;
	public int region_cleared_count;
	/// <summary>
	/// Regions are referenced here only by id. region_count and region_cleared_count are separate
	/// numbers, and nothing in this class computes them from this array.
	/// </summary>
	public string[] region_ids;
	public string region_icon;
	public string to_spot_id;
	public string to_continent_id;
}

public class IapsJSON
{
	public IapItemJSON[] iaps;
}

public class IapItemJSON
{
	public string id;
	public string name;
	public string icon;
	public string start_time;
	public string end_time;
}

public class ShopItemJSON
{
	public string id;
	public string item_master_id;
	public string master_id;
	public int count;
	public int value;
}

public class RaidEventJSON
{
	public string name;
	public int raid_level;
	public string continent_id;
	public string spot_id;
	public string region_id;
	public string open_time;
	public string close_time;
	public int stage_count;
	public int turn_count;
	public int bp1_turn;
	public int bp3_turn;
	public RaidRewardJSON[] rewards;
}

public class ApplicationJSON
{
	public int stamina_interval;
	public int battle_interval;
	public string required_version;
	public string available_invitation_version;
	public int dateline;
	public int continue_price;
	public double fuse_monster_bonus_same_element;
	public double evo_material_bonus_same_element;
	public string tower_continent_id;
	public string event_continent_id;
	public PresentContentJSONContainer friend_bot_reward;
	public PresentContentJSONContainer not_friend_bot_reward;
	public string invite_campaign_id;
	public MenuItemJSON[] menu;
	public string friend_gacha_currency_key;
	public int friend_gacha_currency_count;
	public int initial_monster_box_capacity;
	public int initial_material_box_capacity;
	public int max_monster_box_capacity_by_menu;
	public int max_material_box_capacity_by_menu;
	/// <summary>
	/// Kept as the payload's string; nothing here turns it into a time zone object.
	/// </summary>
	public string server_timezone;
	public MonsterManagementUICommentsJSON monster_management_ui_comments;
	public string monster_fuse_point_inventory;
	public string monster_sell_point_inventory;
}

public class MenuItemJSON
{
	public string title;
	public string uri;
}
