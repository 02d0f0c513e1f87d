/*
 * Announcements come in two shapes. AnnouncementJSONContainer keeps the raw strings that LitJson
 * fills by field name, and Announcement converts the open and close times to local DateTime
 * through ApplicationManager.
 */
using System;
using LitJson;

public class AnnouncementJSONContainer
{
	public string id;
	public string url;
	public string open_time;
	public string close_time;

	public AnnouncementJSONContainer()
	{
	}
}

public class Announcement
{
	public string id;
	public string url;
	public DateTime open_time;
	public DateTime close_time;

	// 空のコンストラクタは PLDataManager と互換性を保つために必要
	public Announcement ()
	{
	}

	public Announcement (AnnouncementJSONContainer inContainer)
	{
		id = inContainer.id;
		url = inContainer.url;

		// A null time keeps DateTime.MinValue, so a null close_time never passes the now <
		// close_time test.
		if (inContainer.open_time != null) {
			open_time = ApplicationManager.GetInstance ().GetLocalDateTime (inContainer.open_time);
		}
		if (inContainer.close_time != null) {
			close_time = ApplicationManager.GetInstance ().GetLocalDateTime (inContainer.close_time);
		}
	}
}
