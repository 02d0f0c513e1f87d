/// <summary>
/// Three distinct values; Sent and SENT_CONFIRM equal SEND, and Receive equals RECEIVE.
/// </summary>
public enum PendingRequest {
	None,
	SEND,
	RECEIVE,
	Sent = SEND,
	Receive = RECEIVE,
	SENT_CONFIRM = SEND,
}
