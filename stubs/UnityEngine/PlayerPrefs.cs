// Stand-in for Unity's PlayerPrefs: typed key/values kept in PlayerPrefs.txt (JSON) under Application.persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		// Each value is [kind, text]: kind "s" string, "i" int, "f" float.
		static Dictionary<string, string[]> sValues;
		static string sLoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, string[]> Values
		{
			get
			{
				string path = FilePath;
				// Unlike Unity, whose prefs do not depend on persistentDataPath, a change of that
				// path here drops any values not yet written by Save and reads the file at the new
				// path.
				if (sValues == null || sLoadedFrom != path) {
					sLoadedFrom = path;
					sValues = new Dictionary<string, string[]>();
					if (File.Exists(path)) {
						try {
							sValues = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(path)) ?? new Dictionary<string, string[]>();
						} catch (JsonException e) {
							Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
						}
					}
				}
				return sValues;
			}
		}

		static string Get(string key, string kind)
		{
			string[] v;
			if (key != null && Values.TryGetValue(key, out v) && v != null && v.Length == 2 && v[0] == kind) return v[1];
			return null;
		}

		public static void SetString(string key, string value) { Values[key] = new string[] { "s", value ?? string.Empty }; }
		public static void SetInt(string key, int value) { Values[key] = new string[] { "i", value.ToString(CultureInfo.InvariantCulture) }; }
		public static void SetFloat(string key, float value) { Values[key] = new string[] { "f", value.ToString("R", CultureInfo.InvariantCulture) }; }

		public static string GetString(string key) { return GetString(key, string.Empty); }

		public static string GetString(string key, string defaultValue)
		{
			return Get(key, "s") ?? defaultValue;
		}

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			string s = Get(key, "i");
			int v;
			return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}


		public static float GetFloat(string key, float defaultValue)
		{
			string s = Get(key, "f");
			float v;
			return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static bool HasKey(string key) { return key != null && Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (key != null) Values.Remove(key);
		}

		public static void DeleteAll() { Values.Clear(); }

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
		}
	}
}
