/// <summary>
/// Holds one daily-ranking class entry and formats its condition text. GetConditionString joins a
/// prefix, the number and a suffix. When basepos is 0 it uses the first prefix, except that a
/// non-percent number of exactly 1 gets an empty prefix; any other basepos uses the second prefix.
/// The suffix is the percent sign when is_percent is true and the other suffix otherwise. For
/// example, basepos 0, number 1 and is_percent false give an empty prefix, then "1", then the
/// non-percent suffix.
/// </summary>
public class PvpDailyRankingClassJSON
{
	public int sortorder;

	public string name;

	public int basepos;

	public float number;

	public bool is_percent;

	public string GetConditionString()
	{
		return string.Format("{0}{1}{2}", (this.basepos == 0) ? ((this.number == 1f && !this.is_percent) ? string.Empty : "上位") : "下位", this.number, (!this.is_percent) ? "位" : "%");
	}
}
