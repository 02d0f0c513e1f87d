/*
 * Rank-up dialog for the result screen. Show plays a rank-up sound, fades the overlay in alongside
 * an optional delay, then fades the window in and scales it from half size, and only after that
 * spawns the rank-up effect prefab as a child. A click on the overlay hides the dialog, destroys
 * that effect and spawns a reward dialog under the ResultUIController passed to Show. The close
 * delegate given to Show is stored and invoked only once HideDialog has deactivated the object.
 */
using UnityEngine;


public class PvpRankUpDialogController : MonoBehaviour
{
	[SerializeField]
	private GameObject window;
	
	[SerializeField]
	private GameObject overlay;

	[SerializeField]
	private GameObject rankUpAnimationPrefab;
	
	[SerializeField]
	private GameObject pvpRewardPrefab;
	
	/// <summary>
	/// Reward dialog instance created on overlay click; it is not tracked or destroyed here.
	/// </summary>
	private GameObject pvpRewardDialogObj;

	/// <summary>
	/// Rank-up effect spawned when Show finishes; destroyed on overlay click.
	/// </summary>
	private GameObject rankUpAnimation;
	//	閉じたあとに行う処理
	private System.Action didCloseDelegate;
	
	private QUABERENAction showingAnimation;

	/// <summary>
	/// Set by Show and needed by the overlay click, which parents the reward dialog under it.
	/// </summary>
	private ResultUIController parentUI;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	public void Show(ResultUIController parent,
	                 bool animated = true,
	                 float delay =0f,
	                 System.Action didFinishDelegate = null,
	                 System.Action closeDelegate = null)
	{
		if(showingAnimation != null){
			showingAnimation.Stop();
		}
		
		AudioManager am = AudioManager.GetInstance();
		if (am != null) {
			// The sound plays immediately, before the delay and the fade-in.
			am.PlaySE("RankUp",1f,1f,0f,0f);
		}

		parentUI = parent;
		didCloseDelegate = closeDelegate;
		if(animated)
		{
			GameUIUtility.SetAlpha(this.overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(this.window, 0.001f);
			this.window.transform.localScale = Vector3.one*0.5f;
			float action_time = 0.3f;
			// With action_time 0.3 each phase lasts 0.15s. The overlay fade runs alongside the
			// delay, so the first phase lasts the longer of the two; for a delay of 0.5 the window
			// starts at 0.5s and finishes at 0.65s.
			showingAnimation = QUABERENActionSequential.Action(
				QUABERENActionDelay.Action(0f),
				QUABERENActionSet.Action(QUABERENActionDelay.Action(delay),
				                    QUABERENActionNGUITweenColorAlpha.Action(this.overlay, action_time/2f, 0.001f, 1f)
				),
				QUABERENActionSet.Action(
					QUABERENActionNGUITweenColorAlphaRecursive.Action(this.window, action_time/2f, 0.001f, 1f),
					QUABERENActioniTween.Action(this.window, "ScaleTo", "time", action_time/2f, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutBack)
				)
			);
			
			showingAnimation.Play(()=>{
				
				// Reparenting keeps the world position, so the prefab's local scale and position
				// are copied back afterwards.
				rankUpAnimation = (GameObject)Instantiate(this.rankUpAnimationPrefab);
				rankUpAnimation.transform.parent = this.gameObject.transform;
				rankUpAnimation.transform.localScale = rankUpAnimationPrefab.transform.localScale;
				rankUpAnimation.transform.localPosition = rankUpAnimationPrefab.transform.localPosition;
				
				if(didFinishDelegate != null)	didFinishDelegate();
			});
		}
		else
		{
			GameUIUtility.SetAlpha(this.overlay, 1f);
			GameUIUtility.SetAlphaRecursively(this.window, 1f);
			this.window.transform.localScale = Vector3.one;
			
			rankUpAnimation = (GameObject)Instantiate(this.rankUpAnimationPrefab);
			rankUpAnimation.transform.parent = this.gameObject.transform;
			rankUpAnimation.transform.localScale = rankUpAnimationPrefab.transform.localScale;
			rankUpAnimation.transform.localPosition = rankUpAnimationPrefab.transform.localPosition;
				
			if(didFinishDelegate != null)	didFinishDelegate();
		}
	}


	public void HideDialog(bool animated)
	{
		if(showingAnimation != null){
			showingAnimation.Stop();
		}
		
		
		// If the dialog is already inactive it returns here, and the close delegate is not called.
		if (! this.gameObject.activeSelf) return;
		if( animated ){
			// Closing takes half as long as either opening phase and does not scale the window.
			float action_time = 0.15f;
			
			showingAnimation = QUABERENActionSet.Action(
				QUABERENActionNGUITweenColorAlpha.ActionTo(this.overlay, action_time, 0.001f),
				QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(this.window, action_time, 0.001f)
			);
			
			showingAnimation.Play(()=>{
				gameObject.SetActive(false);
				if(didCloseDelegate != null)	didCloseDelegate();
			});
		}else{
			gameObject.SetActive(false);
			if(didCloseDelegate != null)	didCloseDelegate();
		}
	}

	//	オーバーレイをクリックすると閉じる
	private void DidPressOverlay(){

		// The reward dialog is created right away, while this dialog is still fading out.
		HideDialog(true);
		if(rankUpAnimation){
			Destroy(rankUpAnimation);
		}
	
		pvpRewardDialogObj = (GameObject)Instantiate(this.pvpRewardPrefab);
		pvpRewardDialogObj.transform.parent = this.parentUI.gameObject.transform;
		pvpRewardDialogObj.transform.localScale = Vector3.one;
		// Negative local z places the reward dialog in front of the parent's other content.
		pvpRewardDialogObj.transform.localPosition = new Vector3(0f,0f,-10);
		PvpRewardDialogController pvpRewardDialog = pvpRewardDialogObj.GetComponent<PvpRewardDialogController>();
		pvpRewardDialog.Show(parentUI);		
	}
}
