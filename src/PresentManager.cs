/*
 * Fetches pending present IDs and claims single presents over the network, turning the JSON
 * replies into callback arguments. On failure, both requests show an error alert. Its retry path
 * re-sends the same request through a Retry method, and its cancel path runs the caller's cancel
 * callback. A claimed present refreshes the profile before the success callback runs, so callers
 * see the updated profile.
 */
using LitJson;
using System;
using UnityEngine;

public class PresentContentJSONContainer : ContentJSON
{
}

public class PresentJSONContainer
{
	public string id;

	public PresentContentJSONContainer content;

	public string created_at;
}

public class Present
{
	public Present()
	{
	}

	/// <summary>
	/// Builds a present from its server container, converting the created_at string to local time
	/// through ApplicationManager.
	/// </summary>
	public Present(PresentJSONContainer inContainer)
	{
		this.id = inContainer.id;
		this.content = inContainer.content;
		this.created_at = ApplicationManager.GetInstance().GetLocalDateTime(inContainer.created_at);
	}

	public string id;

	public PresentContentJSONContainer content;

	public DateTime created_at;
}

public class PresentManager
{
	public static PresentManager GetInstance()
	{
		if (PresentManager.instance == null)
		{
			PresentManager.instance = new PresentManager();
		}
		return PresentManager.instance;
	}

	public void ShowPresentIdsRequest(Action<string[]> success, Action cancel)
	{
		Action<NetworkResponse> successDelegate = delegate(NetworkResponse response)
		{
			JsonData jsonData = JsonMapper.ToObject(response.result);
			string[] obj = null;
			// If the reply has no "ids" key, success receives null rather than an empty array.
			if (jsonData.Keys.Contains("ids"))
			{
				obj = JsonMapper.ToObject<string[]>(jsonData["ids"].ToJson());
			}
			if (success != null)
			{
				success(obj);
			}
		};
		NetworkRequest networkRequest = PLNetworkManager.Instance.ShowPresentIds();
		networkRequest.Send(delegate(NetworkResponse response)
		{
			successDelegate(response);
		}, delegate(NetworkResponse response)
		{
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:043", response.error, delegate
			{
				this.RetryShowPresentIdsRequest(success, cancel);
			}, delegate
			{
				if (cancel != null)
				{
					cancel();
				}
			});
		}, null);
	}

	public void RetryShowPresentIdsRequest(Action<string[]> success, Action cancel)
	{
		this.ShowPresentIdsRequest(success, cancel);
	}

	public void ReceivePresentRequest(string present_id, Action<ContentJSON, PresentType> success, Action cancel)
	{
		NetworkRequest networkRequest = PLNetworkManager.Instance.ReceivePresent(present_id);
		networkRequest.Send(delegate(NetworkResponse response)
		{
			JsonData jsonData = JsonMapper.ToObject(response.result);
			ContentJSON content = null;
			if (jsonData.Keys.Contains("content"))
			{
				content = JsonMapper.ToObject<ContentJSON>(jsonData["content"].ToJson());
			}
			// A missing or unrecognized present_type leaves the type as NONE.
			PresentType type = PresentType.NONE;
			if (jsonData.Keys.Contains("present_type"))
			{
				string a = (string)jsonData["present_type"];
				if (a == "stamina")
				{
					type = PresentType.STAMINA;
				}
				else if (a == "monsterbox")
				{
					type = PresentType.MONSTERBOX;
				}
				else if (a == "item")
				{
					type = PresentType.ITEM;
				}
				else if (a == "monster")
				{
					type = PresentType.MONSTER;
				}
				else if (a == "material")
				{
					type = PresentType.MATERIAL;
				}
			}
			// Sends an analytics event with the stone amount, but only when the claimed content
			// includes stones.
			if (content != null && content.stone > 0)
			{
				FiveRocksUnity.FiveRocks.TrackEvent("アセット", "獲得・賢者の石", "プレゼント", string.Empty, "Amount", (long)content.stone, null, 0L, null, 0L);
			}
			// success runs only after the profile update finishes, inside its callback.
			ProfileManager.GetInstance().UpdateProfile(delegate
			{
				success(content, type);
			});
		}, delegate(NetworkResponse response)
		{
			PLNetworkManager.ShowNetworkErrorAlertView("通信に失敗しました:044", response.error, delegate
			{
				this.RetryReceivePresentRequest(present_id, success, cancel);
			}, delegate
			{
				if (cancel != null)
				{
					cancel();
				}
			});
		}, null);
	}

	/// <summary>
	/// Re-sends the claim with the same ID and callbacks; each retry can show another alert if it
	/// fails again.
	/// </summary>
	private void RetryReceivePresentRequest(string present_id, Action<ContentJSON, PresentType> success, Action cancel)
	{
		this.ReceivePresentRequest(present_id, success, cancel);
	}

	private static PresentManager instance = null;
}
