/// <summary>
/// Parameter kinds of a monster skill. An absolute parameter is the value itself, which the PvP
/// skill data calls Static.
/// </summary>
public class MonsterSkill {
	public static class ParamType {
		public const PvPParamType Absolute = PvPParamType.Static;
	}
}
