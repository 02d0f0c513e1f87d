/*
 * Fills one friend-list cell from a Friendship, Pending, Bot or BotDetail record, showing rank,
 * name, bio, a coarse last-login label and, when a leader monster is present, a freshly
 * instantiated monster card. SetFriendData is the entry point and calls SetMonsterData, which
 * wires the card's long press to the lobby's card info view. StartTogglingIcons loops a swap
 * animation through the icons array and keeps the running sequence in togglingAnimation, which
 * StopTogglingIcons and OnDestroy end. A press reaches didPressDelegate with this item as the
 * sender.
 */
using System;

using UnityEngine;

public class FriendListItem : MonoBehaviour
{
	/// <summary>
	/// Invoked with this item on press-down; the list controller reads Index from it to find the
	/// matching record.
	/// </summary>
	public Action<FriendListItem> didPressDelegate;
		
	[SerializeField] protected GameObject userIconPivot;
	[SerializeField] protected UITextureWithURL iconTexture;
	[SerializeField] protected GameObject monsterIconPivot;
	[SerializeField] protected GameObject monsterCardPivot;
	[SerializeField] protected GameObject monsterCardPrefab;
	[SerializeField] protected UILabel rankLabel;
	[SerializeField] protected UISysFontLabel nameLabel;
	[SerializeField] protected UISysFontLabel bioLabel;
	[SerializeField] protected UISysFontLabel lastLoginLabel;
	/// <summary>
	/// Running icon loop, or null when idle; StartTogglingIcons stops any previous loop first, so
	/// one item never runs two at once.
	/// </summary>
	protected ABGActionSequential togglingAnimation;	
	[SerializeField] private float displayIconDuration = 2.0f;
	[SerializeField] private float toggleIconsDuration = 0.3f;
	[SerializeField] protected GameObject[] icons;
	
	protected bool isWandererBot = false;
	
	protected bool selected = false;
	public bool Selected
	{
		get { return selected; }
		set { selected = value; }
	}
	
	/// <summary>
	/// Position of the record in the owning list, set by SetFriendData.
	/// </summary>
	protected int index = 0;
	public int Index
	{ get { return index; } }

	/**
	 * MonoBehaviour methods
	 */
	protected void Start()
	{
	}
	
	protected void Update()
	{
	}
	
	protected void OnDestroy()
	{
		// Stops the loop together with the item, so its completion callback no longer restarts it.
		StopTogglingIcons();
	}

	/// <summary>
	/// Reads the shared user fields from whichever of the four record types is passed, then fills
	/// the labels. Any other type, or null, leaves the defaults: empty strings, rank 0, no new
	/// monster card and a last-login time of now.
	/// </summary>
	public virtual void SetFriendData(int index, System.Object friendData)
	{
		this.index = index;
		
		string icon = string.Empty;
		int rank = 0;
		string name = string.Empty;
		string bio = string.Empty;
		// Defaults to now, so a record of an unrecognized type shows the just-now text.
		System.DateTime zeroDateTime = System.DateTime.Now;
		MonsterData leaderMonsterData = new MonsterData();
		
		if (friendData is Friendship) {
			Friendship friend = friendData as Friendship;
			icon = friend.user.icon;
			rank = friend.user.rank;
			name = friend.user.nickname;
			bio = friend.user.bio;
			zeroDateTime = ApplicationManager.GetInstance().GetLocalDateTime(friend.user.updated_at);

			if (friend.leader_monster != null) {
				leaderMonsterData = new MonsterData(friend.leader_monster);
			}
			
			userIconPivot.SetActive(false);
			monsterIconPivot.SetActive(true);
			isWandererBot = false;
		} else if (friendData is Pending) {
			Pending friend = friendData as Pending;
			icon = friend.user.icon;
			rank = friend.user.rank;
			name = friend.user.nickname;
			bio = friend.user.bio;
			zeroDateTime = ApplicationManager.GetInstance().GetLocalDateTime(friend.user.updated_at);

			if (friend.leader_monster != null) {
				leaderMonsterData = new MonsterData(friend.leader_monster);
			}

			if (iconTexture != null) {
				iconTexture.imageURL = icon;
				iconTexture.beginLoadingOnAwake = true;
			}
			
			userIconPivot.SetActive(false);
			monsterIconPivot.SetActive(true);
			isWandererBot = false;
		} else if (friendData is Bot) {
			Bot friend = friendData as Bot;
			icon = friend.user.icon;
			rank = friend.user.rank;
			name = friend.user.nickname;
			bio = friend.user.bio;
			zeroDateTime = ApplicationManager.GetInstance().GetLocalDateTime(friend.user.updated_at);
			
			if (friend.leader_monster != null) {
				leaderMonsterData = new MonsterData(friend.leader_monster);
			}
			
			userIconPivot.SetActive(false);
			monsterIconPivot.SetActive(true);
			// Only a Bot that is not already a friend counts as a wanderer.
			isWandererBot = !friend.is_friend;
		} else if (friendData is BotDetail) {
			BotDetail friend = friendData as BotDetail;
			icon = friend.user.icon;
			rank = friend.user.rank;
			name = friend.user.nickname;
			bio = friend.user.bio;
			zeroDateTime = ApplicationManager.GetInstance().GetLocalDateTime(friend.user.updated_at);
			
			userIconPivot.SetActive(false);
			monsterIconPivot.SetActive(true);
			isWandererBot = false;
		}
		
		if (iconTexture != null) {
			iconTexture.imageURL = icon;
			iconTexture.beginLoadingOnAwake = true;
		}
		
		// Builds a card only when mID is non-empty; otherwise SetMonsterData is skipped and any
		// card already under the pivot stays.
		if (!string.IsNullOrEmpty(leaderMonsterData.mID)) {
			SetMonsterData(leaderMonsterData);
		}
		
		if (rankLabel != null) {
			rankLabel.text = string.Format("ランク{0}", rank);
		}
		
		if (nameLabel != null) {
			nameLabel.Text = name;
		}
		
		if (bioLabel != null) {
			bioLabel.Text = bio;
		}
		
		if (lastLoginLabel != null) {
			// Picks the largest whole unit: 1 day 5 hours shows 1 day, 50 minutes shows 50
			// minutes, and under a minute shows the just-now text. A timestamp in the future gives
			// negative parts and also falls through to just-now.
			System.TimeSpan span = System.DateTime.Now.Subtract(zeroDateTime);
			
			if (span.Days >= 1) {
				lastLoginLabel.Text = string.Format("{0}日前", span.Days);
			} else if (span.Hours >= 1) {
				lastLoginLabel.Text = string.Format("{0}時間前", span.Hours);
			} else if (span.Minutes >= 1) {
				lastLoginLabel.Text = string.Format("{0}分前", span.Minutes);
			} else {
				lastLoginLabel.Text = "今";
			}
		}
	}
	
