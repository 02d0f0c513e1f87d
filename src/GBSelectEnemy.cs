/*
 * Switches the labyrinth into enemy selection and registers itself as the pending gambit, raising
 * the skill-target event in PvP; it does not continue the chain itself.
 */
using UnityEngine;

public class GBSelectEnemy : GambitCommand
{
	public GBSelectEnemy ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
	}
	
	public override void PlayAction ()
	{
		Labyrinth.GetInstance ().mSelectTarget = SelectTarget.Enemy;
		Labyrinth.GetInstance ().selectedGambit = this;
		if (Labyrinth.GetInstance().IsPvp()) {
			PvPLabyrinth.GetInstance().CallEvent(this.gameObject,"EvSelectSkillTarget");
		}
	}
	
	public override void Log ()
	{
		Debug.Log ("SelectedEnemy :");
	}
}
