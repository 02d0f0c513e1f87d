/*
 * Fills one rescue-request row, showing the name as given and the rank as plain digits.
 */
using UnityEngine;

public class RaidRescueRequestListItem : MonoBehaviour
{
	[SerializeField]
	private UISysFontLabel	nameLabel;

	[SerializeField]
	private UISysFontLabel	rankLabel;

	void Start ()
	{

	}
	
	void Update ()
	{

	}

	public void SetUp(string name, int rank)
	{
		nameLabel.Text = name;
		rankLabel.Text = string.Format("{0}", rank);
	}
}
