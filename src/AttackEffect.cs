/*
 * Overridable attack effect base: PlayEffect creates nothing by default, and FinishEffect tells
 * the Player singleton the single-effect animation ended.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackEffect {
	public string mParticleEffect = "SingleAttackDark";
	public virtual GameObject PlayEffect(GameObject inTarget, List<GameObject> inSubTargets) {
    return null;
  }
  public virtual void FinishEffect() {
    Player.GetInstance().FinishSingleEffectAnimation();
  }
}
