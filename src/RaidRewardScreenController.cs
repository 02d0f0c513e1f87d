/*
 * Result message screen. Initialize sets the label, OpenUI shows the screen at z -100, and the two
 * private handlers return to the lobby, one of them passing "JumpToMessageBox", before
 * deactivating the screen.
 */
using UnityEngine;

public class RaidRewardScreenController : MonoBehaviour {
	//メッセージ
	public UISysFontLabel messageLabel;

	#region -Initialize 

	/// <remarks>
	/// 結果系表示
	/// </remarks>
	public void Initialize(string message)
	{
		messageLabel.Text = message;

	}
	
	#endregion

	#region -Screen

	public void OpenUI()
	{
		gameObject.SetActive (true);
		transform.localPosition = new Vector3 (0, 0, -100);
	}
	
	
	private void OpenMessageBox()
	{
		InGameUIController.GetInstance().ReturnToLobby("JumpToMessageBox");
		
		gameObject.SetActive (false);
		
	}
	
	
	private void HideUI()
	{
		InGameUIController.GetInstance ().ReturnToLobby();
		
		gameObject.SetActive(false);
	}
	
	#endregion


}
