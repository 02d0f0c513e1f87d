/// <summary>
/// Eleven PvP active skill kinds, with None as value zero.
/// </summary>
public enum PvPActiveSkillType {
	None,
	Attack,
	StatusDown,
	Snooze,
	AttackUp,
	DefenceUp,
	MeatShield,
	Health,
	Status,
	StatusUp,
	Invisible,
}
