/*
 * Tweens a color and offers static helpers that push one color into whatever shows a GameObject:
 * QUABERENAlpha, UIWidget, SsSprite part materials and a renderer material with _Color. GetColor
 * reads back the widget or material color, multiplied by any QUABERENAlpha factor. OnUpdate blends
 * from and to on each update and routes the result through SetColor.
 */
using UnityEngine;

public class QUABERENTweenColor : TweenColor
{
	public static void SetSsSpriteMaterialColor(SsSprite sprite, Color color)
	{
		if(sprite != null && sprite.GetParts() != null)
		{
			foreach(SsPart part in sprite.GetParts())
			{
				SetSsPartMaterialColor(part, color);
			}			
		}
	}
	
	public static void SetSsPartMaterialColor(SsPart part, Color color)
	{
		Material material = part.GetMaterial();

		if(material != null)
		{
			material.color = color;
		}
	}

	public static void SetColor(GameObject target, Color color)
	{
		if(target != null)
		{
			QUABERENAlpha alpha = target.GetComponent < QUABERENAlpha >();
			if(alpha != null)
			{
				// Only the alpha channel reaches QUABERENAlpha, which then rescales the object's
				// children.
				alpha.alpha = color.a;
			}
			
			UIWidget widget = target.GetComponent < UIWidget >();
			if(widget != null)
			{
				widget.color = color;
			}
			
			SsSprite sprite = target.GetComponent < SsSprite >();
			if(sprite != null)
			{
				SetSsSpriteMaterialColor(sprite, color);
			}
			
			if(target.renderer != null && target.renderer.material != null && target.renderer.material.HasProperty("_Color"))
			{
				target.renderer.material.color = color;
			}
			
		}
	}
	
	public static Color GetColor(GameObject target)
	{
		if(target != null)
		{
			QUABERENAlpha alpha = target.GetComponent < QUABERENAlpha >();
			
			UIWidget widget = null;
			// The search includes inactive children but keeps only a widget on the target itself.
			foreach(UIWidget component in target.GetComponentsInChildren < UIWidget >(true))
			{
				if(component != null && component.gameObject == target)
				{
					widget = component;
					break;
				}
			}
			if(widget != null)
			{
				if(alpha != null)
				{
					return new Color(widget.color.r, widget.color.g, widget.color.b, widget.color.a * alpha.alpha);
				}
				return widget.color;
			}
			else if(target.renderer != null && target.renderer.material != null && target.renderer.material.HasProperty("_Color"))
			{
				if(alpha != null)
				{
					return new Color(target.renderer.material.color.r, target.renderer.material.color.g, target.renderer.material.color.b, target.renderer.material.color.a * alpha.alpha);
				}
				
				return target.renderer.material.color;
			}
			else if(alpha != null)
			{
				// An object with only QUABERENAlpha reads as white with that factor as its alpha.
				return new Color(1.0f, 1.0f, 1.0f, alpha.alpha);
			}
		}
		
		// A null target, or one with none of these components, reads as opaque white.
		return Color.white;
	}
	
	protected override void OnUpdate(float factor, bool isFinished)
	{
		// Linear blend: from black to white at factor 0.25 gives grey 0.25 on each channel,
		// including alpha.
		Color color = from * (1f - factor) + to * factor;
		this.color = color;
		QUABERENTweenColor.SetColor (gameObject, color);
	}	
	
	public static QUABERENTweenColor Begin(GameObject go, float duration, Color color)
	{
		if(go == null)
		{
			return null;
		}

		// An object whose material lacks _Color is refused, and null is returned, unless it
		// carries both SsSprite and QUABERENAlpha.
		if(go.renderer != null && go.renderer.material != null && go.renderer.material.HasProperty("_Color") == false)
		{
			if(go.GetComponent<SsSprite>() == null || go.GetComponent<QUABERENAlpha>() == null)
			{
				return null;
			}
		}

		QUABERENTweenColor comp = UITweener.Begin< QUABERENTweenColor >(go, duration);
		// The tween starts from the color the object currently shows, QUABERENAlpha factor
		// included.
		comp.from = QUABERENTweenColor.GetColor(go);
		comp.to = color;
	
		return comp;
	}

}
