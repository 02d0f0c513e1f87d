using UnityEngine;

/// <summary>
/// Passed to a state's event handler: the object that raised the event.
/// </summary>
public class EventContext {
	public GameObject sender;
}
