/*
 * Spawns a tap effect prefab under this object wherever a touch begins, or, in the editor, where
 * the left mouse button is pressed. The screen position is converted to UI coordinates with the
 * parent UIRoot. Each effect destroys itself when its sprite animation finishes.
 */
using UnityEngine;

public class TapEffectController : MonoBehaviour
{
	[SerializeField] private GameObject prefab;
	
	private UIRoot uiRoot;
	
	void Start ()
	{
		uiRoot = GameUIUtility.FindComponentInParents<UIRoot>(gameObject);
	}
	
	void Update ()
	{
        // Only the first touch is checked. The mouse path is used only when there are no touches
        // and only in the editor.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
				CreateTapEffectAtPosition((Vector3)touch.position);
			}
		}
		else if (Input.GetMouseButton(0) && Application.isEditor && Input.GetMouseButtonDown(0))
		{
			CreateTapEffectAtPosition(Input.mousePosition);
		}
	}
	
	private void CreateTapEffectAtPosition(Vector3 pos)
	{
		if (!prefab)
		{
			return;
		}
		
		var obj = GameObject.Instantiate(prefab) as GameObject;
		obj.transform.parent = transform;
		obj.transform.localPosition = GameUIUtility.ScreenToUIPoint(pos, uiRoot);
		obj.transform.localScale = prefab.transform.localScale; 
		
		if (AppInfo.isShowTouchLog)
		{
			Debug.Log("currentTouch x:" + obj.transform.localPosition.x + " y:" + obj.transform.localPosition.y);
		}
		
		var sprite = obj.GetComponent<SsSprite>();
		if (sprite)
		{
			sprite.AnimationFinished = (SsSprite sender) => {
				Destroy(sender.gameObject);
			};
		}
	}
}
