/// <summary>
/// A monster entry from the login monster_box, with stats and string timestamps; Profile wraps each
/// one in a MonsterData.
/// </summary>
public class MonsterJSON
{
	public string				id;
	public string				master_id;
	public int					level;
	public int					attack;
	public int					defence;
	public int					life;
	public int					exp;
	public int					evo;
	public int					active_skill_level;
	public string				created_at;
	public string				updated_at;
	public int					wakeup_count;
}