	public virtual void SetMonsterData(MonsterData monsterData)
	{
		// Removes any previous card so the pivot holds only the new one; Unity defers Destroy to
		// the end of the frame, so old children still count in childCount until then.
		foreach (Transform child in monsterCardPivot.transform) {
			UnityEngine.Object.Destroy(child.gameObject);
		}
		
		GameObject instance = Instantiate(monsterCardPrefab) as GameObject;
		instance.transform.parent = monsterCardPivot.transform;
		instance.transform.localScale = Vector3.one;
		instance.transform.localPosition = Vector3.zero;
		
		UIPanel panel = instance.GetComponent<UIPanel>();
		if (panel != null) {
			// The instance's own UIPanel is removed after a 0.01 second delay rather than
			// immediately.
			UnityEngine.Object.Destroy(panel, 0.01f);
		}

		MonsterCard card = instance.GetComponent<MonsterCard>();
		if (card != null) {
			card.SetMonsterData(monsterData, null);
			card.SetHighlightable();
			card.didPressLongDelegate = MonsterCardDidPressLong;
		}
	}

	private void MonsterCardDidPressLong(MonsterCard sender)
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		LobbyUIController.GetInstance().ShowMonsterCardInfo(sender);
	}
	
	/// <summary>
	/// Does nothing if no monster card has been placed. Each icon i stays visible for
	/// displayIconDuration, shrinks to x scale 0, is hidden, and hands over to icon (i+1) mod
	/// length, which grows back to x scale 1; with three icons the order is 0, 1, 2, then 0 again.
	/// </summary>
	public void StartTogglingIcons()
	{
		StopTogglingIcons();

		if (monsterCardPivot.transform.childCount < 1)
			return;

		togglingAnimation = ABGActionSequential.Action();

		// Only the first icon starts visible; the others are hidden and flattened to x scale 0 so
		// their grow tween starts from nothing.
		for (int i = 0; i < this.icons.Length; i++) {
			if (i == 0) {
				this.icons[i].SetActive(true);
			} else {
				this.icons[i].SetActive(false);
				this.icons[i].transform.localScale = new Vector3(0f, 1f, 1f);
			}
			
			int j = (i + 1) % this.icons.Length;
			
			togglingAnimation.AddAction(
				ABGActionDelay.Action(this.displayIconDuration),
				ABGActioniTween.Action(this.icons[i], "ScaleTo", "time", this.toggleIconsDuration, "x", 0f, "islocal", true, "easetype", iTween.EaseType.easeInQuint),
				ABGActionActivate.Action(this.icons[i], false),
				ABGActionActivate.Action(this.icons[j], true),
				ABGActioniTween.Action(this.icons[j], "ScaleTo", "time", this.toggleIconsDuration, "x", 1f, "islocal", true, "easetype", iTween.EaseType.easeOutQuint));
		}
		
		// When the whole sequence finishes, it clears the field and restarts itself, so the loop
		// runs until StopTogglingIcons is called.
		togglingAnimation.Play(() => {
			togglingAnimation = null;
			StartTogglingIcons();
		});
	}
	
	public void StopTogglingIcons()
	{
		if (togglingAnimation != null) {
			togglingAnimation.Stop();
			togglingAnimation = null;
		}
	}
	
	private void DidPressButton()
	{
		if (AudioManager.GetInstance () != null) {
			AudioManager.GetInstance ().PlaySE ("MenuConfirm");
		}
		
		if (didPressDelegate != null) {
			didPressDelegate(this);
		}
	}
	
	/// <summary>
	/// NGUI sends OnPress with true on press-down and false on release; only press-down triggers
	/// the action.
	/// </summary>
	private void OnPress(bool isPress)
	{
		if (isPress) {
			DidPressButton();
		}
	}
}
