/*
 * Closes one random empty open tile in the labyrinth unless it is this enemy's tile, and continues
 * the chain even when no such tile exists.
 */
using System.Collections.Generic;

using UnityEngine;

public class GBCreateFogOnRandomPosition : GambitCommand
{
    public override void InitParams(string paramJson)
    {
    }

    public override void PlayAction()
    {
        Tile parentTile = GetComponent<Enemy>().parentTile;
        List<GameObject> emptyOpenTiles = Labyrinth.GetInstance().GetEmptyOpenTiles();
        if (emptyOpenTiles.Count > 0)
        { 
            // Random.Range with ints excludes the upper bound, so every index is valid.
            Tile randomTile = emptyOpenTiles[Random.Range(0, emptyOpenTiles.Count)].GetComponent<Tile>();
            if (randomTile != parentTile)
            {
                randomTile.CloseTile();
            }
        }

        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
