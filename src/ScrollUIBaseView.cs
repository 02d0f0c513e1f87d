/*
 * Decides whether a touch on this panel drags the panel or goes to the object under it. A press on
 * empty space drags the panel at once. A press on an object waits in Detecting: moving
 * detectionDistance starts a panel drag, and holding past detectionTimeLimit hands the press,
 * later drags and the release to that object.
 */
using UnityEngine;

public class ScrollUIBaseView : MonoBehaviour
{
	private float detectingTime;
	private float detectionLimit;

	[SerializeField]
	public float detectionTimeLimit = 0.3f;
	[SerializeField]
	public float detectionDistance = 40f;


	private enum Step
	{
		None,
		Detecting,
		ObjectTracking,
		Dragging,
	}
	Step step;

	void Start()
	{
	}

	void Notify(GameObject go, string funcName, object obj) 
	{
		if (go != null) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	void Update ()
	{
		switch(step)
		{
			case Step.Detecting:
			{
				detectingTime+= Time.deltaTime;
				// If there is no hovered object when the hold timeout passes, the step stays
				// Detecting.
				if(detectingTime > detectionTimeLimit)
				{
					Debug.Log("Off ScrollUIBaseView !");
					if (hoveredObject != null)
					{
						var panel = GetComponent<UIDraggablePanel>();
						panel.Press(false);
						Notify(hoveredObject, "OnPress", true);
						step = Step.ObjectTracking;
					}
				}
			}
			break;
			
			case Step.ObjectTracking:
			break;

			case Step.Dragging:
			break;
		}
	}

	private bool isDragging;
	private Vector2 swipedDelta;

	void OnPress(bool pressed)
	{
		Debug.Log("ScrollUIBaseView::OnPress()<-" + pressed);
		if (pressed)
		{
			// The panel's own collider is switched off during the raycast so the hit reports the
			// object beneath it.
			collider.enabled = false;
			hoveredObject = UICamera.Raycast(Input.mousePosition, ref UICamera.lastHit) ? UICamera.lastHit.collider.gameObject : null;
			collider.enabled = true;

			if (hoveredObject == null)
			{
				step = Step.Dragging;
				var panel = GetComponent<UIDraggablePanel>();
				panel.Press(pressed);
			}
			else
			{
				step = Step.Detecting;
				detectingTime = 0;
				swipedDelta = Vector2.zero;
			}
		}
		else
		{
			switch(step)
			{
				case Step.Detecting:
				{
					// A release while still detecting counts as a tap, so the object gets a press
					// and a release together.
					Notify(hoveredObject, "OnPress", true);
					Notify(hoveredObject, "OnPress", false);
				}
				break;

				case Step.ObjectTracking:
				{
					Notify(hoveredObject, "OnPress", false);
				}
				break;

				case Step.Dragging:
				{
					var panel = GetComponent<UIDraggablePanel>();
					panel.Press(pressed);
				}
				break;
			}

			step = Step.None;

		}
	}

	void OnDrag(Vector2 delta)
	{
		Debug.Log("ScrollUIBaseView::OnPress()");
		switch(step)
		{
			case Step.Detecting:
			{
				// Drag deltas add up while detecting: (30, 0) then (0, 30) gives a magnitude of
				// about 42.4, which passes the default of 40.
				swipedDelta += delta;
				if (swipedDelta.magnitude >= detectionDistance)
				{
					var panel = GetComponent<UIDraggablePanel>();
					panel.Press(true);
					step = Step.Dragging;
				}
			}
			break;

			case Step.Dragging:
			{
				var panel = GetComponent<UIDraggablePanel>();
				panel.Drag(delta);
			}
			break;

			case Step.ObjectTracking:
			{
				Notify(hoveredObject, "OnDrag", delta);
			}
			break;
		}
	}

	void OnScroll(float delta)
	{
		var panel = GetComponent<UIDraggablePanel>();
		panel.Scroll(delta);
	}

	private GameObject hoveredObject;

}
