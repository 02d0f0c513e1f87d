/*
 * Holds inspector-set data for a raid boss arrival animation: the sprite prefab, names of the
 * parts to fill, the fade-in and fade-out frame ranges, and timed sounds.
 */
using System;

[Serializable]
public class RaidBossArrivalEffectConfiguration
{
	public SsSprite animationPrefab;

	public string monsterCardPartName = "BossSingle";

	public string bossNameLabelPartName = "BossName";

	public string additionalTextLabelPartName;

	public float fadeInBeginFrame = 97f;

	public float fadeInEndFrame = 123f;

	public float fadeOutBeginFrame = 210f;

	public float fadeOutEndFrame = 221f;

	public RaidBossArrivalSoundEffect[] soundEffects;
}
