/*
 * Awake switches off emission on every particle system in this object and its children; one frame
 * later the coroutine turns emission back on and restarts each system with its children.
 */
using UnityEngine;
using System.Collections;


public class CFX_ShurikenThreadFix : MonoBehaviour
{
    ParticleSystem[] systems;

    void Awake ()
    {
        systems = GetComponentsInChildren<ParticleSystem>();
        
        foreach(ParticleSystem ps in systems)
            ps.enableEmission = false;
        
        StartCoroutine("WaitFrame");
    }
    IEnumerator WaitFrame ()
    {
        yield return null;
        
        foreach(ParticleSystem ps in systems)
        {
            ps.enableEmission = true;
            ps.Play(true);
        }
    }
}
