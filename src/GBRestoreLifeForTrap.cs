/*
 * Applies a trap's health change to the player outside PvP without letting it fall below 1, then
 * continues.
 */
using UnityEngine;

public class GBRestoreLifeForTrap : GambitCommand
{
	public float health;
	
	public GBRestoreLifeForTrap ()
	{
	}
	
	public override void InitParams (string paramJson)
	{
		string[] _params = paramJson.Split (',');
		health = float.Parse (_params [0]);
	}
	
	public override void PlayAction ()
	{
		if (Labyrinth.GetInstance().IsPvp()) {
			PlayNextCommand();
			return;
		}
			
		Player player = Player.GetInstance ();
		float afterHealth = player.health + health;
		// Example: player at 10 with a change of -15 gives -5, so the change becomes -15 + 5 + 1 =
		// -9 and the player ends at 1; the adjusted value is kept in the field.
		if(afterHealth < 1.0f)
		{
			health = health - afterHealth + 1.0f;
			player.AddHealth((int)health, true,Element.None );

		} else {
			player.AddHealth((int)health, true,Element.None );
		}
		PlayNextCommand ();
	}
	
	public override void Log ()
	{
	}
}
