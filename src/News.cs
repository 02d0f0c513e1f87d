/*
 * Converts a news JSON record into a News object. The four time strings become local DateTime
 * values through ApplicationManager, and the other fields are copied unchanged.
 */
using System;

[System.Serializable]
public class NewsJSONContainer
{
	public string id;
	public string image_url;
	public string url_scheme;
	public string start_time;
	public string end_time;
	public string created_at;
	public string updated_at;
}

// Newsアセットの定義
public class News
{
	// Newsの持つ項目
	public string id;
	public string image_url;
	public string url_scheme;
	public DateTime start_time;
	public DateTime end_time;
	public DateTime created_at;
	public DateTime updated_at;
	
	public News()
	{
		
	}
	
	// JSON要素から変換
	public News(NewsJSONContainer inContainer)
	{
		this.id = inContainer.id;
		this.image_url = inContainer.image_url;
		this.url_scheme = inContainer.url_scheme;
		// A null or empty time string becomes DateTime.MinValue instead of being parsed, so a
		// missing end_time reads as a moment long past, not as no end.
		this.start_time = string.IsNullOrEmpty(inContainer.start_time)? DateTime.MinValue : ApplicationManager.GetInstance().GetLocalDateTime(inContainer.start_time);
		this.end_time = string.IsNullOrEmpty(inContainer.end_time)? DateTime.MinValue : ApplicationManager.GetInstance().GetLocalDateTime(inContainer.end_time);
		this.created_at = string.IsNullOrEmpty(inContainer.created_at)? DateTime.MinValue : ApplicationManager.GetInstance().GetLocalDateTime(inContainer.created_at);
		this.updated_at = string.IsNullOrEmpty(inContainer.updated_at)? DateTime.MinValue : ApplicationManager.GetInstance().GetLocalDateTime(inContainer.updated_at); 
	}
}
