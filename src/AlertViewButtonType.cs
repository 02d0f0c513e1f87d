/// <summary>
/// The buttons an alert view can have: Yes, No and Confirm, with the values 0 to 2.
/// </summary>
public enum AlertViewButtonType {
	Yes,
	No,
	Confirm,
}
