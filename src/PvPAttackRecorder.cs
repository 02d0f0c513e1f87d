/// <summary>
/// Snapshot of one interaction. The constructor records the attacker's attack value and the
/// target's health at creation, and damage starts at 0. IsDead reads that stored health rather than
/// the actor's current health. ApplyDamageToTarget passes the record to the target, and mbCritical
/// is true only for the critical interact type.
/// </summary>
public class PvPAttackRecorder
{
	public PvPActor attacker;

	public float attackStrength;

	public PvPActor target;

	public int targetHealth;

	public int targetDamage;

	public PvPInteractType interactType;

	public PvPAttackRecorder(PvPInteractType interactType, PvPActor inAttacker, PvPActor inTarget)
	{
		this.interactType = interactType;
		this.attacker = inAttacker;
		this.attackStrength = inAttacker.GetAttack();
		this.target = inTarget;
		this.targetHealth = inTarget.health;
		this.targetDamage = 0;
	}

	public bool mbCritical
	{
		get
		{
			return this.interactType == PvPInteractType.Cricical;
		}
	}

	public bool IsDead()
	{
		return this.targetHealth <= 0;
	}

	public void ApplyDamageToTarget()
	{
		this.target.ApplyDamageByEnemy(this);
	}
}
