/*
 * Runs the post-battle result sequence as a chain of callbacks. Show creates the result dialog.
 * When that dialog finishes, FinishShowingResult runs the bingo card step, then the friend-request
 * step, and finally PvpResultFinish raises didFinishShowingResultDelegate. Bingo data must be
 * stored through SetBingoRewards before the dialog finishes. Callers set the public reward and
 * opponent fields for the dialogs to read. Start creates the bingo card view once, and if Start
 * has not run, the bingo step is skipped.
 */
using UnityEngine;
using System;

public class PvpResultUIController : MonoBehaviour
{
	public Action didFinishShowingResultDelegate;

	[SerializeField] GameObject pvpResultPrefab;

	GameObject pvpResultDialogObj;

	[SerializeField] GameObject prefabBingoCardView;
	GameObject objBingoCardView;
	BingoCardViewController csBingoCardView;
	BingoCardData prevBingoCardData;
	BingoCardData newBingoCardData;

	BingoLineRewardJSON[] receivedBingoRewards;

	[SerializeField] UserDetailViewController userDetailPrefab;
	UserDetailViewController userDetailView;

	public PvpRewardsJSON pvpRewards;
	public ContentJSON npcReward;
	public PvpDailyRankingResultJSON rankingResult;

	public BotDetailJSONContainer opponentDetail;

	// Use this for initialization
	void Start ()
	{
		if (objBingoCardView == null)
		{
			// Created once under this object, copying the prefab's scale and position so it sits
			// where the prefab lays it out.
			this.objBingoCardView = Instantiate(prefabBingoCardView) as GameObject;
			this.objBingoCardView.transform.parent = this.transform;
			this.objBingoCardView.transform.localScale = prefabBingoCardView.transform.localScale;
			this.objBingoCardView.transform.localPosition = prefabBingoCardView.transform.localPosition;
		}
		if (csBingoCardView == null)
		{
			this.csBingoCardView = this.objBingoCardView.GetComponent<BingoCardViewController>();
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void Init()
	{
	}

	public void Show(bool isVictory, bool animated)
	{
		pvpResultDialogObj = Instantiate(pvpResultPrefab) as GameObject;
		pvpResultDialogObj.transform.parent = this.transform;
		pvpResultDialogObj.transform.localScale = Vector3.one;
		pvpResultDialogObj.transform.localPosition = pvpResultPrefab.transform.localPosition;

		PvpResultDialogController csPvpResultDialog;
		csPvpResultDialog = pvpResultDialogObj.GetComponent<PvpResultDialogController>();
		csPvpResultDialog.Show(isVictory, this, animated, 0f, null, () => {
			FinishShowingResult();
		});
	}

	/// <summary>
	/// Show must have run first, since this reads the dialog object created there.
	/// </summary>
	public void ShowResult(bool isVictory)
	{
		PvpResultDialogController csPvpResultDialog;
		csPvpResultDialog = pvpResultDialogObj.GetComponent<PvpResultDialogController>();
		csPvpResultDialog.ShowResult(isVictory);
	}

	void FinishShowingResult()
	{
		ShowBingoResult (true);
	}

	public void SetBingoRewards(
		BingoCardData prevCardData,
		BingoCardData newCardData,
		BingoLineRewardJSON[] receivedRewards
	)
	{
		prevBingoCardData = prevCardData;
		newBingoCardData = newCardData;
		receivedBingoRewards = receivedRewards;
	}

	void ShowBingoResult(bool animated)
	{
		Action nextSequence = () => {
			SendFriendRequest();
		};
		// Either bingo outcome moves on to the friend-request step: the first callback shows the
		// card and hands nextSequence to it, and the second goes straight to nextSequence.
		if (csBingoCardView != null)
		{
			csBingoCardView.GetBingoDataForResult(prevBingoCardData, newBingoCardData, receivedBingoRewards, () => {
				csBingoCardView.ShowFromResult(nextSequence);
			}, () => {
				nextSequence();
			});
		}
		else
		{
			nextSequence();
		}
	}

	void SendFriendRequest(){
		if (opponentDetail == null) {
			PvpResultFinish();
			return;
		}

		BotDetail botData = new BotDetail(opponentDetail);

		// The detail view is shown only for an opponent who is not a friend and has no request in
		// the SENT_CONFIRM state; every other path finishes the sequence at once.
		if( ! botData.is_friend && botData.pending != PendingType.SENT_CONFIRM ){
			if (userDetailView == null) {
				// Built once as a sibling of this object, hidden without animation, and reused on
				// later results.
				userDetailView = Instantiate(userDetailPrefab) as UserDetailViewController;
				userDetailView.transform.parent = this.transform.parent;
				userDetailView.transform.localScale = userDetailPrefab.transform.localScale;
				userDetailView.transform.localPosition = userDetailPrefab.transform.localPosition;
				userDetailView.Hide(false, null);
			}

			// Reassigned on every call so the view's finish action always ends the current result
			// sequence.
			userDetailView.didFinishActionDelegate = () => {
				PvpResultFinish ();
			};

			userDetailView.SetUserData (botData);
			userDetailView.ShowWithDetail(UserDetailViewType.PvpOpponent, true,
				() => {
					PLLuaManager.GetInstance().RaiseEvent("OnOpenFriendRequestDialog");
				}
			);
		} else {
			PvpResultFinish();
		}
	}

	public void PvpResultFinish()
	{
		if (didFinishShowingResultDelegate != null){
			didFinishShowingResultDelegate();
		}
	}

	#region event

	void DidPressOverlay()
	{
		if (didFinishShowingResultDelegate != null){
			didFinishShowingResultDelegate();
		}
	}

	#endregion
}
