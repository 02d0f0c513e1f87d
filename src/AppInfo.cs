/// <summary>
/// Central static settings for the app. It holds constant URLs and IDs and flags stored in
/// PlayerPrefs as 0/1 ints. Tutorial progress is cached in memory and persisted to both PlayerPrefs
/// and a file. Android push registration keeps the registration ID in PlayerPrefs. The app version
/// comes from InfoPlistPlugin and is compared with a saved version to decide whether registration
/// runs again.
/// </summary>
public class AppInfo {

	public const string customURLScheme = "pocketlabyrinth";
	public const string AppStoreURL = "";
	public const string tutorialRegionID = "tutorial";

	public const string cdnRootURL = "http://cdn.game.example/pokelaby/prod/";
	public const string faqURL = "http://faq.game.example/?site_domain=timelabyrinth";
	public const string creditURL = "http://cdn.game.example/pokelaby/prod/pl/credit/index.html";
	public const string licenseAgreementURL = "http://cdn.game.example/pokelaby/prod/pl/licenseagreement/index.html";
	public const string maxMuraiMovieURL = "https://www.youtube.com/playlist?list=PLexampleplaylist";
	public const string ultimateWalkThroughURL = "http://guide.game.example";
	public const string walkThroughURL = "http://bit.ly/example";
	public const string officialTwitterURL = "https://twitter.com/example_game";
	public const string officialSiteURL = "http://site.publisher.example";
	public const string weeklyAsciiURL = "http://magazine.game.example/game/";

	public const string bugInfoURL = "http://www.publisher.example/tokilabi/operation/bug/700";
	public const string transactionInfoURL = "http://site.publisher.example/mobile/transaction.html";
	public const string pvpRuleURL = "http://cdn.game.example/pokelaby/prod/pl/pvprule/index.html";


	private static string tutorialClearAchievementID = "YOUR_TUTORIAL_ACHIEVEMENT_ID";
	private static string[] chapterClearAchievementIDs = new string[] {"YOUR_CHAPTER1_ACHIEVEMENT_ID","YOUR_CHAPTER2_ACHIEVEMENT_ID","YOUR_CHAPTER3_ACHIEVEMENT_ID","YOUR_CHAPTER4_ACHIEVEMENT_ID"};
	public static string TutorialClearAchievementID {
		get{
			return tutorialClearAchievementID;
		}
	}
	/// <summary>
	/// Returns the array itself, indexed 0 to 3 for chapters 1 to 4 in UnlockChapterAchievement.
	/// </summary>
	public static string[] ChapterClearAchievementIDs{
		get{
			return chapterClearAchievementIDs;
		}
	}



	/// <summary>
	/// Stored as int 1 for true and 0 for false, and a missing key reads as false.
	/// </summary>
	public static bool isDebugMode {
		get {
			return UnityEngine.PlayerPrefs.GetInt ("is_debug_mode", 0) == 1;
		}
		set {
			UnityEngine.PlayerPrefs.SetInt ("is_debug_mode", value ? 1 : 0);
		}
	}

	public static bool isShowTouchLog {
		get {
			return UnityEngine.PlayerPrefs.GetInt ("is_show_touch_log", 0) == 1;
		}
		set {
			UnityEngine.PlayerPrefs.SetInt ("is_show_touch_log", value ? 1 : 0);
		}
	}

	public static int consecutiveWin {
		get {
			return UnityEngine.PlayerPrefs.GetInt ("consecutiveWin", 0);
		}
		set {
			UnityEngine.PlayerPrefs.SetInt ("consecutiveWin", value);
		}
	}

	/// <summary>
	/// Examples: 0 or 1 give 0, 3 gives 3, 5 gives 5, and 8 is capped at 5.
	/// </summary>
	public static int GetConsecutiveWinBonusPercent(int count)
	{
		return count < 2 ? 0 : count > 5 ? 5 : count;
	}

	public enum TutorialProgress { ENTER_LABYRINTH , EXIT_LABYRINTH , GET_MONSTER  }

	/// <summary>
	/// The progress file sits in the application folder, not the caches folder that
	/// AssetManager.ClearCache empties.
	/// </summary>
	private static string tutorialProgressFilePath {
		get {
			return FileUtility.applicationFolder + "cache.0";
		}
	}

	/// <summary>
	/// -1 means not loaded yet, and any value of 0 or more is returned without touching storage.
	/// </summary>
	private static int _tutorialProgress = -1;

