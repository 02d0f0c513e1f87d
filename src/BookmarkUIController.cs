/*
 * Keeps a row of tab buttons made from a prefab and laid out by a grid. The tab at defaultTabIndex
 * is highlighted when tabs are added, at Start and on reset. Presses come in through the method
 * name "DidPressTab", which highlights the pressed tab and reports its index through
 * didPressTabDelegate. Show turns the GameObject on before the base animation, and Hide turns it
 * off only after the base animation ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class BookmarkUIController			: GameUIController
{
	// ----------------------------------------------------------------------------
	// event
	// ----------------------------------------------------------------------------
	public System.Action<int> didPressTabDelegate;

	// ----------------------------------------------------------------------------
	// serialized properties
	// ----------------------------------------------------------------------------
	[SerializeField]
	private GameObject tabButtonPrefab;
	[SerializeField]
	private UIGrid tabButtonGrid;

	// ----------------------------------------------------------------------------
	// properties
	// ----------------------------------------------------------------------------
	private List<GameUITabButton> tabButtons;

	/// <summary>
	/// The tab highlighted when added, at Start and by ResetTabs; an out-of-range value leaves
	/// every tab inactive.
	/// </summary>
	[SerializeField]
	private int defaultTabIndex;

	// ----------------------------------------------------------------------------
	// built-in events
	// ----------------------------------------------------------------------------
	void Awake()
	{
		// The list is created in Awake, so ClearTabs and AddTab work before Start runs.
		tabButtons = new List<GameUITabButton>();
	}

	void Start()
	{
		ActivateTabAtIndex(defaultTabIndex, true);
	}

	// ----------------------------------------------------------------------------
	// override methods about animation
	// ----------------------------------------------------------------------------
	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		// Hide leaves the object inactive, so it must be active again before the base show.
		gameObject.SetActive(true);
		base.Show(animated, didFinishDelegate);
	}

	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		base.Hide(animated, () => {
			gameObject.SetActive(false);
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
	}

	// ----------------------------------------------------------------------------
	// methods for initializing
	// ----------------------------------------------------------------------------
	public void AddTab(string text)
	{
		GameObject tabButtonObject = Instantiate(tabButtonPrefab) as GameObject;
		tabButtonObject.transform.parent = tabButtonGrid.transform;
		// Keeps the prefab's own scale rather than resetting it to one; the grid repositions on
		// its next update.
		tabButtonObject.transform.localScale = tabButtonPrefab.transform.localScale;
		tabButtonObject.transform.localPosition = Vector3.zero;
		tabButtonGrid.repositionNow = true;

		// attach callback method
		GameUITabButton tabButton = tabButtonObject.GetComponent<GameUITabButton>();
		tabButton.SetTextLabel(text);
		// The callback is found by name, so it must match the private DidPressTab method.
		tabButton.SetCallback(gameObject, "DidPressTab");

		// The count before this tab is added is its index, so only the default tab starts active.
		if(tabButtons.Count == defaultTabIndex)
		{
			tabButton.Activate(false);
		}
		else
		{
			tabButton.Deactivate(false);
		}

		tabButtons.Add(tabButton);
	}

	public void ClearTabs()
	{
		// Detaches first so the grid is empty at once, then destroys each tracked button.
		tabButtonGrid.transform.DetachChildren();
		foreach(GameUITabButton button in tabButtons)
		{
			DestroyImmediate(button.gameObject);
		}
		tabButtons.Clear();
	}

	public void ResetTabs()
	{
		ActivateTabAtIndex(defaultTabIndex, false);
	}

	// ----------------------------------------------------------------------------
	// private methods
	// ----------------------------------------------------------------------------
	private void ActivateTabAtIndex(int index, bool animated = true)
	{
		for(int i = 0; i < tabButtons.Count; ++i)
		{
			if(i == index)
			{
				tabButtons[i].Activate(animated);
			}
			else
			{
				tabButtons[i].Deactivate(animated);
			}
		}
	}

	private int GetIndexOfTab(GameUITabButton tabButton)
	{
		for(int i = 0; i < tabButtons.Count; ++i)
		{
			if(tabButtons[i] == tabButton)
			{
				return i;
			}
		}
		// -1 passed on to ActivateTabAtIndex leaves every tab inactive.
		return -1;
	}

	// ----------------------------------------------------------------------------
	// event methods
	// ----------------------------------------------------------------------------
	private void DidPressTab(GameObject sender)
	{
		GameUITabButton button = sender.GetComponent<GameUITabButton>();
		// Pressing the tab that is already active does nothing: no sound and no delegate call.
		if(button == null || button.IsActive()) return;

		if(AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("CardDragEnd", 1.0F, 1.0F, 0.0F, 0.0F);
		}

		int index = GetIndexOfTab(button);

		ActivateTabAtIndex(index);

		if(didPressTabDelegate != null) {
			didPressTabDelegate(index);
		}
	}
}
