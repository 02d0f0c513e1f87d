/// <summary>
/// PvP top data: title name, experience values, ticket count, four reward contents and box gacha
/// inventory.
/// </summary>
public class PvpTopJSON {
	public string shougouName;	//	称号名
	public int exp;
	public int nextExp;
	public int preExp;
	public int ticket;
	public ContentJSON rewardSanka1;
	public ContentJSON rewardSanka2;
	public ContentJSON rewardWin;
	public ContentJSON rewardRankUp;
	public int boxGachaRemain;
	public InventoryJSON[] boxGacha;
}
