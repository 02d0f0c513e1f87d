/*
 * Shows one message in a modal with a scrollable body and handles closing, claiming an attached
 * reward and deleting it. SetMessageData fills the labels, picks which buttons to show and
 * schedules a layout pass, and Show then fades and scales the panel in. The close and remove
 * handlers disable the buttons, call MessageManager, and on success refresh the list view and
 * other lobby UI before Hide deactivates the object and calls didCloseDelegate. showingAnimation
 * holds the running show or hide tween and is cleared when that tween finishes.
 */
using System.Collections.Generic;
using UnityEngine;

public class MessageDetailViewController : MonoBehaviour
{
	public MessageListViewController messageListView;
	public System.Action didCloseDelegate;

	[SerializeField]
	private GameObject overlay;
	[SerializeField]
	private GameObject content;
	[SerializeField]
	private UISysFontLabel titleLabel;
	[SerializeField]
	private UISysFontLabel bodyLabel;
	[SerializeField]
	private UIPanel scrollView;
	[SerializeField]
	private GameObject scrollBottomInset;
	[SerializeField]
	private float bodyBottomMargin = 20.0f;
	private Vector3 scrollViewInitialPosition;
	[SerializeField]
	private GameObject closeButton;
	[SerializeField]
	private UISysFontLabel closeButtonLabel;
	[SerializeField]
	private GameObject singleCloseButton;
	[SerializeField]
	private UISysFontLabel singleCloseButtonLabel;
	[SerializeField]
	private GameObject removeButton;
	private Message messageData;
	private ABGAction showingAnimation;
	private bool needsToLayout;

	/// <summary>
	/// The panel starts hidden. Its starting local position is stored after that, and ResetScroll
	/// returns the panel there for each new message.
	/// </summary>
	private void Start()
	{
		Hide(false, null);
		scrollViewInitialPosition = scrollView.transform.localPosition;
	}

	private void Update()
	{
		// Layout runs on the frame after the flag is set, so it reads the body label after the new
		// text has been applied.
		if (needsToLayout)
		{
			needsToLayout = false;
			Layout();
		}
	}

	public void SetMessageData(Message messageData)
	{
		ResetScroll();
		this.messageData = messageData;
		titleLabel.Text = messageData.title;
		bodyLabel.Text = messageData.body.Replace("\r\n", "\n");
		// An unread message with attached content gets only the single button, so the reward has
		// to be claimed before the message can be removed.
		if (messageData.content != null && !messageData.is_read)
		{
			singleCloseButtonLabel.Text = "受け取る";
			singleCloseButton.SetActive(true);
			closeButton.SetActive(false);
			removeButton.SetActive(false);
		}
		else
		{
			closeButtonLabel.Text = "閉じる";
			closeButton.SetActive(true);
			removeButton.SetActive(true);
			singleCloseButton.SetActive(false);
		}
		// A zero-second delay sets the flag on a later tick instead of laying out now, while the
		// label may not yet have resized to the new body.
		ABGActionDelay.Action(0.0f).Play(gameObject, delegate
		{
			needsToLayout = true;
		});
	}

