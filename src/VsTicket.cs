/*
 * Shows the entry ticket's inventory name and the player's current ticket count on two labels
 * whenever SetUp is called.
 */
using UnityEngine;

public class VsTicket : MonoBehaviour
{
	[SerializeField]
	private UISysFontLabel ticketNameLabel;

	[SerializeField]
	private UISysFontLabel counterLabel;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetUp()
	{
		ticketNameLabel.Text = ApplicationManager.GetInstance().GetPvpEntryTicketInventoryName();
		counterLabel.Text = PvpManager.GetInstance().GetEntryTicketCount().ToString();
	}
}
