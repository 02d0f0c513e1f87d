/*
 * Plays the boss gate effect: a fog object appears on a target, scales up, then travels along a
 * Hermite curve past this tile while the tile is opened. ShowGateEffectAnimation starts the scale
 * tween, the movement tween and two timed calls. OpenStairs opens the tile and disables its stairs
 * just before the move ends, and Suside removes the fog afterwards. mbPlayingAnimation stays true
 * from the start until OpenStairs runs.
 */
using UnityEngine;

public class GateKeeperEffectController : MonoBehaviour
{
	public GameObject		mGateEffectPrefab;
    private GameObject		attackEffectGroups;
    private GameObject      createdGate;

	public float			kGateKeeperShowingTime	= 0.64f;
	public float			kGateKeeperMovementTime = 2.8f;
	public float			kGateKeeperScaleTime    = 0.75f;

    public bool             mbPlayingAnimation = false;

    public float duration = 1.5f;
    public float roundSize = 200.0f;
    private Vector3 startPosition;
    private Vector3 endPosition;
    private Vector3 dir1;
    private Vector3 dir2;

    private Monster target;

    /// <summary>
    /// Loads the default fog prefab when none is assigned, and finds the parent group for created
    /// effects by name.
    /// </summary>
    void Start ()
    {
        if (mGateEffectPrefab == null)
        {
            mGateEffectPrefab = FileUtility.LoadResource("EF_BossFog") as GameObject;
        }

        attackEffectGroups = GameObject.Find("AttackEffectGroups");
	}
	
    public void ShowGateEffectAnimation(GameObject inTarget)
	{
        mbPlayingAnimation = true;

		AudioManager.GetInstance().PlaySE("BossShadow");

        createdGate = Instantiate(mGateEffectPrefab) as GameObject;
        createdGate.transform.parent = attackEffectGroups.transform;
        // The gate starts at zero x and y scale and grows to full size over kGateKeeperScaleTime.
        createdGate.transform.localScale = new Vector3(0, 0, 1);
        createdGate.transform.position = inTarget.transform.position;
        // Local z is set to -100 after the gate is placed at the target's world position.
        Vector3 pos = createdGate.transform.localPosition;
        pos.z = -100;
        createdGate.transform.localPosition = pos;
        iTween.ScaleTo(createdGate, iTween.Hash("x", 1, "y", 1, "time", kGateKeeperScaleTime));

        startPosition = createdGate.transform.localPosition;
        // The end point is pushed 120 units along its dominant axis and then scaled by 1.8, and
        // the added vector also repeats the other components. For (300, 100, 0), x*x > y*y adds
        // (120, 100, 0), giving (420, 200, 0) and then (756, 360, 0). For (100, 100, 0) the result
        // is (396, 396, 0).
        endPosition = this.transform.localPosition;
        float x = endPosition.x;
        float y = endPosition.y;
        if (x == y)
        {
            endPosition += new Vector3(x > 0 ? 120 : -120, y > 0 ? 120 : -120, endPosition.z);
        }
        else if (x * x > y * y)
        {
            endPosition += new Vector3(x > 0 ? 120 : -120, endPosition.y, endPosition.z);
        }
        else
        {
            endPosition += new Vector3(endPosition.x, y > 0 ? 120 : -120, endPosition.z);
        }
        endPosition *= 1.8f;
        // dir1 points from this tile toward the local origin, with a length of 5 to 10 times
        // roundSize. dir2 takes the signs of the end point's x and y.
        dir1 = -this.transform.localPosition.normalized * Random.Range(5f, 10f) * roundSize;
        dir2 = (Vector3.up * Random.Range(endPosition.y > 0 ? 5f : -5f, endPosition.y > 0 ? 10f : -10f) + Vector3.right * Random.Range(endPosition.x > 0 ? 5f : -5f, endPosition.x > 0 ? 10f : -10f)) * roundSize;

        // The move waits for kGateKeeperShowingTime, so the gate grows before it starts moving.
        iTween.ValueTo(gameObject, iTween.Hash(
            "delay", kGateKeeperShowingTime,
            "from", 0.0f,
            "to", 1.0f,
			"easetype", iTween.EaseType.linear,
            "time", duration,
            "onupdate", "UpdateValue",
            "onCompleteTarget", gameObject
            ));

        // The tile opens 0.07 s before the move ends, and the gate is destroyed 2 s after the move
        // ends.
        Invoke("OpenStairs", kGateKeeperShowingTime + duration - 0.07f);
        Invoke("Suside", kGateKeeperShowingTime + duration);
	}

    public void Suside() {
        Destroy(createdGate, 2);
    }
    
    /// <summary>
    /// Opens this tile if it is still closed, and disables the stairs when they are the only object
    /// on it. While the tile opens, mana fog updates are skipped unless this tile is the mana fog
    /// tile, and the skip flag is reset right after.
    /// </summary>
    public void OpenStairs()
    {
        Tile tile = GetComponent<Tile>();

        if (tile.open)
        {
            if (tile.objectStack.Count == 1)
            {
                tile.objectStack[0].GetComponent<StairsDown>().EnableStairs(false);
            }
        }
        else
        {
            if (Labyrinth.GetInstance().manaFogRow != tile.row ||
                Labyrinth.GetInstance().manaFogCol != tile.col)
            {
                Labyrinth.GetInstance().isSkipUpdateManaFog = true;
            }
            tile.OpenTile(false, true, false, true, false, false, true);
            Labyrinth.GetInstance().isSkipUpdateManaFog = false;

            if (tile.objectStack.Count == 1 && tile.GetObjectsOfType(TileObjectType.StairsDown).Count > 0)
            {
                tile.objectStack[0].GetComponent<StairsDown>().EnableStairs(false);
            }
        }

		// The playing flag ends here, before Suside destroys the gate.
		mbPlayingAnimation = false;
    }

    /// <summary>
    /// iTween update callback. The gate may already be destroyed, so it is checked first, and z is
    /// pinned to -100 after each curve step.
    /// </summary>
    private void UpdateValue(float val)
    {
        if (createdGate)
        {
            createdGate.transform.localPosition = HermiteCalculator.GetPointByHermite(startPosition, endPosition, dir1, dir2, val);
            Vector3 pos = createdGate.transform.localPosition;
            pos.z = -100;
            createdGate.transform.localPosition = pos;
        }
    }
}
