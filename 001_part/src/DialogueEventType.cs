public enum DialogueEventType {
	NPCDialogue,
}
