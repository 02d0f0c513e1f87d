using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Finds the sprite atlases of the monster and material thumbnails. The atlases that come with the
/// application are resources loaded by name. Atlases added later are downloaded into the Atlases
/// directory of the contents folder, each named after the thumbnails it holds: "t455-600" holds
/// those of monster types 455 to 600 ("mt" for materials).
/// </summary>
public static class AtlasManager
{
	private static Dictionary<string, UIAtlas> atlases = new Dictionary<string, UIAtlas>();
	private static Dictionary<string, UIAtlas> additionalAtlases = new Dictionary<string, UIAtlas>();
	private static Regex additionalAtlasName = new Regex("^([a-z]+)(\\d+)-(\\d+)$");

	public static UIAtlas GetAtlas(string name)
	{
		UIAtlas atlas;
		if(!atlases.TryGetValue(name, out atlas) || atlas == null)
		{
			GameObject prefab = FileUtility.LoadResource(name) as GameObject;
			atlas = prefab != null ? prefab.GetComponent<UIAtlas>() : null;
			atlases[name] = atlas;
		}
		return atlas;
	}

	/// <summary>
	/// The added atlas named prefix that holds the thumbnail of type id, or null.
	/// </summary>
	public static UIAtlas FindAtlas(string prefix, int id)
	{
		foreach(KeyValuePair<string, UIAtlas> pair in additionalAtlases)
		{
			Match match = additionalAtlasName.Match(pair.Key);
			if(match.Groups[1].Value == prefix && int.Parse(match.Groups[2].Value) <= id && id <= int.Parse(match.Groups[3].Value) && pair.Value != null)
			{
				return pair.Value;
			}
		}
		return null;
	}

	public static void CreateAdditionalThumbnailAtlases(System.Action didFinishDelegate)
	{
		string folder = FileUtility.contentsFolder + "Atlases";
		if(Directory.Exists(folder))
		{
			foreach(string file in Directory.GetFiles(folder))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				if(!additionalAtlasName.IsMatch(name) || additionalAtlases.ContainsKey(name))
				{
					continue;
				}
				GameObject atlasObject = new GameObject(name);
				Object.DontDestroyOnLoad(atlasObject);
				additionalAtlases[name] = atlasObject.AddComponent<UIAtlas>();
			}
		}
		if(didFinishDelegate != null)
		{
			didFinishDelegate();
		}
	}
}
