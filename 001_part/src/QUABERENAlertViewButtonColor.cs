public enum QUABERENAlertViewButtonColor {
	Default,
}
