/// <summary>
/// Four states, numbered 0 to 3 in order, since none sets its own value.
/// </summary>
public enum effectState {
	wait,
	expand,
	flow,
	collapse,
}
