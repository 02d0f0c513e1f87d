/// <summary>
/// Applies a stage-only key buff to the target with no parameters and no duration, then continues
/// the chain.
/// </summary>
public class GBBuffKey : GBBuff
{
    public override void InitParams(string paramJson)
    {
    }

    public override void PlayAction()
    {
        Buff key = new Buff("GBBuffKey");
        key.mbIsKey = true;
        key.mbStageOnly = true;
        BuffTarget(key, 1);
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
