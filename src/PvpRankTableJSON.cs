/// <summary>
/// One rank row: its threshold and point fields, plus four ContentJSON reward slots.
/// </summary>
public class PvpRankTableJSON
{
	public int rank;

	public string name;

	public int rankpoint;

	public int rankpoint_w;

	public int rankpoint_l;

	public ContentJSON appearance;

	public ContentJSON daily;

	public ContentJSON won;

	public ContentJSON rankup;
}
