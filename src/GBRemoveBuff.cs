/*
 * Removes buffs from the player, or in PvP from every skill target, chosen by a kind name and a
 * flag, then continues the chain. For Health, Attack, Defense and Evasion, the flag picks negative
 * (false) or positive (true) values of that stat. Any other name must equal the buff's own
 * buffType and follows a rule of its own. Removal is requested through SendMessage("RemoveBuff",
 * index) on the holder.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBRemoveBuff : GambitCommand
{
	private string buffType = string.Empty;
	/// <summary>
	/// Stays false when only one param is given, so by default negative effects are the ones
	/// removed.
	/// </summary>
	private bool buffValue;
	
	public GBRemoveBuff ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
		string[] _params = paramJson.Split (',');
		buffType = _params [0];
		if (_params.Length > 1) {
			buffValue = bool.Parse (_params [1]);
		}
	}
	
	public override void PlayAction ()
	{
		List<GameObject> buffHolders = new List<GameObject> ();
		
		if (Labyrinth.GetInstance ().IsPvp ()) {
			PvPActor pvpActor = GetComponent<PvPActor> ();
			foreach (Enemy enemy in pvpActor.GetSkillTargets()) {
				buffHolders.Add(enemy.gameObject);
			}
		} else {
			buffHolders.Add (Player.GetInstance ().gameObject);
		}
			
		foreach (GameObject buffHolder in buffHolders) {
			List<Buff> buffs ;
			if(Labyrinth.GetInstance ().IsPvp()){
				buffs= buffHolder.GetComponent<PvPActor>().buffs;
			}else{
				buffs= buffHolder.GetComponent<Player>().buffs;
			}
			
			// Walks from the end so that, if RemoveBuff drops entry i from this same list, the
			// indices still to visit stay valid.
			for(int i=buffs.Count -1;i>=0;i--)
			{
				if (buffType.Equals("Health")) {
				    // && binds tighter than ||, so this reads (negative and flag false) or
				    // (positive and flag true); a stat of exactly 0 never matches. Example:
				    // mHealthAdd -5 with buffValue false is removed.
				    if (buffs[i].mHealthAdd < 0 && !buffValue||buffs[i].mHealthAdd>0&&buffValue) {
				        buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				    }
				} else if (buffType.Equals("Attack")) {
				    if (buffs[i].mAttack < 0 && !buffValue||buffs[i].mAttack>0&&buffValue) {
				        buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				    }
				} else if (buffType.Equals("Defense")) {
				    if (buffs[i].mDefense < 0 && !buffValue||buffs[i].mDefense>0&&buffValue) {
				        buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				    }
				} else if (buffType.Equals("Evasion")) {
				    if (buffs[i].mEvasion < 0 && !buffValue||buffs[i].mEvasion>0&&buffValue) {
				        buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				    }
				} else if (buffType.Equals(buffs[i].buffType)) {
				    if (buffType.Equals("GBBuffConfuse")) {
				        if (buffs[i].confuseSanity < 1.0f && !buffValue || buffs[i].confuseSanity >= 1.0f && buffValue) {
				            // In PvP, clearing a confusion whose sanity is below 1 also asks the
				            // holder to pass its turn before the buff goes.
				            if (Labyrinth.GetInstance().IsPvp() && buffs[i].confuseSanity < 1.0f &&!buffValue) {
				                buffHolder.SendMessage("ScheduleToPassTurn", SendMessageOptions.DontRequireReceiver);
				            }
				            buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				        }
				    } else if (buffType.Equals("GBBuffDeltaHeal")) {
				        if (buffs[i].deltaHealInitialDamage < 0 && !buffValue||buffs[i].deltaHealInitialDamage > 0 && buffValue) {
				            buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				        }
				    } else if (buffType.Equals("GBBuffMute")) {
				        // Mute and skill-charge-disable buffs are removed whatever the flag says.
				        buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				    } else if (buffType.Equals("GBBuffInactive")) {
				        // recoverType 1 matches flag false and 2 matches flag true; any other
				        // value is kept.
				        if (buffs[i].recoverType == 1  && !buffValue || buffs[i].recoverType == 2 && buffValue) {
				            if (Labyrinth.GetInstance ().IsPvp()) {
				                buffHolder.SendMessage("ScheduleToPassTurn", SendMessageOptions.DontRequireReceiver);
				            }
				            buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				        }
				    } else if (buffType.Equals("GBBuffDisableSkillCharge")) {
				        buffHolder.SendMessage("RemoveBuff", i, SendMessageOptions.DontRequireReceiver);
				    }
				}
			}
		}
		
		
		PlayNextCommand ();
	}
	
	public override void Log ()
	{
	}

}
