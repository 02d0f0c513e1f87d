/*
 * Screen for asking friends to help with a raid. Initialize requests the helper list from
 * RaidManager and opens the screen with one row per friend at raid level 2 or higher. Those
 * friends start in playerList, and the rows' buttons add them back or remove them. Next sends the
 * ids that are still in playerList. HideUI deactivates the screen and then runs the callback that
 * Initialize stored.
 */
using UnityEngine;
using System.Collections.Generic;

/// <remarks>
/// 救助要請画面
/// </remarks>
public class RaidRescueRequestController : MonoBehaviour
{
	/// <remarks>
	/// フレンド一覧
	/// </remarks>
	private List<RaidPlayer> playerList = new List<RaidPlayer> ();
	public RaidRescueFriendContent content;
	
	/// <remarks>
	/// フレンド一覧の座標
	/// </remarks>
	public GameObject pivot;
	
	/// <remarks>
	/// フレンド一覧
	/// </remarks>
	private RaidPlayer[] friendList;
	
	private int startIndex;
	
	/// <remarks>
	/// 救助要請のID
	/// </remarks>
	public string raid_id;

	[SerializeField]
	private ChooseBotListViewController botListView;
	
	private ChooseBotListViewController view;
	
	/// <summary>
	/// 画面を消した後に呼ばれる
	/// </summary>
	private System.Action didHideDelegate;

	void Awake ()
	{
		// Awake runs HideUI, so if a callback is already set when the object first becomes active,
		// that callback runs too.
		HideUI ();

	}

	public void Initialize (System.Action act = null)
	{
		didHideDelegate = act;
		
		raid_id = Labyrinth.GetInstance ().mJSONLabyrinthData.raid_id;
		
		RaidManager.GetInstance ().ShowRaidHelpListRequest ((friends) => {
						if (friends != null) {
								friendList = friends;
								OpenUI ();
						} else {
								// A null list means there are no friends to ask. Pressing OK hides
								// the screen, which runs didHideDelegate.
								QUABERENAlertView.Show ("救援要請を送れるフレンドが居ません。", "ホームに戻ります", "OK", () => {
					HideUI();
				});
						}
		});
	}
		
		
		//キャラ表示
	private void OpenUI (bool animation = true)
	{

		gameObject.SetActive (true);
		
		InitializeBots ();
	}

	private void InitializeBots ()
	{
	
		foreach (RaidPlayer player in friendList) {

				// Friends below level 2 are never shown. The rest go straight into playerList, so
				// every row starts out as a recipient.
				if (player.raidLevel >= 2) {
						playerList.Add (player);
				}
		}

		// Sorts by raidLevel in ascending order; for example levels 5, 2, 3 become 2, 3, 5.
		playerList.Sort ((a, b) => a.raidLevel - b.raidLevel);

		if (content != null && playerList != null) {
			
			for (int i = 0; i < playerList.Count; i++) {
				// Each row is a copy of the template, parented under pivot with its position and
				// scale reset so that UIGrid can place it.
				RaidRescueFriendContent item = Instantiate (content) as RaidRescueFriendContent;
				item.transform.parent = pivot.transform;
				item.transform.localPosition = Vector3.zero;
				item.transform.localScale = Vector3.one;
				item.InitializeBot (playerList [i]);
			}
		}
		
		if (pivot != null) {
			pivot.GetComponent<UIGrid> ().Reposition ();
		}
		
		// Calls a method named Layout on the list view's object by name; this is not checked at
		// compile time.
		botListView.SendMessage("Layout");
	}

	

	/// <summary>
	/// 戻るボタンを押した時
	/// </summary>
	void OnPressBackButton ()
	{
		HideUI ();
	}
	
	void OnPressNextButton ()
	{
		//フレンド達のid	
		List<string> friendID = new List<string> ();
		
		foreach (RaidPlayer player in playerList) {
			// The ids are taken from playerList as it stands after the rows' send and don't-send
			// presses.
			friendID.Add (player.user.user.id);
		}
		
		RaidManager.GetInstance ().RaidHelpRequest (raid_id, friendID.ToArray (), () => {
			HideUI ();
		}, () => {
			// The second callback resends the request by calling this handler again, which
			// rebuilds the id list.
			OnPressNextButton(); 
		});
		
	}
	
	public void AddBot (RaidPlayer bot)
	{
		// Each player is kept at most once, so pressing send twice has no further effect.
		if (!playerList.Contains (bot)) {
			playerList.Add (bot);
		}
	}
	
	public void RemoveBot (RaidPlayer bot)
	{
		if (playerList.Contains (bot)) {
			playerList.Remove (bot);
		}
	}
	
	private void HideUI ()
	{
		// Deactivates first, then runs the callback if Initialize supplied one.
		gameObject.SetActive (false);
		if (didHideDelegate != null) {
			didHideDelegate ();
		}
	}
}
