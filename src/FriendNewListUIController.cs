/*
 * Shows the player's friendships in a scrolling view, fetched through FriendManager. Show sets the
 * navigation title, activates the object and calls GetFriendList. On success it binds the scroll
 * region, calls SetUp to copy the data into friendList, and starts the RefreshCells coroutine,
 * which builds one list item per entry. Pressing an item opens a detail view, and that view's
 * callback, UpdateContents, fetches the list again and rebuilds it. GetFriendList, SetUpContents,
 * ShowUserDetailView and UpdateContents are virtual, so a subclass can change the data source, the
 * count display and the detail type.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FriendNewListUIController : GameUIController
{
	#region Property

	[SerializeField]
	protected GameUINavigationController navigationUI = null;

	[SerializeField]
	protected FriendNewViewUIController viewUI = null;

	[SerializeField]
	private string messageText = null;

	[SerializeField]
	private GameObject listItemPrefab = null;

	#endregion

	#region Variable

	/// <summary>
	/// Copy of the last list given to SetUp. Each item stores its position in this list, so
	/// DidPressListItem depends on the list staying the same between building and pressing.
	/// </summary>
	protected List<object> friendList = new List<object>();

	/// <summary>
	/// Written by SetUpContents just before RefreshCells reads it; it decides whether the
	/// "count/capacity" label is filled in or blanked.
	/// </summary>
	public bool isShowCount = false;

	#endregion

	#region MonoBehaviour Function

	// Use this for initialization
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update()
	{
	}

	#endregion

	#region GameUIController Function

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		navigationUI.SetTitle("フレンド一覧");
		navigationUI.ShowTitle(animated);

		gameObject.SetActive(true);
		
		GetFriendList(
			(List<object> friendList) => 
			{
				// A null list returns early, so didFinishDelegate is not called on this path.
				if(friendList == null)
				{
					return;
				}
				
				// Expects a child named "ViewerRegion"; if it is missing, FindChild returns null
				// and the next access throws.
				GameObject summary = this.gameObject.transform.FindChild("ViewerRegion").transform.gameObject;
				viewUI.ScrollController().SetScrollRegion(summary);
				viewUI.ShowContents(true, null);

				SetUp(friendList);
				
				PLLuaManager.GetInstance().RaiseEvent("OnEnterFriendList");
				
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			},
			() =>
			{
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
		);
	}

	/// <summary>
	/// Every path deactivates this object and then calls didFinishDelegate. On the animated path
	/// both wait until viewUI finishes hiding; on the other paths they happen at once.
	/// </summary>
	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		if(viewUI.gameObject.activeSelf)
		{
			if(animated)
			{
				viewUI.HideContents(animated, () =>
				                    {
					viewUI.ClearContents();
					gameObject.SetActive(false);

					if(didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				});
			}
			else
			{
				viewUI.HideContents(false, null);
				viewUI.ClearContents();
				gameObject.SetActive(false);
				
				if(didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			}
		}
		else
		{
			gameObject.SetActive(false);
			
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		this.Hide(animated, didFinishDelegate);
	}

	public override bool IsHidden()
	{
		return !gameObject.activeSelf;
	}

	#endregion

	#region Function

	/// <summary>
	/// Wraps the Friendship array in a List&lt;object&gt;, so the shared list code can also hold
	/// other record types.
	/// </summary>
	public virtual void GetFriendList(Action<List<object>> didSucceedDelegate = null, Action didFailDelegate = null)
	{
		FriendManager instance = FriendManager.GetInstance();
		instance.ShowFriendListRequest(
			(Friendship[] friends) =>
		{
			if(didSucceedDelegate != null)
			{
				didSucceedDelegate(new List<object>(friends));
			}},
			() =>
			{
				if(didFailDelegate != null)
				{
					didFailDelegate();
				}
			}
		);
	}

	/// <summary>
	/// Replaces the stored list rather than appending to it. A null argument leaves the list empty,
	/// so RefreshCells shows messageText.
	/// </summary>
	public void SetUp(List<object> friendList)
	{
		Debug.Log("FriendNewListUIController : SetUp !");

		this.friendList.Clear();

		if(friendList != null)
		{
			this.friendList.AddRange(friendList);
		}
		
		viewUI.ShowContents(true, null);
		
		SetUpContents(true);
	}
	
	/// <summary>
	/// Neither initialize nor keepPage changes anything here; the method only turns the count on
	/// and starts the rebuild.
	/// </summary>
	protected virtual void SetUpContents(bool initialize, bool keepPage = false)
	{
		isShowCount = true;
	
		if(initialize)
		{
		}
		
		StartCoroutine(RefreshCells());
	}
	
	/// <summary>
	/// Clears the view, sets the scroll count, fills the message and count labels, then adds items.
	/// Each yield waits one frame, so the items appear one per frame. Example: 3 friends with
	/// friendCapacity 50 gives the count "3/50" and three items over three frames.
	/// </summary>
	public IEnumerator RefreshCells()
	{
		viewUI.ClearContents();

		// Set콜렉션 count
		viewUI.ScrollController().SetNumContents(this.friendList.Count);
		viewUI.ScrollController().RedrawContents();
		

		// メッセージ
		if(this.friendList.Count == 0)
		{
			viewUI.SetMessageString(this.messageText);
		}	
		else
		{
			viewUI.SetMessageString(string.Empty);
		}
		
		// カウント
		if(isShowCount)
		{
			var profile = ProfileManager.GetInstance().currentProfile;
			int friendMax = profile.friendCapacity;
			
			string count = string.Format("{0}/{1}", this.friendList.Count, friendMax);	
			viewUI.SetCountString(count);
		}
		else
		{
			viewUI.SetCountString(string.Empty);
		}
		
		// アイテム追加
		for(int i=0; i<this.friendList.Count; ++i)
		{
			GameObject item = Instantiate(this.listItemPrefab) as GameObject;
			viewUI.AddContent(item);
			
			FriendListItem listItem = item.GetComponent<FriendListItem>();
			if(listItem != null)
			{
				// Passing i lets a press be mapped back to friendList[i].
				listItem.SetFriendData(i, this.friendList[i]);

				listItem.didPressDelegate = (FriendListItem sender) =>
				{
					this.DidPressListItem(sender);
				};
			}
			
			yield return i;
		}
	}

	public void DidShowContents()
	{
	}

	/// <summary>
	/// Plays the confirm sound when an AudioManager exists. An index outside the current list is
	/// ignored; for example, index 5 with 3 entries opens nothing.
	/// </summary>
	private void DidPressListItem(FriendListItem sender)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0.0f, 0f);
		}

		// 各リストから取る。
		if(sender.Index >= 0 && sender.Index <= this.friendList.Count-1)
		{
			this.ShowUserDetailView(this.friendList[sender.Index]);
		}
	}

	public virtual void ShowUserDetailView(object userData)
	{
		// UpdateContents is passed as the callback, so the list reloads after the detail view
		// reports back.
		LobbyUIController.GetInstance().ShowUserDetailView(UserDetailViewType.Friend, userData, UpdateContents);
	}

	/// <summary>
	/// On success it hides the view, then rebuilds and shows it again once the hide has finished.
	/// On failure it pops this screen from the navigation stack.
	/// </summary>
	protected virtual void UpdateContents()
	{
		GetFriendList((List<object> friendList) =>
			{			
				viewUI.HideContents(true, () =>
				{
					SetUp(friendList);
					viewUI.ShowContents(true, null);
				});
			},
			() =>
			{
				navigationUI.PopUI(true, null, true);
			}
		);
	}

	#endregion
}
