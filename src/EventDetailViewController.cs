/*
 * Region detail screen that, when the region has a banner image, moves the content down, puts an
 * EventBanner under a pivot and opens the region's URL scheme in a web view when the banner is
 * pressed. SetRegionData must run before Show, which reads regionData without a null check.
 */
using UnityEngine;
using System;

public class EventDetailViewController : SpotDetailViewController
{
	[SerializeField]
	private GameObject eventBannerPrefab;
	[SerializeField]
	private GameObject eventBannerPivot;
	[SerializeField]
	private Vector3 contentsPivotPositionWithEventBanner;
	[SerializeField]
	private float colliderTopMarginWithEventBanner;
	[SerializeField]
	private Vector3 contentsPivotPositionWithoutEventBanner;
	[SerializeField]
	private float colliderTopMarginWithoutEventBanner;

	private string eventBannerURLScheme;

	private RegionJSON regionData;

	private void Awake()
	{
		this.enterEventName = "OnEnterEventDetailView";
	}

	public override void Show(bool animated, Action didFinishDelegate = null){
		// The content offset and collider top margin come from the inspector pair that matches
		// whether a banner is shown, before the base Show runs.
		if (!string.IsNullOrEmpty(this.regionData.image_url)){
			this.contentsPivot.transform.localPosition = this.contentsPivotPositionWithEventBanner;
			this.colliderTopMargin = this.colliderTopMarginWithEventBanner;
			this.eventBannerURLScheme = this.regionData.url_scheme;
			this.CreateEventBanner(this.regionData.image_url, this.regionData.close_time);
		} else {
			this.contentsPivot.transform.localPosition = this.contentsPivotPositionWithoutEventBanner;
			this.colliderTopMargin = this.colliderTopMarginWithoutEventBanner;
		}

		base.Show(animated, didFinishDelegate);
	}

	public void SetRegionData(RegionJSON region){
		regionData = region;
	}

	private void CreateEventBanner(string url, string closeTimeString){
		// Old banners are destroyed first so repeated Show calls do not stack copies under the
		// pivot.
		foreach (Transform child in this.eventBannerPivot.transform){
			Destroy(child.gameObject);
		}

		GameObject instance = Instantiate(this.eventBannerPrefab) as GameObject;
		instance.transform.parent = this.eventBannerPivot.transform;
		// Setting transform.parent keeps the world transform, so scale and position are reset to
		// the prefab's scale and the pivot origin.
		instance.transform.localScale = this.eventBannerPrefab.transform.localScale;
		instance.transform.localPosition = Vector3.zero;
		instance.name = "EventBanner";
		EventBanner eventBanner = instance.GetComponent<EventBanner>();
		eventBanner.SetImage(url);
		eventBanner.SetCloseTime(closeTimeString);
		eventBanner.didPressDelegate = this.DidPressEventBanner;
	}

	private void DidPressEventBanner(){
		string urlString = this.eventBannerURLScheme;
		urlString += (urlString.IndexOf("?") < 0) ? "?" : "&";
		urlString += "mode=detail";
		Debug.Log(urlString);

		LobbyUIController.GetInstance().ShowWebViewWithURL(urlString, null);
	}
}
