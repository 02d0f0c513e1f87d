// Stand-in for the native web-view plug-in under WebViewController: fetches the page over HTTP (through the WWW stand-in, HttpClient) and reports the result on the frame loop; nothing is drawn and no script runs.
using System;
using UnityEngine;

public class NativeWebView : MonoBehaviour
{
	Action mDidFinishLoad;
	Action<string> mDidFailLoad;
	Action<string> mDidPressURL;
	WWW mLoading;

	public bool visible { get; private set; }
	public bool isLoading { get { return mLoading != null; } }

	public void Init(Action didFinishLoad, Action<string> didFailLoad, Action<string> didPressURL)
	{
		mDidFinishLoad = didFinishLoad;
		mDidFailLoad = didFailLoad;
		mDidPressURL = didPressURL;
	}

	// An http(s) URL is loaded; any other scheme is handed to the press-URL callback, as a tapped link would be.
	public void LoadURL(string url)
	{
		Uri uri;
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)) {
			if (mDidPressURL != null) mDidPressURL(url);
			return;
		}
		if (mLoading != null) mLoading.Dispose();
		mLoading = new WWW(url);
	}

	public void EvaluateJS(string script)
	{
		Debug.Log("NativeWebView: EvaluateJS " + script);
	}

	public void SetVisibility(bool visible)
	{
		this.visible = visible;
	}

	void Update()
	{
		if (mLoading == null || !mLoading.isDone) return;
		string error = mLoading.error;
		mLoading.Dispose();
		mLoading = null;
		if (string.IsNullOrEmpty(error)) {
			if (mDidFinishLoad != null) mDidFinishLoad();
		} else {
			if (mDidFailLoad != null) mDidFailLoad(error);
		}
	}
}
