/*
 * Puts the labyrinth into tile selection and registers itself as the pending gambit; in PvP it
 * also raises the skill-target event, and it never continues the chain itself.
 */
using UnityEngine;

public class GBSelectTile : GambitCommand
{
	public GBSelectTile ()
	{
	}
	public override void InitParams (string paramJson)
	{
	}
	
	public override void PlayAction ()
	{
		Labyrinth.GetInstance ().mSelectTarget = SelectTarget.Tile;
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
