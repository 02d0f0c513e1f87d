using UnityEngine;

/// <summary>
/// A plain data holder for one shop entry, with no behaviour of its own.
/// </summary>
public class ItemShopListItem : MonoBehaviour
{
	public	string	itemName;
	public	string	itemID;
	public	int		amount;
	public	int		price;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
