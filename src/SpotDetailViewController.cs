/*
 * Shows a scrollable detail page for one spot, with one LabyrinthListContainer per attendable
 * region in spotData.region_ids. Call SetSpotData before Show. Show sets the title and builds the
 * list by requesting each region in turn. It then waits for CheckRefreshResponseCache before
 * running the base show animation and raising enterEventName through the Lua manager. Hide
 * destroys the list after animating away, while HideToOppositeSide keeps it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SpotDetailViewController : GameUIScrollViewController
{
	[SerializeField]
	protected GameUINavigationController navigationUI;
	[SerializeField]
	protected GameObject contentsPivot;
	[SerializeField]
	protected GameObject labyrinthListContainerPrefab;
	[SerializeField]
	protected float contentsMargin = -8;

	protected string enterEventName;

	protected SpotJSON spotData;

	void Awake()
	{
		enterEventName = "OnEnterSpotDetailView";
	}

	void Start()
	{
	}

	void Update()
	{
	}

	public void Init()
	{
		InitializeClipArea();
		Layout();
	}
	
	public void ClearContents()
	{
		// Children are collected first so none is destroyed while the transform is being
		// enumerated; detaching them empties the pivot at once.
		List<GameObject> toBeDestroyed = new List<GameObject>();
		foreach (Transform child in contentsPivot.transform)
		{
			toBeDestroyed.Add(child.gameObject);
		}
		contentsPivot.transform.DetachChildren();
		foreach (GameObject child in toBeDestroyed)
		{
			DestroyImmediate(child);
		}
	}

	protected override void Layout()
	{
		float height = 0f;
		
		foreach (Transform child in contentsPivot.transform)
		{
			LabyrinthListContainer container = child.GetComponent<LabyrinthListContainer>();
			if (container == null)
			{
				continue;
			}
			
			// The margin goes only between containers. Example: heights 100 and 60 with
			// contentsMargin -8 give 152, collider margins of 10 each make 172, and a clip height
			// of 300 raises that to 300.
			if (height > 0)
			{
				height += contentsMargin;
			}
			
			height += container.GetHeight();
		}

		float scrollContentHeight = Mathf.Max(height + colliderTopMargin + colliderBottomMargin, scrollView.clipRange.w);
		// Content grows downward from 0, so the collider centre sits half its height below the
		// top.
		scrollCollider.center = new Vector2(0, -scrollContentHeight / 2);
		scrollCollider.size = new Vector2(scrollCollider.size.x, scrollContentHeight);


		base.Layout();
	}

	protected virtual void SetTitle(string title, bool animated)
	{
		navigationUI.SetTitle(title);
		navigationUI.ShowTitle(animated);
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		gameObject.SetActive(true);

		// Literal backslash-n sequences are stripped from the title here rather than turned into
		// line breaks.
		SetTitle(spotData.name.Replace("\\n", string.Empty), animated);

		CreateContents(() => {
			LobbyUIController.GetInstance().CheckRefreshResponseCache(() => {
				base.Show(animated, () =>
				{
					PLLuaManager.GetInstance().RaiseEvent(enterEventName);

					if (didFinishDelegate != null)
					{
						didFinishDelegate();
					}
				});
			});
		}, () => {
			// On a failed region request the view is already active and titled, but base.Show is
			// skipped and only didFinishDelegate runs.
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		base.Hide(animated, () => {
			gameObject.SetActive(false);

			ClearContents();

			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public override void HideToOppositeSide(bool animated, Action didFinishDelegate = null)
	{
		base.HideToOppositeSide(animated, () => {
			gameObject.SetActive(false);

			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	public void SetSpotData(SpotJSON spot)
	{
		spotData = spot;
	}
	
	public virtual void CreateContents(Action didSucceedDelegate = null, Action didFailDelegate = null)
	{
		ClearContents();
		ResetScroll();
		
		// Runs _CreateContents as a chain of callbacks: each yielded step receives iteration and
		// calls it when its request completes, which advances the enumerator to the next step.
		Action iteration = null;
		IEnumerator enumerator = _CreateContents(didSucceedDelegate, didFailDelegate).GetEnumerator();
		iteration = () => {
			if (!enumerator.MoveNext())
			{
				return;
			}
			((Action<Action>)enumerator.Current)(iteration);
		};
		iteration();
	}
	
    private IEnumerable<Action<Action>> _CreateContents(Action didSucceedDelegate = null, Action didFailDelegate = null)
	{
		float y = 0;

		// Regions are requested one at a time from the last id to the first, each only after the
		// previous returns; regions that are not attendable get no container and take no space.
		for (int i = spotData.region_ids.Length - 1; i >= 0; --i)
		{
			RegionJSON region = null;
			yield return (Action callback) => {
				RegionManager.GetInstance().ShowRegionRequest(spotData.region_ids[i], (RegionJSON result) => {
					region = result;
					callback();
				});
			};
			if (region != null)
			{
				if (region.attendable)
				{
					LabyrinthListContainer labyrinthListContainer = CreateLabyrinthListContainer(region);
					if (labyrinthListContainer != null)
					{
						labyrinthListContainer.transform.localPosition = new Vector3(labyrinthListContainer.transform.localPosition.x, y, labyrinthListContainer.transform.localPosition.z);
						// Example: with contentsMargin -8, a first container of height 100 at y 0
						// moves y to -100 and then to -92, so the next overlaps by 8, matching
						// Layout's total.
						y -= labyrinthListContainer.GetHeight();
						y -= contentsMargin;
					}
				}
			}
			else
			{
				// A null region ends the build: didFailDelegate runs, Layout and
				// didSucceedDelegate are skipped, and containers already made stay in place.
				if (didFailDelegate != null)
				{
					didFailDelegate();
				}
				yield break;
			}
		}
		
		Layout();
		
		if (didSucceedDelegate != null)
		{
			didSucceedDelegate();
		}
	}
	
	private LabyrinthListContainer CreateLabyrinthListContainer(RegionJSON region)
	{
		GameObject containerObject = Instantiate(labyrinthListContainerPrefab) as GameObject;
		containerObject.transform.parent = contentsPivot.transform;
		containerObject.transform.localScale = labyrinthListContainerPrefab.transform.localScale;
		containerObject.transform.localPosition = Vector3.zero;
		
		LabyrinthListContainer container = containerObject.GetComponent<LabyrinthListContainer>();
		container.SetRegionData(region);
		return container;
	}
}
