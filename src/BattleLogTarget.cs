/// <summary>
/// The targets of a battle log entry; PLAYER and ENEMY reuse the values of P_T_E and E_T_P.
/// </summary>
public enum BattleLogTarget {
	P_T_E,
	E_T_P,
	MONSTER,
	PLAYER = P_T_E,
	ENEMY = E_T_P,
}
