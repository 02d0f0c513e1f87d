/*
 * Answers a request from a cached string instead of the network. The constructor wraps the cache
 * text and expiry in a NetworkResponseFromCache, and both Send overloads run the request sequence,
 * then pass a response straight to CommonResponse. CommonResponse hands this request to the
 * response sequence, whose callback picks the success or failure handler.
 */
using System;
using System.Collections;
using LitJson;

public class NetworkRequestFromCache : NetworkRequest
{
	 public NetworkRequestFromCache (string inAccessToken, string inUrl, NetworkParameter inParameter, System.Action requestSequence, System.Action<NetworkRequest, System.Action<bool>> responseSequence, bool isGetMethod = false, Hashtable inHash = null, string cache=null, string expire_at=null)
		: base(inAccessToken, inUrl, inParameter, requestSequence, responseSequence, isGetMethod, inHash)
	{
		mResponse = new NetworkResponseFromCache (url, cache, expire_at);
	}
	
	public override IEnumerator Send(string customSequenceID = null)
	{
		mRequestSequence ();
		CommonResponse (mResponse);
		// Yields once only so the coroutine form returns an enumerator, since the response was
		// already delivered.
		yield return 0;
	}
	
	public override void Send(System.Action<NetworkResponse> inSucceedHandler, System.Action<NetworkResponse> inFailedHandler, string customSequenceID = null)
	{
		mRequestSequence ();
		// The handlers are stored before CommonResponse runs, so they are in place whenever the
		// callback fires.
		mSucceedHandler = inSucceedHandler;
		mFailedHandler = inFailedHandler;
		CommonResponse (response);
	}
	
	protected override void CommonResponse (NetworkResponse inResponse)
	{
		mResponse = inResponse;
		if(mResponseSequence != null)
			mResponseSequence (this, (bool succeed) => {
			if(succeed)
			{
				if(mSucceedHandler != null)
					mSucceedHandler(inResponse);
			}
			else
			{
				if(mFailedHandler != null)
					mFailedHandler(inResponse);
			}
		});
	}
}
