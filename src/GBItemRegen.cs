/*
 * Picks a random regeneration delay, hands it to the TileItem on the same GameObject, and
 * continues the chain.
 */
using UnityEngine;
using System;

public class GBItemRegen : GambitCommand {

	public int minTurns;
	public int maxTurns;
	
	public GBItemRegen() {
		
	}

	public override void InitParams(string paramJson) {
		string[] tmp = paramJson.Split(',');
		minTurns = int.Parse(tmp[0]);
		maxTurns = int.Parse(tmp[1]);
	}
	
	public override void PlayAction() {
		// Random.Range with int arguments excludes the maximum, so params "3,6" yield 3, 4 or 5.
		int regenTurns = UnityEngine.Random.Range(minTurns, maxTurns);
		GetComponent<TileItem>().SetRegen(regenTurns);
		PlayNextCommand();
	}
	
	public override void Log() {
		
	}
}
