/// <summary>
/// Pending request entry; the container's request string maps to Sent only when it equals "sent",
/// and any other value becomes Receive.
/// </summary>
public class Pending
{
    public PendingRequest request;
    public UserJSONContainer user;
    public MonsterJSON leader_monster;

    public Pending() { }

    public Pending( PendingJSONContainer inContainer )
    {
        request = ( inContainer.request == "sent" ) ? PendingRequest.Sent : PendingRequest.Receive;
        user = inContainer.user;
        leader_monster = inContainer.leader_monster;
    }
}
