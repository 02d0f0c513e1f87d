/*
 * Fills one list section with a raid event's title, a remaining-time readout and one button per
 * raid in the region. Each button is instantiated from listItemPrefab under contentsGrid.
 * SetRaidData must run first, because UpdateRemainingTimeLabel reads the raidEvent it stores.
 */
using UnityEngine;

public class RaidListContainer : LabyrinthListContainer
{
    [SerializeField]
    UISysFontLabel titleLabel;

    [SerializeField]
    UISysFontLabel remainingTimeLabel;

    [SerializeField]
    UISysFontLabel remainingTimeUnitLabel;

    public RaidListViewController parent;

    private RaidEvent raidEvent;

    void Awake()
    {
        listItemPrefix = "RaidButton";
    }

    void Start()
    {

    }

    void Update()
    {

    }

    /// <summary>
    /// Shows only the largest whole unit: 2 days 5 hours gives "2" days, and 0 days 3 hours gives
    /// "3" hours. Anything else falls through to minutes. After close_time the span is negative, so
    /// Days and Hours fail both checks and minutes are clamped to 0.
    /// </summary>
    public void UpdateRemainingTimeLabel()
    {
        System.TimeSpan remainingTime = raidEvent.close_time.Subtract(System.DateTime.Now);

        if (remainingTime.Days >= 1) // 1日以上
        {
            remainingTimeLabel.Text = string.Format("{0}", remainingTime.Days);
            remainingTimeUnitLabel.Text = "日";
        }
        else if (remainingTime.Hours >= 1) // 1時間以上
        {
            remainingTimeLabel.Text = string.Format("{0}", remainingTime.Hours);
            remainingTimeUnitLabel.Text = "時間";
        }
        else
        {
            remainingTimeLabel.Text = string.Format("{0}", Mathf.Max(remainingTime.Minutes, 0));
            remainingTimeUnitLabel.Text = "分";
        }
    }

    public void SetRaidData(RaidEvent raidEvent, RegionJSON region)
    {
        this.raidEvent = raidEvent;

        titleLabel.Text = raidEvent.name;

        UpdateRemainingTimeLabel();

        int i = 0;

        // Walks the array backwards while i counts up from 1, so with three raids the last element
        // becomes RaidButton_1 and the first becomes RaidButton_3.
        for(int j=region.raids.Length-1;j>=0;j--){
            RaidJSON json = region.raids[j];

            i++;

            GameObject item = Instantiate(listItemPrefab) as GameObject;
            item.name = string.Format("{0}_{1}", listItemPrefix, i);
            item.transform.parent = contentsGrid.transform;
            item.transform.localScale = listItemPrefab.transform.localScale;
            item.transform.localPosition = listItemPrefab.transform.localPosition;

            RaidListItem raidListItem = item.GetComponent<RaidListItem>();
            raidListItem.SetUp(new Raid(json));
        }

        contentsGrid.repositionNow = true;

        Layout();
    }

    /// <summary>
    /// Forwarded to the owning view controller, so parent must be assigned before the button can
    /// fire.
    /// </summary>
    void DidPressCloseButton()
    {
        parent.DidPressCloseButton();
    }
}
