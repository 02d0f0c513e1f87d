/// <summary>
/// An NPC entry of the labyrinth data.
/// </summary>
public class NPCData {
}
