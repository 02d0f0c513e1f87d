/// <summary>
/// Dialogue entry kinds; NPCDialogue is the only one declared.
/// </summary>
public enum DialogueEventType {
	NPCDialogue,
}
