/// <summary>
/// Button colours; Default is the only value.
/// </summary>
public enum QUABERENAlertViewButtonColor {
	Default,
}
