/*
 * Raid banner that takes all of its behaviour from EventBanner; its Unity hooks are empty.
 */
using UnityEngine;

public class RaidBanner : EventBanner
{
	void Start()
	{
	}
	
	void Update()
	{
	}
}
