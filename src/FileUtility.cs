using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Where the game keeps its files, all below Application.persistentDataPath: the application
/// folder (account files), the caches folder (downloaded assets as they arrive) and the contents
/// folder (the unpacked assets the game reads: Lua scripts, textures, tutorial pages). Each folder
/// path ends with a slash and is created when first asked for. Resources are Unity's packed assets.
/// </summary>
public static class FileUtility
{
	public static string applicationFolder
	{
		get
		{
			return Folder(Application.persistentDataPath);
		}
	}

	public static string cachesFolder
	{
		get
		{
			return Folder(Path.Combine(Application.persistentDataPath, "Caches"));
		}
	}

	public static string contentsFolder
	{
		get
		{
			return Folder(Path.Combine(Application.persistentDataPath, "Contents"));
		}
	}

	private static string Folder(string path)
	{
		Directory.CreateDirectory(path);
		return path.EndsWith("/") ? path : path + "/";
	}

	public static string GetContentsPath()
	{
		return contentsFolder;
	}

	private static string ContentsFilePath(string directory, string name, string suffix, string extension)
	{
		return contentsFolder + directory + "/" + name + suffix + "." + extension;
	}

	public static bool ExistsContentsFile(string directory, string name, string suffix, string extension)
	{
		return File.Exists(ContentsFilePath(directory, name, suffix, extension));
	}

	public static string URLFromFilePath(string path)
	{
		return new Uri(path).AbsoluteUri;
	}

	/// <summary>
	/// The URL of the contents file directory/name+suffix.extension.
	/// </summary>
	public static string ResourceURL(string directory, string name, string suffix = "", string extension = "png")
	{
		return URLFromFilePath(ContentsFilePath(directory, name, suffix, extension));
	}

	public static string MonsterTextureURL(string monsterID)
	{
		return ResourceURL("Monsters", monsterID);
	}

	public static string EvolutionMaterialTextureURL(string materialID)
	{
		return ResourceURL("Materials", materialID);
	}

	public static UnityEngine.Object LoadResource(string name)
	{
		return Resources.Load(name);
	}

	public static UnityEngine.Object LoadResource(string name, Type type)
	{
		return Resources.Load(name, type);
	}

	/// <summary>
	/// Copies the tutorial files that come with the application (the Tutorial folder of its
	/// streaming assets) into the contents folder, then calls didFinishDelegate.
	/// </summary>
	public static void MoveTutorialFiles(System.Action didFinishDelegate)
	{
		string tutorialFolder = Path.Combine(Application.streamingAssetsPath, "Tutorial");
		if(Directory.Exists(tutorialFolder))
		{
			foreach(string file in Directory.GetFiles(tutorialFolder, "*", SearchOption.AllDirectories))
			{
				string destination = contentsFolder + Path.GetRelativePath(tutorialFolder, file);
				Directory.CreateDirectory(Path.GetDirectoryName(destination));
				File.Copy(file, destination, true);
			}
		}
		if(didFinishDelegate != null)
		{
			didFinishDelegate();
		}
	}
}
