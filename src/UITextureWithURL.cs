using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A UITexture that loads its image from a URL. Loaded textures are kept in a cache shared by all
/// instances until ClearCache releases them. With beginLoadingOnAwake set, the image at imageURL is
/// loaded each time the object becomes active, and didFinishLoadingImageDelegate runs again.
/// </summary>
public class UITextureWithURL : UITexture
{
	private static Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

	public string imageURL;
	public bool beginLoadingOnAwake = false;
	public bool makePixelPerfect = false;
	public Action didFinishLoadingImageDelegate;

	private bool isLoaded;
	private string loadingURL;

	void OnEnable()
	{
		if (beginLoadingOnAwake && !string.IsNullOrEmpty(imageURL)) {
			BeginLoadingImage(imageURL, didFinishLoadingImageDelegate);
		}
	}

	public static void ClearCache(string url)
	{
		if (string.IsNullOrEmpty(url) || !cache.ContainsKey(url)) {
			return;
		}
		Texture2D texture = cache[url];
		cache.Remove(url);
		if (texture != null) {
			UnityEngine.Object.Destroy(texture);
		}
	}

	/// <summary>
	/// A cached image is set at once and the delegate runs before this returns. Otherwise the image
	/// is downloaded, which needs the object to be active. usesCache false always downloads and
	/// keeps the result out of the cache, as for an image that can change under the same URL.
	/// </summary>
	public void BeginLoadingImage(string url, Action didFinishDelegate = null, bool usesCache = true)
	{
		imageURL = url;
		didFinishLoadingImageDelegate = didFinishDelegate;
		isLoaded = false;

		if (string.IsNullOrEmpty(url)) {
			return;
		}

		if (usesCache && cache.ContainsKey(url) && cache[url] != null) {
			loadingURL = null;
			DidLoadImage(cache[url]);
			return;
		}

		loadingURL = url;
		if (gameObject.activeInHierarchy) {
			StartCoroutine(LoadImage(url, usesCache));
		}
	}

	public bool IsLoaded()
	{
		return isLoaded;
	}

	private IEnumerator LoadImage(string url, bool usesCache)
	{
		WWW www = new WWW(url);
		yield return www;

		// A newer request replaced this one while it was loading.
		if (loadingURL != url) {
			www.Dispose();
			yield break;
		}
		loadingURL = null;

		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogWarning("UITextureWithURL: failed to load " + url + ": " + www.error);
			www.Dispose();
			yield break;
		}

		Texture2D texture = www.texture;
		www.Dispose();
		if (usesCache) {
			cache[url] = texture;
		}
		DidLoadImage(texture);
	}

	private void DidLoadImage(Texture2D texture)
	{
		mainTexture = texture;
		if (makePixelPerfect) {
			MakePixelPerfect();
		}
		isLoaded = true;

		if (didFinishLoadingImageDelegate != null) {
			didFinishLoadingImageDelegate();
		}
	}
}
