/// <summary>
/// One damage number to show: the tile (x is the row, y the column), the amount, and how the
/// element matched (1 strong, -1 weak, 0 neutral).
/// </summary>
public class DamageInfo {
	public int x;
	public int y;
	public int damage;
	public bool isCritical;
	public Element element;
	public int affinity;
}
