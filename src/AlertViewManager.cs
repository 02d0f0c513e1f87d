/*
 * Static entry point that keeps at most one alert view alive at a time. Each Show method returns
 * at once while a view exists. Otherwise it instantiates the AlertView resource, sets up its
 * controller and calls Show. HideLoadingAlertView starts the controller's hide animation and
 * clears the stored instance.
 */
using UnityEngine;


public class AlertViewManager : MonoBehaviour {
	//アラートビューのインスタンス
    static GameObject alertViewInstance;
	
	/// <summary>
	/// Clears the shared reference when this manager is destroyed, so a later Show call can create
	/// a fresh view.
	/// </summary>
	void OnDestroy () {
	  alertViewInstance = null;
	}
	
	//アラートビューのコントロールを生成
	static AlertViewController GenerateAlertView(AlertViewType type){
	  if(alertViewInstance == null){
        alertViewInstance = GameObject.Instantiate (
			FileUtility.LoadResource("AlertView")) as GameObject;
        AlertViewController controller = alertViewInstance.GetComponentInChildren<AlertViewController>();
        return controller;
      }
	  return null;
	}
	
	//アラートビューを閉じる
	static void HideAlertView(bool sendCallBack = true) {
      if(alertViewInstance != null){
	    alertViewInstance.GetComponentInChildren<AlertViewController>().Hide(sendCallBack);
	    alertViewInstance = null;
	  }
	}
	
	public static void ShowNotificationAlertView(string title, string message, string buttonMsg, MessageAlignmentType type = MessageAlignmentType.Left) {
	  ShowNotificationAlertView(title, message, buttonMsg, null, string.Empty, type);
	}
	
	public static void ShowNotificationAlertView(string title, string message, string buttonMsg, GameObject callBackTarget, string callBack, MessageAlignmentType type = MessageAlignmentType.Left) {
	  if(alertViewInstance != null){
	    return;
	  }
	  AlertViewController controller = GenerateAlertView(AlertViewType.Notification);
	  controller.SetNotificationView(title, message, buttonMsg, callBackTarget, callBack, type);
	  controller.Show();
	}
	
	public static void ShowYesNoAlertView(string title, string message, string yesButtonMsg, string yesCallBack, GameObject yesTarget, string noButtonMsg, string noCallBack, GameObject noTarget, MessageAlignmentType type = MessageAlignmentType.Left) {
	  if(alertViewInstance != null){
	    return;
	  }
	  AlertViewController controller = GenerateAlertView(AlertViewType.YesNo);
	  controller.SetYesNoView(title, message, yesButtonMsg, yesCallBack, yesTarget, noButtonMsg, noCallBack, noTarget, type);
	  controller.Show();
	}
	
	public static void ShowLoadingAlertView(string title, string message, string callBack, GameObject target, MessageAlignmentType type = MessageAlignmentType.Left) {
	  if(alertViewInstance != null){
	    return;
	  }
	  AlertViewController controller = GenerateAlertView(AlertViewType.Loading);
	  controller.SetLoadingView(title, message, callBack, target, MessageAlignmentType.Center);
	  controller.Show();
	}
	
	/// <summary>
	/// Closes whatever alert is current, not only loading views; passing false closes it without
	/// messaging any target.
	/// </summary>
	public static void HideLoadingAlertView(bool sendCallback = true) {
	  HideAlertView(sendCallback);
	}
}
