/// <summary>
/// FriendListItem subclass adding only an empty OnPress, so pressing does nothing here.
/// </summary>
public class SearchUserListItem : FriendListItem
{
    private void OnPress(bool isPress)
    {
    }
}
