/*
 * Scales the alpha of every descendant of this object by one shared factor. Each descendant's own
 * alpha, as captured by the last ResetChildren call, is kept as its baseline, and setting alpha
 * writes baseline times factor through QUABERENTweenColor.
 */
using UnityEngine;

public class QUABERENAlpha : MonoBehaviour
{
    private float _alpha;
	
	public float alpha
	{
		get
		{
			return _alpha;
		}
		
		set
		{
	 	   _alpha = value;
		
			if(children != null)
			{
				for(int i = 0 ; i < children.Length ; i ++ )
				{
					if(children[i] == null)
					{
						continue;
					}
					// The object itself is in the array, because GetComponentsInChildren includes
					// it, so it is skipped here.
					if(children[i].gameObject == gameObject)
					{
						continue;
					}
					
					Color color = QUABERENTweenColor.GetColor(children[i].gameObject);
					// A child with baseline 0.8 and alpha 0.5 gets 0.4.
					color.a = childAlphas[i]*_alpha;
					QUABERENTweenColor.SetColor(children[i].gameObject, color);
				}
			}
		}
	}
	
	Transform[] children;
	float[] childAlphas;
	
	void Awake()
	{
		ResetChildren();
	}
	
	void Start()
	{
	}
	
	void Update()
	{
	}
	
	public void ResetChildren()
	{
		children = gameObject.GetComponentsInChildren < Transform >(true);
		
		childAlphas = new float[children.Length];
		for(int i = 0 ; i < children.Length ; i ++ )
		{
			Color color = QUABERENTweenColor.GetColor(children[i].gameObject);
			childAlphas[i] = color.a;
		}
	}
}
