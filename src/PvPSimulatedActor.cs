/*
 * Holds a copyable snapshot of one PvP actor for the AI battle simulation: health, last damage
 * taken, chosen target and turn counters for sleep, invincibility, defence-up and attack-up.
 * AttackBestTarget asks FindBestAttackResult to rank living targets, then applies buff modifiers
 * and subtracts the damage from the chosen snapshot. UseSkill picks real actors by skill type and
 * range and writes effects into the snapshots the simulator returns for them, while CountUpTurn
 * ticks every active counter down by one per simulated turn.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPSimulatedActor {
	public PvPActor actor;
	public PvPActor target;
	public PvPActionSelectorContoller.ActionCommand command;
	public float score;

	private int health;
	/// <summary>
	/// Clamped to 0..actor.maxHealth; e.g. max 100, health 90, +30 gives 100.
	/// </summary>
	public int Health { get { return health; } set { health = Mathf.Clamp(value, 0, actor.maxHealth); } }
	public int damage;
	public int buffInvincibleCount;
	public int buffDefenceUpCount;
	public int buffAttackUpCount;
	public int buffSleepCount;

	public PvPSimulatedActor(PvPActor actor) {
		this.actor = actor;
		this.target = null;
		// Starts from the real actor's current health; every buff counter starts at 0.
		this.health = actor.health;
	}

	public bool IsDead() {
		return (this.health <= 0);
	}

	public void CountUpTurn() {
		if (buffSleepCount > 0) {
			buffSleepCount--;
		}
		if (this.buffInvincibleCount > 0) {
			this.buffInvincibleCount--;
		}
		if (this.buffDefenceUpCount > 0) {
			this.buffDefenceUpCount--;
		}
		if (this.buffAttackUpCount > 0) {
			this.buffAttackUpCount--;
		}
	}

	public PvPSimulatedActor Clone() {
		// MemberwiseClone copies the value fields, while actor and target stay shared references.
		return (PvPSimulatedActor)this.MemberwiseClone();
	}

	public static float AffinityToScore(int affinity) {
		// Affinity -1 gives 0, 0 gives 20, 1 gives 40.
		return (affinity + 1) * 20;
	}

	public class OneAttackResult {
		public PvPSimulatedActor target;
		public int affinity;
		public int damage;
		public int remainHealth;
		public float remainHealthRatio;
		public float score;

		public OneAttackResult() {
		}

		public void Copy(OneAttackResult src) {
			this.target = src.target;
			this.affinity = src.affinity;
			this.damage = src.damage;
			this.score = src.score;
			this.remainHealth = src.remainHealth;
			this.remainHealthRatio = src.remainHealthRatio;
		}
	}

	public void AttackBestTarget(List<PvPSimulatedActor> targetTeam, PvPSimulatedActor lastAliveEnemy, bool randomOrder = false) {
		// A sleeping actor skips its attack, leaving target unchanged.
		if (buffSleepCount > 0) {
			return;
		}
		var result = FindBestAttackResult(targetTeam, lastAliveEnemy, randomOrder);

		if (result.target != null) {
			PvPSimulatedActor simulatedTarget = result.target;
			this.target = simulatedTarget.actor;
			// Order matters: invincible zeroes, defence-up halves with integer division, attack-up
			// doubles afterwards; 15 with both of the last two gives 7 then 14.
			if (simulatedTarget.buffInvincibleCount > 0) {
				result.damage = 0;
			}
			if (simulatedTarget.buffDefenceUpCount > 0) {
				result.damage /= 2;
			}
			if (this.buffAttackUpCount > 0) {
				result.damage *= 2;
			}
			// The setter clamps health at 0, while damage keeps the full amount.
			simulatedTarget.Health -= result.damage;
			simulatedTarget.damage = result.damage;
		}
	}

	public static void Shuffle(List<PvPSimulatedActor> list) {
		var rng = new System.Random();

		var n = list.Count;
		while (n > 1) {
			n--;

			// Fisher-Yates shuffle applied in place to the caller's list, with a new Random on
			// every call.
			var k = rng.Next(n + 1);
			var value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
	}

	public OneAttackResult FindBestAttackResult(List<PvPSimulatedActor> targetTeam, PvPSimulatedActor lastAliveEnemy, bool randomOrder = false) {
		OneAttackResult bestResult = new OneAttackResult();
		OneAttackResult tempResult = new OneAttackResult();

		if (randomOrder) {
			// The order only matters for ties, where an equally ranked later target does not
			// replace the earlier one.
			PvPSimulatedActor.Shuffle(targetTeam);
		}

		foreach (PvPSimulatedActor simulatedTarget in targetTeam) {
			// 耐性計算
			float resistRatio = simulatedTarget.actor.CalcResistOffensivePowerRatioOfPassiveSkills(actor.GetAttackElement());
			// 属性ダメージ軽減バフ計算
			resistRatio *= 1f - simulatedTarget.actor.CalcDamageResistRatioOfBuffs(actor.GetAttackElement());

			tempResult.target = simulatedTarget;

			if (simulatedTarget.IsDead()) {
				continue;
			}

			tempResult.affinity = TopUIEffectController.GetElementAffinity(simulatedTarget.actor.mElement, actor.GetAttackElement());
			var tempDamage = actor.CalcOffensivePowerOfThisTurn();
			var actorTempResistRatio = simulatedTarget.actor.CalcResistOffensivePowerRatioOfPassiveSkills(actor.GetAttackElement());

			// Each inactive buff with recoverType 2 halves the ratio again; two such buffs give
			// 0.25.
			for (int buffIdx = simulatedTarget.actor.buffs.Count - 1; buffIdx >= 0; buffIdx--) {
				Buff buff = simulatedTarget.actor.buffs[buffIdx];
				if (buff.buffType == "GBBuffInactive" && buff.recoverType == 2) {
					actorTempResistRatio *= 0.5f;
				}
			}
			var elementBonusRatio = MonsterManager.GetAttackElementBonusRatio(simulatedTarget.actor.mElement, actor.GetAttackElement());
			// E.g. power 100, passive ratio 0.8, bonus 1.5, buff reduction 0.25: resistRatio is
			// 0.8 × 0.75 = 0.6, so damage is (int)(100 × 0.8 × 1.5 × 0.6) = 72.
			tempResult.damage = (int)((float)tempDamage * (float)actorTempResistRatio * (float)elementBonusRatio * (float)resistRatio);
			// A killing hit scores 100; among kills the smallest damage wins, and a kill replaces
			// a best that didn't kill.
			if ((simulatedTarget.health - tempResult.damage) <= 0) {
				tempResult.remainHealth = 0;
				tempResult.score = 100f;
				if (bestResult.target == null) {
					bestResult.Copy(tempResult);
				} else if (bestResult.remainHealth > 0 || bestResult.damage > tempResult.damage) {
					bestResult.Copy(tempResult);
				} else {
					bestResult.score = tempResult.score;
				}
				continue;
			} else {
				tempResult.remainHealth = simulatedTarget.health - tempResult.damage;
				// This ratio uses health before the hit, while remainHealth is after it.
				tempResult.remainHealthRatio = (float)simulatedTarget.health / simulatedTarget.actor.maxHealth;
				tempResult.score = AffinityToScore(tempResult.affinity) * resistRatio;
				if (bestResult.target == null) {
					bestResult.Copy(tempResult);
					continue;
				} else {
					// Tie-breaks add 10 for lower remaining health or else a lower health ratio;
					// after the first bonus the scores differ, so both rarely apply.
					if (bestResult.score == tempResult.score && bestResult.remainHealth > tempResult.remainHealth) {
						tempResult.score += 10f; // 相性評価が同じなら残りHP補正
					}
					if (bestResult.score == tempResult.score && bestResult.remainHealthRatio > tempResult.remainHealthRatio) {
						tempResult.score += 10f; // 相性評価が同じなら残りHP補正
					}
					if (bestResult.score < tempResult.score) {
						bestResult.Copy(tempResult);
					}
					if (bestResult.score == tempResult.score && bestResult.damage < tempResult.damage) {
						bestResult.Copy(tempResult);
					}
				}
			}
		}

		if (bestResult.target == null) {
			// With no living target, lastAliveEnemy is returned with zero damage; if it is null
			// too, no attack happens.
			bestResult.target = lastAliveEnemy;
		}

		return bestResult;
	}

	public void UseSkill(
		PvPBattleSimulator simulator,
		PvPSimulatedActor bestAttackTarget,
		PvPSimulatedActor lastAliveEnemy = null) {
		List<PvPActor> targets = null;

		// スキル対象を決める
		switch (actor.activeSkillData.skillType_) {
		case PvPActiveSkillType.StatusDown:
		case PvPActiveSkillType.Snooze:
			targets = bestAttackTarget.actor.myTeam.GetTeamMemberInRange(
				bestAttackTarget.actor.numberInTeam,
				actor.activeSkillData.range_);
			break;
		case PvPActiveSkillType.Attack:
			targets = bestAttackTarget.actor.myTeam.GetTeamMemberInRange(
				bestAttackTarget.actor.numberInTeam,
				actor.activeSkillData.range_);
			break;
		case PvPActiveSkillType.AttackUp:
		case PvPActiveSkillType.DefenceUp:
		case PvPActiveSkillType.MeatShield:
		case PvPActiveSkillType.Health:
		case PvPActiveSkillType.Status:
		case PvPActiveSkillType.StatusUp:
		case PvPActiveSkillType.Invisible:
			targets = actor.myTeam.GetTeamMemberInRange(
				0,
				actor.activeSkillData.range_);
			break;
		default:
			// Unknown types still get own-team targets, but the effect switch below has no case
			// for them.
			Debug.LogError("AI dosen't know this type of skill[" + actor.activeSkillData.skillType_ + "]");
			targets = actor.myTeam.GetTeamMemberInRange(0, actor.activeSkillData.range_);
			break;
		}

		switch (actor.activeSkillData.skillType_) {
		case PvPActiveSkillType.StatusDown:
		case PvPActiveSkillType.Snooze:
			foreach (var target in targets) {
				var simulatedTarget = simulator.GetAIActor(target);
				// Counters are overwritten with fixed lengths, 8 turns here and 4 for Status
				// types, not added to.
				simulatedTarget.buffSleepCount = 8;
			}
			break;

		case PvPActiveSkillType.Attack:
			foreach (var target in targets) {
				var simulatedTarget = simulator.GetAIActor(target);
				// 防御側の特殊耐性・特殊ダメージを適用しないダメージ計算
				int damage = actor.CalcSkillOffensivePower(target.mElement, true);
				// Writes the field directly, skipping the clamp, so health can go below 0; IsDead
				// still counts that as dead.
				simulatedTarget.health -= damage;
			}
			break;

		case PvPActiveSkillType.AttackUp:
			foreach (var target in targets) {
				var simulatedTarget = simulator.GetAIActor(target);
				simulatedTarget.buffAttackUpCount = 8;
			}
			break;

		case PvPActiveSkillType.DefenceUp:
			foreach (var target in targets) {
				var simulatedTarget = simulator.GetAIActor(target);
				simulatedTarget.buffDefenceUpCount = 8;
			}
			break;

		case PvPActiveSkillType.MeatShield:
		case PvPActiveSkillType.Invisible:
			foreach (var target in targets) {
				var simulatedTarget = simulator.GetAIActor(target);
				simulatedTarget.buffInvincibleCount = 8;
			}
			break;

		case PvPActiveSkillType.Status:
		case PvPActiveSkillType.StatusUp:
			foreach (var target in targets) {
				var simulatedTarget = simulator.GetAIActor(target);
				simulatedTarget.buffAttackUpCount = 4;
				simulatedTarget.buffDefenceUpCount = 4;
			}
			break;

		case PvPActiveSkillType.Health:
			foreach (var target in targets) {
				// Static adds param_ as flat health; otherwise param_ is a fraction of the
				// caster's maxHealth, e.g. 0.3 × 200 = 60, capped at the target's max.
				if (actor.activeSkillData.paramType_ == PvPParamType.Static) {
					simulator.GetAIActor(target).Health += (int)actor.activeSkillData.param_;
				} else {
					simulator.GetAIActor(target).Health += (int)((float)actor.maxHealth * actor.activeSkillData.param_);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Sums this turn's offensive power over the live members of this actor's own team.
	/// </summary>
	private int CalcTotalDamage() {
		int result = 0;
		List<PvPActor> enemies = actor.myTeam.GetLivePvPActors();
		for (int i = 0; i < enemies.Count; i++) {
			result += enemies[i].CalcOffensivePowerOfThisTurn();
		}
		return result;
	}
}
