/// <summary>
/// Calls a method and finishes at once.
/// </summary>
public class QUABERENActionMethod : QUABERENAction
{
	private System.Action mMethod;

	public static QUABERENActionMethod Action(System.Action method)
	{
		QUABERENActionMethod action = new QUABERENActionMethod();
		action.mMethod = method;
		return action;
	}

	protected override void OnPlay()
	{
		mMethod();
		Finish();
	}
}
