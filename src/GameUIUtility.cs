/*
 * Converts between screen pixels, NGUI-style UI points and world space, and gets or sets colour
 * and alpha on GameObjects, NGUI widgets and SsSprite parts. Screen-to-UI moves the origin from
 * the bottom-left corner to the screen centre and divides by ScreenUtility.ScreenScale() only when
 * the UIRoot carries a GameUIScale; UI-to-screen reverses those steps. The edge and corner helpers
 * feed fixed screen points through that conversion. The colour helpers share one order of checks
 * (ABGAlpha, UIWidget, SsSprite parts, renderer material), and SetAlpha reads through GetColor
 * before writing back through SetColor.
 */
using System;
using UnityEngine;

//--------------------------
// 画面・UI位置補正Utility
//--------------------------
public class GameUIUtility
{
	/**
	 * スクリーン座標をUI描画点に変換する
	 */
	public static Vector3 ScreenToUIPoint(Vector3 pos, UIRoot uiRoot, Camera camera)
	{
		// Shifts the origin to the screen centre; on a 1280x720 screen, pixel (0,0) becomes
		// (-640,-360) before scaling.
		pos += new Vector3(-Screen.width / 2f, -Screen.height / 2f, 0);

		float factor = 1;

 		if(uiRoot != null && uiRoot.gameObject.GetComponent<GameUIScale>())
		{
			factor /= ScreenUtility.ScreenScale();
		}

		// The zero z factor discards depth, so results always lie at z = 0.
		Vector3 ret = Vector3.Scale(pos, new Vector3(factor, factor, 0));

		return ret;
	}

	/**
	 * カメラの指定なしスクリーン座標をUI描画点に変換する
	 */
	public static Vector3 ScreenToUIPoint(Vector3 pos, UIRoot uiRoot)
	{
		Camera camera = null;
		if (uiRoot != null)
		{
			// Looks up the first Camera under the root, including the root itself, and hands it to
			// the three-argument overload.
			camera = uiRoot.GetComponentInChildren<Camera>();
		}
		return ScreenToUIPoint(pos, uiRoot, camera);
	}

	/**
	 * UI描画点をスクリーン座標に変換する
	 */
	public static Vector3 UIToScreenPoint(Vector3 pos, UIRoot uiRoot)
	{
		float factor = 1;

 		if(uiRoot != null && uiRoot.gameObject.GetComponent<GameUIScale>())
		{
			factor *= ScreenUtility.ScreenScale();
		}

		Vector3 ret = Vector3.Scale(pos, new Vector3(factor, factor, 0));
		// Subtracting the negative half-size adds half the screen back, which undoes the shift in
		// ScreenToUIPoint; with no scale, (-640,-360) returns to (0,0) on 1280x720.
		ret -= new Vector3(-Screen.width / 2f, -Screen.height / 2f, 0);

		return ret;
	}

	/**
	 * ワールド座標をUI座標に変換する
	 */
	public static Vector3 WorldToUIPoint(Vector3 pos, UIRoot uiRoot, Camera camera)
	{
		// Projects to pixels first, so the point then takes the same centring and scaling as any
		// screen point.
		Vector3 screenPos = camera.WorldToScreenPoint(pos);
		return ScreenToUIPoint(screenPos, uiRoot);
	}

	/**
	 * UIの左上座標
	 * @return UIの左上座標
	 */
	public static Vector3 TopLeftPointInUI(UIRoot uiRoot)
	{
		// Each edge helper converts a fixed screen pixel; with no scale on 1280x720 this one
		// yields (-640,360).
		return ScreenToUIPoint(new Vector3(0, Screen.height, 0), uiRoot);
	}

