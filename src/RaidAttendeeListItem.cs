/*
 * Fills one attendee row by writing the given name and the damage, formatted as a plain integer,
 * into two labels.
 */
using UnityEngine;
/// <summary>
///  レイド参加者のcell
/// </summary>
public class RaidAttendeeListItem : MonoBehaviour
{
	[SerializeField]
	UISysFontLabel				nameLabel;
	[SerializeField]
	UISysFontLabel				damageLabel;
	
	void Start()
	{
	}
	
	void Update()
	{
	}
	public void SetUp(string name, int damage)
	{
		nameLabel.Text = name;
		damageLabel.Text = string.Format("{0}", damage);
	}
}
