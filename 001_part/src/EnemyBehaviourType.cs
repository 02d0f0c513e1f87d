public enum EnemyBehaviourType {
	RallyAround,
}
