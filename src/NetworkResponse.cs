/*
 * Wraps an API reply. The NetworkResponse constructor parses the body with LitJson into a Meta
 * block, the result kept as raw JSON text, an Update array and an optional Refresh array. A null
 * or malformed body falls back to a synthetic status-500 meta that carries the error text. Getters
 * then derive success, cache expiry and the server-client clock offset from that meta.
 * HTTPResponseHeader keeps the raw header map and pulls out a few values.
 */
using System;
using System.Collections.Generic;
using LitJson;
using System.Linq;


/// <summary>
/// LitJSONクラス
/// </summary>
[System.Serializable]
public class Desc
{
	public string button_text;
	public string url_scheme;
	public string log;
	
	public Desc(){
		
	}
}
/// <summary>
/// LitJSONクラス
/// </summary>
[System.Serializable]
public class Meta
{
	public int status;
	public string message;
	public Desc desc;
	public string url;
	public string timestamp;
	public bool cache;
	public string expire_at;
	public string seq_id;
	
	public Meta(){
		
	}
}

/// <summary>
/// LitJSONクラス
/// </summary>
[System.Serializable]
public class Update
{
	public string uri;
	public string content;
	public string expire_at;
	public string created_at;
	public string updated_at;
	
	public Update(){
		
	}
}

[System.Serializable]
public class Refresh
{
	public string uri;
	public string created_at;
	public string updated_at;
	
	public Refresh(){
		
	}
}

[System.Serializable]
public class ServerStatusInfo
{
	public string timestamp;
	public string message;
	public string button_text;
	public string url_scheme;
}

public class NetworkResponse {
	
	protected string mText ;
	protected string mResult;
	protected string mUrl;
	protected Meta mMeta;
	Update[] mUpdates;
	Refresh[] mRefreshes;
	HTTPResponseHeader mHeader;
	private string mError;
    private List<NetworkResponse> _retryResponses;

    public NetworkResponse(string inHTTPString, HTTPResponseHeader inHeader, string inText, string inError = null, List<NetworkResponse> retryResponses = null)
    {
        this.mUrl = inHTTPString;
        this.mHeader = inHeader;
		this.mText = inText;
        this._retryResponses = retryResponses;

        bool parsed = false;
		if (this.mText != null)
        {
            try
            {
                // Meta取得
                JsonData dataJson = JsonMapper.ToObject(mText);

                // "meta", "result" and "updates" all have to be readable. A missing or broken part
                // throws inside the try and sends the response down the status-500 path below.
                this.mMeta = JsonMapper.ToObject<Meta>(dataJson["meta"].ToJson());
                this.mResult = dataJson["result"].ToJson();
                this.mUpdates = ParseJsonToUpdates(dataJson["updates"].ToJson());
                this.mRefreshes = dataJson.Keys.Contains("refreshes") == true ? ParseJsonToRefreshes(dataJson["refreshes"].ToJson()) : null;
                // After a successful parse, error is whatever the caller passed, possibly null,
                // whatever the meta status says.
                this.mError = inError;
                parsed = true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning(e);
            }
		}

		// Reached when the text is null or parsing threw. The message is the fixed failure prefix
		// plus inError, so a null inError leaves just the prefix and a newline.
		if (!parsed)
		{
			// 通信失敗
			this.mMeta = new Meta();
			this.mMeta.status = 500;
			this.mMeta.message = "通信に失敗しました。\n" + inError;
			this.mMeta.desc = new Desc();
			this.mMeta.desc.button_text = "OK";
			
			this.mResult = null;
			this.mUpdates = null;
			this.mError = "通信に失敗しました。\n" + inError;
		}
	}
	
	protected NetworkResponse()
	{}

    /// <summary>
    /// Each element needs a string "uri" and a "content" value. In the uri, the alternate server
    /// host is replaced with the main one. The content is kept as JSON text. The three date fields
    /// are copied only when present and not null.
    /// </summary>
    public static Update[] ParseJsonToUpdates(string json)
    {
        List<Update> updates = new List<Update>();

        JsonData jsonUpdates = JsonMapper.ToObject(json);

		if (jsonUpdates == null)
		{
			return(null);
		}

		for (int i = 0; i < jsonUpdates.Count; i++)
		{
			JsonData current = jsonUpdates[i];

			Update update = new Update();
			update.uri = ((string)current["uri"]).Replace(ServerInfo.AlternateAPIServerHost, ServerInfo.APIServerHost);
			update.content = current["content"].ToJson();

			if (current.Keys.Contains("created_at") && current["created_at"] != null)
			{
				update.created_at = (string)current["created_at"];
			}
			if (current.Keys.Contains("updated_at") && current["updated_at"] != null)
			{
				update.updated_at = (string)current["updated_at"];
			}
			if (current.Keys.Contains("expire_at") && current["expire_at"] != null)
			{
				update.expire_at = (string)current["expire_at"];
			}

			updates.Add(update);
        }

        return updates.ToArray();
    }

