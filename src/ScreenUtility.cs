using UnityEngine;

/// <summary>
/// The UI is laid out for a 640x960 reference screen and scaled as a whole to fit inside the real
/// screen; the reference size is then the real screen size in UI units.
/// </summary>
public static class ScreenUtility
{
	private const float defaultWidth = 640.0f;
	private const float defaultHeight = 960.0f;

	public static float ScreenScale()
	{
		return Mathf.Min(Screen.width / defaultWidth, Screen.height / defaultHeight);
	}

	public static float ReferenceWidth()
	{
		return Screen.width / ScreenScale();
	}

	public static float ReferenceHeight()
	{
		return Screen.height / ScreenScale();
	}

	/// <summary>
	/// Width per unit of height of the real screen.
	/// </summary>
	public static float DefaultAspectWidth()
	{
		return (float)Screen.width / Screen.height;
	}

	/// <summary>
	/// Width per unit of height of the reference screen.
	/// </summary>
	public static float ReferenceAspectWidth()
	{
		return defaultWidth / defaultHeight;
	}
}
