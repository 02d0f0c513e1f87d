using UnityEngine;
using System.Collections.Generic;

public class GBEnemyCloneSelf : GambitCommand 
{
    /// <summary>
    /// Spawns a copy of this enemy on a random open, empty neighbour that is neither the player's
    /// tile nor its own. With no such tile nothing spawns, but the chain still advances.
    /// </summary>
    public override void PlayAction()
    {
        Enemy enemy = GetComponent<Enemy>();
        Tile enemyTile = enemy.parentTile;
        Tile playerTile = Player.GetInstance().GetCurrentTile();
        Labyrinth labyrinth = Labyrinth.GetInstance();
        List<GameObject> surroundingTiles = labyrinth.GetSurroundingTiles(enemyTile.row, enemyTile.col);

        List<Tile> availableSummonTiles = new List<Tile>();
        for (int i = 0; i < surroundingTiles.Count; ++i)
        {
            Tile tile = surroundingTiles[i].GetComponent<Tile>();

            if (tile.open && tile.empty && tile != playerTile && tile != enemyTile)
            {
                availableSummonTiles.Add(tile);
            }
        }

        if (availableSummonTiles.Count > 0)
        {
            Tile chosenSummonTile = availableSummonTiles[Random.Range(0, availableSummonTiles.Count)];
            GameObject enemyObject = TileObjectFactory.GetInstance().CreateTileObjectFromType(chosenSummonTile, TileObjectType.Enemy, true);
            // The new object goes onto the tile's stack and under the tile's parent, so it sits in
            // the same hierarchy as other tile objects.
            chosenSummonTile.objectStack.Add(enemyObject);
            enemyObject.transform.parent = chosenSummonTile.transform.parent;

            // Need to add to Additional enemies or else the battlefield data lookup will fail

            int gold = 0;
            int.TryParse(enemyTile.createTileData, out gold);

            enemyObject.GetComponent<Enemy>().mIndexToUse = -1;

            // The clone gets its own EnemyData copy, so changes to one enemy's data don't reach
            // the other. Exp is set to 0, so defeating the clone grants no experience.
            EnemyData newEnemyData = new EnemyData();
            newEnemyData.Copy(enemy.mEnemyData);
            Enemy newEnemy = enemyObject.GetComponent<Enemy>();
            newEnemy.mEnemyData = newEnemyData;
            newEnemy.mEnemyData.exp = 0;
            newEnemy.OnCreate(chosenSummonTile);
            newEnemy.gambitPlayer = null;
            newEnemy.mbIsClone = true;
            newEnemy.WakeEnemy(false, true);
            newEnemy.UpdateBuffIcons();

            // We need to save additional enemies because Additional Enemies are used to store enemies that were not in the company king's company so we can update them in the BF. 
            // So, if we don't save it, the summoned monster will not appear in the BF-enemy list.
            if(LabyrinthMissionManager.GetInstance() != null) {
                LabyrinthMissionManager.GetInstance().AddAdditionalEnemy(Player.GetInstance().floorNumber, newEnemyData);
            }
        }

        PlayNextCommand();
    }

    public override void Log()
    {
        Debug.Log("PlayGambitEnemyCloneSelf");
    }
}
