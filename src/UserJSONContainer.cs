/// <summary>
/// A user record; Profile copies its id, nickname, bio, icon, rank and group at login.
/// </summary>
public class UserJSONContainer
{
	public string 				id;
	public int					rank;
	public string				bio;
	public int					group;
	public string				nickname;
	public string				privilege;
	public string				icon;
	public string				updated_at;
}
