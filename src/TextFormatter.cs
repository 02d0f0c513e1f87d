using System.Collections.Generic;

/// <summary>
/// Fills "{key}" placeholders of a format with values given by name, for example
/// Format("{name}×{amount}", "name", "Potion", "amount", 3) gives "Potion×3". Placeholders without
/// a value are left as they are.
/// </summary>
public static class TextFormatter
{
	public static string Format(string format, params object[] keysAndValues)
	{
		Dictionary<string, object> values = new Dictionary<string, object>();
		for(int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			values[keysAndValues[i].ToString()] = keysAndValues[i + 1];
		}
		return Format(format, values);
	}

	public static string Format(string format, Dictionary<string, object> values)
	{
		if(string.IsNullOrEmpty(format))
		{
			return format;
		}
		string text = format;
		foreach(KeyValuePair<string, object> pair in values)
		{
			text = text.Replace("{" + pair.Key + "}", pair.Value != null ? pair.Value.ToString() : string.Empty);
		}
		return text;
	}
}
