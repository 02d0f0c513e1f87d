using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;

/// <summary>
/// GooglePlayGames SDKのアクセス処理Interface
/// </summary>
public class GPGinterface : MonoBehaviour {

	public delegate void SignInCallback(bool ret);
	
	public bool AutoSignIn;

	// Use this for initialization
	void Start () {

	}

	/// <summary>
	/// googlePlayGamesの有効化
	/// </summary>
	public static void GooglePlayGamesActivate () {
#if UNITY_ANDROID
		Debug.Log ("GooglePlayGamesActivate");
		PlayGamesPlatform.Activate ();
#endif
	}
	
	/// <summary>
	/// googlePlayGamesログイン
	/// 
	/// retBack：成功不成功を伝えるコールバック
	/// 
	/// SignInCallback ボタン呼出し時にログイン成功した場合 成否をCallback
	/// </summary>
	public static bool GooglePlayGamesSignIn (SignInCallback retBack) {
		bool rtn = false;
#if UNITY_ANDROID
		Social.localUser.Authenticate ((bool success) => {
			Debug.Log("login: " + success);
			if (success) {
				Debug.Log("Authentication successful");
				Debug.Log("Username: " + Social.localUser.userName +
				          "\nUser ID: " + Social.localUser.id +
				          "\nIsUnderage: " + Social.localUser.underage);
				rtn = true;
				retBack(rtn);
			} else {
				Debug.Log("Authentication failed");
				rtn = false;
				retBack(rtn);
			}
		});
		return true;
#else
		Debug.Log("only this platform");
		return false;
#endif
	}
	
	/// <summary>
	/// googlePlayGamesログアウト
	/// </summary>
	public static void GooglePlayGamesSignOut ()
	{
#if UNITY_ANDROID
			((PlayGamesPlatform)Social.Active).SignOut();
#endif
	}
	
	/// <summary>
	/// googlePlayGamesLeaderBoard情報入力
	/// 
	/// LeaderboardID :LeaderboardのID 
	/// setPoint: 記録点数（int）
	/// </summary>
	public static bool GooglePlayGamesSetLeaderboard (string LeaderboardID, int SetPoint)
	{
	
		bool rtn = false;

#if UNITY_ANDROID
			Social.ReportScore(SetPoint, LeaderboardID, (bool success) => {
				if (success) {
					Debug.Log("GooglePlayGamesSetLeaderboard successful");
					rtn = true;
				} else {
					Debug.Log("GooglePlayGamesSetLeaderboard failed");
					rtn = false;
				}
			});
#endif
			return rtn;
	}

	/// <summary>
	/// googlePlayGamesLeaderBoard情報表示
	/// 
	/// LeaderboardID :LeaderboardのID 
	/// </summary>
	public static void GooglePlayGamesShowLeaderboard (string LeaderboardID)
	{
#if UNITY_ANDROID
			((PlayGamesPlatform)Social.Active).ShowLeaderboardUI(LeaderboardID);
#endif
	}

	/// <summary>
	/// googlePlayGamesLeaderBoard情報表示
	/// 自分の所属するLeaderboard全表示
	/// </summary>
	public static void GooglePlayGamesShowLeaderboardAll()
	{
		#if UNITY_ANDROID
		Social.ShowLeaderboardUI();
		#endif
	}
	
	/// <summary>
	/// googlePlayGames実績情報記入
	/// 
	/// ※実績の増加分を判断して与える。
	/// 例：setPointが50で現在の実績が30なら20を与える。
	/// 　　setPointが50でも現在の実績が100なら何もしません。
	/// </summary>
	/// <param name="AchievementID">実績ID.</param>
	/// <param name="setPoint">実績増加分情報.</param>
	public static bool GooglePlayGamesSetAchievement (string AchievementID, float setPoint)
	{
		Debug.Log (AchievementID);
		bool rtn = false;
		
#if UNITY_ANDROID
		Social.ReportProgress (AchievementID, setPoint, (bool success) => {
			if (success) {
				Debug.Log ("GooglePlayGamesSetAchievement successful");
				rtn = true;
			} else {
				Debug.Log ("GooglePlayGamesSetAchievement failed");
				rtn = false;
			}
		});
#endif
		return rtn;
	}
	
	/// <summary>
	/// googlePlayGames実績情報記入
	/// 
	/// ※確実に特定数を加味する。
	/// </summary>
	/// <param name="AchievementID">実績ID.</param>
	/// <param name="addPoint">実績増加分情報.</param>
	public static bool GooglePlayGamesAddAchievement (string AchievementID, int addPoint)
	{
		Debug.Log (AchievementID);
		bool rtn = false;
		
#if UNITY_ANDROID
		((PlayGamesPlatform)Social.Active).IncrementAchievement (AchievementID, addPoint, (bool success) => {
			if (success) {
				Debug.Log ("GooglePlayGamesAddAchievement successful");
				rtn = true;
			} else {
				Debug.Log ("GooglePlayGamesAddAchievement failed");
				rtn = false;
			}
		});
#endif
		return rtn;
	}

	
	/// <summary>
	/// googlePlayGames実績情報表示
	/// </summary>
	public static void GooglePlayGamesShowAchievement ()
	{
#if UNITY_ANDROID
		Social.ShowAchievementsUI();
#endif
	}
	
	public static bool	authenticatedCheck()
	{
		return Social.localUser.authenticated;
	}
}
