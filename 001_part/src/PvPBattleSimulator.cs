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
	/// The copy clones every simulated actor, so a simulation never changes the source simulator;
	/// myTeam is shared, not copied.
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
		List<PvPSimulatedActor> list = new List<PvPSimulatedActor>();
		foreach (PvPActor current in pvpTeam.GetActors())
		{
			list.Add(new PvPSimulatedActor(current));
		}
		return list;
	}

	public void CopyContext(PvPBattleSimulator src)
	{
		foreach (PvPSimulatedActor current in src.myTeamAIActors)
		{
			this.myTeamAIActors.Add(current.Clone());
		}
		foreach (PvPSimulatedActor current2 in src.opponentTeamAIActors)
		{
			this.opponentTeamAIActors.Add(current2.Clone());
		}
	}

	/// <summary>
	/// The first alive target is looked up only once, when the first living attacker is found;
	/// exceptedActor is matched by team slot number.
	/// </summary>
	private void MakeAIActorsToAttack(List<PvPSimulatedActor> currentTeam, List<PvPSimulatedActor> targetTeam, PvPSimulatedActor exceptedActor = null, bool randomOrder = false)
	{
		PvPSimulatedActor pvPSimulatedActor = null;
		foreach (PvPSimulatedActor current in currentTeam)
		{
			if (!current.IsDead())
			{
				if (pvPSimulatedActor == null)
				{
					pvPSimulatedActor = PvPBattleSimulator.GetAliveActor(targetTeam);
				}
				if (exceptedActor == null || current.actor.numberInTeam != exceptedActor.actor.numberInTeam)
				{
					current.AttackBestTarget(targetTeam, pvPSimulatedActor, randomOrder);
				}
			}
		}
	}

	public void MakeAIActorsToAttack(bool randomOrder = false)
	{
		this.MakeAIActorsToAttack(this.myTeamAIActors, this.opponentTeamAIActors, null, randomOrder);
	}

	/// <summary>
	/// Teams alternate attacks. After the swap, list holds the team that was just attacked, so only
	/// that team's survival ends the loop. The loop is capped at 100 half-turns.
	/// </summary>
	private void SimulateWholeBattle()
	{
		List<PvPSimulatedActor> list = this.myTeamAIActors;
		List<PvPSimulatedActor> targetTeam = this.opponentTeamAIActors;
		int num = 0;
		do
		{
			this.MakeAIActorsToAttack(list, targetTeam, null, false);
			List<PvPSimulatedActor> list2 = targetTeam;
			targetTeam = list;
			list = list2;
			num++;
			foreach (PvPSimulatedActor current in list)
			{
				current.CountUpTurn();
			}
		}
		while (!PvPBattleSimulator.IsBattleOver(list) && num < 100);
	}

	/// <summary>
	/// Worth is the sum of own team health minus opponent health, so positive means this side is
	/// ahead. It is then scaled by a value from a Lua function.
	/// </summary>
	private void ComputeWorthOfBattleResult()
	{
		int num = 0;
		foreach (PvPSimulatedActor current in this.myTeamAIActors)
		{
			num += current.Health;
		}
		foreach (PvPSimulatedActor current2 in this.opponentTeamAIActors)
		{
			num -= current2.Health;
		}
		this.simulatedWorthOfSkill = num;
		this.simulatedWorthOfSkill = (int)(this.simulatedWorthOfSkill * PLLuaManager.GetInstance().GetFloatFunctionValue("_testBaseSillRandomize", 1f));
	}

	public void ComputeWorthOfAttacing()
	{
		this.SimulateWholeBattle();
		this.ComputeWorthOfBattleResult();
	}

	/// <summary>
	/// Returns early without computing worth if the actor has no gambit, so simulatedWorthOfSkill
	/// keeps its current value. Skill points gain 2 per round; the skill is used once, after which
	/// points are set to -1000 so it never fires again.
	/// </summary>
	public void ComputeWorthOfSkill(PvPActor evaluatingActor, PvPSimulatedActor bestAttackTarget)
	{
		this.evaluatedActor = evaluatingActor;
		if (!this.evaluatedActor.hasGambit)
		{
			return;
		}
		int num = 0;
		float num2 = this.myTeam.actualSkillPoints;
		do
		{
			if (num2 >= evaluatingActor.requiredSkillPoints)
			{
				PvPSimulatedActor aiactor = this.GetAIActor(evaluatingActor);
				aiactor.UseSkill(this, bestAttackTarget, null);
				num2 = -1000f;
			}
			// In the first round the evaluated actor does not also attack normally, because its
			// turn went to the skill, or was skipped if it had too few points.
			this.MakeAIActorsToAttack(this.myTeamAIActors, this.opponentTeamAIActors, (num == 0) ? this.GetAIActor(this.evaluatedActor) : null, false);
			this.MakeAIActorsToAttack(this.opponentTeamAIActors, this.myTeamAIActors, null, false);
			foreach (PvPSimulatedActor current in this.myTeamAIActors)
			{
				current.CountUpTurn();
			}
			foreach (PvPSimulatedActor current2 in this.opponentTeamAIActors)
			{
				current2.CountUpTurn();
			}
			num2 += 2f;
			num++;
		}
		while (!PvPBattleSimulator.IsBattleOver(this.myTeamAIActors) && !PvPBattleSimulator.IsBattleOver(this.opponentTeamAIActors) && num < 100);
		this.ComputeWorthOfBattleResult();
	}

	public static bool IsBattleOver(List<PvPSimulatedActor> targetTeam)
	{
		foreach (PvPSimulatedActor current in targetTeam)
		{
			if (!current.IsDead())
			{
				return false;
			}
		}
		return true;
	}

	public static List<PvPSimulatedActor> GetAliveActors(List<PvPSimulatedActor> team)
	{
		List<PvPSimulatedActor> list = new List<PvPSimulatedActor>();
		foreach (PvPSimulatedActor current in team)
		{
			if (!current.IsDead())
			{
				list.Add(current);
			}
		}
		return list;
	}

	public static PvPSimulatedActor GetAliveActor(List<PvPSimulatedActor> team)
	{
		foreach (PvPSimulatedActor current in team)
		{
			if (!current.IsDead())
			{
				return current;
			}
		}
		return null;
	}

	public PvPSimulatedActor GetAIActor(PvPActor actor)
	{
		foreach (PvPSimulatedActor current in this.myTeamAIActors)
		{
			if (current.actor == actor)
			{
				return current;
			}
		}
		foreach (PvPSimulatedActor current2 in this.opponentTeamAIActors)
		{
			if (current2.actor == actor)
			{
				return current2;
			}
		}
		return null;
	}
}
