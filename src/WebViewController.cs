using UnityEngine;
using System;

/// <summary>
/// Wrapper of the native web view. The page reports through callbackFinishLoad and
/// callbackFailLoad, and asks for native actions by opening URLs, which arrive at
/// callbackPressURL.
/// </summary>
public class WebViewController : MonoBehaviour
{
	public Action callbackFinishLoad;
	public Action<WebViewEventContext> callbackFailLoad;
	public Action<WebViewEventContext> callbackPressURL;

	private NativeWebView webView;
	private string currentURL;
	private bool isVisible;
	private Action didCloseDelegate;

	public bool IsLoading {
		get { return webView != null && webView.isLoading; }
	}

	/// <summary>
	/// Creates the native view once. Later calls do nothing.
	/// </summary>
	public void Init()
	{
		if (webView != null) {
			return;
		}
		webView = gameObject.AddComponent<NativeWebView>();
		webView.Init(DidFinishLoad, DidFailLoad, DidPressURL);
		webView.SetVisibility(false);
	}

	/// <summary>
	/// didCloseDelegate runs once, when the view is hidden next.
	/// </summary>
	public void ShowWithURL(string url, Action didCloseDelegate = null)
	{
		Init();
		this.didCloseDelegate = didCloseDelegate;
		currentURL = url;
		SetVisibility(true);
		webView.LoadURL(url);
	}

	public void Hide()
	{
		bool wasVisible = isVisible;
		SetVisibility(false);
		if (wasVisible && didCloseDelegate != null) {
			Action closeDelegate = didCloseDelegate;
			didCloseDelegate = null;
			closeDelegate();
		}
	}

	/// <summary>
	/// Hides on the next frame, so the view is not closed inside its own callback.
	/// </summary>
	public void HideLater()
	{
		Invoke("Hide", 0.0f);
	}

	public bool IsVisible()
	{
		return isVisible;
	}

	/// <summary>
	/// Shows the view again and loads the last URL once more.
	/// </summary>
	public void Reload()
	{
		if (string.IsNullOrEmpty(currentURL)) {
			return;
		}
		Init();
		SetVisibility(true);
		webView.LoadURL(currentURL);
	}

	public void EvaluateJS(string script)
	{
		if (webView != null) {
			webView.EvaluateJS(script);
		}
	}

	public void SetVisibility(bool visibility)
	{
		isVisible = visibility;
		if (webView != null) {
			webView.SetVisibility(visibility);
		}
	}

	private void DidFinishLoad()
	{
		if (callbackFinishLoad != null) {
			callbackFinishLoad();
		}
	}

	private void DidFailLoad(string error)
	{
		if (callbackFailLoad != null) {
			callbackFailLoad(new WebViewEventContext { message = error });
		}
	}

	private void DidPressURL(string url)
	{
		if (callbackPressURL != null) {
			callbackPressURL(new WebViewEventContext { message = url });
		}
	}
}
