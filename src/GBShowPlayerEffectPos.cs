/*
 * Spawns one effect prefab at a single anchor point: the caster in PvP, or otherwise the player's
 * tile or the tile of the first meat shield. It then offsets and scales the effect, may play its
 * sound, and destroys it after five seconds. It uses the same comma-separated parameters as the
 * absolute-position variant, and PlayAction depends on the values InitParams resolves.
 */
using System;
using UnityEngine;
public class GBShowPlayerEffectPos : GambitCommand
{
    public int index;
    private string prefabName;
    public UnityEngine.Object resource;
    private bool isRequredSound;
    private float posAddX;
    private float posAddY;
    private float scaleX = 1f;
    private float scaleY = 1f;
    public GBShowPlayerEffectPos()
    {
    }

    /// <summary>
    /// Uses the same "effect,sound,posAddX,posAddY,scaleX,scaleY" layout. An index is used when
    /// the first field is an integer; otherwise it is treated as an ID.
    /// </summary>
    public override void InitParams(string paramJson)
    {
        // A missing optional field keeps its default. A present but non-numeric offset or scale
        // makes float.Parse throw.
        string[] array = paramJson.Split(new char[]
        {
            ','
        });
        if (array.Length > 1)
        {
            if (array[1] == "true")
            {
                isRequredSound = true;
            }
            else
            {
                isRequredSound = false;
            }
        }
        else
        {
            isRequredSound = false;
        }
        if (array.Length > 2)
        {
            posAddX = float.Parse(array[2]);
        }
        if (array.Length > 3)
        {
            posAddY = float.Parse(array[3]);
        }
        if (array.Length > 4)
        {
            scaleX = float.Parse(array[4]);
        }
        if (array.Length > 5)
        {
            scaleY = float.Parse(array[5]);
        }
        base.InitParams(paramJson);
        // A non-integer first field is looked up as an ID, and TryParse sets index to 0.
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
    }

    public override void PlayAction()
    {
        // Instantiate
        GameObject newObj = Instantiate(resource) as GameObject;
        newObj.transform.parent = TopUIEffectController.GetInstance().transform;

        // Set parent and local position (currently all within single stage)
        Vector3 th;
        if (Labyrinth.GetInstance().IsPvp())
        {
            PvPActor pvpplayer = GetComponent<PvPActor>();
            // In PvP the anchor is the center of the PvPActor on this same GameObject.
            th = pvpplayer.GetCenterPositionInWorld();
        }
        else
        {
            Player player = Player.GetInstance();
            th = player.GetCurrentTile().gameObject.transform.position;
            if (player.mMeatShields.Count > 0)
            {
                // While any meat shield exists, the first one's tile replaces the player's tile as
                // the anchor.
                th = player.mMeatShields[0].GetComponent<PlayerMeatShield>().parentTile.transform.position;
            }
        }
        newObj.transform.position = th;

        // Set local position, adjusted slightly upwards
        th = newObj.transform.localPosition;
        th.x += posAddX;
        if (Labyrinth.GetInstance().IsPvp())
        {
            th.y += posAddY;
        }
        else
        {
            // Outside PvP the effect gets an extra 58-unit lift on top of posAddY. z is then
            // forced to 0 in both modes.
            th.y += 58 + posAddY;
        }
        th.z = 0;
        newObj.transform.localPosition = th;
        // The z scale ends up 0 because only x and y are given.
        newObj.transform.localScale = new Vector3(scaleX, scaleY);

        // Play audio
        EffectAudioPlayer effectAudioPlayer = newObj.GetComponent<EffectAudioPlayer>();
        // Sound plays only when the prefab has an EffectAudioPlayer and the sound flag was "true".
        if (effectAudioPlayer && isRequredSound) effectAudioPlayer.PlaySE();

        // Attach to the player group
        if (!Labyrinth.GetInstance().IsPvp())
        {
            Player player = Player.GetInstance();
            // Outside PvP the effect follows the player group, and its computed world position is
            // kept.
            newObj.transform.parent = player.mPlayerGroup.transform;
        }

        // Destroy after 5 seconds
        GameObject.Destroy(newObj, 5f);
        // Continues the chain immediately after spawning.
        PlayNextCommand();
    }

    public override void Log()
    {
        Debug.Log("PlayGBShowPlayerEffect :" + index);
    }
}
