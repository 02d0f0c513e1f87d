/*
 * One raid row. SetUp builds a boss monster card under monsterCardPivot, then fills the name,
 * level, health text, health bar and finder line, and links an optional RemainingTimeIndicator to
 * the raid's close time. Pressing the row plays a confirm sound when an AudioManager exists and
 * hands the stored raid to the labyrinth tab group. SetUp must come before DidPress, or a null
 * raid is passed on.
 */
using UnityEngine;

public class RaidListItem : MonoBehaviour
{
    [SerializeField]
    MonsterCard monsterCardPrefab;

    [SerializeField]
    GameObject monsterCardPivot;

    [SerializeField]
    UISysFontLabel bossNameLabel;

    [SerializeField]
    UISysFontLabel bossLevelLabel;

    [SerializeField]
    UILabel bossHealthLabel;

    [SerializeField]
    UISysFontLabel finderNameLabel;

    [SerializeField]
    GameObject bossHealthBar;

    [SerializeField]
    float bossHealthBarWidth;

    private Raid raid;

    void Start()
    {

    }

    void Update()
    {

    }

    public void SetUp(Raid raid)
    {
        this.raid = raid;

        // The archetype looked up by the boss's master_id supplies only the display name.
        MonsterArchetype monsterArchetype = MonsterManager.GetInstance().GetMonsterArchetypeFromID(raid.boss.master_id);

        MonsterCard monsterCard = Instantiate(monsterCardPrefab) as MonsterCard;
        monsterCard.transform.parent = monsterCardPivot.transform;
        monsterCard.transform.localScale = monsterCardPrefab.transform.localScale;
        monsterCard.transform.localPosition = Vector3.zero;

        MonsterData monsterData = new MonsterData(raid.boss.master_id);
        monsterCard.SetMonsterData(monsterData, null);
        monsterCard.EnableRarityIcon(false);

        // The adjusted maximum is used both in the "life / max" text and as the denominator of the
        // bar fraction.
        int bossMaxLife = raid.GetAdjustedBossMaxLife();

        bossNameLabel.Text = monsterArchetype.mName;
        bossLevelLabel.Text = string.Format("{0}", raid.boss.level);
        bossHealthLabel.text = string.Format("{0} / {1}", raid.boss.life, bossMaxLife);
        // The bar's x scale is the configured full width times the life fraction, rounded to a
        // whole number: width 200 with life 30 of 120 gives 50. The y and z scales are kept.
        bossHealthBar.transform.localScale = new Vector3(Mathf.RoundToInt(bossHealthBarWidth * ((float)raid.boss.life / (float)bossMaxLife)), bossHealthBar.transform.localScale.y, bossHealthBar.transform.localScale.z);

        // With no finder, or an empty nickname, the label shows the not-found text instead of a
        // name.
        if (raid.finder != null && !string.IsNullOrEmpty(raid.finder.user.user.nickname))
        {
            finderNameLabel.Text = string.Format("発見者：{0}", raid.finder.user.user.nickname);
        }
        else
        {
            finderNameLabel.Text = "未発見";
        }

        RemainingTimeIndicator remainingTimeIndicator = GetComponent<RemainingTimeIndicator>();

        if (remainingTimeIndicator != null)
        {
            // The indicator reads its deadline through this delegate, which captures the raid
            // passed to SetUp. A null raid would yield DateTime.MinValue.
            remainingTimeIndicator.timeLimitDelegate = delegate()
            {
                if (raid == null) {
                    return System.DateTime.MinValue;
                }

                return raid.close_time;
            };
        }
    }

    void DidPress()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        LobbyUIController.GetInstance().mLabyrinthTabGroup.DidPressRaidListItem(raid);
    }
}
