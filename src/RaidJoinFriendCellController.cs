/*
 * List cell that shows a participant's name and damage dealt as plain text.
 */
using UnityEngine;

public class RaidJoinFriendCellController : MonoBehaviour {
	public UISysFontLabel friendNameLabel;
	public UISysFontLabel damageLabel;

	#region public

	public void Initialize(string friendName, int damage) {
		friendNameLabel.Text = friendName;
		damageLabel.Text = damage.ToString();
	}

	#endregion
}
