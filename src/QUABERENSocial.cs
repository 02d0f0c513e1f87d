using UnityEngine;
using System;

/// <summary>
/// Shares a text through a social service by opening its share URL. The callback object receives
/// QUABERENSocialDidFinish with the name of the service that was opened.
/// </summary>
public static class QUABERENSocial
{
	public static bool CanShareWithTwitter()
	{
		return true;
	}

	public static bool CanShareWithFacebook()
	{
		return true;
	}

	public static bool CanShareWithLine()
	{
		return true;
	}

	public static bool CanShareWithMail()
	{
		return true;
	}

	public static void ShareWithTwitter(string message, GameObject callbackObject)
	{
		Share("Twitter", "https://twitter.com/intent/tweet?text=" + Uri.EscapeDataString(message), callbackObject);
	}

	public static void ShareWithFacebook(string message, GameObject callbackObject)
	{
		Share("Facebook", "https://www.facebook.com/sharer/sharer.php?u=" + Uri.EscapeDataString(FindURL(message)) + "&quote=" + Uri.EscapeDataString(message), callbackObject);
	}

	public static void ShareWithLine(string message, GameObject callbackObject)
	{
		Share("LINE", "line://msg/text/" + Uri.EscapeDataString(message), callbackObject);
	}

	public static void ShareWithMail(string title, string message, GameObject callbackObject)
	{
		Share("Mail", "mailto:?subject=" + Uri.EscapeDataString(title) + "&body=" + Uri.EscapeDataString(message), callbackObject);
	}

	private static void Share(string service, string url, GameObject callbackObject)
	{
		Application.OpenURL(url);
		if (callbackObject != null) {
			callbackObject.SendMessage("QUABERENSocialDidFinish", service, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Facebook shares a link, so the first URL in the text is taken. Without one the text itself
	/// is passed.
	/// </summary>
	private static string FindURL(string message)
	{
		System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(message, @"https?://\S+");
		return match.Success ? match.Value : message;
	}
}
