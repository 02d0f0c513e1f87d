/*
 * Keeps one shared list of announcements fetched from the server and answers time-window queries
 * over it. UpdateAnnouncementListRequest empties the list and sends the request. On success it
 * parses the announcements array into Announcement objects before calling success. On failure an
 * alert offers retry, which repeats the whole request, or cancel. Both queries use the half-open
 * window open_time <= now < close_time.
 */
using System;
using System.Collections.Generic;


public class AnnouncementManager {

	static AnnouncementManager instance = null;

	public static AnnouncementManager GetInstance () {
		if (instance == null) {
			instance = new AnnouncementManager ();
		}
		return instance;
	}

	public List<Announcement> mAnnouncementList = new List<Announcement>();

	// MARK: Update announcement list request
	public void UpdateAnnouncementListRequest(Action success, Action cancel) {
		// Clearing before sending leaves the list empty while the request is pending and after a
		// cancelled failure.
		mAnnouncementList.Clear ();

		NetworkRequest network_request = PLNetworkManager.Instance.ShowAnnouncementList ();
		network_request.Send (
			response => {
				SetAnnouncementList (response);
				success();
			},
			response => {
				// Retry goes back through UpdateAnnouncementListRequest, so the list is cleared
				// again and the number of retries has no limit.
				PLNetworkManager.ShowNetworkErrorAlertView ("通信に失敗しました:007", response.error, () => {
					RetryUpdateAnnouncementListRequest(success, cancel);
				}, () => {
					// キャンセルされたときにも終了処理が必要
					if (cancel != null) {
						cancel ();
					}
				});
			}
		);
	}

	void SetAnnouncementList (NetworkResponse response) {
		LitJson.JsonData jsonData = LitJson.JsonMapper.ToObject (response.result);
		// The response must hold an announcements array, and each element is mapped field by field
		// onto AnnouncementJSONContainer.
		AnnouncementJSONContainer[] collection = LitJson.JsonMapper.ToObject<AnnouncementJSONContainer[]>(jsonData["announcements"].ToJson());
		foreach (AnnouncementJSONContainer jsonContainer in collection) {
			Announcement container = new Announcement(jsonContainer);
			mAnnouncementList.Add (container);
		}
	}

	// MARK: Retry funcs
	void RetryUpdateAnnouncementListRequest(Action success, Action cancel){
		UpdateAnnouncementListRequest (success, cancel);
	}


	/// <summary>
	/// 通知を取得.
	/// </summary>
	/// <returns>The announcement list count.</returns>
	/// <param name="now">Now.</param>
	public int GetAnnouncementListCount (DateTime now)
	{
		int count = 0;

		foreach (Announcement announcement in mAnnouncementList) {
			// With open 10:00 and close 12:00, now = 10:00 counts and now = 12:00 does not.
			if (announcement.open_time <= now && now < announcement.close_time) {
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// 全通知を取得.
	/// </summary>
	/// <returns>The announcement list.</returns>
	public Announcement[] GetAllAnnouncementList ()
	{
		return mAnnouncementList.ToArray();
	}

	/// <summary>
	/// 通知を取得.
	/// </summary>
	/// <returns>The announcement list.</returns>
	public Announcement[] GetAnnouncementList (DateTime now)
	{
		List<Announcement> result = new List<Announcement>();

		foreach (Announcement announcement in mAnnouncementList) {
			if (announcement.open_time <= now && now < announcement.close_time) {
				result.Add (announcement);
			}
		}

		return result.ToArray();
	}

}
