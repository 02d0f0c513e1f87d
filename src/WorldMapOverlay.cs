/*
 * Keeps a fresh copy of originalContent inside container. Every frame, container follows the world
 * x/y position and the scale of originalContent's parent. Show and Hide fade the object with a
 * recursive alpha tween.
 */
using UnityEngine;

/// <summary>
/// Pairs a continent ID with a pivot object; it is serializable so lists of it can be edited in the
/// inspector.
/// </summary>
[System.Serializable]
public class ContinentButtonPivot
{
	public string continentID;
	public GameObject pivot;
}

public class WorldMapOverlay : GameUIController
{
	[SerializeField] private GameObject container;
	[SerializeField] private GameObject originalContent;

	private ABGAction showingAnimation;

	// Use this for initialization
	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
	}

	/// <summary>
	/// Runs after Update so the parent's movement this frame is already applied. Container keeps
	/// its own z: a parent at (2,3,5) and a container z of 1 give a container at (2,3,1).
	/// </summary>
	private void LateUpdate()
	{
		if ((container.transform.position.x != originalContent.transform.parent.position.x)
		    || (container.transform.position.y != originalContent.transform.parent.position.y))
		{
			var p = originalContent.transform.parent.position;
			p.z = container.transform.position.z;
			container.transform.position = p;
		}

		if (container.transform.localScale != originalContent.transform.parent.localScale)
			container.transform.localScale = originalContent.transform.parent.localScale;
	}

	public void SetUp()
	{
		// Destroy is deferred to the end of the frame, so old copies can be cleared while
		// iterating.
		foreach (var t in container.transform)
		{
			if ((Transform)t == container.transform)
				continue;

			Destroy(((Transform)t).gameObject);
		}

		var content = Instantiate(originalContent) as GameObject;
		content.transform.parent = container.transform;
		content.transform.localScale = Vector3.one;
		content.transform.localPosition = Vector3.zero;
	}

    public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		// The base gets no delegate because this method invokes didFinishDelegate itself once the
		// tween or the immediate path finishes.
		base.Show(animated, null);

		if(showingAnimation != null)
			showingAnimation.Stop();

		gameObject.SetActive(true);
		if (animated) {
			var duration = 0.3f;
			showingAnimation = ABGActionNGUITweenColorAlphaRecursive.Action(gameObject, duration, 1, 0.001f)
				.Play(() => {
					gameObject.SetActive(false);
					if (didFinishDelegate != null)
						didFinishDelegate();
				});
		}
		else {
			gameObject.SetActive(false);
			if (didFinishDelegate != null)
				didFinishDelegate();
		}
	}

    public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		base.Hide(animated, null);

		if(showingAnimation != null)
			showingAnimation.Stop();

		gameObject.SetActive(true);
		if (animated) {
			var duration = 0.3f;
			showingAnimation = ABGActionSet.Action(
				ABGActionNGUITweenColorAlphaRecursive.Action(gameObject, duration, 0.001f, 1))
				.Play(() => {
					gameObject.SetActive(false);
					if (didFinishDelegate != null)
						didFinishDelegate();
				});
		}
		else {
			gameObject.SetActive(false);
			if (didFinishDelegate != null)
				didFinishDelegate();
		}
	}
}
