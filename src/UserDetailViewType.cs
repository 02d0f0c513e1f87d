/// <summary>
/// Modes of the user detail view; Profile opens the player's own profile.
/// </summary>
public enum UserDetailViewType {
	Friend,
	FriendRequest,
	Wanderer,
	Profile,
	EditProfile,
	SearchResult,
	PvpOpponent,
}
