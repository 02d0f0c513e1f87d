/*
 * One row of the rescue request list. InitializeBot fills the level label, the nickname and the
 * leader monster card from a RaidPlayer, and the two button handlers add that player to, or remove
 * it from, the controller's send list.
 */
using UnityEngine;

public class RaidRescueFriendContent : MonoBehaviour
{
	public RaidPlayer raidPlayer;
	public UILabel levelLabel;
	public UISysFontLabel friendName;
	public MonsterCard card;
	public void InitializeBot(RaidPlayer bot)
	{
		this.raidPlayer = bot;
		levelLabel.text = raidPlayer.raidLevel.ToString();
		friendName.Text = raidPlayer.user.user.nickname;
		
		MonsterData leaderMonster = new MonsterData(raidPlayer.user.leader_monster);
		card.SetStatus(leaderMonster);
	}

	/// <summary>
	/// 送信ボタンを押した時
	/// </summary>
	void OnPressSendButton ()
	{
		// The controller is looked up in the scene on every press, so one active
		// RaidRescueRequestController must exist.
		GameObject.FindObjectOfType<RaidRescueRequestController>().AddBot(raidPlayer);
	}

	/// <summary>
	/// 送信しないボタンを押した時
	/// </summary>
	void OnPressDontSendButton ()
	{
		GameObject.FindObjectOfType<RaidRescueRequestController>().RemoveBot(raidPlayer);
	}

}
