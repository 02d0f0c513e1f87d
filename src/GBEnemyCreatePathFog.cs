/*
 * Closes every tile on the closest path between the enemy and the player, except the path's start
 * tile and the enemy's parent tile. For a multi-tile monster, the path starts from a cell of its
 * 2x2 block, taking the row or column one greater when the player's row or column is greater than
 * the parent tile's. A null or empty path closes nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class GBEnemyCreatePathFog : GambitCommand 
{
    public override void InitParams(string paramJson)
    {
    }

    public override void PlayAction()
    {
        Tile enemyTile = GetComponent<Enemy>().parentTile;
        GameObject playerTile;

        Enemy enemy = GetComponent<Enemy>();
        MonsterArchetype archetype = enemy.GetArchetype();

        if (archetype.mWidth > 1 || archetype.mHeight > 1)
        {
            Tile playerTileScript = Player.GetInstance().GetCurrentTile();
            int diffRow = playerTileScript.row - enemyTile.row;
            int diffCol = playerTileScript.col - enemyTile.col;

            int computedRow = enemyTile.row;
            int computedCol = enemyTile.col;

            // Example: with the parent tile at (2,2) and the player at (4,1), diffRow is 2 and
            // diffCol is -1. The path therefore starts from (3,2).
            if (diffRow > 0)
            {
                computedRow += 1;
            }

            if (diffCol > 0)
            {
                computedCol += 1;
            }

            playerTile = Labyrinth.GetInstance().GetTileForCoordinates(computedRow, computedCol);
        }
        else
        {
            playerTile = enemyTile.gameObject;
        }

        List<GameObject> surroundingTiles = Labyrinth.GetInstance().GetClosestPath(playerTile, Player.GetInstance().GetCurrentTile().gameObject);
        Debug.LogWarning("surroundingTiles count = " + (surroundingTiles != null ? surroundingTiles.Count : 0));

        if (surroundingTiles != null)
        {
            if (surroundingTiles.Count > 0)
            {
                for (int index = 0; index < surroundingTiles.Count; ++index)
                {
                    Tile tileScript = surroundingTiles[index].GetComponent<Tile>();

                    // For a single-tile monster, the start tile and the enemy tile are the same
                    // tile, so only that one is kept open.
                    if (tileScript != enemyTile && tileScript != playerTile.GetComponent<Tile>())
                    {
                        tileScript.CloseTile();
                    }
                }
            }
        }

        PlayNextCommand();
    }

    public override void Log()
    {

    }
}
