/*
 * Writes deck totals into two labels: health, and cost as current/max, with the cost label turned
 * red when a positive max is exceeded.
 */
using System;
using UnityEngine;

public class MonsterDeckStatusIndicator : MonoBehaviour
{
	#region events:
	public System.Action didPressDetailButtonDelegate = null;
	#endregion


	#region public members: exposure to inspector
	[SerializeField] private UILabel healthLabel = null;
	[SerializeField] private UILabel attackLabel = null;
	#endregion


	#region public methods
	public void SetStatus(int totalHealth, int totalCost, int maxCost = 0)
	{
		this.healthLabel.text = string.Format("HP {0}", totalHealth);
		// A max of 0 or less means there is no limit: only the current cost is shown and the label
		// stays white.
		if (maxCost > 0)
		{
			this.attackLabel.text = string.Format("コスト {0}/{1}", totalCost, maxCost);
		}
		else
		{
			this.attackLabel.text = string.Format("コスト {0}", totalCost);
		}
		
		if (maxCost > 0 && totalCost > maxCost)
		{
			this.attackLabel.color = Color.red;
		}
		else
		{
			this.attackLabel.color = Color.white;
		}
	}
	#endregion


	#region protected method
	private void DidPressDetailButton()
	{
		if(this.didPressDetailButtonDelegate != null)
		{
			ABGAlertView.Show("Sorry", "Under construction.", "OK");
		}
	}
	#endregion
}
