using System;
using System.Collections.Generic;
using LitJson;

public static class Utility
{
	public static bool JsonDataContainsKey(JsonData data, string key)
	{
		return data != null && data.IsObject && data.ContainsKey(key);
	}

	/// <summary>
	/// The day of the week as shown after a date, for example "(月)".
	/// </summary>
	public static string StringFromDayOfWeek(DayOfWeek dayOfWeek)
	{
		string[] names = { "(日)", "(月)", "(火)", "(水)", "(木)", "(金)", "(土)" };
		return names[(int)dayOfWeek];
	}

	/// <summary>
	/// Compares dotted version numbers part by part ("1.10" is newer than "1.9"; a missing part
	/// counts as 0): less than 0 when a is older than b, 0 when equal, more than 0 when newer.
	/// </summary>
	public static int CompareVersions(string a, string b)
	{
		string[] partsA = (a ?? string.Empty).Split('.');
		string[] partsB = (b ?? string.Empty).Split('.');
		for(int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
		{
			int numberA = 0;
			int numberB = 0;
			if(i < partsA.Length)
			{
				int.TryParse(partsA[i], out numberA);
			}
			if(i < partsB.Length)
			{
				int.TryParse(partsB[i], out numberB);
			}
			if(numberA != numberB)
			{
				return numberA.CompareTo(numberB);
			}
		}
		return 0;
	}

	/// <summary>
	/// The plain value of a JSON node: string, int, long, double, bool, List of objects,
	/// Dictionary of string to object, or null.
	/// </summary>
	public static object ObjectFromJson(JsonData data)
	{
		if(data == null)
		{
			return null;
		}
		if(data.IsObject)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			foreach(string key in data.Keys)
			{
				dictionary.Add(key, ObjectFromJson(data[key]));
			}
			return dictionary;
		}
		if(data.IsArray)
		{
			List<object> list = new List<object>();
			for(int i = 0; i < data.Count; i++)
			{
				list.Add(ObjectFromJson(data[i]));
			}
			return list;
		}
		if(data.IsString)
		{
			return (string)data;
		}
		if(data.IsInt)
		{
			return (int)data;
		}
		if(data.IsLong)
		{
			return (long)data;
		}
		if(data.IsDouble)
		{
			return (double)data;
		}
		if(data.IsBoolean)
		{
			return (bool)data;
		}
		return null;
	}
}
