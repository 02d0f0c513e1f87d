/*
 * Spawns copies of an effect prefab on a band of grid tiles around a center tile, then continues
 * the command chain. The center tile comes from the labyrinth's current selection: a selected
 * enemy's tile, a selected tile or fog tile, or else the player's tile. InitParams uses its own
 * layout, "effect,numRows,numExpansions,sound,posAddX,posAddY,scaleX,scaleY". PlayAction gathers
 * each tile reachable within numRows rows of the center, in numExpansions columns on each side,
 * and spawns one effect per tile. The grid bounds of 5 rows by 6 columns are written directly into
 * the tile checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GBShowRowEffectPos : GambitCommand
{
    public int index;
    private string prefabName;
    public UnityEngine.Object resource;
    private bool isRequredSound;
    private float posAddX;
    private float posAddY;
    private int numRows = 4;
    private int numExpansions = 1;
    private float scaleX = 1f;
    private float scaleY = 1f;

    public GBShowRowEffectPos()
    {
    }

    /// <summary>
    /// index,numRows,numExpansions,sound,posAddX,posAddY,scaleX,scaleY
    /// </summary>
    /// <param name="paramJson"></param>
    public override void InitParams(string paramJson)
    {
        // Unlike the player-effect commands, this one calls the base class before parsing.
        base.InitParams(paramJson);
        string[] array = paramJson.Split(new char[]{','} );
        if (int.TryParse(array[0], out index))
        {
            var entry = GambitEffectManager.GetInstance().GetEntryByIndex(index);
            resource = entry != null ? entry.effectObject : null;
        }
        else
        {
            var entry = GambitEffectManager.GetInstance().GetEntryByID(array[0]);
            resource = entry != null ? entry.effectObject : null;
        }
        // Uses the effect at index 0 when the lookup produced no object.
        if (resource == null) resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;

        //set extra parameters if they are given
        if(array.Length > 1)
            int.TryParse(array[1], out numRows);

        // int.TryParse writes 0 on failure, so a non-numeric numRows or numExpansions field
        // becomes 0, not its default. With numExpansions at 0 the tile loop never runs and nothing
        // is spawned.
        if (array.Length > 2)
            int.TryParse(array[2], out numExpansions);

        if (array.Length > 3)
        {
            // Only the exact string "true" enables sound.
            if (array[3] == "true")
            {
                isRequredSound = true;
            }
            else
            {
                isRequredSound = false;
            }
        }else
        {
            isRequredSound = false;
        }

        if (array.Length > 4)
        {
            posAddX = float.Parse(array[4]);
        }
        if (array.Length > 5)
        {
            posAddY = float.Parse(array[5]);
        }
        if (array.Length > 6)
        {
            scaleX = float.Parse(array[6]);
        }
        if (array.Length > 7)
        {
            scaleY = float.Parse(array[7]);
        }
    }

    /// <summary>
    /// Play Action Effect
    /// </summary>
    public override void PlayAction()
    {
        Labyrinth labyrinth = Labyrinth.GetInstance();
        Tile centerTile = null;

        // When an enemy, tile or fog target is expected but nothing is selected, no effect is
        // spawned but the chain still continues.
        if (labyrinth.mSelectTarget == SelectTarget.Enemy)
        {
            if (labyrinth.selectedObject == null)
            {
                PlayNextCommand();
                return;
            }
            centerTile = labyrinth.selectedObject.GetComponent<Enemy>().parentTile;

        }
        else if (labyrinth.mSelectTarget == SelectTarget.Tile || labyrinth.mSelectTarget == SelectTarget.Fog)
        {
            if (labyrinth.selectedObject == null)
            {
                PlayNextCommand();
                return;
            }
            centerTile = labyrinth.selectedObject.GetComponent<Tile>();

        }
        else
        {
            // Every other selection mode centers the band on the player's current tile.
            centerTile = Player.GetInstance().GetCurrentTile();
        }
        GameObject newObj = null;
        Vector3 position = Vector3.zero;

        List<Tile> targetTiles = new List<Tile>();

        //get the target tiles
        int expansionDifference = centerTile.col;

        //expand from center col both positive and negative in case numExpansions > 1
        for (int m = 0; m < numExpansions; m++)
        {
            //get positive col
            expansionDifference = centerTile.col + m;

            //from centerTile, get all rows from 0 to numRows
            for (int k = 0; k < numRows + 1; k++)
            {
                Tile centerColTile = null;
                // k runs from 0 through numRows inclusive. Rows center.row+k are kept while below
                // 5, and rows center.row-k only when k>0, so the center row is not visited twice.
                // For example, a center at row 2, col 3 with numRows 4 and numExpansions 1
                // collects (2,3), (3,3), (1,3), (4,3) and (0,3). Larger k values fall off the
                // grid, so the result is the whole column.
                if (centerTile.row + k < 5 && expansionDifference < 6) centerColTile = labyrinth.mTiles[centerTile.row + k, expansionDifference].GetComponent<Tile>();

                Tile farColTile = null;
                if (centerTile.row - k >= 0 && k > 0 && expansionDifference < 6) farColTile = labyrinth.mTiles[centerTile.row - k, expansionDifference].GetComponent<Tile>();

                // The Contains checks keep each tile once. Because k=0 is handled first, the
                // center tile is always targetTiles[0].
                if (centerColTile != null && !targetTiles.Contains(centerColTile)) targetTiles.Add(centerColTile);

                if (farColTile != null && !targetTiles.Contains(farColTile)) targetTiles.Add(farColTile);
            }

            //get negative col if this is not the first iteration
            if (m > 0)
            {
                //get negative col
                expansionDifference = centerTile.col - m;

                //from centerTile, get all rows from 0 to numRows
                for (int k = 0; k < numRows + 1; k++)
                {
                    Tile centerColTile = null;
                    // Left-side columns are checked only against 0, and right-side columns only
                    // against the upper limit of 6.
                    if (centerTile.row + k < 5 && expansionDifference >= 0) centerColTile = labyrinth.mTiles[centerTile.row + k, expansionDifference].GetComponent<Tile>();

                    Tile farColTile = null;
                    if (centerTile.row - k >= 0 && k > 0 && expansionDifference >= 0) farColTile = labyrinth.mTiles[centerTile.row - k, expansionDifference].GetComponent<Tile>();

                    if (centerColTile != null && !targetTiles.Contains(centerColTile)) targetTiles.Add(centerColTile);

                    if (farColTile != null && !targetTiles.Contains(farColTile)) targetTiles.Add(farColTile);
                }
            }
        }

        //Now create the effect on all target tiles
        for (int i = 0; i < targetTiles.Count; i++)
        {
            if (targetTiles[i] != null)
            {
                newObj = Instantiate(resource) as GameObject;
                newObj.transform.parent = TopUIEffectController.GetInstance().transform;

                //set position
                Tile currentTarget = targetTiles[i];
                // The tile's localPosition is used directly as the effect's local position under
                // TopUIEffectController. These effects are not reparented to the player group.
                position = labyrinth.mTiles[currentTarget.row, currentTarget.col].transform.localPosition;

                position.z = 0;
                // Every tile's effect gets the same 58-unit lift plus the configured offsets.
                position.y += 58 + posAddY;
                position.x += posAddX;
                newObj.transform.localPosition = position;
                newObj.transform.localScale = new Vector3(scaleX, scaleY);

                // Only the first effect, which is the center tile's, may play sound, so one row
                // never plays the sound several times.
                if(i==0)
                {
                    // Play audio
                    EffectAudioPlayer effectAudioPlayer = newObj.GetComponent<EffectAudioPlayer>();
                    if (effectAudioPlayer && isRequredSound) effectAudioPlayer.PlaySE();
                }

                GameObject.Destroy(newObj, 5f);

            }
            
        }

        // Continues the chain without waiting for the spawned effects.
        PlayNextCommand();
    }

    public override void Log()
    {
        // When the first field was an ID rather than a number, the logged index is 0.
        Debug.Log("GBShowRowEffectPos :" + index);
    }
}
