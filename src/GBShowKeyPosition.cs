/// <summary>
/// Asks the labyrinth to show the key position, in PvP as well, and then continues the chain at
/// once.
/// </summary>
public class GBShowKeyPosition : GambitCommand {
	public GBShowKeyPosition()
	{
		
	}
	
	public override void InitParams(string paramJson)
	{
		
	}
	
	public override void PlayAction()
	{
		Labyrinth.GetInstance().ShowKeyPosition();
		PlayNextCommand();
	}
	
	public override void Log()
	{
	}
}
