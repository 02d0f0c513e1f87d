/*
 * Plays the sound effect named by the first comma-separated parameter through AudioManager, then
 * continues the chain at once without waiting for the sound.
 */
using UnityEngine;
using System;

public class GBPlaySE : GambitCommand {

	string soundName = string.Empty;
	
	public GBPlaySE() {
		
	}
	
	public override void InitParams(string paramJson) {
		string[] tmp = paramJson.Split(',');
		soundName = tmp[0];
	}
	
	public override void PlayAction() {
		AudioManager.GetInstance().PlaySE(soundName, 1.0f, 1.0f, 0.0f, 0.0f);
		PlayNextCommand();
	}
	
	public override void Log() {
		
	}
}
