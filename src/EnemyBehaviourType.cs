/// <summary>
/// Enemy behaviour kinds; RallyAround is the only one declared.
/// </summary>
public enum EnemyBehaviourType {
	RallyAround,
}
