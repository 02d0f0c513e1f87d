/*
 * Runs HTTP requests with Unity's WWW class on a hidden MonoBehaviour that persists across scenes,
 * with a per-attempt timeout and automatic retries. Send only starts SendCoroutine, which polls
 * the loader every frame. It then either gives a NetworkResponse to the handler or, after a
 * timeout or error with retries left, records the failed attempt and runs itself again with one
 * fewer retry. The records share one list passed down the chain and are attached to the final
 * success or error response.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class SendWWW : MonoBehaviour
{
	private static SendWWW mInstance;
	
	/// <summary>
	/// Seconds allowed per attempt, summed from Time.deltaTime, so the limit follows
	/// Time.timeScale.
	/// </summary>
	static float TIMEOUT = 10.0f; //times out in what time
	/// <summary>
	/// With the default of 3, a request is tried at most 4 times: the first attempt plus three
	/// retries.
	/// </summary>
	const int RETRY_COUNT = 3;

	public static SendWWW Instance {
		get {
			if (mInstance == null)
			{
				// Created on first access on its own GameObject and kept across scene loads; every
				// coroutine runs on this component.
				mInstance = new GameObject ("SendWWW", typeof(SendWWW)).GetComponent<SendWWW> ();
				mInstance.hideFlags = HideFlags.HideAndDontSave;
				DontDestroyOnLoad (mInstance);
			}
			return mInstance;
		}
	}
	
	public void Send(string inHTTPString,byte[] inData,Hashtable inHeaders,Action<NetworkResponse> inHandler)
	{
		StartCoroutine(SendCoroutine(inHTTPString,inData,inHeaders,inHandler));
	}
	
	public IEnumerator SendCoroutine(
                                string inHTTPString,
                                byte[] inData,
                                Hashtable inHeaders,
                                Action<NetworkResponse> inHandler,
                                int retryCount = RETRY_COUNT,
                                List<NetworkResponse> retryResponses = null)
	{
		WWW loader;
		// No body and no headers means a plain GET. Otherwise the Hashtable headers are copied
		// into a string dictionary, casting each value to string, and the body may still be null.
		if(inData == null && inHeaders == null)
			loader = new WWW(inHTTPString);
		else
        {
            Dictionary<string, string> d = new Dictionary<string, string> ();
            if (inHeaders != null)
            {
                foreach(string key in inHeaders.Keys)
                {
                    d.Add(key, (string)inHeaders[key]);
                }
            }
			loader = new WWW(inHTTPString,inData,d);
        }
        loader.threadPriority = ThreadPriority.Low;

		float durations = 0; // durationsがTIMEOUT_DURATIONSを超える場合は通信完了を待たず、通信エラーのAlertを表示します
		// Stops waiting when the load finishes, an error appears or TIMEOUT elapses. Each retry
		// restarts the count at zero.
		while (loader.isDone == false && durations < TIMEOUT && loader.error == null)
        {
            durations += Time.deltaTime;
			yield return 0;
        }

        // 通信時間TIMEOUT_DURATIONSを超えた場合
        if (durations >= TIMEOUT)
        {
            // Retry until retryCount = 0
            if (retryCount > 0)
            {
                // Logs the retry index: retryCount 3 logs retry0, and retryCount 1 logs retry2.
                Debug.Log("retry" + (RETRY_COUNT - retryCount));
                if(retryResponses == null)
                    retryResponses = new List<NetworkResponse>();
                try
                {
                    retryResponses.Add(new NetworkResponse(inHTTPString, new HTTPResponseHeader (loader.responseHeaders), loader.text, loader.error));
                }
                catch
                {
                    retryResponses.Add(new NetworkResponse(inHTTPString, null, null, loader.error));
                }
                // Waits for the nested attempt to finish before this loader is disposed at the
                // end.
                yield return StartCoroutine(SendCoroutine(inHTTPString, inData, inHeaders, inHandler, retryCount - 1, retryResponses));
            }
            else
            {
                // On the final timeout, NetworkResponse.Timeout gets only the URL, so the recorded
                // attempts are not attached.
                NetworkResponse response = NetworkResponse.Timeout(inHTTPString);

                if(inHandler != null)
                    inHandler(response);
            }
        }
        // 通信成功
        else if (loader.error == null)
        {
            HTTPResponseHeader header = new HTTPResponseHeader (loader.responseHeaders);
            NetworkResponse response = new NetworkResponse(inHTTPString, header, loader.text, null, retryResponses);

            if(inHandler != null)
                inHandler(response);
        }
        // Retry until retryCount = 0
        else if (retryCount > 0)
        {
            Debug.Log("retry" + (RETRY_COUNT - retryCount));

            if (retryResponses == null)
                retryResponses = new List<NetworkResponse>();

            try
            {
                retryResponses.Add(new NetworkResponse(inHTTPString, new HTTPResponseHeader(loader.responseHeaders), loader.text, loader.error));
            }
            catch
            {
                retryResponses.Add(new NetworkResponse(inHTTPString, null, null, loader.error));   // 失敗したらキャッチ
            }
            yield return StartCoroutine(SendCoroutine(inHTTPString, inData, inHeaders, inHandler, retryCount - 1, retryResponses));

        }
        // 通信エラー
        else
        {
            NetworkResponse response;
            // headerおよびtextでnullReferenceExceptionが発生することがあったのでtry-catchを挟んでおる
            try
            {
                HTTPResponseHeader header = new HTTPResponseHeader(loader.responseHeaders);
                response = new NetworkResponse(inHTTPString, header, loader.text, loader.error, retryResponses);   
            } 
            catch
            {
                response = new NetworkResponse(inHTTPString, null, null, loader.error, retryResponses);
            }


            if (inHandler != null)
                inHandler(response);
        }
        loader.Dispose();
    }
}
