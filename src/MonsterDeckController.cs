/*
 * Start and Update have empty bodies, so this component does nothing.
 */
using UnityEngine;

public class MonsterDeckController : MonoBehaviour
{
	void Start ()
	{
	}
	
	void Update ()
	{
		
	}
}
