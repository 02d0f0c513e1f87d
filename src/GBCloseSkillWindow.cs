/// <summary>
/// Clears the labyrinth's selected object and continues the command chain.
/// </summary>
public class GBCloseSkillWindow : GambitCommand
{
    public override void PlayAction()
    {
        Labyrinth.GetInstance().selectedObject = null;
        PlayNextCommand();
    }

    public override void Log()
    {
      
    }
}
