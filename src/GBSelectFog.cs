/*
 * Outside PvP, puts the labyrinth into fog selection and registers itself as the pending gambit;
 * in PvP it continues at once.
 */
using UnityEngine;

public class GBSelectFog : GambitCommand
{
	public GBSelectFog ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
	}
	
	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			PlayNextCommand();
		}else{
			Labyrinth.GetInstance ().mSelectTarget = SelectTarget.Fog;
			Labyrinth.GetInstance ().selectedGambit = this;
		}
	}

	public override void PlayNextCommand()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			base.PlayNextCommand();
		}else{
			// Outside PvP the chain goes on only while the selected tile is still closed;
			// selecting an open tile stops it here.
			if(!Labyrinth.GetInstance().selectedObject.GetComponent<Tile>().open)
			{
				base.PlayNextCommand();
			}
		}
	}

	public override void Log ()
	{
		Debug.Log ("SelectedEnemy :");
	}
}
