/*
 * Runs one modal alert popup that can be a notification, a yes/no prompt or a loading view,
 * animates it in and out, and then destroys it. A caller first picks one Set*View method, which
 * records the view type, the message layout and the target object and method name for callbacks,
 * and then calls Show. A button press records which button was pressed and calls Hide. When the
 * shrink tween ends, DidHide uses that record and the view type to message the right target and
 * destroys the whole view.
 */
using UnityEngine;

public class AlertViewController : MonoBehaviour {
	public UISysFontLabel	title;
	public UISysFontLabel	label;
	
	AlertViewType type;
	
	public GameObject 	viewParent;
	
	public GameObject 	  notificationButton;
	public GameObject 	  yesButton;
	public GameObject 	  noButton;
	public GameObject 	  loadingIndicator;
	
	public GameObject	  messageLeftPivot;
	public GameObject	  messageCenterPivot;
	
	public GameObject	  bg;
	public GameObject	  viewPivot;
	
	/// <summary>
	/// Set by the button handlers just before Hide runs; DidHide reads it later to choose which
	/// target to notify.
	/// </summary>
	public AlertViewButtonType	lastPressedButtonType;
	
	private GameObject yesTarget;
	private GameObject noTarget;
	private GameObject notificationTarget;
	private GameObject loadingTarget;
	
	/// <summary>
	/// Each callback is a method name passed to SendMessage on its matching target object.
	/// </summary>
	private string notificationCallBack;
	private string yesCallBack;
	private string noCallBack;
	private string loadingCallBack;

	/// <summary>
	/// Copied from Hide's argument so that DidHide, which runs only when the tween finishes, knows
	/// whether to send callbacks.
	/// </summary>
	bool sendCallBack;
	
	/// <summary>
	/// Starts with every button and the loading indicator off, so each Set*View method turns on
	/// only the controls its own view needs.
	/// </summary>
	void Awake(){
	  notificationButton.SetActive(false);
	  yesButton.SetActive(false);
	  noButton.SetActive(false);
	  loadingIndicator.SetActive(false);	
	}
	
	/// <summary>
	/// Scales the panel from zero to full size over 0.25 seconds with easeOutBack and fades the
	/// background alpha from 0 to 0.7; iTween calls DidShow on this object when the scale ends.
	/// </summary>
	public void Show(){
	  viewPivot.transform.localScale = Vector3.zero;
	  iTween.ScaleTo(viewPivot, iTween.Hash("islocal", true, "scale", Vector3.one, "time", 0.25f, "oncomplete", "DidShow", "oncompletetarget", this.gameObject, "easetype", iTween.EaseType.easeOutBack));
		
	  TweenAlpha bAlpha = bg.GetComponent<TweenAlpha>();
	  bAlpha.Reset();
		
	  bg.GetComponent<UISprite>().color = new Color(1,1,1,0);
	  bAlpha.enabled = true;
	  bAlpha.from = 0f;
	  bAlpha.to   = 0.7f;
	  // Each call to Show or Hide pushes the background one more unit along local z.
	  bg.transform.localPosition += new Vector3(0,0,1);
	}
	
	void DidShow(){
	}
	
	/// <summary>
	/// Reverses Show: the panel shrinks to zero and the background fades from 0.7 to 0. The view is
	/// destroyed only in DidHide, once the scale tween completes.
	/// </summary>
	public void Hide(bool sendCallBack = true){
	  this.sendCallBack = sendCallBack;
	  iTween.ScaleTo(viewPivot, iTween.Hash("islocal", true, "scale", Vector3.zero, "time", 0.25f, "oncomplete", "DidHide", "oncompletetarget", this.gameObject, "easetype", iTween.EaseType.easeInBack));
		
	  TweenAlpha bAlpha = bg.GetComponent<TweenAlpha>();
	  bAlpha.Reset();
		
	  bg.GetComponent<UISprite>().color = new Color(1,1,1,0.7f);
	  bAlpha.enabled = true;
	  bAlpha.from = 0.7f;
	  bAlpha.to   = 0f;
	  bg.transform.localPosition += new Vector3(0,0,1);
	}
	
