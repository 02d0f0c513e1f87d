/// <summary>
/// Reports achievements through GPGinterface only when its authentication check passes, and
/// otherwise drops the call. Chapters 1 to 4 map to ChapterClearAchievementIDs[0] to [3] with the
/// values 30, 60, 90 and 120, and any other chapter number sends nothing. The tutorial sends its
/// own ID with 30.
/// </summary>
public class AchievementManager {

	public static void UnlockTutorialAchievement() {
		bool isAuthenti =  GPGinterface.authenticatedCheck ();
		if(isAuthenti)
		{
			GPGinterface.GooglePlayGamesSetAchievement (AppInfo.TutorialClearAchievementID, 30.0f);
		}
	}
	
	// chapter : 1, 2, 3, 4
	public static void UnlockChapterAchievement(int chapter) {
		bool isAuthenti =  GPGinterface.authenticatedCheck ();
		if(isAuthenti)
		{
		switch(chapter)
		{
			case 1:
				GPGinterface.GooglePlayGamesSetAchievement (AppInfo.ChapterClearAchievementIDs[0], 30.0f);
				break;
			case 2:
				GPGinterface.GooglePlayGamesSetAchievement (AppInfo.ChapterClearAchievementIDs[1], 60.0f);
				break;
			case 3:
				GPGinterface.GooglePlayGamesSetAchievement (AppInfo.ChapterClearAchievementIDs[2], 90.0f);
				break;
			case 4:
				GPGinterface.GooglePlayGamesSetAchievement (AppInfo.ChapterClearAchievementIDs[3], 120.0f);
				break;
		}
		}
	}

	
	}
