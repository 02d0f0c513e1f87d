/*
 * Runs a sort dialog that fades in and out over a grid of option buttons. SetupSortMenu picks the
 * background and how many border slots stay visible. AddSortMenuItem routes each button's click to
 * DidSelectSortButton, where the clicked button's order among the grid children becomes the
 * selected index. Show saves the current selection into saveIndex, so clicking that same option
 * just closes the dialog without calling the delegate.
 */
using UnityEngine;
using System.Collections.Generic;

public class SortDialogUIContoller : GameUIController
{
	private const float fadeDuration = 0.2F;
	
	[SerializeField]
	protected GameObject monsterDefaultBG;
	[SerializeField]
	protected GameObject monsterEncyclopediaBG;
	[SerializeField]
	protected GameObject materialBG;
	[SerializeField]
	protected GameObject border;

	[SerializeField]
	private UIGrid grid;

	private System.Action<int> didEnterDelegate;
	
	public int selectedIndex = 0;
	public int saveIndex = 0;

	private int maxItem = 0;

	void Start()
	{
	}
	
	void Update()
	{
	}

	public override void Show(bool animated, System.Action didFinishDelegate = null)
	{
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("Buckle", 1f, 1f, 0f, 0f);
		}

		// Resets a stale index to 0: for example, index 6 left from a 7-item monster list becomes
		// 0 after a 4-item setup.
		if(selectedIndex>=maxItem)
		{
			selectedIndex = 0;
		}
		this.saveIndex = this.selectedIndex;
		SelectEnableButton(selectedIndex);

		gameObject.SetActive(true);
		// The base show always runs without animation; the fade from nearly see-through to opaque
		// happens here.
		base.Show(false, didFinishDelegate);

		if(animated)
		{
			QUABERENActionNGUITweenColorAlphaRecursive.Action(
				this.gameObject, fadeDuration, 0.001f, 1.0f).Play();
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(
				this.gameObject, 1.0f);
		}
	}
	

	public override void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		if(animated)
		{
			QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(
				this.gameObject, fadeDuration, 0.001f).Play(
				() => 
				{ 
					this.gameObject.SetActive(false); 
					// The base hide, and with it didFinishDelegate, runs only after the fade ends
					// and the object is off.
					base.Hide(false, didFinishDelegate);
				});
		}
		else
		{
			this.gameObject.SetActive(false);
			base.Hide(false, didFinishDelegate);
		}
	}

	public void ClearSortMenu()
	{
		// Children are gathered before detaching and destroying so the enumeration never runs
		// while children are removed.
		List<GameObject> destroyObject = new List<GameObject>();
		
		// やっつける
		foreach(Transform child in grid.transform)
		{
			destroyObject.Add(child.gameObject);
		}
		grid.transform.DetachChildren();

		foreach(GameObject destroy in destroyObject)
		{
			GameObject.DestroyImmediate(destroy);
		}

	}
	public void SetupSortMenu(MonsterBoxType boxType , int numSortItem, System.Action<int> enterDelegate = null )
	{
		monsterDefaultBG.gameObject.SetActive(false);
		monsterEncyclopediaBG.gameObject.SetActive(false);
		materialBG.gameObject.SetActive(false);

		// Monster boxes get 8 slots when exactly 8 items are given and 7 otherwise, and any other
		// box type gets 4. Only the first maxItem border children stay active.
		maxItem = 7; // item
		if(boxType == MonsterBoxType.MONSTER)
		{
			if(numSortItem == 8)
			{
				maxItem = 8; // item
				monsterEncyclopediaBG.gameObject.SetActive(true);
			}
			else
			{
				maxItem = 7; // item
				monsterDefaultBG.gameObject.SetActive(true);
			}
		}
		else
		{
			maxItem = 4; // item
			materialBG.gameObject.SetActive(true);
		}

		int num = 0;
		foreach(Transform child in border.transform)
		{
			child.gameObject.SetActive((num<maxItem));
			num++;
		}
		
		grid.repositionNow = true;

		this.didEnterDelegate = enterDelegate;
	}


	public void AddSortMenuItem(GameObject item)
	{
		item.transform.parent = grid.transform;
		item.transform.localScale = Vector3.one;
		item.transform.localPosition = Vector3.zero;

		GameUIButton button = item.GetComponent<GameUIButton>();

		// The click calls DidSelectSortButton on this object by name.
		button.SetCallback(gameObject, "DidSelectSortButton", null);


	}

	public void DidSelectSortButton(object targetOabject)
	{
		GameObject targetButton = (GameObject)targetOabject;

		int num = 0;
		// The index follows the grid's child order, which matches the order the items were added.
		foreach(Transform child in grid.transform)
		{
			if(targetButton == child.gameObject)
			{
				// index確定処理
				if(this.saveIndex != num)
				{
					// didEnterDelegate is optional; a changed selection is applied whether or not
					// a delegate was passed to SetupSortMenu.
					if(didEnterDelegate != null)
					{
						didEnterDelegate (num);
					}
					this.selectedIndex=num;
					SelectEnableButton(num);
				}

				if (AudioManager.GetInstance() != null)
				{
					AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
				}
				break;
			}
			num++;
		}
		// Hide runs on every click, including when the clicked object is not found among the grid
		// children.
		Hide(true);
	}

	public void DidCancelSortButton(object targetOabject)
	{
		Hide(true);
	}

	private void SelectEnableButton(int index)
	{
		int num = 0;
		foreach(Transform child in grid.transform)
		{
			UICustomSlicedSprite[] sprites = child.GetComponentsInChildren<UICustomSlicedSprite>(true);
			foreach(UICustomSlicedSprite sprite in sprites)
			{
				// Only the child at selectedIndex shows its sprites; those on every other child
				// are hidden, inactive ones included.
				sprite.gameObject.SetActive((this.selectedIndex == num));
			}
			num++;
		}
	}
}
