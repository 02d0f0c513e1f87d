/*
 * Builds a friend-invitation screen for the application's invite campaign and shares it. Show
 * requests an invite code and fills in the code, the invited count, the share title and message,
 * and the optional reward image. It also enables each share button by platform availability, and
 * only then runs the base Show. If the request fails, the screen is not shown and only the finish
 * delegate runs. Layout sizes the frame, background and scroll collider to fit the grid's
 * children. Each share handler plays a sound, shares the stored message through its channel and
 * tracks an analytics event.
 */
using UnityEngine;
using System;

public class InviteFriendViewController : GameUIScrollViewController
{
	[SerializeField]
	private GameUINavigationController navigationUI;

	[SerializeField]
	private GameObject frame;
	
	[SerializeField]
	private GameObject background;
	
	[SerializeField]
	private float backgroundTopMargin;
	
	[SerializeField]
	private float backgroundBottomMargin;
	
	[SerializeField]
	private float frameBorderWidth = 36.0f;
	
	[SerializeField]
	private UIGrid contentsGrid;

	[SerializeField]
	private UISysFontLabel codeLabel;
	
	[SerializeField]
	private UISysFontLabel invitedCountLabel;

	[SerializeField]
	private UITextureWithURL invitationRewardImageTexture;

	[SerializeField]
	private GameUIController twitterButton;

	[SerializeField]
	private GameUIController facebookButton;

	[SerializeField]
	private GameUIController lineButton;
	
	[SerializeField]
	private GameUIController mailButton;
	
	/// <summary>
	/// Filled only in Show's success callback, so until then the share handlers pass null.
	/// </summary>
	private string invitationTitle;

	private string invitationMessage;
	
	void Start()
	{
		// The clip area is set up and laid out at start only when both clip corners are assigned.
		if (this.clipTopLeft != null && this.clipBottomRight != null) {
			this.InitializeClipArea();
			this.Layout();
		}
	}
	
	void Update()
	{
	}

