/*
 * Gives the attached RemainingTimeIndicator its deadline: the earliest close time among the
 * lobby's current raids, or DateTime.MinValue when the list is null or empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RaidButton : GameUIButton {
	// MARK: - Controller
	void Awake() {
		RemainingTimeIndicator indicator = base.GetComponent<RemainingTimeIndicator>();
		if (indicator != null)
		{
			indicator.timeLimitDelegate = delegate {
				List<Raid> raids = LobbyUIController.GetInstance().GetCurrentRaids();
				if (raids == null) {
					return DateTime.MinValue;
				}
				Raid earliestClosingRaid = null;
				foreach (Raid raid in raids) {
					// The strict less-than keeps the first raid found when close times tie.
					if (earliestClosingRaid == null || raid.close_time < earliestClosingRaid.close_time) {
						earliestClosingRaid = raid;
					}
				}
				if (earliestClosingRaid == null) {
					return DateTime.MinValue;
				} else {
					return earliestClosingRaid.close_time;
				}
			};
		}
	}
	void Start() {
	}
	void Update() {
	}
}
