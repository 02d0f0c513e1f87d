/*
 * Moves this object in local space from a start point to an end point along a Hermite curve with
 * randomly chosen tangents, then destroys it. Initialize must be called first: it stores the
 * endpoints, picks the tangents, snaps the object to the curve start and schedules an iTween value
 * tween. That tween runs 0 to 1 after the delay and calls UpdateValue on each step and DidMove
 * when it ends.
 */
using System;
using UnityEngine;

public class ManaFogLineController : MonoBehaviour
{
    private Vector3 startPosition;
    private Vector3 endPosition;
    public float duration = 1.0f;
    public float roundSize = 1.0f;
    private Vector3 dir1;
    private Vector3 dir2;
    
    public void Initialize(Vector3 start, Vector3 end, float delay)
    {
        this.startPosition = start;
        this.endPosition = end;

        // Each tangent gets x and y components in [-2, 2] times roundSize and a z of zero, so
        // curves bend differently on each call.
        dir1 = (Vector3.up*UnityEngine.Random.Range(-2.0f, 2.0f) + Vector3.right*UnityEngine.Random.Range(-2.0f, 2.0f))*roundSize;
        dir2 = (-Vector3.up*UnityEngine.Random.Range(-2.0f, 2.0f) + Vector3.right*UnityEngine.Random.Range(-2.0f, 2.0f))*roundSize;

        // Places the object at the curve start right away, so it does not sit elsewhere while the
        // tween's delay runs.
        UpdateValue(0.0f);
        iTween.ValueTo(base.gameObject, iTween.Hash(new object[]
        {
            "delay"   , delay,
            "from"    , 0.0f,
            "to"      , 1.0f,
            "time"    , duration,
            "onupdate", "UpdateValue",
            "oncomplete", "DidMove"
        }));
    }

    private void UpdateValue(float val)
    {
        Vector3 pos = HermiteCalculator.GetPointByHermite(this.startPosition, this.endPosition, dir1, dir2, val);

        transform.localPosition = pos;
        
        // The curve's z is discarded after each step and forced to -100.
        Vector3 localPosition = transform.localPosition;
        localPosition.z = -100f;
        transform.localPosition = localPosition;

    }

    private void DidMove()
    {
        // The object is removed 0.5 seconds after the tween finishes.
        Destroy(this.gameObject, 0.5f);
    }
}