	/// <summary>
	/// Each refresh takes the uri, with the same host replacement, and updated_at. created_at stays
	/// null.
	/// </summary>
	private Refresh[] ParseJsonToRefreshes(string json)
	{
		List<Refresh> refreshes = new List<Refresh>();

		JsonData jsonRefreshes = JsonMapper.ToObject(json);

		if (jsonRefreshes == null)
		{
			return(null);
		}
		
		for (int i = 0; i < jsonRefreshes.Count; i++) {
			JsonData current = jsonRefreshes[i];

			Refresh refresh = new Refresh();
			refresh.uri = ((string)current["uri"]).Replace(ServerInfo.AlternateAPIServerHost, ServerInfo.APIServerHost);
			refresh.updated_at = (string)current["updated_at"];
			
			refreshes.Add(refresh);
		}
		
		return refreshes.ToArray();
	}

    /// <summary>
    /// タイムアウト時のレスポンスを作る
    /// </summary>
    /// <returns>タイムアウト時のレスポンス</returns>
    public static NetworkResponse Timeout(string inUrl)
    {
        NetworkResponse tResponse = new NetworkResponse(inUrl,null, null, "通信に失敗しました:101");

        tResponse.mMeta = new Meta();
        tResponse.meta.status = 408;
        tResponse.meta.message = "タイムアウトエラー";
        tResponse.meta.desc = new Desc();
        tResponse.meta.desc.button_text = "再度試す";
        return tResponse;
    }
	
	//通信エラー時
	public string error 
	{
		get
		{
			return(mError);
		}
	}

	//meta
	public Meta meta
	{
		get
		{
			return(mMeta);
		}
	}
	
	//API文字列
	public string text 
	{
		get
		{
			return(mText);
		}
	}
	
	//resultのJSON文字列
	public string result 
	{
		get
		{
			return(mResult);
		}
	}
	
	//更新情報
	public Update[] updates 
	{
		get
		{
			return(mUpdates);
		}
	}

	public Refresh[] refreshes 
	{
		get
		{
			return(mRefreshes);
		}
	}

    public string url
    {
        get
        {
            return(this.mUrl);
        }
    }

    public List<NetworkResponse> retryResponses
    {
        get
        {
            return this._retryResponses;
        }
    }

	//成功判定
	public bool succeed 
	{
		get
		{
			// Success means the meta status equals MetaJSON.StatusCode.STATUS_OK; a missing meta
			// counts as failure.
			if(this.meta == null)
			{
				return(false);
			}
			else
			{
				return(this.meta.status == (int)MetaJSON.StatusCode.STATUS_OK);
			}
		}
	}

	//Expireキャッシュを気にすべき日付
	public DateTime expireAt
	{
		get
		{
			// DateTime.MaxValue stands for no expiry when there is no meta or no expire_at.
			if(this.meta == null)
			{
				return DateTime.MaxValue;
			}
			else
			{
				if (string.IsNullOrEmpty(this.meta.expire_at))
				{
					return DateTime.MaxValue;
				}
				else
				{
					return ApplicationManager.GetInstance().GetLocalDateTime(meta.expire_at);
				}
			}
		}
	}
	
	//サーバーとクライアント時刻の誤差
	public TimeSpan diffClientServerTime
	{
		// The result is server time minus local time, so a positive span means the server clock is
		// ahead. For example, server 12:00:05 against local 12:00:00 gives +5 seconds.
		// TimeSpan.MinValue signals that no timestamp was available.
		get
		{
			if(this.meta == null)
			{
				return TimeSpan.MinValue;
			}
			else
			{
				if (string.IsNullOrEmpty(this.meta.timestamp))
				{
					return TimeSpan.MinValue;
				}
				else
				{
					return ApplicationManager.GetInstance().GetLocalDateTime(meta.timestamp) - DateTime.Now;
				}
			}
		}
	}

    public override string ToString()
    {
        if (this.succeed == true)
        {
			return "[<color=green>SUCCEED</color>] Request URL:" + this.mUrl + " HTTP response header:" + mHeader + "\nexpire at:" + this.expireAt + "\n" + this.mText;
        }
        else
        {
			return "[<color=red>FAILED</color>] Request URL:" + this.mUrl + " HTTP response header:" + mHeader + "\nexpire at:" + this.expireAt + "\n" + this.mText;
        }
    }
}

public class HTTPResponseHeader 
{
    private Dictionary<string, string> mDict;
   
    private string mDate;
	private string mContentType;
	private int mContentLength;
    
	/// <summary>
	/// Keys are looked up in upper case. Date and content type are read first, so a missing or
	/// non-numeric CONTENT-LENGTH leaves them set while contentLength stays 0. The exception
	/// int.Parse throws in that case is swallowed here.
	/// </summary>
	public HTTPResponseHeader(Dictionary<string, string> dict)
	{
		mDict = dict;
        try {
            dict.TryGetValue("DATE", out mDate);
		    dict.TryGetValue ("CONTENT-TYPE", out mContentType);
		    string len;
		    dict.TryGetValue ("CONTENT-LENGTH", out len);
		    mContentLength = int.Parse (len);
		}catch(Exception){
			// GET でコンテンツすの取れないレスポンスの場合
		}
    }
    
	public string contentType {
		get {
			return mContentType;
		}
	}
	
	public int contentLength {
		get {
			return mContentLength;
		}
    }

    public string date {
        get {
            return mDate;
        }
    }

    /// <summary>
    /// Lists every header as "key:value," with a trailing comma after the last one.
    /// </summary>
    public override string ToString()
    {
        String s = string.Empty;

        foreach (KeyValuePair<string, string> kvp in mDict)
        {
            s += kvp.Key + ":" + kvp.Value + ",";
        }

        return s;
    }
}
