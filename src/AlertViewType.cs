/// <summary>
/// The kinds of alert view: Notification, YesNo and Loading, with the values 0 to 2.
/// </summary>
public enum AlertViewType {
	Notification,
	YesNo,
	Loading,
}
