/*
 * Holds the login response that the Profile(LoginJSONContainer) constructor copies into a Profile.
 * stamina_start and battle_start are date strings, converted with GetLocalDateTime only when they
 * are non-empty.
 */
using System;

public class LoginJSONContainer
{
	public 	UserJSONContainer	user;
	public 	MonsterJSON[]		monster_box;
	public 	MaterialJSON[]		material_box;
	public 	InventoryJSON[]		inventories;
	public 	TeamJSON[]			teams;
	public 	int					invitation_code;
	public 	bool				invitation_received;
	public 	string				stamina_start;			// DateTime
	public 	int					stamina_point;
	public 	string				battle_start;			// DateTime
	public 	int					battle_point;
	public 	int					exp;
	public 	int					gold;
	public 	int					stone;
	public 	int					friend_point;
	public 	int					stamina_max;
	public 	int					battle_max;
	public 	int					monsterbox_max;
	public 	int					materialbox_max;
	public 	int					friend_max;
	public 	int					team_cost;
	/// <summary>
	/// Compared with TeamJSON.number, not with a position in teams, to choose the selected deck.
	/// </summary>
	public 	int					active_team_number;
	/// <summary>
	/// Profile stores this count and continue_login_count each plus one.
	/// </summary>
	public	int					total_login_count;
	public 	int					continue_login_count;
	public 	PvpJSON				pvp;
}
