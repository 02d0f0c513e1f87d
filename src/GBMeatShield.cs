/*
 * Gives the player a meat shield with the configured health and an optional element, then
 * continues the chain. In PvP it skips the shield and only continues.
 */
using UnityEngine;
using System;

public class GBMeatShield : GambitCommand {
	public int mHealth;
	public Element element;

	public GBMeatShield() {
		
	}
	
	public override void InitParams(string paramJson) {
		string[] tmp = paramJson.Split(',');
		mHealth = int.Parse(tmp[0]);

		// The element is optional: "50" alone gives Element.None, and any second value is
		// converted through MonsterManager.
		if (tmp.Length >= 2) {
			element = MonsterManager.GetElementTypeFromString(tmp[1]);
		} else {
			element = Element.None;
		}
	}
	
	public override void PlayAction() {
		if (Labyrinth.GetInstance().IsPvp()) {
			PlayNextCommand();
			return;
		}

		Player.GetInstance().CreateMeatShield(mHealth, element);

		PlayNextCommand();
	}
	
	public override void Log() {
		
	}
}
