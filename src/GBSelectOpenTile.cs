/*
 * Puts the labyrinth into empty-open-tile selection and registers itself as the pending gambit; it
 * does not continue the chain itself.
 */
using UnityEngine;

public class GBSelectOpenTile : GambitCommand
{
	public GBSelectOpenTile ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
	}

	public override void PlayAction ()
	{
		Labyrinth.GetInstance ().mSelectTarget = SelectTarget.EmptyOpenTile;
		Labyrinth.GetInstance ().selectedGambit = this;
	}
	
	public override void Log ()
	{
		Debug.Log ("SelectedEnemy :");
	}
}
