/*
 * List row for a region: SetRegionData shows either the name text or a downloaded image, then
 * picks one of two states. A locked region with no unlock end time shows the unlock item, owned
 * count and cost and disables the main button; otherwise the row counts down to the unlock end or
 * the region's close time and enables the button. Presses are passed with the row itself to the
 * two delegates, and the stored data can be read back through the getters.
 */
using UnityEngine;

public class EventListItem : MonoBehaviour
{
	public System.Action<EventListItem> didPressDelegate;
	public System.Action<EventListItem> didPressUnlockButtonDelegate;

	[SerializeField]
	private GameUIButton button;
	[SerializeField]
	private UISysFontLabel nameLabel;
	[SerializeField]
	private GameObject remainingTimeIndicator;
	[SerializeField]
	private UISysFontLabel remainingTimeLabel;

	private RegionJSON regionData;
	/// <summary>
	/// Null unless the row was set up with a locked region.
	/// </summary>
	private LockedRegionJSON lockedRegionData;

	[SerializeField]
	private GameObject content;
	[SerializeField]
	private UITextureWithURL texture;
	[SerializeField]
	private GameObject lockedContents;
	[SerializeField]
	private UISysFontLabel unlockButtonLabel;
	[SerializeField]
	private CommonIcon unlockInventoryIcon;
	[SerializeField]
	private UILabel unlockInventoryLabel;

	private void Start()
	{
	}
	
	private void Update()
	{
	}

	public void SetRegionData(RegionJSON region, LockedRegionJSON lockedRegion = null){
		regionData = region;
		lockedRegionData = lockedRegion;

		if (string.IsNullOrEmpty(region.image_url)){
			content.SetActive(true);
			texture.gameObject.SetActive(false);
			// Removes the literal two-character backslash-n sequence, not real newlines.
			nameLabel.Text = region.name.Replace("\\n", string.Empty);
		} else {
			content.SetActive(false);
			texture.gameObject.SetActive(true);
			texture.BeginLoadingImage(region.image_url);
		}

		// A locked region whose duration_dt is empty stays locked; one with a value is shown as
		// open with a countdown to that time.
		if (lockedRegion != null && string.IsNullOrEmpty(lockedRegion.duration_dt)){
			lockedContents.SetActive(true);
			remainingTimeIndicator.SetActive(false);
			
			button.Enable(false, true);
			string inventoryName = string.Empty;
			int orgInventoryCount = ProfileManager.GetInstance().currentProfile.GetInventoryCount(lockedRegion.key);
			InventoryMasterJSON inventory = InventoryManager.GetInstance().GetInventoryMasterWithID(lockedRegion.key);
			// Without master data the icon is cleared and the item name stays empty in the button
			// text.
			if (inventory != null){
				unlockInventoryIcon.SetIcon(inventory.icon, 0, "{0:#,0}");
				inventoryName = inventory.name;
			} else {
				unlockInventoryIcon.ClearIcon();
			}
			unlockInventoryLabel.text = string.Format("{0:#,0}", orgInventoryCount);

			// The owned count against the required number chooses between the shop prompt and the
			// unlock offer.
			if (orgInventoryCount < lockedRegion.number){
				// アイテムが足りない場合
				unlockButtonLabel.Text = string.Format("ショップで {0} を購入", inventoryName);
			} else {
				// アイテムが足りている場合
				string durationString = string.Empty;
				// duration is minutes: 4320 shows 3 days; 1500 is 25 hours with no minutes left,
				// so hours; 90 leaves 30 minutes over, so it shows 90 minutes; 3000 shows 2 days,
				// dropping the extra 2 hours.
				System.TimeSpan duration = new System.TimeSpan(0, lockedRegion.duration, 0);
				if (duration.TotalDays >= 2){
					durationString = string.Format("{0:0}日間", duration.Days);
				} else if (duration.TotalHours >= 1 && duration.Minutes == 0){
					durationString = string.Format("{0:0}時間", duration.TotalHours);
				} else {
					durationString = string.Format("{0:0}分間", Mathf.Max((float)duration.TotalMinutes, 0));
				}
				unlockButtonLabel.Text = string.Format("{0}×{1:#,0} を使用して {2} アンロック", inventoryName, lockedRegion.number, durationString);
			}
		} else {
			lockedContents.SetActive(false);
			
			// An opened locked region counts down to its duration_dt; a plain region uses
			// close_time.
			string closeTime = (lockedRegion != null) ? lockedRegion.duration_dt : region.close_time;
			
			if (!string.IsNullOrEmpty(closeTime)){
				remainingTimeIndicator.SetActive(true);
				System.TimeSpan remainingTime = ApplicationManager.GetInstance().
					GetLocalDateTime(closeTime).Subtract(System.DateTime.Now);
				if (remainingTime.TotalDays >= 1){
					remainingTimeLabel.Text = string.Format("あと {0:0}日", remainingTime.TotalDays);
				} else if (remainingTime.TotalHours >= 1){
					remainingTimeLabel.Text = string.Format("あと {0:0}時間{1:0}分", remainingTime.Hours, remainingTime.Minutes);
				} else {
					remainingTimeLabel.Text = string.Format("あと {0:0}分", Mathf.Max((float)remainingTime.TotalMinutes, 0));
				}
			} else {
				remainingTimeIndicator.SetActive(false);
			}
			button.Enable(true, true);
		}
	}

	public RegionJSON GetRegionData(){
		return regionData;
	}

	public LockedRegionJSON GetLockedRegionData(){
		return lockedRegionData;
	}

	public string GetRegionID(){
		if (regionData == null){
			return null;
		}
		return regionData.id;
	}

	///////////////////////////////////////////////////////////
	// Handlers

	private void DidPressButton(){
		if (didPressDelegate != null){
			didPressDelegate(this);
		}
	}

	private void DidPressUnlockButton(){
		if (didPressUnlockButtonDelegate != null){
			didPressUnlockButtonDelegate(this);
		}
	}
}
