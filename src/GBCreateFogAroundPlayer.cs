/*
 * Closes one random tile surrounding the player's current tile, then continues the chain.
 */
using System.Collections.Generic;

using UnityEngine;

public class GBCreateFogAroundPlayer : GambitCommand
{
    public override void InitParams(string paramJson)
    {
    }

    public override void PlayAction()
    {
        Tile t = Player.GetInstance().GetCurrentTile();
        Tile p = GetComponent<Enemy>().parentTile;

        List<GameObject> list = Labyrinth.GetInstance().GetSurroundingTiles(t.row, t.col, false);
        Tile rnd = list[Random.Range(0, list.Count)].GetComponent<Tile>();
        // If the pick is this enemy's own tile, no tile is closed, and no second pick is made.
        if (rnd != p)
        {
            rnd.CloseTile();
        }

        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
