/*
 * Spawns a visual effect prefab at the player's tile, or at PvP skill-target positions, then
 * offsets it, scales it, optionally plays its sound and destroys it after five seconds. InitParams
 * reads a comma-separated "effect,sound,posAddX,posAddY,scaleX,scaleY" string and resolves the
 * prefab through GambitEffectManager. PlayAction relies on the resource, offsets and scale that
 * InitParams stores, so InitParams must run first. PlayAction always ends with PlayNextCommand,
 * which lets the command chain continue without waiting for the effect to finish.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GBShowPlayerEffectAbsolutePos : GambitCommand
{

    public int index;
    private string prefabName;
    public UnityEngine.Object resource;
    private bool isRequredSound;
    private float posAddX;
    private float posAddY;
    private float scaleX = 1f;
    private float scaleY = 1f;
    public GBShowPlayerEffectAbsolutePos()
    {
    }

    public override void InitParams(string paramJson)
    {
        // Every field after the first is optional. Missing fields keep their defaults of 0 offset
        // and 1 scale, while float.Parse throws if a field is present but not numeric.
        string[] array = paramJson.Split(new char[]
        {
            ','
        });
        if (array.Length > 1)
        {
            // Only the exact string "true" turns sound on, so "True" or "1" leaves it off.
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

        // The base class receives the raw, unsplit parameter string.
        base.InitParams(paramJson);
        // A numeric first field is an index; otherwise it is looked up as an ID.
        if (int.TryParse(array[0], out index))
        {
            var entry = GambitEffectManager.GetInstance().GetEntryByIndex(index);
            // A lookup that finds no entry leaves resource null, which the fallback below handles.
            resource = entry != null ? entry.effectObject : null;

        }
        else
        {
            var entry = GambitEffectManager.GetInstance().GetEntryByID(array[0]);
            resource = entry != null ? entry.effectObject : null;
        }

        // Falls back to the effect at index 0 whenever neither lookup yielded an object.
        if (resource == null) resource = GambitEffectManager.GetInstance().GetEntryByIndex(0).effectObject;
    }

    public override void PlayAction()
    {
        List<Vector3> world_positions = new List<Vector3>();

        // Collect the effect position for each target
        if (Labyrinth.GetInstance().IsPvp())
        {
            PvPActor pvpplayer = GetComponent<PvPActor>();
            // Each target adds its own center until the first target from a different team is met.
            // At that point the caster's own center is added and the loop stops. For example,
            // targets [ally A, foe B, ally C] give positions [A, caster], and C is never reached.
            List<Enemy> enemies = pvpplayer.GetSkillTargets();
            foreach (Enemy enemy in enemies)
            {
                // Enemy to PvPActor
                if (((PvPActor)enemy).myTeam.teamId != pvpplayer.myTeam.teamId)
                {
                    world_positions.Add(pvpplayer.GetCenterPositionInWorld());
                    break;
                }
                world_positions.Add(enemy.GetCenterPositionInWorld());
            }
        }
        else
        {
            Player player = Player.GetInstance();
            // Outside PvP there is exactly one position, the world position of the player's
            // current tile.
            world_positions.Add(player.GetCurrentTile().gameObject.transform.position);
        }

        // Iterate through every "target" (really the list will be 1 long unless it's PvP)
        int count = 0;
        foreach (Vector3 position in world_positions)
        {
            // Instantiate
            GameObject newObj = Instantiate(resource) as GameObject;
            // The parent is set before the world position, so the localPosition read below is in
            // TopUIEffectController's space.
            newObj.transform.parent = TopUIEffectController.GetInstance().transform;

            // Set parent and local position (currently all within single stage)
            Vector3 th = position;
            newObj.transform.position = th;

            // Set local position, adjusted slightly upwards
            th = newObj.transform.localPosition;
            if (!Labyrinth.GetInstance().IsPvp())
            {
                // Outside PvP the effect is lifted 58 local units and z is flattened to 0 before
                // the configured offsets are added. In PvP only the offsets are applied.
                th.y += 58;
                th.z = 0;
            }
            th.x += posAddX;
            th.y += posAddY;
            newObj.transform.localPosition = th;
            // The two-argument Vector3 leaves the z scale at 0.
            newObj.transform.localScale = new Vector3(scaleX, scaleY);

            // Play audio
            if (count == 0)
            {
                // Sound is considered only for the first spawned effect, so several targets never
                // stack the same sound.
                EffectAudioPlayer effectAudioPlayer = newObj.GetComponent<EffectAudioPlayer>();
                if (effectAudioPlayer && isRequredSound) effectAudioPlayer.PlaySE();
            }

            // Attach to the player group
            if (!Labyrinth.GetInstance().IsPvp())
            {
                Player player = Player.GetInstance();
                // Reparenting through transform.parent keeps the world position that was just
                // computed.
                newObj.transform.parent = player.mPlayerGroup.transform;
            }

            // Destroy after 5 seconds
            GameObject.Destroy(newObj, 5f);
            
            count++;
        }

        // Runs right after spawning, without waiting for the five-second lifetime.
        PlayNextCommand();
    }

    public override void Log()
    {
        // When the first field was an ID rather than a number, TryParse left index at 0, so the
        // log shows 0.
        Debug.Log("PlayGBShowPlayerEffect :" + index);
    }
}
