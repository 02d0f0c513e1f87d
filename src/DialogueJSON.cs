/// <summary>
/// A dialogue entry of the labyrinth data. For NPCDialogue, parameter holds the NPC index and text
/// the dialogue script.
/// </summary>
public class DialogueJSON {
	public DialogueEventType type;
	public string parameter;
	public string text;
}
