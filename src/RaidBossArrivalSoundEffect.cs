/*
 * Pairs a sound name with a delay for the arrival effect's sound list.
 */
using System;

[Serializable]
public class RaidBossArrivalSoundEffect
{
	public string name;

	public float delay;
}
