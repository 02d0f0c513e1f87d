/*
 * Shows the rewards left in a box gacha and lets the player draw from it. SetUpLottery stores the
 * lottery data that every later step reads. It rebuilds the rows and separators and sizes the
 * scroll collider that UpdateScrollbar measures each frame. A draw goes through a confirmation, a
 * server request, a coroutine that loads and plays the gacha animation, and analytics events. The
 * list is then fetched again and rebuilt through SetUpLottery, either at once or after the
 * top-prize alert is dismissed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PvpGachaTabContent : GameUIController
{
    public int GetInstancePrizeTotalNum()
    {
        return prizeTotalNum;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        UpdateScrollbar();
    }

    /// <summary>
    /// Must run before SetUpLottery or any scrolling, because it records the scroll view's starting
    /// position and clip range, which ResetScroll restores each time the list is rebuilt.
    /// </summary>
    public void Init()
    {
        InitializeLayout();

        Hide();

        scrInitPos = scrollView.transform.localPosition;

        UIPanel panel = scrollView.GetComponent<UIPanel>();
        if (panel != null)
        {
            initClipRange = panel.clipRange;
        }

        // Separators are tracked separately because they are parented to the scroll view, not the
        // grid, so ClearContents removes them through this list.
        separators.Clear();
        prizeTotalNum = 0;
    }

    /// <summary>
    /// Reads lotteryList, so SetUpLottery must have stored a lottery first.
    /// </summary>
    public void UpdateGachaTicketCount()
    {
        string gachaTicketCountString = string.Format("{0} 個", ProfileManager.GetInstance().currentProfile.GetInventoryCount(lotteryList.inv_id));
        gachaCntLabel.Text = gachaTicketCountString;
    }

    // ガチャ表示設定
    public void SetUpLottery(PvpLotteryListJSON pvpLotteryList)
    {
        // Kept for later use by the ticket count, the draw confirmation, the draw request and the
        // list refreshes, all of which read its inv_id, level and id.
        lotteryList = pvpLotteryList;
        List<PvpLotteryJSON> contents = lotteryList.list;

        gachaCostLabel.Text = string.Format("{0}×{1}", lotteryList.inv_name, lotteryList.inv_count);
        UpdateGachaTicketCount();

        // アイテム表示設定
        ClearContents();

        ResetScroll();

        // Holds the rank of the previous row. A rank name is printed only on the first row of each
        // run of equal rank_name values, and a separator is placed above that row unless it is the
        // very first.
        String nextRantName = string.Empty;
        int prizeCount = 0;
        // The total is reset and summed below from each row's remaining count. The confirmation
        // caps a multi-draw at this value.
        prizeTotalNum = 0;

        foreach (PvpLotteryJSON item in contents)
        {
            //景品リスト
            GameObject rewardObject = Instantiate(rewardItemPrefab) as GameObject;

            //名前変更が無いとPrefabのCloneになる
            rewardObject.name = "RewardItem" + prizeCount.ToString();
            rewardObject.transform.parent = rewardGrid.transform;
            rewardObject.transform.localScale = Vector3.one;
            rewardObject.transform.localPosition = Vector3.zero;

            //不要なUIPanelを削除する
            //（表示・非表示設定にてAlpha指定が必要なUIWidgetを参照出来ない現象が発生したため、不要なUIPanelを削除）
            UIPanel panel = rewardObject.GetComponent<UIPanel>();
            if (panel != null)
            {
                Destroy(panel);
            }

            // Becomes true only on a row that starts a new rank.
            bool isAdd = false;

            PvpBoxGachaListItem list = rewardObject.GetComponent<PvpBoxGachaListItem>();
            // Rows whose prefab lacks the list-item component are still parented to the grid, but
            // they add nothing to prizeCount or the total, and they get no separator.
            if (list != null)
            {
                string rankName;
                if (item.rank_name != nextRantName)
                {
                    rankName = item.rank_name;
                    nextRantName = item.rank_name;
                    isAdd = true;
                }
                else
                {
                    rankName = string.Empty;
                }

                string remainString = string.Format("残り {0}", item.number);
                list.SetData(rankName, Content.GetContentName(item.content), remainString);

                prizeTotalNum = prizeTotalNum + item.number;
                // The separator sits at the top edge of the row starting the new rank, nudged up
                // by paddingY. For example, with ranks A, A, B, the third row has prizeCount 2, so
                // its separator goes at y = -32*2 + 4 = -60.
                if (isAdd && prizeCount != 0)
                {
                    GameObject separatorObject = Instantiate(separatorPrefab) as GameObject;
                    separatorObject.transform.parent = scrollView.transform;

                    float paddingY = 4.0f;
                    separatorObject.transform.localPosition = new Vector3(0.0f, -CELL_H * prizeCount + paddingY, -1.0f);
                    separatorObject.transform.localScale = separatorPrefab.transform.localScale;
                    separators.Add(separatorObject);
                }

                prizeCount++;
            }
        }

        itemCntLabel.Text = "残り景品 "+ prizeTotalNum +"個";

        // The collider is as tall as all counted rows and is centered half its height below the
        // origin, so it reaches downward from the scroll view's top. For example, 5 rows give a
        // height of 160 centered at y = -80. UpdateScrollbar uses this height as the content
        // length.
        float scrollCollSizeY = (prizeCount) * CELL_H;

        scrollCollider.center = new Vector2(0.0f, -scrollCollSizeY / 2.0f);
        scrollCollider.size = new Vector2(scrollCollider.size.x, scrollCollSizeY);

        rewardGrid.repositionNow = true;


    }
    
    /// <summary>
    /// Child objects are first copied into a list, so the grid's transform is not changed while it
    /// is being enumerated. They are detached before being destroyed at once, so the grid no longer
    /// holds them when the new rows are added. Separators are destroyed through their own list.
    /// </summary>
    private void ClearContents()
    {
        List<GameObject> childList = new List<GameObject>();

        foreach (Transform child in rewardGrid.transform) {
            childList.Add(child.gameObject);
        }
        rewardGrid.transform.DetachChildren();
        foreach (GameObject child in childList) {
            GameObject.DestroyImmediate(child);
        }
        foreach (GameObject separator in separators) {
            GameObject.Destroy(separator);
        }
        separators.Clear();
    }

    private void ResetScroll()
    {
        scrollView.transform.localPosition = scrInitPos;

        UIPanel panel = scrollView.GetComponent<UIPanel>();
        if (panel != null)
        {
            panel.clipRange = initClipRange;
        }
    }

    // Call from UI Button
    private void DidPressGachaButton()
    {
        if (AudioManager.GetInstance() != null)
        {
            AudioManager.GetInstance().PlaySE("MenuConfirm");
        }

        ConfirmToDrawGacha();
    }

    private void ConfirmToDrawGacha()
    {
        // If the capacity alert is shown, the draw is abandoned before anything is requested.
        if (LobbyUIController.GetInstance().ShowCapacityAlertIfNecessary(true, false))
        {
            return;
        }

        string gachaTicketId = lotteryList.inv_id;
        string gachaTicketName = lotteryList.inv_name;

        // The unit label depends on the lottery level: 1 gives 個, 2 gives 枚, and any other level
        // gives an empty unit.
        string gachaTicketUnit = lotteryList.level == 1 ? "個" : lotteryList.level == 2 ? "枚" : string.Empty;
        int gachaTicketConsumeNum = lotteryList.inv_count;
        int gachaTicketCount = ProfileManager.GetInstance().currentProfile.GetInventoryCount(gachaTicketId);
        // The largest draw is limited by whole affordable draws, by 10, and by the rewards left in
        // the box. For example, 25 tickets at 3 per draw allow 8 draws, but with only 5 prizes
        // left maxCount is 5.
        int maxCount = Mathf.Min(
            Mathf.FloorToInt(gachaTicketCount / (float)gachaTicketConsumeNum),
            10,
            prizeTotalNum);

        // The icon address carries the current time to the minute as a query, so it changes each
        // minute.
        string gachaTicketIconUrl = "http://img.example/game/prod/" +
            string.Format("pl/static/gacha/images/{0}.jpg?{1}", lotteryList.id, DateTime.Now.ToString("yyyyMMddHHmm"));

        string confirmAlertTitle = string.Format("{0}BOXガチャ", gachaTicketName);
        string confirmAlertMessage = string.Format("*{0}* を使用して\nBOXガチャを引きますか？", gachaTicketName);

        // The first callback draws once and the second draws maxCount times. maxCount is captured
        // when this confirmation is built.
        LobbyUIController.GetInstance().ShowConfirmToDrawGachaView(gachaTicketIconUrl, confirmAlertTitle, confirmAlertMessage,
            gachaTicketId, gachaTicketUnit, gachaTicketConsumeNum, maxCount,
            (() =>
             {
                DrawGacha(1);
             }),
            (() =>
             {
                DrawGacha(maxCount);
             }));
    }

    private void DrawGacha(int count)
    {
        // On success the profile is updated, the animation coroutine is started, and analytics are
        // sent. The failure callback does nothing.
        PvpManager.GetInstance().DrawLottery(lotteryList.level, count, (receivedContents) =>
        {
           PLLuaManager.GetInstance().RaiseEvent("OnFinishPvpGachaRequest");

            List<ContentJSON> receivedContentsList = new List<ContentJSON>();
            foreach (var receivedContent in receivedContents)
            {
                receivedContentsList.Add(receivedContent.content);
            }
            // The tracking loop below looks each received monster and material UID up in this
            // profile after this update has run.
            ProfileManager.GetInstance().currentProfile.UpdateReceivedMonstersAndMaterials(receivedContentsList.ToArray());

            // GachaType確定
            GachaType localGachaType = GachaType.Rare;

            string currencyKey = lotteryList.inv_id;
            string gachaID = "pvp";

            StartCoroutine(StartGachaAnimation(receivedContents, localGachaType, currencyKey, gachaID,
                () =>
                {
                    GachaAnimationDidFinish(receivedContents);
                }));

            // FiveRocks イベント送信
            string title = count > 1 ? gachaID + "〜１０連ガチャ" : gachaID + "〜ガチャ";

            // Any count above 1 uses the ten-draw title, even when fewer than ten are drawn. One
            // event is sent per received monster, material and inventory entry.
            foreach (ContentJSON content in receivedContentsList)
            {
                foreach (string monsterUID in content.monsters)
                {
                    MonsterData monsterData = ProfileManager.GetInstance().currentProfile.GetMonsterDataForUID(monsterUID);
                    FiveRocksUnity.FiveRocks.TrackEvent("アセット", "モンスターを獲得", title,
                                             monsterData.mID + ":" + MonsterManager.GetInstance().GetMonsterArchetypeFromID(monsterData.mID).mName,
                                             0);
                }

                foreach (string materialUID in content.materials)
                {
                    MaterialData materialData = ProfileManager.GetInstance().currentProfile.GetMaterialDataForUID(materialUID);
                    FiveRocksUnity.FiveRocks.TrackEvent("アセット", "進化素材を獲得", title,
                                             materialData.mID + ":" + MonsterManager.GetInstance().GetMaterialArchetypeFromID(materialData.mID).mName,
                                             0);
                }

                foreach (InventoryJSON inventory in content.inventories)
                {
                    InventoryMasterJSON inventoryMaster = InventoryManager.GetInstance().GetInventoryMasterWithID(inventory.master_id);
                    FiveRocksUnity.FiveRocks.TrackEvent("アセット", "インベントリーを獲得", title,
                                             inventory.master_id + ":" + inventoryMaster.name,
                                             0);
                }
            }

        },
        () =>
        {
        });
    }

    /// <summary>
    /// Buttons stay blocked and the overlay stays up until the shared gacha animation has loaded,
    /// so nothing else can be pressed meanwhile.
    /// </summary>
    private IEnumerator StartGachaAnimation(PvpLotteryJSON[] receivedContents, GachaType gachaType, string currencyKey = "", string gachaID = "", Action didFinishDelegate = null)
    {
        GameUIButton.BlockAllButtons();

        LoadingIndicator.Show(LoadingIndicatorType.Overlay);

        if (LobbyUIController.GetInstance().GetGachaAnimation() == null)
        {
            LobbyUIController.GetInstance().StartLoadingGachaAnimation();

            // Loading is polled once per frame, and its progress is copied into the overlay.
            while (LobbyUIController.GetInstance().IsLoadingGachaAnimation())
            {
                LoadingIndicator.SetProgress(LobbyUIController.GetInstance().GetLoadingGachaAnimationProgress());
                yield return 0;
            }
        }

        LoadingIndicator.Hide();

        GachaAnimationController gachaAnimation = LobbyUIController.GetInstance().GetGachaAnimation();
        gachaAnimation.gameObject.SetActive(true);
        // The finish callback is set before Initialize, so it is in place when the animation
        // starts.
        gachaAnimation.didFinishDelegate = didFinishDelegate;

        GameUIButton.UnblockAllButtons();

        string currencyIconName = currencyKey;

        gachaAnimation.Initialize(receivedContents, gachaType, currencyIconName, gachaID);

        // A prize with rank_id 1 counts as the top prize. Only the first such entry is needed.
        PvpLotteryJSON topPrizeContent = null;

        foreach (var receivedContent in receivedContents)
        {
            if (receivedContent.rank_id == 1)
            {
                topPrizeContent = receivedContent;
                break;
            }
        }

        // Without a top prize, the list is fetched again at once in the background while the
        // animation plays. The network loading indicator is hidden during the request and restored
        // on both success and failure. When there is a top prize, the refresh waits for
        // GachaAnimationDidFinish.
        if (topPrizeContent == null)
        {
            PLNetworkManager.Instance.SetIsShowLoadingIndicator(false);
            
            PvpManager.GetInstance().GetLotteryList(null, false, (result) =>
            {
                PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);

                // The refreshed list is searched for the entry with the current lottery level.
                SetUpLottery(result.Find(item => item.level == lotteryList.level));
            },
            () =>
            {
                PLNetworkManager.Instance.SetIsShowLoadingIndicator(true);
            });
        }
    }

    /// <summary>
    /// Called after the animation ends, and it repeats the top-prize search done in
    /// StartGachaAnimation. The list is refreshed here only when a top prize was won, after the
    /// player confirms the alert.
    /// </summary>
    void GachaAnimationDidFinish(PvpLotteryJSON[] receivedContents)
    {
        PreferencesManager.GetInstance().SavePreferences();

        PvpLotteryJSON topPrizeContent = null;

        foreach (var receivedContent in receivedContents)
        {
            if (receivedContent.rank_id == 1)
            {
                topPrizeContent = receivedContent;
                break;
            }
        }

        if (topPrizeContent != null)
        {
            string alertTitle = string.Format("{0}獲得！", topPrizeContent.rank_name);
            string alertMessage = string.Format("BOXガチャの景品が変わります。");

            ABGAlertView.Show(alertTitle, alertMessage, "OK",
                () =>
                {
                    if (AudioManager.GetInstance())
                    {
                        AudioManager.GetInstance().PlaySE("MenuConfirm");
                    }

                    // Only the current level is requested for the rebuild.
                    List<string> levels = new List<string>();
                    levels.Add(lotteryList.level.ToString());
                    PvpManager.GetInstance().GetLotteryList(levels, false, (result) =>
                    {
                        SetUpLottery(result.Find(item => item.level == lotteryList.level));
                    }, null);
                });
        }
    }

    /// <summary>
    /// Runs every frame from Update.
    /// </summary>
    void UpdateScrollbar()
    {
        UIPanel panel = scrollView.GetComponent<UIPanel>();
        if (panel != null)
        {
            // scrollRange is how far the content can scroll: the content height minus the visible
            // height. For example, with content 320 tall and a clip height of 200 the range is
            // 120, so at y = 60 the scroll value is 0.5.
            float scrollRange = scrollCollider.size.y - panel.clipRange.w;
            scrollbar.scrollValue = Mathf.Clamp(scrollView.transform.localPosition.y / scrollRange, 0.0f, 1.0f);

            float alpha = 1.0f;
            // When dragged past either end, the bar fades in proportion to the overshoot relative
            // to the visible height. For example, y = 170 with range 120 overshoots by 50, and
            // 50/200 gives an alpha of 0.75.
            if (scrollView.transform.localPosition.y > scrollRange)
            {
                alpha = 1.0f - Mathf.Clamp(Mathf.Abs(scrollView.transform.localPosition.y - scrollRange) / panel.clipRange.w, 0.0f, 1.0f);
            }
            else if (scrollView.transform.localPosition.y < 0.0f)
            {
                alpha = 1.0f - Mathf.Clamp(Mathf.Abs(scrollView.transform.localPosition.y) / panel.clipRange.w, 0.0f, 1.0f);
            }

            // The bar's size is the visible share of the content, capped at 1, and then scaled by
            // the fade. For example, 200/320 gives 0.625.
            scrollbar.barSize = Mathf.Clamp(panel.clipRange.w / scrollCollider.size.y, 0.0f, 1.0f) * alpha;
        }
    }

    /// <summary>
    /// Height of one reward row. It positions the separators and sizes the scroll collider.
    /// </summary>
    private const float CELL_H = 32.0f;

    [SerializeField] private UISysFontLabel titleLabel;
    [SerializeField] private UISysFontLabel gachaCntLabel;
    [SerializeField] private UISysFontLabel itemCntLabel;
    [SerializeField] private UIGrid rewardGrid;
    [SerializeField] private GameObject rewardItemPrefab;
    [SerializeField] private BoxCollider scrollCollider;
    [SerializeField] private GameObject scrollView;
    [SerializeField] private GameObject separatorPrefab;
    [SerializeField] private UIScrollBar scrollbar;
    [SerializeField] private UISysFontLabel gachaCostLabel;
    [SerializeField] private UISysFontLabel gachaNameLabel;

    /// <summary>
    /// Separators are kept here because the grid does not own them.
    /// </summary>
    private List<GameObject> separators = new List<GameObject>();
    /// <summary>
    /// Captured in Init and restored by ResetScroll.
    /// </summary>
    private Vector3 scrInitPos;
    private Vector4 initClipRange;
    /// <summary>
    /// Sum of the remaining counts of the counted rows. It is rebuilt by each SetUpLottery call.
    /// </summary>
    private int prizeTotalNum = 0;
    PvpLotteryListJSON lotteryList;
}
