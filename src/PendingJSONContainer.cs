/// <summary>
/// JSON-mapped pending entry: request string, user and leader monster.
/// </summary>
public class PendingJSONContainer
{
    public string request;
    public UserJSONContainer user;
    public MonsterJSON leader_monster;
}
