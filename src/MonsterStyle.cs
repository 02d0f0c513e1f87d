/// <summary>
/// Monster styles from Attacker to Balance; None is zero and the default.
/// </summary>
public enum MonsterStyle {
	None,
	Attacker,
	Tank,
	Healer,
	Supporter,
	Balance,
}
