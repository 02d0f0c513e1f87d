/*
 * Turns a DateTime into whole Unix seconds: the time is converted to UTC first, and the fraction
 * is cut toward zero.
 */
using System;

public static class TimeExtensions
{
	private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Seconds since 1970-01-01 00:00 UTC.
	/// </summary>
	public static long DateTimeToUnixTime(DateTime dateTime)
	{
		return (long)(dateTime.ToUniversalTime() - unixEpoch).TotalSeconds;
	}
}
