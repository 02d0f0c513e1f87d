using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Downloads an asset over WWW into the caches folder and unpacks it from there into its directory
/// of the contents folder: a zip archive is extracted, any other file is copied. AssetManager adds
/// it when it first downloads.
/// </summary>
public class StreamAssetDownloader : MonoBehaviour
{
	private static StreamAssetDownloader instance;

	public static StreamAssetDownloader GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if(instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// progress gets 0 to 1. With unpacks false the file stays in the caches folder until
	/// UnpackResources is called for it.
	/// </summary>
	public void StartDownloadRequest(string url, string directory, System.Action didSucceedDelegate, System.Action<string> didFailDelegate, System.Action<float> progress, bool unpacks)
	{
		StartCoroutine(Download(url, directory, didSucceedDelegate, didFailDelegate, progress, unpacks));
	}

	private IEnumerator Download(string url, string directory, System.Action didSucceedDelegate, System.Action<string> didFailDelegate, System.Action<float> progress, bool unpacks)
	{
		if(progress != null)
		{
			progress(0.0f);
		}

		WWW www = new WWW(url);
		yield return www;

		if(!string.IsNullOrEmpty(www.error))
		{
			string error = www.error;
			www.Dispose();
			if(didFailDelegate != null)
			{
				didFailDelegate(error);
			}
			yield break;
		}

		string fileName = Path.GetFileName(url);
		File.WriteAllBytes(FileUtility.cachesFolder + fileName, www.bytes);
		www.Dispose();
		if(unpacks)
		{
			UnpackResources(fileName, directory);
		}

		if(progress != null)
		{
			progress(1.0f);
		}
		if(didSucceedDelegate != null)
		{
			didSucceedDelegate();
		}
	}

	/// <summary>
	/// Unpacks the downloaded file fileName into directory of the contents folder. A file that has
	/// not been downloaded is left out.
	/// </summary>
	public void UnpackResources(string fileName, string directory)
	{
		string source = FileUtility.cachesFolder + fileName;
		if(!File.Exists(source))
		{
			Debug.Log("Not downloaded, not unpacked: " + fileName);
			return;
		}

		string destination = Path.Combine(FileUtility.contentsFolder, directory);
		Directory.CreateDirectory(destination);
		if(Path.GetExtension(fileName).ToLowerInvariant() == ".zip")
		{
			ZipFile.ExtractToDirectory(source, destination, true);
		}
		else
		{
			File.Copy(source, Path.Combine(destination, fileName), true);
		}
	}
}
