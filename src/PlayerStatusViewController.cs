/*
 * Writes the player's current and starting health into a label as HP:current/starting.
 */
using UnityEngine;

public class PlayerStatusViewController : MonoBehaviour
{
	public UILabel hp;

	public void Initialize()
	{
		hp.text = "HP:" + Player.GetInstance().health.ToString() + "/" + Player.GetInstance().startingHealth.ToString();
	}
}
