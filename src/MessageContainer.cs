/// <summary>
/// Where a message sits; SetUp and RefreshMessageList treat TRASH as deleted.
/// </summary>
public enum MessageContainer {
	INBOX,
	TRASH,
}
