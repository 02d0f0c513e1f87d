/*
 * Per-continent ID settings: objects to show, objects to hide, map offset.
 */
using UnityEngine;

[System.Serializable]
public class ClearedContinentEffect
{
	public string continentID;
	public GameObject[] objectsToShow;
	public GameObject[] objectsToHide;
	public Vector3 worldMapOffset = Vector3.zero;
}
