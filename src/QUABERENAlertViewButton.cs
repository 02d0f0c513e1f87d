using UnityEngine;

/// <summary>
/// One button of a QUABERENAlertView; its object is named after the button's title.
/// </summary>
public class QUABERENAlertViewButton : MonoBehaviour
{
	public QUABERENAlertView alertView;
	public int index;

	void OnClick()
	{
		alertView.DidPressButton(index);
	}
}
