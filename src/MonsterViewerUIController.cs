/*
 * Wraps the inventory viewer: a scroll controller holding card objects, its grid, a count label,
 * and type, sort and filter buttons. Content calls pass straight to the scroll controller. Button
 * presses reach owners through the public delegates, each checked for null before it is invoked.
 * Start calls Init, which lays out the view and hides it without animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class MonsterViewerUIController : GameUIController
{
    [SerializeField]
    private MonsterDeck monsterDeck;

    [SerializeField]
    private ScrollUIBaseController scrollController;

    [SerializeField]
    private UIGrid scrollViewGrid;

    [SerializeField]
    private GameUIButton typeButton;
    
    [SerializeField]
    private GameUIButton sortButton;
    
    [SerializeField]
    private GameUIButton filterButton;
    
    [SerializeField]
    private UISysFontLabel countLabelText;

    [SerializeField]
    private GameObject sortFilterUI;

    public System.Action didPressTypeButtonDelegate;
    public System.Action<int> didSelectSortButtonDelegate;
    public System.Action didPressSortButtonDelegate;
    public System.Action didPressFilterButtonDelegate;

	public UIGrid GetContentsGrid()
	{
		return this.scrollViewGrid;
	}

	public void SetScrollRegion(GameObject topLeft, GameObject bottomRight)
	{
		this.scrollController.SetClipArea(topLeft, bottomRight);
	}

	public void SetScrollInset(GameObject topInset, GameObject bottomInset)
	{
		this.scrollController.SetScrollInset(topInset, bottomInset);
	}

	public void SetSortFilterUI(GameObject sortFilter)
	{
		// Only the local position is copied from the given object; its rotation, scale and parent
		// are left unchanged.
		this.sortFilterUI.transform.localPosition = sortFilter.transform.localPosition;
	}

	public ScrollUIBaseController ScrollController()
	{
		return this.scrollController;
	}

    public void SetNumContents(int num)
    {
        this.scrollController.SetNumContents(num);
    }
    
	public void Init()
	{
	    Debug.Log("MonsterLibUIController : Init()");
        this.InitializeLayout();
        // A null callback makes HideContents skip its item clearing, so the scroll items are kept
        // at startup.
        this.HideContents(false, null);
	}

	private void Start()
	{
        Init();
	}

    private void DidFinish()
    {
    }
    
    public void ShowContents(bool animated = true, System.Action didFinishDelegate = null)
    {
        this.Show(animated, didFinishDelegate);
    }
    
    public void HideContents(bool animated = true, System.Action didFinishDelegate = null)
    {
        // Scroll items are cleared only when a callback is supplied, just before that callback
        // runs. A call with no callback hides the view but leaves its items in place.
        this.Hide(animated, () =>
        {
            if (didFinishDelegate != null)
            {
                this.scrollController.ClearItemAll();
                didFinishDelegate();
            }
        });
    }
    
    private void DidPressTypeButton()
    {
        if (this.didPressTypeButtonDelegate != null)
        {
            this.didPressTypeButtonDelegate();
        }
    }

	public void EnableTypeButton(bool isEnabled)
	{
		// Disabling turns off the button's collider and also hides its ChooseArrow child when the
		// button has one.
		this.typeButton.collider.enabled = isEnabled;
        Transform chooseArrow = this.typeButton.gameObject.transform.FindChild("ChooseArrow");
        if (chooseArrow != null)
        {
            chooseArrow.gameObject.SetActive(isEnabled);
        }
	}

	public void SetTypeButtonLabel(string text)
	{
		// Passing true includes inactive children, so every label under the button gets the text.
		foreach (UISysFontLabel current in this.typeButton.GetComponentsInChildren<UISysFontLabel>(true))
		{
			current.Text = text;
		}
	}

	public void EnableSortButton(bool isEnabled)
	{
		this.sortButton.SetIsEnabled(isEnabled);
	}

	public void SetSortButtonLabel(string text)
	{
		foreach (UISysFontLabel current in this.sortButton.GetComponentsInChildren<UISysFontLabel>(true))
		{
			current.Text = text;
		}
	}

	public void SetOnFilterButton(bool isFilterOn)
	{
		// The filter button needs a child with exactly this name. Without it, FindChild returns
		// null and reading gameObject throws.
		GameObject gameObject = this.filterButton.transform.FindChild("CustomSlicedSprite (FilterON)").gameObject;
		gameObject.SetActive(isFilterOn);
	}
	
	private void DidPressSortButton()
	{
		if (this.didPressSortButtonDelegate != null)
		{
			this.didPressSortButtonDelegate();
		}
	}

	private void DidPressFilterButton()
	{
		if (this.didPressFilterButtonDelegate != null)
		{
			this.didPressFilterButtonDelegate();
		}
	}
    
	private void OnDestroy()
	{
	}

	private void OnClick()
	{
        Debug.Log("MonsterLibUIController : OnClick()");
	}
    
    private void Update()
    {
    }
    
    public void AddContents(List<GameObject> items)
    {
        foreach (GameObject item in items)
        {
            this.scrollController.AddItem(item);
        }
        // Redraws once after all items are added. AddContent does not redraw, so callers adding
        // items one at a time must call RedrawContents themselves.
        this.scrollController.RedrawContents();
    }
    
    public void RedrawContents()
    {
        this.scrollController.RedrawContents();
    }

    public void AddContent(GameObject item)
    {
        this.scrollController.AddItem(item);
    }

    public void ClearContents()
    {
        // Unlike HideContents, this also calls Reset on the scroll controller after clearing the
        // items.
        this.scrollController.ClearItemAll();
        this.scrollController.Reset();
    }

	public void SetContentsCount(string text)
	{
		this.countLabelText.Text = text;
	}
}
