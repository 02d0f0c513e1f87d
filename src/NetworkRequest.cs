/*
 * Prepares and sends one API call and routes the reply. The constructor stores the URL, token,
 * parameters and two callbacks. Send runs the request sequence and, for POST, builds headers that
 * include a SHA-1 checksum of the body and the sequence ID and timestamp kept in PlayerPrefs; it
 * then hands everything to SendWWW. The reply comes back through CommonResponse, where the
 * response sequence decides whether the call succeeded. Only on success are the stored timestamp
 * and sequence ID replaced from the reply's meta, so the next request sends them back.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Linq;
using System.Text;

public class NetworkRequest
{
	protected NetworkResponse mResponse;

	private string mAccessToken;
	private NetworkParameter mParameter;
	private bool mIsGetMethod;
	private string mUrl;

	protected Action mRequestSequence;
	protected Action<NetworkRequest, Action<bool>> mResponseSequence;
	protected Action<NetworkResponse> mSucceedHandler;
	protected Action<NetworkResponse> mFailedHandler;
	private Hashtable mHash;

	// 運営からサーバー用
	private static byte[] kChecksumSalt = System.Text.Encoding.Default.GetBytes ("CHECKSUM_SALT_PLACEHOLDER");

	public NetworkRequest(string inAccessToken, string inUrl, NetworkParameter inParameter, Action requestSequence, Action<NetworkRequest, Action<bool>> responseSequence, bool isGetMethod = false, Hashtable inHash = null)
	{
		// A POST always gets a parameter object, an empty one if none was passed, because header
		// building reads its data and Content-Type. A GET keeps mParameter null and sends no body.
		if (!isGetMethod) {
			if (inParameter != null) {
				mParameter = inParameter;
			} else {
				this.mParameter = new NetworkParameter ();
			}
		}
		mUrl = inUrl;
		this.mHash = inHash;
		this.mIsGetMethod = isGetMethod;
		this.mAccessToken = inAccessToken;
		this.mResponseSequence = responseSequence;
		this.mRequestSequence = requestSequence;
	}



	public NetworkResponse response
	{
		get
		{
			return(this.mResponse);
		}
	}

	/// <summary>
	/// Kept in PlayerPrefs rather than on the instance, so the value outlives this request and is
	/// shared by every NetworkRequest. It stays empty until a successful reply sets it.
	/// </summary>
	public string timestamp
	{
		get
		{
			return PlayerPrefs.GetString("LastAPITimestamp", string.Empty);
		}
		set
		{
			PlayerPrefs.SetString("LastAPITimestamp", value);
		}
	}
	
	public string seqId
	{
		get
		{
			return PlayerPrefs.GetString("SequenceId", string.Empty);
		}
		set
		{
			PlayerPrefs.SetString("SequenceId", value);
		}
	}

	public string accessToken
	{
		get
		{
			return(this.mAccessToken);
		}
	}



	public string version
	{
		get
		{
			return(AppInfo.version);
		}
	}

	private static string GetServerRoot(bool inSecure)
	{
		return inSecure ? ServerInfo.APISecureServerRoot : ServerInfo.APIServerRoot;
	}

	/// <summary>
	/// Joins the server root, the API version and the call name, adding the format as an extension
	/// when one is given. For example, call "user" with format "json" ends in "user.json". A null
	/// or empty format leaves the extension off.
	/// </summary>
	public static string GenerateUrl(string inAPICall, string inFormat, bool inSecure = false)
	{
		return String.IsNullOrEmpty (inFormat) ? (GetServerRoot (inSecure) + ServerInfo.APIVersion + inAPICall) : (GetServerRoot (inSecure) + ServerInfo.APIVersion + inAPICall + "." + inFormat);
	}

	public string url {
		get {
			return mUrl;
		}
	}

	public Hashtable hash {
		get {
			return mHash;
		}
	}

	public override string ToString ()
	{
		string requestStr = "http -f -v ";
		requestStr += mIsGetMethod ? "GET" : "POST";
		requestStr += " " + mUrl;

		// header
		Hashtable tHeaders = mIsGetMethod ? null : GenerateHeaders(this.accessToken, GenerateChecksum(mParameter.data), this.seqId, this.timestamp, this.version, (string)mParameter.headers["Content-Type"]);
		if(tHeaders != null && !mIsGetMethod)
		{
			foreach(DictionaryEntry tPair in tHeaders)
			{
				requestStr += " " + tPair.Key + ":" + tPair.Value;
			}
		}

		if (mParameter != null) {
			requestStr += " " + Encoding.UTF8.GetString (mParameter.data);
		}


		return requestStr;
	}

	private static void DebugLogForHttpie (string inUrl, NetworkParameter inParameter, Hashtable inHeaders)
	{
		string requestStr = "";
		string headersStr = "";

		if (inParameter != null) {
			requestStr = Encoding.UTF8.GetString (inParameter.data);
		}
		if (inHeaders != null) {
			foreach (DictionaryEntry pair in inHeaders) {
				headersStr += " " + pair.Key + ":" + pair.Value;
			}
		}


	}

	public virtual void Send(Action<NetworkResponse> inSucceedHandler, Action<NetworkResponse> inFailedHandler, string customSequenceID = null)
	{
		// A non-empty custom sequence ID is used for this call only; the stored value stays
		// unchanged.
		string sId = !String.IsNullOrEmpty (customSequenceID) ? customSequenceID : seqId;

		mRequestSequence ();
		this.mSucceedHandler = inSucceedHandler;
		this.mFailedHandler = inFailedHandler;
		Hashtable headers = mIsGetMethod ? null : GenerateHeaders(this.accessToken, GenerateChecksum(mParameter.data), sId, this.timestamp, this.version, (string)mParameter.headers["Content-Type"]);
		if (mIsGetMethod) {
			headers = null;
		}

		DebugLogForHttpie (this.url, this.mParameter, headers);

		SendWWW.Instance.Send (this.url, this.mParameter != null ? this.mParameter.data : null, headers, response => {
			this.CommonResponse (response);
		});
	}

	/// <summary>
	/// Builds the same headers, but returns SendWWW's enumerator for the caller to run. It does not
	/// set the handlers, so CommonResponse calls only handlers left by an earlier callback-style
	/// Send on this instance.
	/// </summary>
	public virtual IEnumerator Send(string customSequenceID = null)
	{
		string sId = !String.IsNullOrEmpty (customSequenceID) ? customSequenceID : seqId;

		mRequestSequence ();
		Hashtable headers = mIsGetMethod ? null : GenerateHeaders(this.accessToken, GenerateChecksum(mParameter.data), sId, this.timestamp, this.version, (string)mParameter.headers["Content-Type"]);
		if (mIsGetMethod) {
			headers = null;
		}
		
		DebugLogForHttpie (this.url, this.mParameter, headers);
		
		IEnumerator retVal = SendWWW.Instance.SendCoroutine (this.url, this.mParameter != null ? this.mParameter.data : null, headers, response => {
			this.CommonResponse (response);
		}); 

		return retVal;
	}



	/// <summary>
	/// Stores the response, then passes this request and a completion callback to the response
	/// sequence, which reports success or failure. If there is no response sequence, neither
	/// handler runs.
	/// </summary>
	protected virtual void CommonResponse(NetworkResponse inResponse)
	{
		mResponse = inResponse;

		if (mResponseSequence != null) {
			mResponseSequence (this, (bool succeed) => {
				if (succeed) {
					this.timestamp = inResponse.meta.timestamp;
					this.seqId = inResponse.meta.seq_id;
					
					if (mSucceedHandler != null) {
						mSucceedHandler (inResponse);
					}
				} else {
					if (mFailedHandler != null) {
						mFailedHandler (inResponse);
					}
				}
			});
		}
	}

	private byte[] ComputeHash (byte[] bytes)
	{
		System.Security.Cryptography.HashAlgorithm hashAlgorithm = new System.Security.Cryptography.SHA1CryptoServiceProvider ();
		return hashAlgorithm.ComputeHash (bytes);
	}
	
	/// <summary>
	/// Writes lowercase hex, two digits per byte. For example, 0x05 gets a leading zero and becomes
	/// "05", and 0xab becomes "ab". A 20-byte SHA-1 hash therefore becomes 40 characters.
	/// </summary>
	private string ToHexString (byte[] bytes)
	{
		System.Text.StringBuilder s = new System.Text.StringBuilder (bytes.Length * 2);
		foreach (byte b in bytes) {
			if (b < 0x10) {
				s.Append ('0');
			}
			s.Append (Convert.ToString (b, 16));
		}
		return s.ToString ();
	}

	private byte[] Combine (byte[] a, byte[] b)
	{
		byte[] retVal = new byte[a.Length + b.Length];
		Buffer.BlockCopy (a, 0, retVal, 0, a.Length);
		Buffer.BlockCopy (b, 0, retVal, a.Length, b.Length);
		return retVal;
	}
	
	private string GenerateChecksum (byte[] inBody)
	{
		byte[] checksumBytes = Combine (inBody, kChecksumSalt);
		byte[] checkSumHashBytes = ComputeHash (checksumBytes);

		return ToHexString (checkSumHashBytes);
	}

	/// <summary>
	/// Each X-PL header is set only when its value is non-empty, so a first request with no stored
	/// timestamp or sequence ID sends neither. The Authorization header is added on every call.
	/// </summary>
	private static Hashtable GenerateHeaders (string inAccessToken, string inCheckSum, string inSeqID, string inTimestamp, string inClientVersion, string inContentType)
	{
		Hashtable retVal = new Hashtable ();
		string OSInfo = AppInfo.osInfo;
		string deviceToken = AppInfo.deviceToken;

		if (!String.IsNullOrEmpty (inAccessToken)) {
			retVal ["X-PL-AccessToken"] = inAccessToken;
		}
		if (!String.IsNullOrEmpty (inCheckSum)) {
			retVal ["X-PL-Checksum"] = inCheckSum;
		}
		if (!String.IsNullOrEmpty (inTimestamp)) {
			retVal ["X-PL-Timestamp"] = inTimestamp;	
		}
		if (!String.IsNullOrEmpty (inSeqID)) {
			retVal ["X-PL-Sequence-id"] = inSeqID;
		}
		if (!String.IsNullOrEmpty (inClientVersion)) {
			retVal ["X-PL-ClientVersion"] = inClientVersion;
		}
		if (!String.IsNullOrEmpty (OSInfo)) {
			retVal ["X-PL-OS-Type"] = OSInfo;
		}
		if (!String.IsNullOrEmpty (deviceToken)) {
			retVal ["X-PL-DeviceToken"] = deviceToken;
		}
		if (!String.IsNullOrEmpty (inContentType)) {
			retVal ["CONTENT-TYPE"] = inContentType;
		}

		//basic認証追加
		retVal ["Authorization"] = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("BASIC_AUTH_USER:BASIC_AUTH_PASSWORD"));
		return retVal;
	}
}