	public static int tutorialProgress {
		get {
			if(_tutorialProgress >= 0){
				return _tutorialProgress;
			}
			// The file wins over PlayerPrefs. Unparsable text leaves 0, because TryParse sets its
			// out value to 0 on failure.
			if(System.IO.File.Exists(tutorialProgressFilePath)){
				try{
					_tutorialProgress = 0;
					int.TryParse(System.IO.File.ReadAllText(tutorialProgressFilePath),out _tutorialProgress);
					return _tutorialProgress;

				}
				catch(System.Exception e){
					UnityEngine.Debug.LogWarning(e.Message);
				}
			}
			// ファイルは存在しない or 読み込みに失敗したので PlayerPrefs から読み込んでみる
			tutorialProgress = UnityEngine.PlayerPrefs.GetInt ("tutorial_progress", 0);
			// The assignment above went through the setter, so the PlayerPrefs value has also been
			// written back to the file.
			UnityEngine.Debug.LogWarning ("Tutorial progress from PlayerPrefs = " + _tutorialProgress);

			return _tutorialProgress;
		}
		set {
			// PlayerPrefs が w^X なためチュートリアルの進行状況はファイルで管理する
			_tutorialProgress = value;

			// Writes to PlayerPrefs and the file on every set. A file write failure is only
			// logged, which leaves PlayerPrefs as the fallback.
			UnityEngine.PlayerPrefs.SetInt ("tutorial_progress", value);
			UnityEngine.PlayerPrefs.Save();

			try{
				System.IO.File.WriteAllText(tutorialProgressFilePath,_tutorialProgress.ToString());
			}
			catch(System.Exception e){
				UnityEngine.Debug.LogWarning(e.Message);
			}
		}
	}

	/// <summary>
	/// The getter returns a constant, and this getter does not read the setter's PlayerPrefs key.
	/// </summary>
	public static bool isSkipDownloadAssets {
		get {
			return false;
		}
		set {
			UnityEngine.PlayerPrefs.SetInt ("is_skip_download_lassets", value ? 1 : 0);
		}
	}

	public static bool isAllowItems {
		get {
			return true;
		}
		set {
			UnityEngine.PlayerPrefs.SetInt ("is_allow_items", value ? 1 : 0);
		}
	}

	public static bool isIapPurchase {
		get {
			return true;
		}
	}


	public static string version {
		get {
			return InfoPlistPlugin.CFBundleVersion;
		}
	}

	public static string requiredLuaVersion {
		get
		{
			return "1.1";
		}
	}


	public static string osInfo {
		get {
			return "Android";
		}
	}

	private const string androidProjectID = "YOUR_GCM_PROJECT_ID";				// GCM の Project ID を取得して来て下さい
	private const string androidRegistrationIDKey = "AndroidRegistrationID";// RegistrationID を PlayerPrefs に保存しておく為のキーを指定して下さい
	private const string androidRegistrationIDVersionKey = "AndroidRegistrationIDVersion";// RegistrationID 取得時のアプリバージョンを PlayerPrefs に保存しておく為のキーを指定して下さい

	
	/// <summary>
	/// Reads PlayerPrefs first. A missing or empty stored ID falls back to asking
	/// PushNotificationPlugin directly.
	/// </summary>
	public static string deviceToken {
		get {
			// PlayerPrefs から registrationID を取得
			string registrationID = 
				UnityEngine.PlayerPrefs.HasKey (androidRegistrationIDKey) ? 
					UnityEngine.PlayerPrefs.GetString (androidRegistrationIDKey) :
					null;
			if (string.IsNullOrEmpty (registrationID)) {

				// UnityEngine.PlayerPrefs から registrationID が取得出来なかった場合は
				// プッシュ通知プラグインから直接取得を試みます
				var push_notification_plugin = PushNotificationPlugin.GetInstance ();
				registrationID = push_notification_plugin.GetRegistrationID ();
			}
			return registrationID;
		}
	}
	
	public static void RegisterForRemoteNotification () {
		UnityEngine.Debug.Log ("RegisterForRemoteNotification - deviceToken="+deviceToken);
		// アプリが更新されておらず registrationID も取得済みの場合は再取得しません
		string registeredVersion = 
			UnityEngine.PlayerPrefs.HasKey (androidRegistrationIDVersionKey) ? 
				UnityEngine.PlayerPrefs.GetString (androidRegistrationIDVersionKey) :
				null;
		// Registers again when no version was saved, the app version changed, or no token is
		// available.
		if (registeredVersion == AppInfo.version && !string.IsNullOrEmpty (deviceToken)) {
			return;
		}
			// プッシュ通知プラグインへ registrationID の取得を命令します
			var push_notification_plugin = PushNotificationPlugin.GetInstance ();
		push_notification_plugin.Register (
				AppInfo.androidProjectID,	// GCM の Project ID
				registrationID => {			// 取得成功時のコールバック
				UnityEngine.Debug.Log ("RegisterForRemoteNotification - registrationID="+registrationID);
					// PlayerPrefs に registrationID を保存
					UnityEngine.PlayerPrefs.SetString (
						AppInfo.androidRegistrationIDKey,
						registrationID
					);
					UnityEngine.PlayerPrefs.Save ();
				},
				error => {					// 取得失敗時のコールバック
					UnityEngine.Debug.Log (error);
				}
		);
	}
}
