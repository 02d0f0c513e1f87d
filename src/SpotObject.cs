/*
 * Serializable pair of a spot ID and its pivot GameObject.
 */
using System;
using UnityEngine;

[Serializable]
public class SpotObject
{
	public string	spotID;
	public GameObject spotPivot;
}
