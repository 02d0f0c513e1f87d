using UnityEngine;

/// <summary>
/// TP の回復状況を管理するクラス
/// </summary>
public class TPIndicator : MonoBehaviour
{
 #region SerializeFields

 /// <summary>
 /// TPアイコンリスト
 /// </summary>
 /// <remarks>
 /// index 0 が 0th 　index 1 が1st, indexが大きくなるに従って左にアイコンが積み上がる想定
 /// </remarks>
 [SerializeField]
 private UISprite[] tpSprites = null;

 /// <summary>
 /// TP回復状況の残り時間を表示するLabel
 /// </summary>
 /// <remarks>TP回復状況表示を行わない場合はnullのままにしてOK</remarks>
 [SerializeField]
 private UISysFontLabel tpRecoveryRemainingLabel = null;

 #endregion // SerializeFields

 #region Member Variables

 /// <summary>
 /// TPの残り回復時間の更新を行うかどうか
 /// </summary>
 private bool isUpdatingTP = false;

 /// <summary>
 /// 前回のTP回復残り秒数
 /// </summary>
 private int prevTPRecoveryRemainingSeconds;
 #endregion // Member Variables

 #region MonoBehaviour Methods

 /// <summary>
 /// Start()イベントハンドラ
 /// </summary>
 private void Start()
 {
 }

 /// <summary>
 /// Updateイベントハンドラ
 /// </summary>
 private void Update()
 {
  // isUpdatingTP が false ならTP更新処理を何もせずに返す
  if (isUpdatingTP)
  {
   UpdateTP();
  }
 } // Update

 /// <summary>
 /// OnEnable() イベントハンドラ<br/>
 /// このコンポーネントを持つ GameObject がアクティブになったときに呼ばれる
 /// </summary>
 private void OnEnable()
 {
  Profile currentProfile = ProfileManager.GetInstance().currentProfile;
  // With no current profile, neither start nor stop runs, so the previous updating state stays as
  // it was.
  if (currentProfile != null)
  {
   if (ProfileManager.GetInstance().CalculateCurrentBattlePoint() < currentProfile.maxBattlePoints)
   {
    StartUpdatingTP();
   }
   else
   {
    UpdateTPIndicator();
    StopUpdatingTP();
   }
  }
 } // OnEnable

 #endregion // MonoBehaviour Methods

 #region Member Methods

 /// <summary>
 /// TP情報の表示更新を行う
 /// </summary>
 private void UpdateTPIndicator()
 {
  if (tpSprites == null)
  {
   return;
  }

  int currentBattlePoint = ProfileManager.GetInstance().CalculateCurrentBattlePoint();

  for (int i = 0; i < tpSprites.Length; ++i)
  {
   if (tpSprites[i] != null)
   {
    // Icon i is lit while i is below the current points, so 3 points light indices 0 to 2; points
    // beyond the array length light every icon.
    tpSprites[i].enabled = (i < currentBattlePoint);
   }
  } // for
 } // UpdateTPIndicator

 /// <summary>
 /// TPの残り時間情報の更新をする
 /// </summary>
 private void UpdateTP()
 {
  int tpRecoveryRemainingSeconds = ProfileManager.GetInstance().CalculateRecoveryBattleInterval();
  // Redraw only when the remaining seconds change, so icons and label refresh about once per
  // second rather than every frame.
  if (prevTPRecoveryRemainingSeconds != tpRecoveryRemainingSeconds)
  {
   int currentBattlePoint = ProfileManager.GetInstance().CalculateCurrentBattlePoint();
   UpdateTPIndicator();

   if (currentBattlePoint < ProfileManager.GetInstance().currentProfile.maxBattlePoints)
   {
    if (tpRecoveryRemainingLabel != null)
    {
     // Example: 125 seconds gives minutes 2 and seconds 5, shown as "2:05".
     string strLabel = string.Format("回復まで {0:0}:{1:00}"
        , tpRecoveryRemainingSeconds / 60
        , tpRecoveryRemainingSeconds % 60);

     tpRecoveryRemainingLabel.Text = strLabel;
    }
   }
   else
   {
    // Once points reach the maximum, updating stops and the countdown label is hidden; OnEnable or
    // StartUpdatingTP must restart it.
    StopUpdatingTP();
   }

   // 最後に値を保存
   prevTPRecoveryRemainingSeconds = tpRecoveryRemainingSeconds;
  }
 } // UpdateTP

 #endregion // Member Methods

 #region Public Methods

 /// <summary>
 /// TPを回復するまでの残り時間の更新を開始する
 /// </summary>
 public void StartUpdatingTP()
 {
  // Set to -1 so the first UpdateTP after starting always differs from the computed interval,
  // forcing an immediate redraw of icons and label.
  prevTPRecoveryRemainingSeconds = -1;
  isUpdatingTP = true;

  // The label is optional; with none assigned, only the icons are updated.
  if (tpRecoveryRemainingLabel != null)
  {
   tpRecoveryRemainingLabel.gameObject.SetActive(true); // 回復まで何分表示を有効にする
  }
 } // StartUpdatingTP

 /// <summary>
 /// TPを回復するまでの残り時間の更新を停止する
 /// </summary>
 public void StopUpdatingTP()
 {
  isUpdatingTP = false;

  if (tpRecoveryRemainingLabel != null)
  {
   tpRecoveryRemainingLabel.gameObject.SetActive(false); // 回復まで何分表示を消す
  }
 } // StopUpdatingTP

 #endregion // Public Methods
} // class TPIndicator
