/// <summary>
/// JSON-mapped friendship entry: user, leader monster and last spot.
/// </summary>
public class FriendshipJSONContainer
{
    public UserJSONContainer user;
    public MonsterJSON leader_monster;
    public string last_spot;
}
