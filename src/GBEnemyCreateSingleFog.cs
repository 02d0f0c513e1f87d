/*
 * Closes the acting enemy's own parent tile, then continues the command chain.
 */
using UnityEngine;

public class GBEnemyCreateSingleFog : GambitCommand 
{
    public override void InitParams(string paramJson)
    {
    }

	public override void PlayAction()
    {
        Tile enemyTile = GetComponent<Enemy>().parentTile;

        enemyTile.CloseTile();

        PlayNextCommand();
    }

	public override void Log()
	{
	}
}
