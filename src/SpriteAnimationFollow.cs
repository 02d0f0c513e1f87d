/*
 * Keeps this object at the world position of a named part of a sprite animation. In each Update it
 * finds the container by name if none is assigned, then searches the container's SsSprite children
 * for the part. It caches the transform created for the first match and copies that transform's
 * position.
 */
using UnityEngine;

public class SpriteAnimationFollow : MonoBehaviour
{
	[SerializeField] private GameObject targetContainer;
	[SerializeField] private string targetContainerName;
	[SerializeField] private string partName;

	private Transform partTransform;
	
	void Start ()
	{
	
	}
	
	void Update ()
	{
		if (targetContainer == null && !string.IsNullOrEmpty(targetContainerName))
		{
			targetContainer = GameObject.Find(targetContainerName);
			Debug.Log(targetContainer);
		}
		
		// The search repeats every frame until a part is found.
		if (partTransform == null && targetContainer != null && !string.IsNullOrEmpty(partName))
		{
			SsSprite[] sprites = targetContainer.GetComponentsInChildren<SsSprite>();
			foreach(var sprite in sprites)
			{
				if (sprite != null)
				{
					var part = sprite.GetPart(partName);
					if (part != null)
					{
						partTransform = part.CreateTransform();
						break;
					}
				}
			}
		}
		
		if (partTransform != null)
		{
			this.transform.position = partTransform.position;
		}
	}
}
