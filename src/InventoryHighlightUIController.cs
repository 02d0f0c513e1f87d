/*
 * Moves a highlight overlay onto a chosen object, records that object as the current selection,
 * and toggles optional remove and leader buttons. Hide clears the selection and deactivates the
 * overlay. The remove and leader press handlers play a confirm sound, then invoke their callback
 * once and clear it, so callers must assign a new callback before each press.
 */
using System;
using UnityEngine;

public class InventoryHighlightUIController : MonoBehaviour
{
    [SerializeField]
    private GameObject removeButton;

    [SerializeField]
    private GameObject leaderButton;

    public Action didPressRemoveButtonDelegate;
    public Action didPressLeaderButtonDelegate;

    public GameObject mCurrentSelectedObject;

    // Use this for initialization
    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {
	}

    void OnClick(){
    }
    
    public void ShowOnObject(GameObject obj, bool withRemoveButton=false, bool withLeaderButton=false){
        mCurrentSelectedObject = obj;
        // The overlay takes the object's position, offset 0.01 along z so it does not sit at
        // exactly the same depth as the object.
        this.transform.position = new Vector3( obj.transform.position.x, 
                                               obj.transform.position.y,
                                               obj.transform.position.z - 0.01f);
        gameObject.SetActive(true);
        
        // Both button references are optional; a missing one is skipped instead of throwing.
        if(removeButton != null){
            removeButton.SetActive(withRemoveButton);
        }
        
        if(leaderButton != null){
            leaderButton.SetActive(withLeaderButton);
        }
    }
    
    public void Hide(){
        mCurrentSelectedObject = null;
        gameObject.SetActive(false);
    }
    
    public GameObject GetSelectedObject(){
        return mCurrentSelectedObject;
    }
    
    private void DidPressRemoveButton(){
        if(AudioManager.GetInstance() != null){
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);
        }

        if(didPressRemoveButtonDelegate != null){
            didPressRemoveButtonDelegate();
            // Cleared after firing, so a second press does nothing until a new callback is
            // assigned.
            didPressRemoveButtonDelegate = null;
        }        
    }
    
    private void DidPressLeaderButton(){
        if(AudioManager.GetInstance() != null){
            AudioManager.GetInstance().PlaySE("MenuConfirm", 1.0f, 1.0f, 0.0f, 0.0f);

        }

        if(didPressLeaderButtonDelegate != null){
            didPressLeaderButtonDelegate();
            didPressLeaderButtonDelegate = null;
        }
    }
}
