// Stand-in for the store plug-in's product: what the store tells of a product identifier (title and price).
public class SKProduct
{
	public string productIdentifier;
	public string localizedTitle;
	public string localizedPriceString;
	public float price;
}
