/*
 * Holds one mission's data loaded from JSON, with extra settings kept as a JSON string in
 * param_json. That string is parsed on first use into a cached dictionary. The name property and
 * every GetParameter reader read through GetParameters, so a "name" parameter takes precedence
 * over the stored name.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class MissionJSON
{
	public string class_id;

	public bool cleared;

	public string id;

	private string _name;

	public string param_json;

	public int position;

	public ContentJSON reward;

	private Dictionary<string, object> parameters;

	/// <summary>
	/// A non-empty "name" parameter overrides whatever was assigned through the setter. _name is
	/// returned only when that entry is absent, null or prints as empty.
	/// </summary>
	public string name
	{
		get
		{
			Dictionary<string, object> dictionary = GetParameters();
			if (dictionary.ContainsKey("name") && dictionary["name"] != null && !string.IsNullOrEmpty(dictionary["name"].ToString()))
			{
				return dictionary["name"].ToString();
			}
			return _name;
		}
		set
		{
			if (!string.IsNullOrEmpty(value))
			{
				// Turns each literal backslash followed by n into a real newline character.
				_name = value.Replace("\\n", "\n");
			}
			else
			{
				_name = string.Empty;
			}
		}
	}

	private Dictionary<string, object> DeserializeParameters(string json)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		// Null or empty JSON yields an empty dictionary, so GetParameters never returns null.
		if (!string.IsNullOrEmpty(json))
		{
			JsonData jsonData = JsonMapper.ToObject(json);
			foreach (string key in jsonData.Keys)
			{
				dictionary.Add(key, Utility.ObjectFromJson(jsonData[key]));
			}
		}
		return dictionary;
	}

	public Dictionary<string, object> GetParameters()
	{
		// Parsed only once: changing param_json after the first read does not affect later reads.
		if (parameters == null)
		{
			parameters = DeserializeParameters(param_json);
		}
		return parameters;
	}

	public bool GetParameterBool(string key, bool defaultValue = false)
	{
		// This and the following readers return defaultValue when the key is absent or its value
		// is null.
		bool result = defaultValue;
		Dictionary<string, object> dictionary = GetParameters();
		if (dictionary.ContainsKey(key) && dictionary[key] != null)
		{
			bool.TryParse(dictionary[key].ToString(), out result);
		}
		return result;
	}

	public int GetParameterInt(string key, int defaultValue = 0)
	{
		int result = defaultValue;
		Dictionary<string, object> dictionary = GetParameters();
		if (dictionary.ContainsKey(key) && dictionary[key] != null)
		{
			int.TryParse(dictionary[key].ToString(), out result);
		}
		return result;
	}

	public float GetParameterFloat(string key, float defaultValue = 0f)
	{
		float result = defaultValue;
		Dictionary<string, object> dictionary = GetParameters();
		if (dictionary.ContainsKey(key) && dictionary[key] != null)
		{
			float.TryParse(dictionary[key].ToString(), out result);
		}
		return result;
	}

	public string GetParameterString(string key, string defaultValue = "")
	{
		string result = defaultValue;
		Dictionary<string, object> dictionary = GetParameters();
		if (dictionary.ContainsKey(key) && dictionary[key] != null)
		{
			// No parsing here: any non-null value comes back in its ToString form.
			result = dictionary[key].ToString();
		}
		return result;
	}
}