	public void Show(bool animated)
	{
		GameUILayout gameUILayout = overlay.GetComponent<GameUILayout>();
		if (gameUILayout != null && !gameUILayout.IsInitialized())
		{
			gameUILayout.Initialize();
		}
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
			showingAnimation = null;
		}
		gameObject.SetActive(true);
		if (animated)
		{
			// Alpha starts at 0.001 and scale at 0.5. The overlay then fades in over 0.3s, while
			// the content waits 0.1s and fades and grows to full size over the remaining 0.2s.
			GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(content, 0.001f);
			content.transform.localScale = Vector3.one * 0.5f;
			float contentDelay = 0.1f;
			float duration = 0.3f;
			showingAnimation = ABGActionSet.Action(ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 1f), ABGActionSequential.Action(ABGActionDelay.Action(contentDelay), ABGActionSet.Action(ABGActionNGUITweenColorAlphaRecursive.ActionTo(content, duration - contentDelay, 1f), ABGActioniTween.Action(content, "ScaleTo", "time", duration - contentDelay, "scale", Vector3.one, "islocal", true, "easetype", iTween.EaseType.easeOutQuint))));
			showingAnimation.Play(delegate
			{
				showingAnimation = null;
				// Every GameUIButton is unblocked once the show animation ends.
				GameUIButton.UnblockAllButtons();
			});
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(overlay, 1f);
			GameUIUtility.SetAlphaRecursively(content, 1f);
			content.transform.localScale = Vector3.one;
		}
	}

	public void Hide(bool animated, System.Action didFinishDelegate = null)
	{
		// While a show or hide animation is still running, the request is ignored, and
		// didFinishDelegate is not called.
		if (showingAnimation != null)
		{
			return;
		}
		if (showingAnimation != null)
		{
			showingAnimation.Stop();
		}
		// This mirrors Show: a 0.3s fade to 0.001 and a shrink back to 0.5.
		if (animated)
		{
			float duration = 0.3f;
			showingAnimation = ABGActionSet.Action(ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f), ABGActionNGUITweenColorAlphaRecursive.ActionTo(content, duration, 0.001f), ABGActioniTween.Action(content, "ScaleTo", "time", duration, "scale", Vector3.one * 0.5f, "islocal", true, "easetype", iTween.EaseType.easeInQuint));
			showingAnimation.Play(delegate
			{
				showingAnimation = null;
				DidHide();
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}
		else
		{
			DidHide();
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}
	}

	private void DidHide()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Puts the bottom inset under the body text so the scroll bounds fit it. The label's Y scale
	/// is used as its height: with the body at y=-40, scale y=300 and margin 20, the inset goes to
	/// y=-360.
	/// </summary>
	private void Layout()
	{
		float y = bodyLabel.transform.localScale.y;
		scrollBottomInset.transform.localPosition = new Vector3(scrollBottomInset.transform.localPosition.x, bodyLabel.transform.localPosition.y - y - bodyBottomMargin, scrollBottomInset.transform.localPosition.z);
	}

	private void EnableButtons(bool isEnabled)
	{
		// Only the two-button row is switched here; singleCloseButton keeps its collider.
		closeButton.collider.enabled = isEnabled;
		removeButton.collider.enabled = isEnabled;
	}

	public void EnableScrolling()
	{
		UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
		draggablePanel.enabled = true;
	}

	public void DisableScrolling()
	{
		UIDraggablePanel draggablePanel = scrollView.GetComponent<UIDraggablePanel>();
		// The panel is pulled back inside its bounds before dragging is turned off, so it doesn't
		// stop out of range.
		draggablePanel.RestrictWithinBounds(true);
		draggablePanel.enabled = false;
	}

	public void ScrollTo(float y)
	{
		DisableScrolling();
		scrollView.transform.localPosition = new Vector3(scrollView.transform.localPosition.x, y, scrollView.transform.localPosition.z);
		// The clip offset is the negated panel position, so the visible window stays fixed while
		// the content moves. For example, moving to y=100 sets the clip Y to -100.
		scrollView.clipRange = new Vector4(-scrollView.transform.localPosition.x, -scrollView.transform.localPosition.y, scrollView.clipRange.z, scrollView.clipRange.w);
		EnableScrolling();
	}

	public void ResetScroll()
	{
		ScrollTo(scrollViewInitialPosition.y);
	}

	private void DidPressCloseButton()
	{
		EnableButtons(false);
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
		}
		// A message that is already read needs no server call, so it just closes.
		if (messageData.is_read)
		{
			EnableButtons(true);
			Hide(true, didCloseDelegate);
			return;
		}
		// When the read request succeeds, the message is marked read and the list, social bar and
		// labyrinth tab are refreshed. Any attached content is added to the profile and shown in a
		// reward dialog, and the view closes only after that dialog finishes. When the request
		// fails, the buttons are re-enabled and the view still closes.
		MessageManager.GetInstance().ReadMessageRequest(messageData.id, delegate(ContentJSON content, List<int> updateMessageIndex)
		{
			messageData.is_read = true;
			messageListView.RefreshMessageList();
			SocialBarUIController.GetInstance().UpdateLabels(false);
			LobbyUIController.GetInstance().mLabyrinthTabGroup.UpdateViews();
			System.Action didReceiveRewardAction = delegate
			{
				EnableButtons(true);
				Hide(true, didCloseDelegate);
			};
			if (content != null)
			{
				ProfileManager.GetInstance().currentProfile.UpdateReceivedMonstersAndMaterials(content);
				RewardDialogController.GetInstance().SetType(RewardDialogController.Type.Normal);
				RewardDialogController.ShowWithContent(content, true, null, null, true, 0f, null, didReceiveRewardAction);
				LobbyUIController.GetInstance().UpdateUI();
				if (LobbyUIController.GetInstance().mMonsterTabGroup != null)
				{
					LobbyUIController.GetInstance().mMonsterTabGroup.UpdateCurrentContents();
				}
			}
			else
			{
				didReceiveRewardAction();
			}
		}, delegate
		{
			EnableButtons(true);
			Hide(true, didCloseDelegate);
		});
	}

	private void DidPressRemoveButton()
	{
		EnableButtons(false);
		if (AudioManager.GetInstance() != null)
		{
			AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
		}
		// The confirm dialog has cancel and delete choices. Cancel only re-enables the buttons.
		// Delete sends the request: on success the list and social bar are refreshed and the view
		// closes, and on failure the buttons come back and the view stays open.
		ABGAlertView.Show(string.Empty, "メッセージを削除します。\nよろしいですか？", "キャンセル", delegate
		{
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuCancel", 1f, 1f, 0f, 0f);
			}
			EnableButtons(true);
		}, "削除", delegate
		{
			if (AudioManager.GetInstance() != null)
			{
				AudioManager.GetInstance().PlaySE("MenuConfirm", 1f, 1f, 0f, 0f);
			}
			MessageManager.GetInstance().DeleteMessageRequest(messageData.id, delegate
			{
				messageListView.RefreshMessageList();
				SocialBarUIController.GetInstance().UpdateLabels(false);
				EnableButtons(true);
				Hide(true, didCloseDelegate);
			}, delegate
			{
				EnableButtons(true);
			});
		}, true, 0);
	}
}
