/*
 * Writes a rate into its label with one decimal place; for example, 2 shows as "2.0".
 */
using UnityEngine;

public class CageAttackDisplayController : MonoBehaviour 
{
	public UILabel label;
	
	public void InitRate(float val)
	{
		label.text = val.ToString("0.0");
	}
}
