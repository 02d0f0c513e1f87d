/// <summary>
/// Enemy data with a monster level and a skill level, both starting at 1.
/// </summary>
public class PvPMonsterData : EnemyData
{
	public int monsterLevel = 1;
	public int skillLevel = 1;

	public PvPMonsterData() : base()
	{
	}
}
