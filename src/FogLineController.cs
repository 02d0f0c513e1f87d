/*
 * Moves a fog particle along a Hermite curve from a start point to an end point after a delay.
 * When it arrives, the player gains one experience point for the given monster and the particle is
 * destroyed half a second later.
 */
using UnityEngine;

public class FogLineController : MonoBehaviour {

    private Vector3 startPosition;
    private Vector3 endPosition;
    private Vector3 dir1;
    private Vector3 dir2;
    public float duration = 1.0f;
    public float roundSize = 1.0f;

    private Monster target;

	public void Initialize(Vector3 start, Vector3 end, float interval, Monster monster)
    {
        target = monster;
        startPosition = start;
        endPosition = end;
        // Random tangents make each particle curve differently. dir1 points upward and dir2
        // downward, each with a sideways part, and both are scaled by roundSize.
        dir1 = (Vector3.up * Random.Range(1f, 2f) + Vector3.right * Random.Range(-1f, 2f)) * roundSize;
        dir2 = (-Vector3.up * Random.Range(1f, 2f) + Vector3.right * Random.Range(-1f, 2f)) * roundSize;

		iTween.ValueTo(gameObject, iTween.Hash(
            "delay", interval,
            "from", 0.0f,
            "to", 1.0f,
            "time", duration,
            "onupdate", "UpdateValue",
            "oncomplete", "DidMove"
            ));
	}

    /// <summary>
    /// iTween calls this by name with val running from 0 to 1. World position comes from the curve,
    /// and then local z is pinned at -100.
    /// </summary>
    private void UpdateValue(float val) {
        transform.position = HermiteCalculator.GetPointByHermite(startPosition, endPosition, dir1, dir2, val);

        Vector3 pos = transform.localPosition;
        pos.z = -100;
        transform.localPosition = pos;
    }

    private void DidMove()
    {
        Player.GetInstance().AddExperience(1, false, target);
        Destroy(gameObject, 0.5f);
    }
}
