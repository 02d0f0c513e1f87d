/*
 * Holds one gacha entry's data as plain public fields: display and confirmation texts, cost and
 * discount, the gacha ID with its start and end times, bounds on the continue count, and the
 * currency used with its current count.
 */
using UnityEngine;

public class GachaJSON
{
	public string currencyCountLabel;

	public int currentCurrencyCount;

	public string monstermenu_gachapanel;

	public string confirmationTitleMultiple;

	public string costLabel;

	public string confirmationMessage;

	public string description;

	public string confirmationMessageMultiple;

	public string accountProbability;

	public string costMultipleLabel;

	public string confirmationTitle;

	public int discount;

	public int cost;

	public string gachaID;

	public string startTime;

	public int minContinueCount;

	public int maxContinueCount;

	public string endTime;

	public string currencyName;

	public string currencyKey;

	public string name;
}
