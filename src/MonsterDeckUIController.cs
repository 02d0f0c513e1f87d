/*
 * Sets up the shared box viewer for deck editing. Show sets the title, raises a Lua event, and
 * points the viewer at this screen's scroll and sort-filter objects before the base show runs.
 * Hide moves the inventory highlight back under this object. It then clears the viewer once its
 * contents are hidden.
 */
using System;
using UnityEngine;


public class MonsterDeckUIController : MonsterNewBoxUIController
{
	[SerializeField]
	protected GameObject scrollTopLeft;
	[SerializeField]
	protected GameObject scrollBottomRight;
	[SerializeField]
	protected GameObject scrollTopInset;
	[SerializeField]
	protected GameObject scrollBottomInset;
	[SerializeField]
	protected GameObject sortFilterUI;

	private void Start() { }
	private void Update() { }

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		// The setup runs inside a zero-second delay action rather than inline, and
		// didFinishDelegate reaches base.Show only from inside that callback.
		QUABERENActionDelay.Action(0.0f).Play(() =>
		{
			navigationUI.SetTitle("デッキ編成");
			navigationUI.ShowTitle(animated);
			PLLuaManager.GetInstance().RaiseEvent("OnEnterEditMonsters", new object[0]);
			viewerUI.SetScrollRegion(this.scrollTopLeft, this.scrollBottomRight);
			viewerUI.SetScrollInset(this.scrollTopInset, this.scrollBottomInset);
			viewerUI.SetSortFilterUI(this.sortFilterUI);
			viewerUI.EnableTypeButton(false);
			base.Show(animated, didFinishDelegate);
		});
	}

	public override void Hide(bool animated, Action didFinishDelegate = null)
	{
		// Uses an exact type comparison, so a subclass of MonsterNewTabUIController skips the
		// highlight hiding and reparenting.
		if(navigationUI != null && navigationUI.GetType() == typeof(MonsterNewTabUIController))
		{
			var inventoryUI = ((MonsterNewTabUIController)navigationUI).GetInventoryHighlightUI();
			inventoryUI.Hide();
			inventoryUI.transform.parent = this.gameObject.transform;
		}

		viewerUI.HideContents(animated, () =>
		{
			viewerUI.ClearContents();
			if(didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		});
		base.Hide(animated, didFinishDelegate);
	}
}
