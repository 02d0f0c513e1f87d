/// <summary>
/// Sets the waitTime of the Enemy on this object to the parsed turn count, or to 3 when the
/// parameter is not an integer.
/// </summary>
public class GBChangeTurn : GambitCommand
{
    public int turn;

    public override void InitParams(string paramJson)
    {
        if (!int.TryParse(paramJson, out turn))
        {
            turn = 3;
        }
    }

    public override void PlayAction()
    {
        Enemy e = GetComponent<Enemy>();
        e.waitTime = turn;
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
