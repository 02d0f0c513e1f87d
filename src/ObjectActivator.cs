/*
 * Schedules the object's own activation and destruction from inspector delays. In Awake it can
 * hide itself, then start delay actions that reactivate it after activateTime and destroy it after
 * destroyTime. OnDestroy stops both timers.
 */
using System;
using UnityEngine;

public class ObjectActivator : MonoBehaviour
{
    [SerializeField]
    private float activateTime;

    [SerializeField]
    private float destroyTime;

    private QUABERENAction activateTimer;

    private QUABERENAction destroyTimer;

    [SerializeField]
    private bool deactivateOnStart = true;

    private void Awake()
    {
        if (this.deactivateOnStart)
        {
            base.gameObject.SetActive(false);
        }
        // A time of zero or less starts no timer for that step.
        if (this.activateTime > 0f)
        {
            this.activateTimer = QUABERENActionDelay.Action(this.activateTime).Play(delegate
                {
                    base.gameObject.SetActive(true);
                });
        }
        if (this.destroyTime > 0f)
        {
            this.destroyTimer = QUABERENActionDelay.Action(this.destroyTime).Play(delegate
                {
                    UnityEngine.Object.Destroy(base.gameObject);
                });
        }
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    /// <summary>
    /// Stops pending timers so they do not fire on a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (this.activateTimer != null)
        {
            this.activateTimer.Stop();
        }
        if (this.destroyTimer != null)
        {
            this.destroyTimer.Stop();
        }
    }
}
