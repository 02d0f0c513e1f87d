using System.Collections.Generic;

/// <summary>
/// One step of a dialog scenario: the DialogUIController action name and its arguments.
/// </summary>
public class DialogScenarioElement {
	public string action;
	public Dictionary<string, string> arguments;

	public DialogScenarioElement(string action, Dictionary<string, string> arguments) {
		this.action = action;
		this.arguments = arguments;
	}
}
