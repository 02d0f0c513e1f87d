/// <summary>
/// Data classes for the API result of finishing a labyrinth: LabyrinthMissionRewardJSON pairs a
/// mission id with its reward content, and LabyrinthResult gathers drops, mission, region and clear
/// rewards, gold and exp figures, raid, event, PvP and bingo results.
/// </summary>
public class LabyrinthMissionRewardJSON
{
    public string id;
    public ContentJSON content;
}

/// <summary>
/// 任意ダンジョンを攻略した結果のapiのレスポンスを参照するクラス
/// </summary>
public class LabyrinthResult
{
    /// <summary>
    /// ドロップ形式のリスト
    /// </summary>
    public ContentJSON[] drops;

    /// <summary>
    /// ダンジョン攻略ミッションの報酬のリスト
    /// </summary>
    public LabyrinthMissionRewardJSON[] labyrinthMissionRewards;

    public ContentJSON regionReward;

    /// <summary>
    /// クリア報酬
    /// </summary>
    public ContentJSON labyrinthReward;

    /// <summary>
    /// The bonus percentages are floats, kept separate from the integer base amounts in goldBase
    /// and expBase.
    /// </summary>
    public float goldAbilityBonusPercent;
    public float expAbilityBonusPercent;
    public int goldBase;
    public int expBase;
    public bool canRequestRescue;
    public bool killed;
    public RaidHistory last_shot;

    public TraversalEventRewardJSON[]           traversalEventRewards;
    public PvpResultJSON                        pvpResult;

    /// <summary>
    /// ビンゴカードの更新前の情報
    /// </summary>
    public BingoCardData prevBingoCardData;

    /// <summary>
    /// ビンゴカードの更新後の情報
    /// </summary>
    public BingoCardData newBingoCardData;

    /// <summary>
    /// ビンゴの報酬
    /// </summary>
    public BingoLineRewardJSON[] receivedBingoRewards;
}
