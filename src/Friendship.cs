/// <summary>
/// Holds a friend's user, leader monster and last spot, copied field by field from
/// FriendshipJSONContainer.
/// </summary>
public class Friendship
{
    public UserJSONContainer user;
    public MonsterJSON leader_monster;
    public string last_spot;

    public Friendship() {}

    public Friendship(FriendshipJSONContainer inContainer)
    {
        user = inContainer.user;
        leader_monster = inContainer.leader_monster;
        last_spot = inContainer.last_spot;
    }
}
