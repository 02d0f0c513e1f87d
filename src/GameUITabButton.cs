/*
 * A tab button that slides its content and tints itself. Activate moves the content to its local
 * origin and turns it white. Deactivate moves it to inactiveOffset and tints it inactiveColor.
 * Each does this either over 0.15 seconds with ease-out or instantly. Both stop any running
 * animation first, so the last call decides the end state. isActive changes immediately, not when
 * the animation ends.
 */
using UnityEngine;

public class GameUITabButton : GameUIButton
{
	[SerializeField]
	private GameObject content;

	[SerializeField]
	private Vector3 inactiveOffset = new Vector3(0.0f, -4.0f, 0.0f);
	[SerializeField]
	private Color inactiveColor = Color.gray;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	private bool isActive;
	private QUABERENAction activatingAnimation;

	public void Activate(bool animated = true)
	{
		// Stopping and clearing first prevents an older tween from finishing after the new state
		// is set.
		if( activatingAnimation != null )
		{
			activatingAnimation.Stop();
			activatingAnimation = null;
		}

		isActive = true;

		if( animated )
		{
			float duration = 0.15f;

			activatingAnimation = QUABERENActionSet.Action(
					QUABERENActioniTween.Action( content,
						"MoveTo",
						"time", duration,
						"position", Vector3.zero,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutQuint )

					,QUABERENActionNGUITweenColorRecursive.ActionTo( gameObject, duration, Color.white )
				);
			// The reference is dropped on completion so a later call has nothing left to stop.
			activatingAnimation.Play( delegate {
				activatingAnimation = null;
			} );
		}
		else
		{
			content.transform.localPosition = Vector3.zero;
			GameUIUtility.SetColorRecursively( gameObject, Color.white );
		}
	}

	public void Deactivate(bool animated = true)
	{
		if( activatingAnimation != null )
		{
			activatingAnimation.Stop();
			activatingAnimation = null;
		}

		isActive = false;

		if( animated )
		{
			float duration = 0.15f;

			activatingAnimation = QUABERENActionSet.Action(
					QUABERENActioniTween.Action( content,
						"MoveTo",
						"time", duration,
						"position", inactiveOffset,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutQuint )

					,QUABERENActionNGUITweenColorRecursive.ActionTo( gameObject, duration, inactiveColor )
				);
			activatingAnimation.Play( delegate {
				activatingAnimation = null;
			} );
		}
		else
		{
			// The instant path snaps position and colour; no tween is created.
			content.transform.localPosition = inactiveOffset;
			GameUIUtility.SetColorRecursively( gameObject, inactiveColor );
		}
	}

	public bool IsActive()
	{
		return isActive;
	}
}
