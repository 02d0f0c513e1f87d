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
        List<GameObject> palterTile = Labyrinth.GetInstance().GetEmptyOpenTiles();
        // Picks one empty open tile. Nothing happens when there are none, or when the pick is this
        // enemy's tile.
        if (palterTile.Count > 0)
        { 
            Tile randomTile = palterTile[Random.Range(0, palterTile.Count)].GetComponent<Tile>();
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
