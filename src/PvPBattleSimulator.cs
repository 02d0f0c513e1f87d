/*
 * Predicts outcomes for AI decisions by running battles on PvPSimulatedActor copies of both teams
 * rather than on the live actors. A simulator is built either from two teams or by cloning another
 * simulator's actors, so several plans can be tried from the same start. ComputeWorthOfAttacing
 * plays plain alternating attacks to the end, while ComputeWorthOfSkill first spends a skill when
 * the points allow. Both end in ComputeWorthOfBattleResult, which stores the own team's total
 * health minus the opponent's, scaled by a Lua factor, in simulatedWorthOfSkill.
 */
using System.Collections.Generic;

public class PvPBattleSimulator
{
	private List<PvPSimulatedActor> myTeamAIActors;

	private List<PvPSimulatedActor> opponentTeamAIActors;

	private PvPTeam myTeam;

	public int simulatedWorthOfSkill;

	private PvPActor evaluatedActor;

	public List<PvPSimulatedActor> MyTeamAIActors
	{
		get
		{
			return this.myTeamAIActors;
		}
	}

	public List<PvPSimulatedActor> OpponentTeamAIActors
	{
		get
		{
			return this.opponentTeamAIActors;
		}
	}

	public PvPActor EvaluatedActor
	{
		get
		{
			return this.evaluatedActor;
		}
		set
		{
			this.evaluatedActor = value;
		}
	}

	/// <summary>
	/// Clones every simulated actor from org but shares its myTeam reference. The worth starts at 0
	/// and evaluatedActor is not copied.
	/// </summary>
	public PvPBattleSimulator(PvPBattleSimulator org)
	{
		this.simulatedWorthOfSkill = 0;
		this.myTeam = org.myTeam;
		this.myTeamAIActors = new List<PvPSimulatedActor>();
		this.opponentTeamAIActors = new List<PvPSimulatedActor>();
		this.CopyContext(org);
	}

	public PvPBattleSimulator(PvPTeam myTeam, PvPTeam targetTeam)
	{
		this.myTeam = myTeam;
		this.simulatedWorthOfSkill = 0;
		this.myTeamAIActors = this.MakeAIActors(myTeam);
		this.opponentTeamAIActors = this.MakeAIActors(targetTeam);
	}

	private List<PvPSimulatedActor> MakeAIActors(PvPTeam pvpTeam)
	{
		List<PvPSimulatedActor> simulatedActors = new List<PvPSimulatedActor>();
		foreach (PvPActor actor in pvpTeam.GetActors())
		{
			simulatedActors.Add(new PvPSimulatedActor(actor));
		}
		return simulatedActors;
	}

	public void CopyContext(PvPBattleSimulator src)
	{
		foreach (PvPSimulatedActor actor in src.myTeamAIActors)
		{
			this.myTeamAIActors.Add(actor.Clone());
		}
		foreach (PvPSimulatedActor actor in src.opponentTeamAIActors)
		{
			this.opponentTeamAIActors.Add(actor.Clone());
		}
	}

	/// <summary>
	/// The first alive target is looked up once, when the first living attacker is found, and is
	/// reused for the whole pass even if it dies partway through. The excepted actor is matched by
	/// team slot number and skips its attack.
	/// </summary>
	private void MakeAIActorsToAttack(List<PvPSimulatedActor> currentTeam, List<PvPSimulatedActor> targetTeam, PvPSimulatedActor exceptedActor = null, bool randomOrder = false)
	{
		PvPSimulatedActor firstAliveTarget = null;
		foreach (PvPSimulatedActor attacker in currentTeam)
		{
			if (!attacker.IsDead())
			{
				if (firstAliveTarget == null)
				{
					firstAliveTarget = PvPBattleSimulator.GetAliveActor(targetTeam);
				}
				if (exceptedActor == null || attacker.actor.numberInTeam != exceptedActor.actor.numberInTeam)
				{
					attacker.AttackBestTarget(targetTeam, firstAliveTarget, randomOrder);
				}
			}
		}
	}

	public void MakeAIActorsToAttack(bool randomOrder = false)
	{
		this.MakeAIActorsToAttack(this.myTeamAIActors, this.opponentTeamAIActors, null, randomOrder);
	}

	/// <summary>
	/// Teams alternate attacks. After the swap, attackingTeam holds the team that was just attacked, so only
	/// that team's survival ends the loop. The loop is capped at 100 half-turns.
	/// </summary>
	private void SimulateWholeBattle()
	{
		List<PvPSimulatedActor> attackingTeam = this.myTeamAIActors;
		List<PvPSimulatedActor> targetTeam = this.opponentTeamAIActors;
		int halfTurns = 0;
		do
		{
			this.MakeAIActorsToAttack(attackingTeam, targetTeam, null, false);
			List<PvPSimulatedActor> attackedTeam = targetTeam;
			targetTeam = attackingTeam;
			attackingTeam = attackedTeam;
			halfTurns++;
			foreach (PvPSimulatedActor actor in attackingTeam)
			{
				actor.CountUpTurn();
			}
		}
		while (!PvPBattleSimulator.IsBattleOver(attackingTeam) && halfTurns < 100);
	}

