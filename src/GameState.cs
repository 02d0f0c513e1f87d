/// <summary>
/// Game phases; None, Normal and MoveMap are aliases of PlayerWait (0).
/// </summary>
public enum GameState {
	PlayerWait,
	PlayerMoving,
	PlayerMovingNextFloor,
	PlayerAttacking,
	EnemyAttack,
	EnemyHitDamage,
	None = PlayerWait,
	Normal = PlayerWait,
	MoveMap = PlayerWait,
}