	/**
	 * UIの上座標
	 * @return UIの上座標
	 */
	public static Vector3 TopPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(Screen.width / 2f, Screen.height, 0), uiRoot);
	}

	/**
	 * UIの右上座標
	 * @return UIの右上座標
	 */
	public static Vector3 TopRightPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(Screen.width, Screen.height, 0), uiRoot);
	}

	/**
	 * UIの左中座標
	 * @return UIの左座標
	 */
	public static Vector3 LeftPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(0, Screen.height / 2f, 0), uiRoot);
	}

	/**
	 * UIの中央座標
	 * @return UIの中央座標
	 */
	public static Vector3 CenterPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(Screen.width / 2f, Screen.height / 2f, 0), uiRoot);
	}

	/**
	 * UIの右中座標
	 * @return UIの右座標
	 */
	public static Vector3 RightPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(Screen.width, Screen.height / 2f, 0), uiRoot);
	}
	/**
	 * UIの左下座標
	 * @return UIの左下座標
	 */
	public static Vector3 BottomLeftPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(0, 0, 0), uiRoot);
	}

	/**
	 * UIの下座標
	 * @return UIの下座標
	 */
	public static Vector3 BottomPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(Screen.width / 2f, 0, 0), uiRoot);
	}

	/**
	 * UIの右下座標
	 * @return UIの右下座標
	 */
	public static Vector3 BottomRightPointInUI(UIRoot uiRoot)
	{
		return ScreenToUIPoint(new Vector3(Screen.width, 0, 0), uiRoot);
	}

	/// <summary>
	/// Checks the object itself before walking up; returns null once the root has no match.
	/// </summary>
	public static T FindComponentInParents<T>(GameObject obj) where T : Component
	{
		if (obj == null) return null;
		T comp = obj.GetComponent<T>();
		if (comp != null) return comp;
		if (obj.transform.parent != null)
		{
			return FindComponentInParents<T>(obj.transform.parent.gameObject);
		}
		return null;
	}

	/// <summary>
	/// Depth-first over every descendant, so the whole subtree ends on one layer.
	/// </summary>
	public static void SetLayerRecursively(GameObject obj, int newLayer)
	{
		if (null == obj) return;
		obj.layer = newLayer;
		foreach (Transform child in obj.transform)
		{
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	public static void SetColor(GameObject target, Color color)
	{
		if (target != null)
		{
			// Each component found is updated independently, so an object holding several of them
			// gets the colour on each.
			ABGAlpha alpha = target.GetComponent<ABGAlpha>();
			if (alpha != null)
			{
				alpha.alpha = color.a;
			}

 			UIWidget widget = target.GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.color = color;
			}

			SsSprite sprite = target.GetComponent<SsSprite>();
			if (sprite != null)
			{
				SetSsSpriteMaterialColor(sprite, color);
			}

			if (target.renderer != null)
			{
				if (target.renderer.material != null)
				{
					target.renderer.material.color = color;
				}
			}
		}
	}

	public static Color GetColor(GameObject target)
	{
		if (target != null)
		{
			ABGAlpha alpha = target.GetComponent<ABGAlpha>();

			UIWidget widget = null;
			// Inactive children are searched too, but only a widget on the target itself is
			// accepted.
			foreach (UIWidget w in target.GetComponentsInChildren<UIWidget>(true))
			{
				if (w != null && w.gameObject == target)
				{
					widget = w;
					break;
				}
			}

			// Precedence is widget, then a material exposing _Color, then ABGAlpha alone; ABGAlpha
			// multiplies the alpha in every case, e.g. widget alpha 0.8 times ABGAlpha 0.5 gives
			// 0.4, and white is the fallback.
			if (widget != null)
			{
				if (alpha != null)
				{
					return new Color(widget.color.r, widget.color.g, widget.color.b, widget.color.a * alpha.alpha);
				}
				else
				{
					return widget.color;
				}
			}
			else if (target.renderer != null
				&& target.renderer.material != null
				&& target.renderer.material.HasProperty("_Color"))
			{
				if (alpha != null)
				{
					return new Color(target.renderer.material.color.r, target.renderer.material.color.g, target.renderer.material.color.b, target.renderer.material.color.a * alpha.alpha);
				}
				else
				{
					return target.renderer.material.color;
				}
			}
 			else if (alpha != null)
			{
				return new Color(1.0f, 1.0f, 1.0f, alpha.alpha);
			}
 		}
		return Color.white;
	}

	public static void SetColorRecursively(GameObject target, Color color)
	{
		// The returned array includes the target itself, and inactive descendants as well.
		Transform[] all = target.GetComponentsInChildren<Transform>(true);
		foreach (Transform root in all)
		{
			SetColor(root.gameObject, color);
		}
	}

	public static float GetAlpha(GameObject target)
	{
		var color = GetColor(target);
		return color.a;
	}

	public static void SetAlpha(GameObject target, float alpha)
	{
		// Keeps the current RGB and replaces only alpha, but the combined alpha from GetColor is
		// what gets overwritten.
		var color = GetColor(target);
		color.a = alpha;
		SetColor(target, color);
	}

	public static void SetAlphaRecursively(GameObject target, float alpha)
	{
		Transform[] all = target.GetComponentsInChildren<Transform>(true);
		foreach (Transform root in all)
		{
			SetAlpha(root.gameObject, alpha);
		}
	}

	public static void SetSsSpriteMaterialColor(SsSprite sprite, Color color)
	{
		if (sprite != null && sprite.GetParts() != null)
		{
			foreach(SsPart p in sprite.GetParts())
			{
				SetSsPartMaterialColor(p, color);
			}
		}
	}

	public static void SetSsPartMaterialColor(SsPart part, Color color)
	{
		Material mat = part.GetMaterial();
		if (mat != null)
		{
			mat.color = color;
		}
	}

	public static void SetSsSpriteMaterialAlpha(SsSprite sprite, float inAlpha)
	{
		// Unlike SetSsSpriteMaterialColor, a null sprite or null parts array is not checked here.
		foreach(SsPart p in sprite.GetParts())
		{
			SetSsPartMaterialAlpha(p, inAlpha);
		}
	}

	public static void SetSsPartMaterialAlpha(SsPart part, float inAlpha)
	{
		Material mat = part.GetMaterial();
		if (mat != null)
		{
			Color tmp = mat.color;
			tmp.a = inAlpha;
			mat.color = tmp;
		}
	}

	public static void SetSsSpriteBlendColor(SsSprite sprite, Color color, string pattern = null)
	{
		SsPart[] parts = sprite.GetParts();

		if (parts == null) return;

		for (int n = 0; n < parts.Length; n++)
		{
			// A null pattern tints every part; otherwise only parts whose resource name contains
			// the substring.
			if (pattern == null || parts[n]._res.Name.Contains(pattern))
			{
				SetSsPartBlendColor(parts[n], color);
			}
		}
	}

	public static void SetSsPartBlendColor(SsPart part, Color color)
	{
		SsColorRef	colorRef = new SsColorRef();

		// Scaling truncates rather than rounds, so 0.5 becomes 127 and 1.0 becomes 255.
		colorRef.R = (byte)(255 * color.r);
		colorRef.G = (byte)(255 * color.g);
		colorRef.B = (byte)(255 * color.b);
		colorRef.A = (byte)(255 * color.a);

		if (part._res.PartsColValues == null)
		{
			Debug.LogWarning("Color blend key is not found.");
			return;
		}

		// 全てのカラーアニメに色を適用するようにする
		for (int colorAnime = 0; colorAnime < part._res.PartsColValues.Length; colorAnime++)
		{
			SsColorBlendAttrValue	attrRef = part._res.PartsColValues[colorAnime];
			SsColorBlendKeyValue			data;
			
			// An index of -1 means the value is stored inline; any other index points into the
			// part's shared key table.
			if (attrRef.RefKeyIndex != -1)
			{
				data = part._res.PartsColKeys[attrRef.RefKeyIndex].Value;
			}
			else
			{
				data = attrRef.Value;
			}
			
			// Only the first colour entry's RGB is written, so each colour animation keeps its own
			// alpha.
			data.Colors[0].R = colorRef.R;
			data.Colors[0].G = colorRef.G;
			data.Colors[0].B = colorRef.B;
		}
	}

	public static float Round(float number)
	{
		// Rounds half up: floor of the fraction times two adds 1 when the fraction is at least
		// 0.5, so 2.5 gives 3, 2.49 gives 2 and -1.5 gives -1.
		int ival = (int)Mathf.Floor(number);
		return (float)(ival + Mathf.Floor((number - ival) * 2));
	}

}