	private void ComputeWorthOfBattleResult()
	{
		// For example, own healths of 300 and 200 against an opponent's 150 give 350. That is then
		// multiplied by the Lua factor (default 1) and truncated.
		int worth = 0;
		foreach (PvPSimulatedActor actor in this.myTeamAIActors)
		{
			worth += actor.Health;
		}
		foreach (PvPSimulatedActor actor in this.opponentTeamAIActors)
		{
			worth -= actor.Health;
		}
		this.simulatedWorthOfSkill = worth;
		this.simulatedWorthOfSkill = (int)(this.simulatedWorthOfSkill * PLLuaManager.GetInstance().GetFloatFunctionValue("_testBaseSillRandomize", 1f));
	}

	public void ComputeWorthOfAttacing()
	{
		this.SimulateWholeBattle();
		this.ComputeWorthOfBattleResult();
	}

	/// <summary>
	/// Without a gambit, the method returns at once and leaves simulatedWorthOfSkill unchanged.
	/// </summary>
	public void ComputeWorthOfSkill(PvPActor evaluatingActor, PvPSimulatedActor bestAttackTarget)
	{
		this.evaluatedActor = evaluatingActor;
		if (!this.evaluatedActor.hasGambit)
		{
			return;
		}
		int round = 0;
		float skillPoints = this.myTeam.actualSkillPoints;
		do
		{
			// Points start at the team's actual value and gain 2 per round. For example, 3 against
			// a cost of 7 uses the skill in round 2. Setting -1000 afterwards keeps it from being
			// used again within the 100-round cap.
			if (skillPoints >= evaluatingActor.requiredSkillPoints)
			{
				PvPSimulatedActor aiactor = this.GetAIActor(evaluatingActor);
				aiactor.UseSkill(this, bestAttackTarget, null);
				skillPoints = -1000f;
			}
			// In round 0 the evaluated actor is left out of the normal attacks, whether or not it
			// used its skill.
			this.MakeAIActorsToAttack(this.myTeamAIActors, this.opponentTeamAIActors, (round == 0) ? this.GetAIActor(this.evaluatedActor) : null, false);
			this.MakeAIActorsToAttack(this.opponentTeamAIActors, this.myTeamAIActors, null, false);
			foreach (PvPSimulatedActor actor in this.myTeamAIActors)
			{
				actor.CountUpTurn();
			}
			foreach (PvPSimulatedActor actor in this.opponentTeamAIActors)
			{
				actor.CountUpTurn();
			}
			skillPoints += 2f;
			round++;
		}
		while (!PvPBattleSimulator.IsBattleOver(this.myTeamAIActors) && !PvPBattleSimulator.IsBattleOver(this.opponentTeamAIActors) && round < 100);
		this.ComputeWorthOfBattleResult();
	}

	/// <summary>
	/// Returns true for an empty team as well as for one in which every actor is dead.
	/// </summary>
	public static bool IsBattleOver(List<PvPSimulatedActor> targetTeam)
	{
		foreach (PvPSimulatedActor actor in targetTeam)
		{
			if (!actor.IsDead())
			{
				return false;
			}
		}
		return true;
	}

	public static List<PvPSimulatedActor> GetAliveActors(List<PvPSimulatedActor> team)
	{
		List<PvPSimulatedActor> aliveActors = new List<PvPSimulatedActor>();
		foreach (PvPSimulatedActor actor in team)
		{
			if (!actor.IsDead())
			{
				aliveActors.Add(actor);
			}
		}
		return aliveActors;
	}

	/// <summary>
	/// Returns the first living actor in list order, or null when none is alive.
	/// </summary>
	public static PvPSimulatedActor GetAliveActor(List<PvPSimulatedActor> team)
	{
		foreach (PvPSimulatedActor actor in team)
		{
			if (!actor.IsDead())
			{
				return actor;
			}
		}
		return null;
	}

	/// <summary>
	/// Matches by reference and checks the own team first; returns null if neither team holds the
	/// actor.
	/// </summary>
	public PvPSimulatedActor GetAIActor(PvPActor actor)
	{
		foreach (PvPSimulatedActor simulatedActor in this.myTeamAIActors)
		{
			if (simulatedActor.actor == actor)
			{
				return simulatedActor;
			}
		}
		foreach (PvPSimulatedActor simulatedActor in this.opponentTeamAIActors)
		{
			if (simulatedActor.actor == actor)
			{
				return simulatedActor;
			}
		}
		return null;
	}
}
