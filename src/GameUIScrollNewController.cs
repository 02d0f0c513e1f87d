/*
 * Places an NGUI clipped scroll panel inside a rectangle marked by child objects and moves it from
 * code. Call SetScrollRegion, or SetScrollInset and then SetClipArea, first. This records where
 * the inset markers start, centers the panel and sets its clip size. Layout then places the inset
 * markers using the collider height and isOverSize, picks a start y (clamped from a saved position
 * if one was saved), and scrolls there. Moves from code go through ScrollTo, which stops the drag
 * and spring motion, moves the panel, shifts the clip center and re-enables dragging.
 */
using UnityEngine;

public class GameUIScrollNewController : GameUIController
{
	[SerializeField]
	protected UIPanel scrollView;
	[SerializeField]
	protected float colliderTopMargin;
	[SerializeField]
	protected float colliderBottomMargin;
	[SerializeField]
	protected BoxCollider scrollCollider;
	
	[SerializeField]
	protected GameObject scrollTopInset;
	[SerializeField]
	protected GameObject scrollBottomInset;
	
	protected Vector3 scrollTopInit;
	protected Vector3 scrollBottomInit;
	
	private Vector3 initialPosition;
	
	public float clipTop;
	public float clipBottom;
	public Vector3 centerPosition;
	
	public bool isOverSize;
	
	/// <summary>
	/// Captured by SaveScrollPosition and read only by the next Layout, which then clears
	/// isSavePosition.
	/// </summary>
	private Vector3 saveScrollPosotion;
	private bool isSavePosition;
	
	
	public GameUIScrollNewController ()
	{

	}

	public void SaveScrollPosition()
	{
		saveScrollPosotion = scrollView.transform.localPosition;			
		isSavePosition = true;
	}
	
	public void SetScrollRegion(GameObject region)
	{
		GameObject scrollTopInsetLocal = region.transform.FindChild("ScrollTopInset").transform.gameObject;
		GameObject scrollBottomInsetLocal = region.transform.FindChild("ScrollBottomInset").transform.gameObject;
		
		SetScrollInset( scrollTopInsetLocal,  scrollBottomInsetLocal);
		
		GameObject topLeft = region.transform.FindChild("TopLeft").transform.gameObject;
		GameObject bottomRight = region.transform.FindChild("BottomRight").transform.gameObject;
		
		SetClipArea(topLeft,bottomRight);
	}
	
	public void SetScrollInset(GameObject topInset, GameObject bottomInset)
	{
		scrollTopInit = new Vector3(topInset.transform.localPosition.x,topInset.transform.localPosition.y,topInset.transform.localPosition.z);
		scrollBottomInit = new Vector3(bottomInset.transform.localPosition.x,bottomInset.transform.localPosition.y,bottomInset.transform.localPosition.z);
	}
	
	public void SetClipArea(GameObject topLeft, GameObject bottomRight)
	{
		centerPosition = new Vector3();
		
		// For example, topLeft (-100, 200) and bottomRight (100, -200) give center (0, 0), width
		// 200 and height 400.
		centerPosition = (topLeft.transform.localPosition + bottomRight.transform.localPosition)/2;
		
		scrollView.transform.localPosition = centerPosition;			
		
		float width =  bottomRight.transform.localPosition.x - topLeft.transform.localPosition.x;
		// This is negated because the top-left corner has the larger y, which keeps the height
		// positive.
		float height = -(bottomRight.transform.localPosition.y - topLeft.transform.localPosition.y);
		
		scrollView.clipRange = new Vector4(
			scrollView.transform.localPosition.x,
			scrollView.transform.localPosition.y,
			width,
			height);
	}
	
