/*
 * Places corrosion-swamp fog on empty open labyrinth tiles, and does nothing but continue in PvP.
 * InitParams reads a count from the first comma-separated field. PlayAction then either fills
 * every eligible tile or picks random tiles until that many succeed, hands off to the next
 * command, and finally turns mana fog off when this object has no Enemy.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 腐蝕の沼生成
/// </summary>
public class GBGenerateFog : GambitCommand 
{
    /// <summary>
    /// A value of 0 or below, including the -1 set for non-numeric input, means fill every eligible
    /// tile instead of a fixed count.
    /// </summary>
    int geneCount = -1;
    
    public GBGenerateFog() : base()
    {
    }

    public override void InitParams(string paramJson)
    {
        string[] strArray = paramJson.Split(',');

        if(false == int.TryParse(strArray[0], out geneCount))
        {
            geneCount = -1;
        }
    }

    /// <summary>
    /// イベントアクションを開始する
    /// </summary>
    public override void PlayAction()
	{
        if (Labyrinth.GetInstance ().IsPvp ()) {
            PlayNextCommand ();
            return;
		}
        // This is null when the object has no Enemy, and the check after PlayNextCommand uses it
        // to decide the fog cleanup.
        Enemy enemybackup = GetComponent<Enemy>();

        List<GameObject> listTile = Labyrinth.GetInstance().GetEmptyOpenTiles2();

        // 生成数が指定されていなければ、空いているタイルすべてに置く
        if (geneCount <= 0)
        {
            for (int i = 0; i < listTile.Count; ++i)
            {
                Tile tile = listTile[i].GetComponent<Tile>();
                // 腐食の沼を置く。と通知する。（できないなら、何もしない）
                if(tile.CanPlaceFog2())
                    tile.CloseTile2();
            }
        }
        // 生成数が指定されているので、ランダムなタイルに指定数だけ置く
        else
        {
            int createCount = 0;
            // Ineligible tiles are removed, so the loop ends once geneCount placements succeed or
            // no candidates remain; with geneCount 3 it stops after the third CloseTile.
            while (listTile.Count != 0)
            {
                Tile tile = listTile[Random.Range(0, listTile.Count)].GetComponent<Tile>();
                // 腐食の沼を置く。と通知する。（できないなら、何もしない）
                if (tile.CanPlaceFog())
                {
                    tile.CloseTile();
                    createCount += 1;
                    if (createCount >= geneCount)
                        break;
                }
                else
                {
                    // 置けない場所だった場合はリストからはずす
                    listTile.Remove(tile.gameObject);
                }
            }
        }
        // 次のコマンドへ
        PlayNextCommand();

        if (enemybackup == null)
        {
            Labyrinth.GetInstance().OnManaFog(false);
            Labyrinth.GetInstance().DisableGBGenerateFog(true);
        }
	}
}
