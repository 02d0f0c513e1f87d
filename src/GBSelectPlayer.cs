/*
 * Puts the labyrinth into player selection and registers itself as the pending gambit; in PvP it
 * also raises the skill-target event, and it never continues the chain itself.
 */
using UnityEngine;

public class GBSelectPlayer : GambitCommand
{
	public GBSelectPlayer ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
	}
	
	public override void PlayAction ()
	{
		Labyrinth.GetInstance().mSelectTarget = SelectTarget.Player;
		Labyrinth.GetInstance().selectedGambit = this;
		
		if (Labyrinth.GetInstance().IsPvp()) {
			PvPLabyrinth.GetInstance().CallEvent(gameObject,"EvSelectSkillTarget");
		}
	}
	
	public override void Log ()
	{
		Debug.Log ("SelectedEnemy :");
	}
}
