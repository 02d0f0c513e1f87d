// Stand-in for the store plug-in's purchase record: a paid purchase that stays pending until the game finishes it.
public class StorePurchase
{
	public string productIdentifier;
	public string orderId;
	public string purchaseData;
	public string signature;
}
