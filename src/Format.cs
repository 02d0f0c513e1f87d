/*
 * Exposes the JSON and CSV format names as static string properties.
 */
using LitJson;

public class Format
{
	public static string JSON {
		get { return "json"; }
	}

	public static string CSV {
		get { return "csv"; }
	}
}
