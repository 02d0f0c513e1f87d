/// <summary>
/// A team record that Profile turns into a Deck; its number, not its position, identifies it.
/// </summary>
public class TeamJSON
{
	public int					number;
	public int					friend_index;
	public string				leader_monster_id;
	public string[]				monster_ids;
}
