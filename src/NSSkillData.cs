/// <summary>
/// Attack kinds of a skill. NONE is a skill without a PvP type.
/// </summary>
public class NSSkillData {
	public static class AttackType {
		public const PvPActiveSkillType NONE = PvPActiveSkillType.None;
	}
}