	public UIPanel ScrollView()
	{
		return scrollView;
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
	
	protected void InitializeClipArea()
	{
	}
		
	protected virtual void Layout()
	{          	
		if (isOverSize)
		{
			//move bottom inset position y
			scrollTopInset.transform.localPosition = new Vector3(scrollTopInit.x, scrollTopInit.y,scrollTopInit.z);
			// When the content is oversize, the bottom inset drops by the full collider height
			// below its recorded y.
			scrollBottomInset.transform.localPosition = new Vector3(scrollBottomInit.x, -scrollCollider.size.y + scrollBottomInit.y,scrollBottomInit.z);
		}
		else
		{
			//resetmove bottom inset position y
			scrollTopInset.transform.localPosition = new Vector3(scrollTopInit.x, scrollTopInit.y,scrollTopInit.z);
			// For example, a collider height of 300 and a top inset y of 20 put the bottom inset
			// at -281.
			scrollBottomInset.transform.localPosition = new Vector3(scrollBottomInit.x, -(scrollCollider.size.y - scrollTopInit.y + 1),scrollBottomInit.z);
		}
		
		initialPosition = scrollView.transform.localPosition;
		// The start y is half the clip height minus the top inset y, so a clip height of 400 and a
		// top y of 20 give 180.
		initialPosition.y = scrollView.clipRange.w/2 - scrollTopInit.y;
		
		if (isSavePosition)
		{
			// A saved position is used only when it lies beyond the start y. It is capped at the
			// collider height minus the start y. With a start of 180 and a height of 1000 the cap
			// is 820, so a saved 500 stays 500 and a saved 900 becomes 820.
			if (initialPosition.y < saveScrollPosotion.y)
			{
				float scrollLimit = scrollCollider.size.y - initialPosition.y;
				if (scrollLimit > saveScrollPosotion.y)
				{
					initialPosition.y = saveScrollPosotion.y;
				}
				else
				{
					initialPosition.y = scrollLimit;
				}
			}
		}
		
		// This is cleared so a saved position affects only one layout.
		isSavePosition = false;
		
		ScrollTo(initialPosition.y);			 
    }
	
	public void EnableScrolling()
	{
		UIDraggablePanel panel = scrollView.GetComponent<UIDraggablePanel>();
		panel.enabled = true;
	}
	
	public void DisableScrolling()
	{
		UIDraggablePanel panel = scrollView.GetComponent<UIDraggablePanel>();
		panel.RestrictWithinBounds(true);
		panel.enabled = false;
		
		//kill automove for emergency
		SpringPanel spring = scrollView.GetComponent<SpringPanel>();
		if (spring != null)
		{
			// Removing the SpringPanel stops any running spring motion, so it cannot pull the
			// panel away from the position set next.
			Destroy(spring);
		}
	}
	
	public void ScrollTo(float y)
	{
		DisableScrolling();
		
		scrollView.transform.localPosition = new Vector3(scrollView.transform.localPosition.x, y, scrollView.transform.localPosition.z);
		
		// The clip center is set to the negated position, so the visible window stays fixed while
		// the content moves under it.
		scrollView.clipRange = new Vector4(-scrollView.transform.localPosition.x,-scrollView.transform.localPosition.y,scrollView.clipRange.z, scrollView.clipRange.w);
		
		EnableScrolling();
	}
	
	public void ScrollAdd(float y)
	{		
		DisableScrolling();
		// Here y is applied as an absolute position, exactly as in ScrollTo.
		scrollView.transform.localPosition = new Vector3(scrollView.transform.localPosition.x, y, scrollView.transform.localPosition.z);
		scrollView.clipRange = new Vector4(-scrollView.transform.localPosition.x,-scrollView.transform.localPosition.y,scrollView.clipRange.z, scrollView.clipRange.w);
		EnableScrolling();
	}
	
	public void Press(bool press)
	{
		UIDraggablePanel panel = scrollView.GetComponent<UIDraggablePanel>();
		panel.Press(press);
	}
	
	public void Drag(Vector2 delta)
	{
		UIDraggablePanel panel = scrollView.GetComponent<UIDraggablePanel>();
		panel.Drag(delta);
	}
	
	public void ResetScroll()
	{
		// InitializeClipArea has an empty body, so this only returns to the start y that the last
		// Layout computed.
		InitializeClipArea();
		ScrollTo(initialPosition.y);
	}
}
