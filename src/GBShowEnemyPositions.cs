/// <summary>
/// Outside PvP, asks the labyrinth to reveal enemy positions; in every mode it then continues the
/// chain at once.
/// </summary>
public class GBShowEnemyPositions : GambitCommand {
	public GBShowEnemyPositions()
	{
		
	}
	
	public override void InitParams(string paramJson)
	{
		
	}
	
	public override void PlayAction()
	{
		if (!Labyrinth.GetInstance().IsPvp())
			Labyrinth.GetInstance().ShowEnemyPositions();
		PlayNextCommand();
	}
	
	public override void Log()
	{
	}
}