	public override void Show(bool animated, Action didFinishDelegate = null)
	{
		this.navigationUI.SetTitle("友達を招待");
		this.navigationUI.ShowTitle(animated);

        CampaignManager campaignManager = CampaignManager.GetInstance();
        campaignManager.CreateInviteCodeRequest(ApplicationManager.GetInstance().GetInviteCampaignID (),
        		delegate
        {
        	this.SetCode(campaignManager.inviteCode);
			this.SetInvitedCount(campaignManager.inviteCount);
			// The title and body templates receive the code and URL as the named values
			// InvitationCode and InvitationURL.
			this.invitationTitle = TextFormatter.Format(campaignManager.inviteMessageTitle, "InvitationCode", campaignManager.inviteCode, "InvitationURL", campaignManager.inviteURL);
            this.invitationMessage = TextFormatter.Format(campaignManager.inviteMessageBody, "InvitationCode", campaignManager.inviteCode, "InvitationURL", campaignManager.inviteURL);
            // With no image URL, the reward texture is left as it is.
            if (!string.IsNullOrEmpty(campaignManager.inviteImageURL))
			{
					this.SetImage(campaignManager.inviteImageURL);
			}
			// Each button is enabled or disabled by whether its share channel is available on this
			// device.
			this.twitterButton.Enable(QUABERENSocial.CanShareWithTwitter(), true);
			this.facebookButton.Enable(QUABERENSocial.CanShareWithFacebook(), true);
			this.lineButton.Enable(QUABERENSocial.CanShareWithLine(), true);
			this.mailButton.Enable(QUABERENSocial.CanShareWithMail(), true);
			// The base Show runs only after the code request succeeds, so the view never appears
			// with empty fields.
			base.Show(animated, delegate {
				PLLuaManager.GetInstance().RaiseEvent("OnEnterFriendInvite");
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}, delegate {
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		});
	}
	
	protected override void Layout()
	{
		// Sums the grid rows: a cell height of -120 (absolute 120) with 3 children gives 360.
		float contentsHeight = Mathf.Abs(this.contentsGrid.cellHeight) * this.contentsGrid.transform.childCount;
		// Stacks the collider margins, both frame borders and the background margins around the
		// contents. With margins of 10 + 10 and 20 + 20, borders of 36 and contents of 360, the
		// total is 482.
		float viewHeight = this.colliderTopMargin + this.frameBorderWidth + this.backgroundTopMargin + contentsHeight + this.backgroundBottomMargin + this.frameBorderWidth + this.colliderBottomMargin;
		// Never shorter than the clip range: 482 against a clip height of 600 becomes 600, so the
		// frame fills the visible area.
		viewHeight = Mathf.Max(viewHeight, this.scrollView.clipRange.w);
		// Continuing the example: the frame is 600 - 20 = 580 and the background is 580 - 72 =
		// 508.
		float frameHeight = viewHeight - this.colliderTopMargin - this.colliderBottomMargin;
		float backgroundHeight = frameHeight - this.frameBorderWidth * 2;
		this.frame.transform.localScale = new Vector3(this.frame.transform.localScale.x, frameHeight, this.frame.transform.localScale.z);
		this.background.transform.localScale = new Vector3(this.background.transform.localScale.x, backgroundHeight, this.background.transform.localScale.z);
		// Centering at -viewHeight/2 puts the collider's top edge at the origin, so it extends
		// downward over the contents.
		this.scrollCollider.center = new Vector2(0.0f, -viewHeight / 2);
		this.scrollCollider.size = new Vector2(this.scrollCollider.size.x, viewHeight);
		// The base layout runs after the collider has its final size.
		base.Layout();
	}
	
	public void SetCode(string code)
	{
       this.codeLabel.Text = code;
	}
	
	public void SetInvitedCount(int count)
	{
        this.invitedCountLabel.Text = string.Format("{0}人招待しました。", count);
	}

	public void SetImage(string url)
	{
		UnityEngine.Debug.Log(url);
		this.invitationRewardImageTexture.BeginLoadingImage(url);
	}
	
	void DidPressCopyCodeButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// Copies whatever the label shows, which is the code last passed to SetCode.
		ClipboardHelper.clipBoard = this.codeLabel.Text;
		QUABERENAlertView.Show(string.Empty, "招待コードをコピーしました。", "OK", delegate {
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
		});
	}
	
	void DidPressShowPrizeButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		QUABERENAlertView.Show("Sorry", "Under construction.", "OK");
	}
	
	void DidPressTwitterButton ()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		QUABERENSocial.ShareWithTwitter (this.invitationMessage, this.gameObject);
		// Records the channel as the event parameter, with no value string and 0 as the number.
		FiveRocksUnity.FiveRocks.TrackEvent ("ソーシャル", "友達を招待", "Twitter", (string)null, 0);
	}
	
	void DidPressFacebookButton ()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		QUABERENSocial.ShareWithFacebook (this.invitationMessage, this.gameObject);
		FiveRocksUnity.FiveRocks.TrackEvent ("ソーシャル", "友達を招待", "Facebook", (string)null, 0);
	}
	
	void DidPressLineButton ()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		QUABERENSocial.ShareWithLine (this.invitationMessage, this.gameObject);
		FiveRocksUnity.FiveRocks.TrackEvent ("ソーシャル", "友達を招待", "LINE", (string)null, 0);
	}
	
	void DidPressMailButton ()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// Mail is the only channel that also receives the title.
		QUABERENSocial.ShareWithMail (this.invitationTitle, this.invitationMessage, this.gameObject);
		FiveRocksUnity.FiveRocks.TrackEvent ("ソーシャル", "友達を招待", "Mail", (string)null, 0);
	}

	void DidPressReviewButton ()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		QUABERENAlertView.Show ("Sorry", "Under construction.", "OK");
		// The event is tracked even though this button only shows an alert.
		FiveRocksUnity.FiveRocks.TrackEvent ("ソーシャル", "友達を招待", "Review", (string)null, 0);
	}
	
	void QUABERENSocialDidFinish(string result)
	{
		// Only logs the result string; no UI state changes here.
		Debug.Log(result);
	}
}
