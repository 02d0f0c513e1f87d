/*
 * Builds a scrolling list of event regions and animates it in and out. Show activates the view,
 * rebuilds the items, runs a response-cache check, then plays the base show animation and raises a
 * Lua event. CreateListItems steps through the _CreateListItems iterator one asynchronous region
 * request at a time. Each created item sets needsToLayout, so LateUpdate resizes the frame,
 * background and scroll collider once per frame. Hide destroys the items after its animation,
 * while HideToOppositeSide keeps them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventListViewController : GameUIScrollViewController
{
	[SerializeField] private GameUINavigationController navigationUI;
	
	[SerializeField] private GameObject frame;
	[SerializeField] private GameObject background;
	[SerializeField] private float frameBorderWidth = 36.0f;
	[SerializeField] private float backgroundTopMargin = 0.0f;
	[SerializeField] private float backgroundBottomMargin = 0.0f;
	
	[SerializeField] private UIGrid contentsGrid;
	[SerializeField] private GameObject listItemPrefab;
	
	public System.Action<EventListItem> didPressEventListItemDelegate = null;
	
	/// <summary>
	/// Set by CreateListItem and cleared in LateUpdate, so many items added in one frame cause only
	/// one Layout call.
	/// </summary>
	private bool needsToLayout = false;
	
	private static string _eventContinentID = "Event";
	public static string eventContinentID
	{
		get
		{
			return _eventContinentID;
		}
	}
	private static string _eventSpotID = "Event";
	public static string eventSpotID
	{
		get
		{
			return _eventSpotID;
		}
	}
	
#region MonoBehaviour
	
	// UIから生成される場合はStart()が、Startまでにテキストを入れる場合はInit()を先に呼ぶ
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	/// <summary>
	/// Layout is deferred to LateUpdate so it runs after the Update phase, once all items created
	/// earlier in the frame are in the grid.
	/// </summary>
	void LateUpdate()
	{
		if (needsToLayout)
		{
			needsToLayout = false;
			Layout();
		}
	}
#endregion
	
	/// <summary>
	/// The clip area is set up before Layout because Layout reads scrollView.clipRange.w as the
	/// minimum collider height.
	/// </summary>
	public void Init()
    {
		InitializeClipArea();
		Layout();
    }
	
	/// <summary>
	/// Children are copied into a list first because destroying them while enumerating the
	/// transform would change the collection. DetachChildren also makes childCount 0 at once, so a
	/// following Layout sees an empty grid.
	/// </summary>
	public void ClearContents()
	{
		List<GameObject> cache = new List<GameObject>();
		foreach (Transform child in contentsGrid.transform)
		{
			cache.Add(child.gameObject);
		}
		contentsGrid.transform.DetachChildren();
		foreach (GameObject child in cache)
		{	
			Object.DestroyImmediate(child);
		}
	}
	
	/// <summary>
	/// Heights are built outward from the rows and then clamped to at least the clip height, so a
	/// short list still fills the viewport. Example: cellHeight 100, 3 items, borders 36, all
	/// margins 0 gives 372. With a clip height of 600 the collider becomes 600, the frame 600 and
	/// the background 528. The collider is centred at minus half its height, so it extends downward
	/// from the origin.
	/// </summary>
	protected override void Layout()
	{	
		// スクロールリストの高さを計算する
		float contentsHeight = Mathf.Abs(contentsGrid.cellHeight) * contentsGrid.transform.childCount;
		float colliderHeight = colliderTopMargin + this.frameBorderWidth + backgroundTopMargin + contentsHeight + backgroundBottomMargin + this.frameBorderWidth + colliderBottomMargin;
		colliderHeight = Mathf.Max(colliderHeight, scrollView.clipRange.w);
		
		float frameHeight = colliderHeight - colliderTopMargin - colliderBottomMargin;
		float backgroundHeight = frameHeight - frameBorderWidth * 2.0f;
		
		frame.transform.localScale = new Vector3(frame.transform.localScale.x, frameHeight, frame.transform.localScale.z);
		
		background.transform.localScale = new Vector3(background.transform.localScale.x, backgroundHeight, background.transform.localScale.z);
		
		scrollCollider.center = new Vector2(0.0f, -colliderHeight / 2.0f);
		scrollCollider.size = new Vector2(scrollCollider.size.x, colliderHeight);
		
		base.Layout();
	}
	
	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		gameObject.SetActive(true);
		
		SocialBarUIController.GetInstance().SetTitle("イベント");
		this.navigationUI.HideTitle(animated);
		
		// Items are built first, then the cache check runs, then the show animation. On failure
		// only didFinishDelegate runs, so base.Show is skipped.
		CreateListItems(()=>{
			LobbyUIController.GetInstance().CheckRefreshResponseCache(()=>{
				base.Show(animated, ()=>{
					PLLuaManager.GetInstance().RaiseEvent("OnEnterEventListView", new object[0]);
					
					if (didFinishDelegate != null)
						didFinishDelegate();
				});
			});
		}, ()=>{
			if (didFinishDelegate != null)
				didFinishDelegate();
		});
	}
	
	/// <summary>
	/// Items are destroyed only after the hide animation finishes and the object is deactivated, so
	/// the next Show rebuilds them from scratch.
	/// </summary>
	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		base.Hide (animated, ()=>{
			gameObject.SetActive(false);
			
			ClearContents();
			
			if (didFinishDelegate != null)
				didFinishDelegate();
		});
	}
	
	public override void HideToOppositeSide(bool animated, System.Action didFinishDelegate = null)
	{
		base.HideToOppositeSide(animated, ()=>{
			gameObject.SetActive(false);
			
			// DON'T DESTROY contents not to erase saved animation states
			
			if (didFinishDelegate != null)
				didFinishDelegate();
		});
	}
	
	/// <summary>
	/// Only continents flagged for events or traversal events are passed on. The list and scroll
	/// position are reset first, so repeated calls never duplicate items.
	/// </summary>
	public void CreateListItems(System.Action didSucceedDelegate = null, System.Action didFailDelegate = null)
	{
		ClearContents();
		ResetScroll();
		
		List<string> continentIDs = new List<string>();
		int continentCount = ContinentManager.GetInstance().GetContinentCount();
		for (int ii = 0; ii < continentCount; ++ii)
		{
			string continentID = ContinentManager.GetInstance().GetContinentIDWithIndex(ii);
			if (ContinentManager.GetInstance().IsContinentForEvent(continentID) || ContinentManager.GetInstance().IsContinentForTraversalEvent(continentID))
			{
				continentIDs.Add(continentID);
			}
		}
		
		// A trampoline over the iterator: each yielded element is an action that takes a
		// continuation. Calling it starts a request whose callback calls iteration again, resuming
		// the iterator after its yield. When MoveNext returns false the chain stops; the iterator
		// itself calls the succeed or fail delegate before ending.
		System.Collections.IEnumerator enumerator = _CreateListItems(continentIDs.ToArray(), didSucceedDelegate, didFailDelegate).GetEnumerator();
		System.Action iteration = null;
		iteration = delegate()
		{
			if (!enumerator.MoveNext())
				return;
			
			((System.Action<System.Action>)enumerator.Current)(iteration);
		};
		iteration();
	}
	
	/// <summary>
	/// Each yield hands CreateListItems one asynchronous request. The local region is assigned by
	/// that request's callback, so it holds the result when the iterator resumes. loopRegionID
	/// copies the loop variable so each closure captures its own ID.
	/// </summary>
	private System.Collections.Generic.IEnumerable<System.Action<System.Action>> _CreateListItems(string[] continentIDs, System.Action didSucceedDelegate = null, System.Action didFailDelegate = null)
	{
		foreach (string continentID in continentIDs)
		{
			ContinentJSON continent = ContinentManager.GetInstance().GetContinent(continentID);
			if (continent == null)
			{
				// なぜかコンティニューがクライアントの知っているコンティニューに見つからない
				continue;
			}
			
			bool isForTraversalEvent = ContinentManager.GetInstance().IsContinentForTraversalEvent(continent.id);
			
			foreach (SpotJSON spot in continent.spots)
			{
				// Spots in a traversal-event continent are listed even when the spot itself is not
				// flagged for events.
				if (!ContinentManager.GetInstance().IsSpotForEvent(spot.id) && !isForTraversalEvent)
				{
					continue;
				}
				
				foreach (string regionID in spot.region_ids)
				{
					string loopRegionID = regionID;
					RegionJSON region = null;
					yield return (callback)=>{
						RegionManager.GetInstance().ShowRegionRequest(loopRegionID, (result)=>{
							region = result;
							callback();
						});
					};
					// A failed region request stops the whole build and reports failure; any items
					// already created stay in the grid.
					if (region == null)
					{
						if (didFailDelegate != null)
							didFailDelegate();
						yield break;
					}
					
					CreateListItem(region);
					
					if (isForTraversalEvent)
					{
						// 旅人イベントは最後のエリアしか表示しない
						break;
					}
				}
				
				// Together with the inner break, this means a traversal-event continent
				// contributes only the first region of its first listed spot.
				if (isForTraversalEvent)
				{
					// 旅人イベントは最後のエリアしか表示しない
					break;
				}
			}
		}
		
		// ロック中のエリアを表示する
		LockedRegionJSON[] lockedRegions = null;
		// The failure callback still advances the iterator with lockedRegions left null, so a
		// failed locked-list request skips the locked section instead of failing the build.
		yield return (callback)=>{
			RegionManager.GetInstance().GetLockedRegionList((result)=>{
				lockedRegions = result;
				callback();
			},()=>{
				callback();
			});
		};
		if (lockedRegions != null)
		{			
			foreach (LockedRegionJSON lockedRegion in lockedRegions)
			{
				LockedRegionJSON loopLockedRegion = lockedRegion;
				RegionJSON region = null;
				yield return (callback)=>{
					RegionManager.GetInstance().ShowRegionRequest(loopLockedRegion.region_id, (result)=>{
						region = result;
						callback();
					});
				};
				if (region == null)
				{
					if (didFailDelegate != null)
						didFailDelegate();
					yield break;
				}
				
				// Passing the locked entry lets the item show the unlock state;
				// DidPressUnlockButton later reads it back from the item.
				CreateListItem(region, loopLockedRegion);
			}
		}
		
		if (didSucceedDelegate != null)
			didSucceedDelegate();
	}
	
	/// <summary>
	/// Instantiates one item under the grid and restores the prefab's scale after parenting. It
	/// wires the press handlers, then flags the grid and this view for repositioning and layout.
	/// </summary>
	private void CreateListItem(RegionJSON region, LockedRegionJSON lockedRegion = null)
	{
		GameObject listItemObject = Object.Instantiate(listItemPrefab) as GameObject;
		listItemObject.transform.parent = contentsGrid.transform;
		listItemObject.transform.localScale = listItemPrefab.transform.localScale;
		listItemObject.transform.localPosition = Vector3.zero;
		
		EventListItem listItem = listItemObject.GetComponent<EventListItem>();
		listItem.SetRegionData(region, lockedRegion);
		listItem.didPressDelegate = DidPressListItem;
		listItem.didPressUnlockButtonDelegate = DidPressUnlockButton;
		
		contentsGrid.repositionNow = true;
		
		// ボタンを作ったタイミングで gameObject.SetActive() のアニメーション処理が呼ばれてしまうので、
		// start() より後にレイアウト処理が走るように needsToLayout のフラグを立てる
		needsToLayout = true;
	}
	
	private void DidPressListItem(EventListItem sender)
    {
		if (didPressEventListItemDelegate != null)
			didPressEventListItemDelegate(sender);
    }
	
	/// <summary>
	/// Plays a sound, then returns silently for unlocked items. If the owned count is below
	/// lockedRegion.number it opens the item shop instead. Otherwise it asks for confirmation
	/// before unlocking.
	/// </summary>
	private void DidPressUnlockButton(EventListItem sender)
	{
		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		RegionJSON region = sender.GetRegionData();
		LockedRegionJSON lockedRegion = sender.GetLockedRegionData();
		if (lockedRegion == null)
			return;
		
		string itemConsumptionName = InventoryManager.GetInstance().GetInventoryName(lockedRegion.key);
		int currentCount = ProfileManager.GetInstance().currentProfile.GetInventoryCount(lockedRegion.key);
		
		if (currentCount < lockedRegion.number) {
			string itemName = string.Format("{0}", lockedRegion.key);
			LobbyUIController.GetInstance().JumpToItemShop(itemName, true, null);
			return;
		}
		
		string durationString = string.Empty;
		// Duration is in minutes. Example: 4000 minutes is 2.78 days, so it prints "3日間". 120
		// minutes has TotalHours 2 and Minutes 0, giving "2時間". 1440 minutes is under 2 days but a
		// whole hour count, so it gives "24時間". 90 minutes has Minutes 30 and gives "90分間".
		System.TimeSpan span = new System.TimeSpan(0, lockedRegion.duration, 0);
		if (span.TotalDays >= 2.0)
		{
			durationString = string.Format("{0:0}日間", span.TotalDays);
		}
		else if (span.TotalHours >= 1.0 && span.Minutes == 0.0)
		{
			durationString = string.Format("{0:0}時間", span.TotalHours);
		}
		else
		{
			durationString = string.Format("{0:0}分間", Mathf.Max((float)span.TotalMinutes, 0.0f));
		}
		
		string title = region.name;
		string message = string.Format("*{0}×{1}* を使って\n{2} を\n*{3}* アンロックしますか？", itemConsumptionName, lockedRegion.number, region.name, durationString);
		ABGAlertView.Show(title, message, "アンロック", ABGAlertViewButtonColor.Default, ()=>{
			if(AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}

			// After unlocking, the profile is refreshed and the locked list reloaded to find this
			// region's entry. Array.Find yields null when the entry is gone, which the item
			// receives as "no lock". If any request fails, the item is left unchanged.
			RegionManager.GetInstance().UnlockLockedRegion(region.id, ()=>{
				ProfileManager.GetInstance().UpdateProfile(()=>{
					RegionManager.GetInstance().GetLockedRegionList((lockedRegions)=>{
						if (lockedRegions != null)
						{
							lockedRegion = System.Array.Find(lockedRegions, (item)=>{return item.region_id == lockedRegion.region_id;});
							sender.SetRegionData(region, lockedRegion);
						}
					}, ()=>{
						
					});
				});
			}, ()=>{
				
			});
		}, "キャンセル", ABGAlertViewButtonColor.Default, ()=>{
			if(AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuCancel");
			}

		});
	}
}
