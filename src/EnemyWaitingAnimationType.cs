/// <summary>
/// How an enemy idles while waiting: normal or floating.
/// </summary>
public enum EnemyWaitingAnimationType {
	Normal,
	Floating,
}
