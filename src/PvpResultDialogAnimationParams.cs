/*
 * Timing settings editable in the inspector for the PvP result dialog: each AnimationParams holds
 * a delay, a duration and an iTween ease type, and PvpResultDialogAnimationParams keeps one per
 * win or lose animation stage.
 */
using UnityEngine;
using System;

[Serializable]
public class AnimationParams
{
	public float delay;
	public float duration;
	public iTween.EaseType easeType;
}

[Serializable]
public class PvpResultDialogAnimationParams
{
	public AnimationParams winAppear;
	public AnimationParams winParticleAppear;
	public AnimationParams winMove;
	public AnimationParams winBackgroundAppear;
	public AnimationParams winRankingAppear;
	public AnimationParams winRankingUpRewardAppear;
	public AnimationParams winTapToNextAppear;

	public AnimationParams loseAppear;
	public AnimationParams loseParticleAppear;
	public AnimationParams loseMove;
	public AnimationParams loseBackgroundAppear;
	public AnimationParams loseRewardAppear;
}
