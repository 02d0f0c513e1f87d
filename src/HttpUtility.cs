using System;
using System.Collections.Generic;

public static class HttpUtility
{
	/// <summary>
	/// Null for null, or for text without a scheme.
	/// </summary>
	public static URLComponents ParseURL(string url)
	{
		if(url == null)
		{
			return null;
		}
		int schemeEnd = url.IndexOf(':');
		// A colon at index 0, or no colon at all, means no scheme, so the result is null.
		if(schemeEnd <= 0)
		{
			return null;
		}

		URLComponents components = new URLComponents();
		components.scheme = url.Substring(0, schemeEnd);
		string rest = url.Substring(schemeEnd + 1);

		// The fragment is cut before looking for '?', so a '?' inside the fragment is ignored.
		int fragmentStart = rest.IndexOf('#');
		if(fragmentStart >= 0)
		{
			rest = rest.Substring(0, fragmentStart);
		}
		int queryStart = rest.IndexOf('?');
		if(queryStart >= 0)
		{
			components.queryStringComponents = ParseQueryString(rest.Substring(queryStart));
			rest = rest.Substring(0, queryStart);
		}
		// Empty pieces are dropped, so the "//" after the scheme and doubled slashes vanish; '+'
		// is left as it is in path segments.
		foreach(string segment in rest.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			components.segments.Add(Uri.UnescapeDataString(segment));
		}
		return components;
	}

	/// <summary>
	/// The name=value pairs of a query ("?a=1&amp;b=2" or "a=1&amp;b=2"), decoded.
	/// </summary>
	public static Dictionary<string, string> ParseQueryString(string query)
	{
		Dictionary<string, string> values = new Dictionary<string, string>();
		if(string.IsNullOrEmpty(query))
		{
			return values;
		}
		if(query.StartsWith("?"))
		{
			query = query.Substring(1);
		}
		foreach(string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int equals = pair.IndexOf('=');
			string name = equals >= 0 ? pair.Substring(0, equals) : pair;
			string value = equals >= 0 ? pair.Substring(equals + 1) : string.Empty;
			// A later duplicate name overwrites an earlier one; a pair without '=' maps to an
			// empty value.
			values[Decode(name)] = Decode(value);
		}
		return values;
	}

	private static string Decode(string text)
	{
		return Uri.UnescapeDataString(text.Replace('+', ' '));
	}
}
