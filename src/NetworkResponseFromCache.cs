/*
 * Builds a response from cached text, storing it as both text and result, with the expiry kept in
 * a new Meta.
 */
using LitJson;

public class NetworkResponseFromCache : NetworkResponse
{
	public NetworkResponseFromCache (string inHTTPString, string inResult, string expire_at)
	{
		mUrl = inHTTPString;
		
		mMeta = new Meta ();
		mMeta.expire_at = expire_at;

		mText = inResult;
		mResult = inResult;
	}
	
	public override string ToString ()
	{
		return "[<color=olive>CACHE</color>] Request URL:" + mUrl + " This is cache:\nexpire at:"+expireAt+"\n" + mText;
	}
}
