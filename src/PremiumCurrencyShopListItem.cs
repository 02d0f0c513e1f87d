/*
 * Fills one premium currency shop row from the server's item record and the store's product. Both
 * are kept on public fields so the shop controller can read them back when the row is pressed.
 */
using UnityEngine;

public class PremiumCurrencyShopListItem : MonoBehaviour
{
	public	IapItemJSON	iapItem;
	public	SKProduct	skProduct;

	[SerializeField]
	CommonIcon			icon;
	[SerializeField]
	UISysFontLabel		nameLabel;
	[SerializeField]
	UISysFontLabel		priceLabel;
	[SerializeField]
	UISysFontLabel		discountLabel;
	
	public void SetUp (IapItemJSON iapItem, SKProduct skProduct)
	{
		this.iapItem = iapItem;
		this.skProduct = skProduct;

		// Without an item icon, the common premium currency icon is used.
		icon.SetIcon(!string.IsNullOrEmpty(iapItem.icon) ? iapItem.icon : CommonIcon.CommonIconName(CommonIconIdentifier.PremiumCurrency), 0, "{0:#,0}");
		nameLabel.Text = skProduct.localizedTitle;
		priceLabel.Text = skProduct.localizedPriceString;
		UnityEngine.Debug.Log("purchaseDev PremiumCurrencyShopListItem SetUp: " + nameLabel.Text + " priceLabel: " + priceLabel.Text + " iapItem.icon: " + iapItem.icon);
	}
	
	public	void	SetDiscountPercentage (float percentage)
	{
		if (percentage < 1)
		{
			discountLabel.Text = string.Empty;
		}
		else
		{
			discountLabel.Text = string.Empty;
		}
	}

	public	void	SetAdditionalQuantity (int baseQuantity, int additionalQuantity)
	{
		// Below 1 the label is cleared; otherwise a base of 100 and a bonus of 20 become
		// "100個+20個オマケ!!".
		if (additionalQuantity < 1)
		{
			discountLabel.Text = string.Empty;
		}
		else
		{
			discountLabel.Text = string.Format("{0}個+{1}個オマケ!!", baseQuantity, additionalQuantity);
		}
	}
}
