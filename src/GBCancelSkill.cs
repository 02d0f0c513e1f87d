/// <summary>
/// Refunds a cancelled skill to the Monster on this object by restoring one stock and a full boost
/// requirement. It then ends the gambit and reactivates the labyrinth's queue instead of playing a
/// next command.
/// </summary>
public class GBCancelSkill: GambitCommand
{
    public override void InitParams(string paramJson)
    {
    }

    public override void PlayAction()
    {
        if (GetComponent<Monster>() != null)
        {
            GetComponent<Monster>().skillStockCount++;
            GetComponent<Monster>().AddBoostValue(GetComponent<Monster>().mSkillBoostRequirement, true);
            GetComponent<Monster>().UpdateSkillStockCount(false);
        }

        FinishGambit();
        Labyrinth.GetInstance().ActivateQueue();
    }

    public override void Log()
    {
      
    }
}
