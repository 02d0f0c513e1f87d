/// <summary>
/// Plain holder of seven public string fields, one per monster-management entry, with no behaviour.
/// </summary>
public class MonsterManagementUICommentsJSON
{
	public string EditDeck;

	public string Encyclopedia;

	public string EvolveMonsters;

	public string FuseMonsters;

	public string Parts;

	public string SellMonsters;

	public string ReCycleGacha;
}