	/// <summary>
	/// SendMessage with DontRequireReceiver skips a target that lacks the named method without an
	/// error. A Loading view also messages its loading target, whatever button was recorded.
	/// Messages go out before Destroy, so receivers still find the view alive.
	/// </summary>
	void DidHide(){
	  if(sendCallBack){
	    switch(lastPressedButtonType){
	      case AlertViewButtonType.Yes:
	      if(yesTarget){
	        yesTarget.SendMessage(yesCallBack, SendMessageOptions.DontRequireReceiver);
	      }	
	      break;
			
	      case AlertViewButtonType.No:
	      if(noTarget){
	        noTarget.SendMessage(noCallBack, SendMessageOptions.DontRequireReceiver);
	      }
	      break;
			
	      case AlertViewButtonType.Confirm:
	      if(notificationTarget){
	        notificationTarget.SendMessage(notificationCallBack, SendMessageOptions.DontRequireReceiver);
	      } 	
	      break;
	    }
			
	    if(type == AlertViewType.Loading && loadingTarget != null){
	      loadingTarget.SendMessage(loadingCallBack, SendMessageOptions.DontRequireReceiver);
	    }
	  }
		
	  GameObject.Destroy(viewParent.gameObject);
	}
	
	/// <summary>
	/// Here type is the message alignment and hides the view-type field; any value other than
	/// Center gets the left layout.
	/// </summary>
	void SetMessage(string title, string message, MessageAlignmentType type = MessageAlignmentType.Left){
	  label.Text = message;
      this.title.Text = title;
		
	  switch(type){
	    default:
	    case MessageAlignmentType.Left:
	    label.transform.localPosition = messageLeftPivot.transform.localPosition;
	    label.pivot = UIWidget.Pivot.TopLeft;
	    label.Alignment = SysFont.Alignment.LEFT;
	    break;
			
	    case MessageAlignmentType.Center:
	    label.transform.localPosition = messageCenterPivot.transform.localPosition;
	    label.pivot = UIWidget.Pivot.Top;
	    label.Alignment = SysFont.Alignment.CENTER;
	    break;
	  }
	}

	
	/// <summary>
	/// Passes a null target, so DidHide sends nothing when this notification closes.
	/// </summary>
	public void SetNotificationView(string title, string message, string yesButtonMsg, MessageAlignmentType type = MessageAlignmentType.Left)
	{
	    SetNotificationView(title, message, yesButtonMsg, null, string.Empty, type);
	}
	
	/// <summary>
	/// this.type is the view type, while the bare type argument is the alignment handed to
	/// SetMessage.
	/// </summary>
	public void SetNotificationView(string title, string message, string yesButtonMsg, GameObject target, string callBack, MessageAlignmentType type = MessageAlignmentType.Left){
	  this.type = AlertViewType.Notification;
	  this.notificationTarget = target;
	  this.notificationCallBack = callBack;
	  SetMessage(title, message, type);
	  notificationButton.SetActive(true);
	}
	
	/// <summary>
	/// Plays the open sound, then fills the message and both button labels; each label is the first
	/// UISysFontLabel found under its button.
	/// </summary>
	public void SetYesNoView(string title, string message, string yesButtonMsg, string yesCallBack, GameObject yesTarget, string noButtonMsg, string noCallBack, GameObject noTarget, MessageAlignmentType type = MessageAlignmentType.Left){
	  AudioManager.GetInstance().PlaySE("OpenAlertView",new Vector3(0,0,0));
	  this.type = AlertViewType.YesNo;

	  SetMessage(title, message, type);
	  this.yesTarget = yesTarget;
	  this.noTarget  = noTarget;
		
	  this.yesCallBack = yesCallBack;
	  this.noCallBack  = noCallBack;
		
	  yesButton.SetActive(true);
	  noButton.SetActive(true);
		
	  yesButton.GetComponentInChildren<UISysFontLabel>().Text = yesButtonMsg;
	  noButton.GetComponentInChildren<UISysFontLabel>().Text  = noButtonMsg;
	}

	//ローディングの回転
	void Update() {
		if(loadingIndicator.activeSelf){
		  loadingIndicator.transform.Rotate(Vector3.forward, -0.1f);
	    }
	}
	
	//ローディングの表示
	public void SetLoadingView(string title, string message, string callBack, GameObject Target, MessageAlignmentType type = MessageAlignmentType.Left){
	  AudioManager.GetInstance().PlaySE("OnPressButton",new Vector3(0,0,0));	  
	  loadingIndicator.SetActive(true);	
	  this.type = AlertViewType.Loading;
		
	  SetMessage(title, message, type);
	  this.loadingTarget   = Target;
	  this.loadingCallBack = callBack;
	}
	
	//ボタンを押した時
	void OnPressNotificationButton(){
	  lastPressedButtonType = AlertViewButtonType.Confirm;
	  Hide();
	}
	
	void OnPressYesButton(){
	  lastPressedButtonType = AlertViewButtonType.Yes;
	  Hide();
	}
	
	void OnPressNoButton(){
	  lastPressedButtonType = AlertViewButtonType.No;
	  Hide();
	}
}
