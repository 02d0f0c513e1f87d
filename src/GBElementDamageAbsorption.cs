/*
 * Reads an element, absorption amount and turn count from comma-separated text, then replaces any
 * absorption buff on the enemy with one that keeps its leftover turns.
 */
using System;
using UnityEngine;

public class GBElementDamageAbsorption : GBBuff
{
	public Element element;
	public float modifier;
	public int turnCount;

	public GBElementDamageAbsorption()
	{
	}

	public override void InitParams (string paramJson)
	{
		// Fields are element name, float modifier, integer turn count.
		string[] paramArray = paramJson.Split (new char[] { ',' });
		this.element = MonsterManager.GetElementTypeFromString (paramArray [0]);
		this.modifier = float.Parse (paramArray [1]);
		this.turnCount = int.Parse (paramArray [2]);
	}

	public override void PlayAction ()
	{
		int remainingTurnDuration = 0;
		Enemy enemy = GetComponent<Enemy>();
		// Only the first matching buff is removed.
		for (int i = 0; i < enemy.buffs.Count; i++) {
			Buff existingBuff = enemy.buffs [i];
			
			if (existingBuff.buffType=="GBElementDamageAbsorption") {
				remainingTurnDuration=existingBuff.mRemainingTurnDuration;
				enemy.buffs.RemoveAt(i);
				break;
			}
		}
		Buff buff = new Buff (this.GetSkillID ());
		buff.buffType = "GBElementDamageAbsorption";
		buff.mElementDamageAbsorption = this.element;
		buff.mElementDamageAbsorptionAmount = this.modifier;
		// E.g. turnCount 3 with 2 turns left gives 3 - 1 + 2 = 4.
		buff.mRemainingTurnDuration = this.turnCount - 1 + remainingTurnDuration;
		enemy.AddBuff (buff);
		this.PlayNextCommand();
	}

	public override void Log ()
	{
		UnityEngine.Debug.Log ("GBElementDamageAbsorption");
	}
}
