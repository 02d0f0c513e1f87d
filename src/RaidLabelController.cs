/*
 * Raid label made of an upper part and an under part, with two layouts. LayoutInMap stores the
 * event, enables the tap collider, closes the title and hides the round display, then fills both
 * parts from the event. LayoutInList disables tapping, opens the title and shows the round
 * display. A press opens the raid list for the stored event's region.
 */
using System;
using UnityEngine;

public class RaidLabelController : MonoBehaviour {

	public RaidUpperLabelController upperLabel;
	public RaidUnderLabelController underLabel;

	private RaidEvent raidEvent;

	#region public

	public void LayoutInMap(RaidEvent raidEvent) {
		this.raidEvent = raidEvent;

		gameObject.SetActive(true);
		collider.enabled = true;
		underLabel.CloseRaidTitle (true);
		upperLabel.HideRoundDisplay (true);
		DateTime deadLine = raidEvent.close_time;
		underLabel.SetRaidTitle (raidEvent.name);
		underLabel.Initialize(deadLine);
		upperLabel.Initialize(raidEvent);
	}

	public void LayoutInList() {
		collider.enabled = false;
		underLabel.OpenRaidTitle (true);
		upperLabel.ShowRoundDisplay (true);
	}

	public void OnPressButton() {
		if(AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// Does nothing until LayoutInMap has stored an event.
		if (raidEvent != null) {
			LobbyUIController.GetInstance().mLabyrinthTabGroup.ShowRaidListView(raidEvent.region_id);
		}
	}

	#endregion
}
