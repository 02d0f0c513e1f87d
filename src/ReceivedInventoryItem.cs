/*
 * Shows one received inventory entry. SetUp places an icon under a pivot and gives a digit
 * indicator the item's name and count. The progress methods then hand off to that indicator, so
 * SetUp should run first.
 */
using UnityEngine;

public class ReceivedInventoryItem : MonoBehaviour
{
    [SerializeField]
    GameObject iconPivot;
    [SerializeField]
    CommonIcon iconPrefab;
    [SerializeField]
    GameUIDigitIndicatorController indicator;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void SetUp(InventoryJSON inventory)
    {
        var commonIcon = Instantiate(iconPrefab) as CommonIcon;
        commonIcon.transform.parent = iconPivot.transform;
        commonIcon.transform.localScale = iconPrefab.transform.localScale;
        commonIcon.transform.localPosition = iconPrefab.transform.localPosition;
        var master = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
        // Falls back to the master ID plus ".png" when the master icon is null or empty.
        commonIcon.SetIcon(!string.IsNullOrEmpty(master.icon) ? master.icon : inventory.master_id + ".png", 0, "{0:#,0}");
        // Doubled braces escape, so "Potion" yields "Potion\n×{0:#,0}", leaving a placeholder for
        // the count.
        indicator.labelFormat = string.Format("{0}\n×{{0:#,0}}", master.name);
        indicator.SetValue(0, inventory.count);
    }

    public void StartProgress(float duration, System.Action didFinishDelegate = null)
    {
        indicator.didFinishDelegate = didFinishDelegate;
        indicator.StartProgress(duration);
    }
    public bool IsInProgress()
    {
        return indicator.IsInProgress();
    }

    public void StopProgress()
    {
        indicator.StopProgress();
    }

    public void SkipProgress()
    {
        // Drops any callback stored by StartProgress before skipping.
        indicator.didFinishDelegate = null;
        indicator.SkipProgress();
    }
}
