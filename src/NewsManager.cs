/*
 * Keeps one lazily created, shared list of news items loaded from the network, and filters it by a
 * given time. UpdateNewsListRequest empties the list, sends the request, and on success fills it
 * from the response before calling success; on failure an alert offers a retry, which repeats the
 * whole request, or cancel.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewsManager
{
	public List<News> mNewsList = new List<News>();
	public NewsManager()
	{
	}
	private static NewsManager instance = null;

	public static NewsManager GetInstance()
	{
		if (instance == null) {
			instance = new NewsManager();
		}
		return instance;
	}

	public void UpdateNewsListRequest(System.Action success, System.Action cancel = null)
	{
		// Clearing first leaves the list empty while the request is pending and after a cancelled
		// failure.
		mNewsList.Clear();
		var request = PLNetworkManager.Instance.ShowNewsList();
		request.Send((response) => {
			SetNewsList(response);
			success();
		}, (response) => {
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:040", response.error, () => {
				// retry
				RetryUpdateNewsListRequest(success, cancel);
			}, () => {
				// cancel
				if (cancel != null) {
					cancel();
				}
			});
		});
	}


	private void SetNewsList(NetworkResponse response)
	{
		var jsonData = LitJson.JsonMapper.ToObject(response.result);
		// Each "newsies" element is re-serialized and mapped into a container, then appended in
		// response order.
		for (int i = 0; i < jsonData["newsies"].Count; i++) {
			NewsJSONContainer payload = LitJson.JsonMapper.ToObject<NewsJSONContainer>(jsonData["newsies"][i].ToJson());
			News news = new News(payload);
			mNewsList.Add(news);
		}
	}

	private void RetryUpdateNewsListRequest(System.Action success, System.Action cancel = null)
	{
		UpdateNewsListRequest(success, cancel);
	}

	/// <summary>
	/// Uses the same filter as GetNewsList, so it equals that array's length.
	/// </summary>
	public int GetNewsListCount(System.DateTime now)
	{
		int count = 0;
		foreach(News news in mNewsList){
			// MinValue means no bound. For example, with a start of 10:00 and an end of 12:00, an
			// item counts at 10:00 but not at 12:00.
			if(news.start_time == System.DateTime.MinValue || news.start_time <= now){
				if(news.end_time == System.DateTime.MinValue || news.end_time > now){
					count++;
				}
			}
		}
		return count;
	}

	public News[] GetAllNewsList()
	{
		return mNewsList.ToArray();
	}

	public News[] GetNewsList(System.DateTime now)
	{
		List<News> result = new List<News>();
		foreach(News news in mNewsList){
			if(news.start_time == System.DateTime.MinValue || news.start_time <= now){
				if(news.end_time == System.DateTime.MinValue || news.end_time > now){
					result.Add(news);
				}
			}
		}

		return result.ToArray();
	}
}
