/*
 * Moves a particle effect along a curve from HermiteCalculator, from a start point to a target,
 * then fires a callback, stops emission and destroys the object. Initialize or PvPInitialize must
 * be called first. Each one seeds the random direction vectors, records startTime and duration,
 * places the object and activates it. Update then turns elapsed time into a value from 0 to 1 each
 * frame, picks normal or PvP placement from Labyrinth's mode, and calls DidMove once the time runs
 * out.
 */
using System;
using UnityEngine;

public class EF_ManaMistGetController : MonoBehaviour
{
    private float duration;
    private Vector3 startPosition;
    private Vector3 endPosition;
    private float startTime;
    private Vector3 startDirection;
    private Vector3 endDirection;
    private bool isEnd;
    public float durationMin = 1f;
    public float durationInterval = 0.2f;
    public float roundSize = 1f;
    public float finishDelay = 0.5f;
    /// <summary>
    /// Reciprocal of duration, so elapsed seconds times this value reaches 1 at the end of the
    /// flight.
    /// </summary>
    private float timeInterval;
    private Action<Vector3> animEndDelegate;
    public void Initialize(Vector3 start, Vector3 end, Vector3 initDirection, float initDuration, Action<Vector3> hitDelegate = null)
    {
        // Without a ParticleSystem the call returns before any field is set, and SetActive is
        // never reached.
        ParticleSystem particles = base.GetComponent<ParticleSystem>();
        if (particles == null)
        {
            return;
        }
        this.startPosition = start;
        this.endPosition = end;
        // The x range is [0,1] when initDirection.x is negative, [-1,0] when positive and [-1,1]
        // when zero; the y range keeps the sign of initDirection.y, so it is [-1,0] for negative
        // and [0,1] for positive.
        float minX = (initDirection.x < 0f) ? 0f : -1f;
        float maxX = (initDirection.x > 0f) ? 0f : 1f;
        float maxY = (initDirection.y < 0f) ? 0f : 1f;
        float minY = (initDirection.y > 0f) ? 0f : -1f;
        this.startDirection = Vector3.up * UnityEngine.Random.Range(minY, maxY) + Vector3.right * UnityEngine.Random.Range(minX, maxX);
        // After normalizing, the vector is scaled to length 2 * roundSize; if both random parts
        // come out zero it stays zero.
        this.startDirection.Normalize();
        this.startDirection *= 2f * this.roundSize;
        this.endDirection = (-Vector3.up * UnityEngine.Random.Range(-1f, 1f) + Vector3.right * UnityEngine.Random.Range(-1f, 1f)) * this.roundSize;
        this.animEndDelegate = hitDelegate;
        this.isEnd = false;
        this.startTime = Time.time;
        // For example, initDuration 3 with the default fields gives 1 + 3 * 0.2 = 1.6 seconds, and
        // timeInterval becomes 0.625.
        this.duration = this.durationMin + initDuration * this.durationInterval;
        this.timeInterval = 1f / this.duration;
        this.UpdateValue(0f);
        base.gameObject.SetActive(true);
    }
    private void Update()
    {
        if (this.isEnd)
        {
            return;
        }
        float elapsed = Time.time - this.startTime;
        // DidMove sets isEnd, so this branch runs only once per flight.
        if (elapsed > this.duration)
        {
            this.DidMove();
            return;
        }
        if (!Labyrinth.GetInstance().IsPvp())
        {
            this.UpdateValue(elapsed * this.timeInterval);
            return;
        }
        this.PvPUpdateValue(elapsed * this.timeInterval);
    }
    private void UpdateValue(float val)
    {
        // The target is recomputed on every call from the player sprite's position minus the
        // labyrinth offset, shifted half a tile in x, so the effect follows a moving player;
        // endPosition plays no part in this path.
        float halfTileSize = Labyrinth.GetInstance().GetTileSize() / 2f;
        Vector3 playerPosition = Player.GetInstance().playerSprite.gameObject.transform.localPosition;
        Vector3 targetPos = playerPosition - Labyrinth.GetInstance().GetLabyrinthOffset() + new Vector3(halfTileSize, 0f, 0f);
        Vector3 pointByHermite = HermiteCalculator.GetPointByHermite(this.startPosition, targetPos, this.startDirection, this.endDirection, val);
        pointByHermite.z = -100f;
        base.transform.localPosition = pointByHermite;
    }
    public void PvPInitialize(Vector3 start, Vector3 end, Vector3 initDirection, float initDuration, Action<Vector3> hitDelegate = null)
    {
        ParticleSystem particles = base.GetComponent<ParticleSystem>();
        if (particles == null)
        {
            return;
        }
        this.startPosition = start;
        this.endPosition = end;
        float minX = (initDirection.x < 0f) ? 0f : -1f;
        float maxX = (initDirection.x > 0f) ? 0f : 1f;
        float maxY = (initDirection.y < 0f) ? 0f : 1f;
        float minY = (initDirection.y > 0f) ? 0f : -1f;
        this.startDirection = Vector3.up * UnityEngine.Random.Range(minY, maxY) + Vector3.right * UnityEngine.Random.Range(minX, maxX);
        this.startDirection.Normalize();
        this.startDirection *= 2f * this.roundSize;
        this.endDirection = (-Vector3.up * UnityEngine.Random.Range(-1f, 1f) + Vector3.right * UnityEngine.Random.Range(-1f, 1f)) * this.roundSize;
        this.animEndDelegate = hitDelegate;
        this.isEnd = false;
        this.startTime = Time.time;
        // PvP uses initDuration directly as seconds, ignoring durationMin and durationInterval.
        this.duration = initDuration;
        this.timeInterval = 1f / this.duration;
        this.PvPUpdateValue(0f);
        base.gameObject.SetActive(true);
    }
    private void PvPUpdateValue(float val)
    {
        // Unlike UpdateValue, this path ends at the fixed endPosition that was passed in.
        Vector3 pointByHermite = HermiteCalculator.GetPointByHermite(this.startPosition, this.endPosition, this.startDirection, this.endDirection, val);
        pointByHermite.z = 0f;
        base.transform.localPosition = pointByHermite;
    }
    private void DidMove()
    {
        if (this.animEndDelegate != null)
        {
            // The callback gets endPosition even in normal mode, where the path actually ended at
            // the player.
            this.animEndDelegate(this.endPosition);
        }
        ParticleSystem particles = base.GetComponent<ParticleSystem>();
        particles.enableEmission = false;
        // Emission is turned off and destruction is delayed by finishDelay, so particles already
        // emitted stay visible for that long.
        UnityEngine.Object.Destroy(base.gameObject, this.finishDelay);
        this.isEnd = true;
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("TriggerSkill", 1f, 1f, 0f, 0f);
        }
    }
}
