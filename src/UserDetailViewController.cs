/*
 * Shows a modal panel with one player's details and the actions allowed for how that player
 * relates to the current user. A caller first passes a Friendship, Pending, Bot, Profile or
 * BotDetail to SetUserData, which fills the labels and a leader monster card and keeps the object
 * in userData. ShowWithDetail or Show then picks the button groups and title for a
 * UserDetailViewType and fades the panel in. Button handlers cast userData back to the type their
 * action needs, call the friend or profile managers, and on completion hide the panel and invoke
 * didFinishActionDelegate; closing invokes didCloseDelegate instead. showingAnimation guards show
 * and hide transitions, and changingModeAnimation guards the switch between viewing and editing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UserDetailViewController : MonoBehaviour
{
	/// <summary>
	/// Passed to Hide as its completion callback when the panel is closed by the close button or
	/// the Escape key.
	/// </summary>
	public Action didCloseDelegate;
	/// <summary>
	/// Passed to Hide as its completion callback after a friend, request or profile action
	/// completes, and after the do-not-request button.
	/// </summary>
	public Action didFinishActionDelegate;
	[SerializeField] private GameObject overlay;
	[SerializeField] private GameObject content;
	[SerializeField] private UISysFontLabel titleLabel;
	[SerializeField] private UITextureWithURL iconTexture;
	[SerializeField] private Material defaultIconMaterial;
	[SerializeField] private GameObject monsterCardPivot;
	[SerializeField] private GameObject monsterCardPrefab;
	[SerializeField] private UISysFontLabel rankLabel;
	[SerializeField] private UISysFontLabel nameLabel;
	[SerializeField] private UISysFontLabel bioLabel;
	[SerializeField] private UISysFontLabel lastLoginLabel;
	[SerializeField] private UISysFontLabel userIDLabel;
	[SerializeField] private UISysFontLabel premiumCurrencyCountLabel;
	[SerializeField] private GameObject buttonsForFriend;
	[SerializeField] private GameObject buttonsForFriendRequest;
	[SerializeField] private GameObject buttonsForWanderer;
	[SerializeField] private GameObject buttonsForProfile;
	[SerializeField] private GameObject buttonsForEditing;
	[SerializeField] private GameObject editingOverlay;
	[SerializeField] private UISysFontLabelInput nameField;
	[SerializeField] private UISysFontLabelInput bioField;
	[SerializeField] private GameObject imagePickerPrefab;
	[SerializeField] private GameObject removeButton;

	/// <summary>
	/// The object given to SetUserData. Action handlers cast it back, so it must match what each
	/// action assumes: Friendship for removal, Pending for approve or ignore, Profile for copying
	/// the ID.
	/// </summary>
	private object userData;
	/// <summary>
	/// User record taken from userData for every branch except Profile, where it is set to null;
	/// ShowWithDetail uses null to skip the detail request.
	/// </summary>
	private UserJSONContainer user;
	/// <summary>
	/// Current show or hide animation set. While it is non-null, Escape is ignored and Hide returns
	/// without doing anything.
	/// </summary>
	private ABGActionSet showingAnimation = null;
	/// <summary>
	/// Current transition between the viewing and editing button groups, stopped before a new one
	/// starts.
	/// </summary>
	private ABGAction changingModeAnimation = null;


	void Awake()
	{
	}


	void Start()
	{
		// With no animation running, this goes straight to DidHide and deactivates the object, so
		// the panel stays off until Show is called.
		Hide(false);
	}


	void Update()
	{
		// This fires only while no show or hide animation exists.
		if (Input.GetKeyDown(KeyCode.Escape) && showingAnimation == null) {
			DidPressCloseButton();
		}
	}

	/// <summary>
	/// Fills the labels and the monster card from one of five data types. Each non-Profile branch
	/// reads rank, nickname, bio and last-login time from the embedded user record and builds the
	/// card from the leader monster.
	/// </summary>
	public void SetUserData(object userData)
	{
		this.userData = userData;

		// Defaults used when userData matches none of the branches: rank 0, empty texts, an empty
		// MonsterData and a last login of now, which later shows as the just-now text.
		int rank = 0;
		string name = string.Empty;
		string bio = string.Empty;
		MonsterData mainMonster = new MonsterData();
		DateTime lastLogin = DateTime.Now;
		bool isCurrentUserMyself = false;

		if (userData is Friendship) {
			Friendship friendShip = userData as Friendship;
			user = friendShip.user;
			rank = user.rank;
			name = user.nickname;
			bio = user.bio;
			mainMonster = new MonsterData(friendShip.leader_monster);
			lastLogin  = ApplicationManager.GetInstance().GetLocalDateTime(user.updated_at);
		}
		else if (userData is Pending) {
			Pending friendRequest = userData as Pending;
			user = friendRequest.user;
			rank = user.rank;
			name = user.nickname;
			bio = user.bio;
			mainMonster = new MonsterData(friendRequest.leader_monster);
			lastLogin  = ApplicationManager.GetInstance().GetLocalDateTime(user.updated_at);
		}
		else if (userData is Bot) {
			Bot bot = userData as Bot;
			user = bot.user;
			rank = user.rank;
			name = user.nickname;
			bio = user.bio;
			mainMonster = new MonsterData(bot.leader_monster);
			lastLogin  = ApplicationManager.GetInstance().GetLocalDateTime(user.updated_at);
		}
		else if (userData is Profile) {
			Profile profile = userData as Profile;
			// Profile has no user record. lastLogin keeps DateTime.Now, so a Profile that is not
			// the current one shows the just-now login text.
			user = null;
			rank = profile.rank;
			name = profile.name;
			bio = profile.bio;
			mainMonster = profile.GetMonsterDataForUID(profile.monsterDeck.leaderMonster);
			isCurrentUserMyself = (profile == ProfileManager.GetInstance().currentProfile);
		}
		else if (userData is BotDetail) {
			BotDetail botDetail = userData as BotDetail;
			user = botDetail.user;
			rank = user.rank;
			name = user.nickname;
			bio = user.bio;
			// Picks the team leader out of the bot's monster list by id; if none matches, the
			// default empty MonsterData is kept.
			MonsterJSON monsterJSON = Array.Find(botDetail.monsters, (MonsterJSON a) => {
				return (a.id == botDetail.team.leader_monster_id);
			});
			if (monsterJSON != null) {
				mainMonster = new MonsterData(monsterJSON);
			}
			lastLogin  = ApplicationManager.GetInstance().GetLocalDateTime(user.updated_at);
		}

		rankLabel.Text = string.Format("ランク{0}", rank);
		nameLabel.Text = name;
		bioLabel.Text = bio;

		// Clears any card left from an earlier call so the pivot holds only one. Unity's Destroy
		// takes effect at the end of the frame, which lets the loop keep walking the children.
		foreach (Transform go in monsterCardPivot.transform) {
			Destroy(go.gameObject);
		}

		GameObject obj = Instantiate(monsterCardPrefab) as GameObject;
		// Assigning parent keeps the world scale, so the local scale is reset to the prefab's and
		// the card is centred on the pivot.
		obj.transform.parent = monsterCardPivot.transform;
		obj.transform.localScale = monsterCardPrefab.transform.localScale;
		obj.transform.localPosition = Vector3.zero;

		MonsterCard monsterCard = obj.GetComponent<MonsterCard>();
		monsterCard.SetMonsterData(mainMonster, null);
		monsterCard.SetHighlightable();
		monsterCard.didPressLongDelegate = MonsterCardDidPressLong;

		// Only the largest nonzero unit is shown. For 1 day 5 hours the text says 1 day ago, and
		// for 3 hours 20 minutes it says 3 hours ago. Under one minute, or for a last login in the
		// future (all components negative), it shows the just-now text.
		TimeSpan diff = DateTime.Now.Subtract(lastLogin);
		// The current user's own profile replaces the login time with the user ID and the currency
		// counts.
		if (isCurrentUserMyself) {
			lastLoginLabel.gameObject.SetActive(false);
			userIDLabel.Text = string.Format("ユーザーID: {0}", (userData as Profile).profileID);

			// Free currency is the total minus the purchased part. With 150 in total and 100
			// purchased, the label shows 100 purchased and 50 free.
			int purchasedPremiumCurrency = ProfileManager.GetInstance().currentProfile.purchasedPremiumCurrency;
			int premiumCurrency  = ProfileManager.GetInstance().currentProfile.premiumCurrency;
			if (purchasedPremiumCurrency >= 0) {
				//  購入分がマイナスなど、不整合がある場合は文字表示しない
				premiumCurrencyCountLabel.Text = string.Format("購入分 *{0}*個／無料配布分 *{1}*個",
				                                               purchasedPremiumCurrency, premiumCurrency - purchasedPremiumCurrency);
			}
			else {
				premiumCurrencyCountLabel.Text = "-";
			}
		}
		else if (diff.Days >= 1) {
			lastLoginLabel.gameObject.SetActive(true);
			lastLoginLabel.Text = string.Format("最終ログイン:{0}日前", diff.Days);
		}
		else if (diff.Hours >= 1) {
			lastLoginLabel.gameObject.SetActive(true);
			lastLoginLabel.Text = string.Format("最終ログイン:{0}時間前", diff.Hours);
		}
		else if (diff.Minutes >= 1) {
			lastLoginLabel.gameObject.SetActive(true);
			lastLoginLabel.Text = string.Format("最終ログイン:{0}分前", diff.Minutes);
		}
		else {
			lastLoginLabel.gameObject.SetActive(true);
			lastLoginLabel.Text = string.Format("最終ログイン:今");
		}
	}


	/// <summary>
	/// When a user record exists, the bot detail for that id is requested first and the panel opens
	/// only after it arrives. The fetched BotDetail is not stored here, and if the request fails
	/// nothing is shown and didFinishDelegate never runs.
	/// </summary>
	public void ShowWithDetail(UserDetailViewType type, bool animated = true, Action didFinishDelegate = null)
	{
		if (user == null) {
			Show(type, animated, didFinishDelegate);
			return;
		}

		BotManager.GetInstance().ShowBotRequest(user.id, delegate(BotDetail botDetail) {
			Show(type, animated, didFinishDelegate);

		}, delegate {
			
		});
	}


	/// <summary>
	/// Sets the buttons and title that match the type, then makes the panel visible either at once
	/// or with a 0.3 second fade and scale.
	/// </summary>
	public void Show(UserDetailViewType type, bool animated, Action didFinishDelegate = null)
	{
		// Initializes the overlay layout on the first show only.
		GameUILayout layout = overlay.GetComponent<GameUILayout>();
		if (layout != null && layout.IsInitialized() == false) {
			layout.Initialize();
		}

		// Stops any running show or hide set so two animations never drive the same alpha and
		// scale.
		if (showingAnimation != null) {
			showingAnimation.Stop();
		}

		gameObject.SetActive(true);

		string title = "プロフィール";

		// Each case activates one button group and sets the editing overlay. removeButton is set
		// only by Friend and SearchResult, so other types keep its previous state.
		switch (type) {
		case UserDetailViewType.Friend:
			removeButton.SetActive(true);
			buttonsForFriend.SetActive(true);
			buttonsForFriendRequest.SetActive(false);
			buttonsForWanderer.SetActive(false);
			buttonsForProfile.SetActive(false);
			editingOverlay.SetActive(false);
			break;
		case UserDetailViewType.FriendRequest:
			buttonsForFriend.SetActive(false);
			buttonsForFriendRequest.SetActive(true);
			buttonsForWanderer.SetActive(false);
			buttonsForProfile.SetActive(false);
			editingOverlay.SetActive(false);
			break;
		case UserDetailViewType.Wanderer:
			title = "サポートしてくれたプレイヤー";
			buttonsForFriend.SetActive(false);
			buttonsForFriendRequest.SetActive(false);
			buttonsForWanderer.SetActive(true);
			buttonsForProfile.SetActive(false);
			editingOverlay.SetActive(false);
			break;
		case UserDetailViewType.Profile:
			buttonsForFriend.SetActive(false);
			buttonsForFriendRequest.SetActive(false);
			buttonsForWanderer.SetActive(false);
			buttonsForProfile.SetActive(true);
			editingOverlay.SetActive(true);
			// BeginEditing deactivates buttonsForProfile right after it is enabled above, so
			// Profile and EditProfile both open with the editing buttons showing.
			BeginEditing(false);
			break;
		case UserDetailViewType.EditProfile:
			buttonsForFriend.SetActive(false);
			buttonsForFriendRequest.SetActive(false);
			buttonsForWanderer.SetActive(false);
			buttonsForProfile.SetActive(false);
			editingOverlay.SetActive(true);
			BeginEditing(false);
			break;
		case UserDetailViewType.SearchResult:
			// A search result shows the friend buttons only for a Bot flagged as a friend; any
			// other data type shows the wanderer buttons.
			bool isFriend = false;
			if (userData is Bot) {
				isFriend = (userData as Bot).is_friend;
			}
			removeButton.SetActive(false);
			buttonsForFriend.SetActive(isFriend);
			buttonsForFriendRequest.SetActive(false);
			buttonsForWanderer.SetActive(!isFriend);
			buttonsForProfile.SetActive(false);
			editingOverlay.SetActive(false);
			break;
		case UserDetailViewType.PvpOpponent:
			title = "今回の対戦相手";
			buttonsForFriend.SetActive(false);
			buttonsForFriendRequest.SetActive(false);
			buttonsForWanderer.SetActive(true);
			buttonsForProfile.SetActive(false);
			editingOverlay.SetActive(false);
			break;
		}
		titleLabel.Text = title;

		if (animated) {
			GameUIUtility.SetAlphaRecursively(overlay, 0.001f);
			GameUIUtility.SetAlphaRecursively(content, 0.001f);
			content.transform.localScale = Vector3.one * 0.5f;

			// The overlay fades over the full 0.3 s. The content waits 0.1 s, then fades and grows
			// from half size to full over the remaining 0.2 s, so both finish together.
			float showingTime = 0.1f;
			float duration = 0.3f;
			showingAnimation = ABGActionSet.Action(new ABGAction[] {
				ABGActionNGUITweenColorAlpha.Action(overlay, duration, 0, 1),
				ABGActionSequential.Action(new ABGAction[] {
					ABGActionDelay.Action(showingTime),
					ABGActionSet.Action(new ABGAction[] {
						ABGActionNGUITweenColorAlphaRecursive.Action(content, duration - showingTime, 0.001f, 1),
						ABGActioniTween.Action(content, "ScaleTo", new object[] {
							"time", duration - showingTime,
							"scale", Vector3.one,
							"islocal", true,
							"easetype", iTween.EaseType.easeOutQuint
						})
					})
				})
			});
			// didFinishDelegate runs once the whole set has finished; from then on Hide may run.
			showingAnimation.Play(delegate() {
				showingAnimation = null;
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
		else {
			// Without animation the final state is set directly and the callback runs before Show
			// returns.
			GameUIUtility.SetAlphaRecursively(overlay, 1);
			GameUIUtility.SetAlphaRecursively(content, 1);
			content.transform.localScale = Vector3.one;
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}


	/// <summary>
	/// Returns at once while showingAnimation is set, so a Hide during the opening animation is
	/// dropped rather than queued.
	/// </summary>
	public void Hide(bool animated, Action didFinishDelegate = null)
	{
		if (showingAnimation != null) {
			return;
		}

		if (showingAnimation != null) {
			showingAnimation.Stop();
		}
                
		if (animated) {
			float duration = 0.3f;
			// Fades overlay and content to 0.001 and shrinks the content to half size together
			// over 0.3 s. The completion callback does not clear showingAnimation, so it stays set
			// after an animated hide until the next Show stops and replaces it.
			showingAnimation = ABGActionSet.Action(new ABGAction[] {
				ABGActionNGUITweenColorAlpha.ActionTo(overlay, duration, 0.001f),
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(content, duration, 0.001f),
				ABGActioniTween.Action(content, "ScaleTo", new object[] {
					"time", duration,
					"scale", Vector3.one * 0.5f,
					"islocal", true,
					"easetype", iTween.EaseType.easeInQuint
				})
			});
			showingAnimation.Play(delegate() {
				DidHide();
				if (didFinishDelegate != null) {
					didFinishDelegate();
				}
			});
		}
		else {
			DidHide();
			if (didFinishDelegate != null) {
				didFinishDelegate();
			}
		}
	}


	private void DidHide()
	{
		// Deactivating the object also stops Update, so Escape is not read while the panel is
		// hidden.
		gameObject.SetActive(false);
	}


	public bool IsHidden()
	{
		// Reflects only this object's own active flag, not whether a parent is active.
		return (gameObject.activeSelf == false);
	}


	/// <summary>
	/// Asks for confirmation and, on confirm, sends a delete request for the friend's user id. The
	/// panel hides only from the request's success callback, whose bool is not checked, and the
	/// failure callback does nothing.
	/// </summary>
	private void RemoveFriend()
	{
		Friendship friendship = userData as Friendship;
		ABGAlertView.Show(string.Empty, 
		                  string.Format("{0} のフレンド登録を解除します。\nよろしいですか？", 
		              	SysFont.EscapeMarkDown(friendship.user.nickname)), "キャンセル", delegate {
			// cancel removal
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuCancel");
			}
		}, "解除する", delegate {
			// remove
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
			
			FriendManager.GetInstance().SendFriendDeleteRequest(friendship.user.id, delegate(bool isUpdate) {
				Hide(true, didFinishActionDelegate);
			}, delegate() {
			});
		});
	}


	private void ApproveFriendRequest()
	{
		FriendManager friendManager = FriendManager.GetInstance();
		// Refreshes the friend id list first so the capacity check below counts current friends.
		friendManager.UpdateFriendIdsRequest(delegate() {
			Profile profile = ProfileManager.GetInstance().currentProfile;
			// Acceptance needs room. With 49 friends and a capacity of 50 it proceeds; at 50 of 50
			// it shows the limit alert with both numbers.
			if (friendManager.GetFriendCount() < profile.friendCapacity) {
				Pending pending = userData as Pending;
				FiveRocksUnity.FiveRocks.TrackEvent("ゲーム結果", "FriendAccept", pending.user.id, null, 0);

				// A false isSucceeded is reported as the other user's list being full. Both
				// outcomes refresh the lobby's requests and hide the panel once the alert is
				// dismissed.
				friendManager.AnswerPendingFriendRequest(pending.user.id, true, delegate(bool isSucceeded) {
					if (isSucceeded) {
						ABGAlertView.Show(string.Empty, "フレンド登録しました。", "OK", delegate {
							if (AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							LobbyUIController.GetInstance().UpdateFriendRequests();
							Hide(true, didFinishActionDelegate);
						});
					}
					else {
						// failed - another user has the full friends
						ABGAlertView.Show(string.Empty,
						                  string.Format("{0} のフレンド登録数が最大に達しているため、登録できませんでした。", 
						              	pending.user.nickname.Replace("*", @"\*")), 
						                  "OK", delegate {
							if (AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							LobbyUIController.GetInstance().UpdateFriendRequests();
							Hide(true, didFinishActionDelegate);
						});
					}
				}, delegate {
				});
			}
			else {
				// failed - the capacity of full friends
				string title = "フレンド登録できません";
				string message = string.Format("フレンド登録数が最大に達しています。\n**{0}/{1}**", friendManager.GetFriendCount(), profile.friendCapacity);
				ABGAlertView.Show(title, message, "OK", delegate {
					if (AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
				});
			}
		}, delegate {
		});
	}


	private void IgnoreFriendRequest()
	{
		Pending pending = userData as Pending;
		// Declines the request. The callback refreshes and hides whatever the returned bool is.
		FriendManager.GetInstance().AnswerPendingFriendRequest(pending.user.id, false, delegate(bool isUpdate) {
			LobbyUIController.GetInstance().UpdateFriendRequests();
			Hide(true, didFinishActionDelegate);
		}, delegate {
		});
	}


	private void SendFriendRequest()
	{
		FriendManager friendManager = FriendManager.GetInstance();
		friendManager.UpdateFriendIdsRequest(delegate() {
			Profile profile = ProfileManager.GetInstance().currentProfile;
			if (friendManager.GetFriendCount() < profile.friendCapacity) {
				// Stays empty if userData is neither Bot nor BotDetail, and the empty id is then
				// sent as it is.
				string receiverId = string.Empty;
				if (userData is Bot) {
					Bot user = userData as Bot;
					receiverId = user.user.id;
				}
				else if (userData is BotDetail) {
					BotDetail botDetail = userData as BotDetail;
					receiverId = botDetail.user.id;
				}

				// The tracked event carries the labyrinth's region, name and id joined by colons
				// when a labyrinth instance exists, or a fixed label otherwise.
				Labyrinth labyrinth = Labyrinth.GetInstance();

				FiveRocksUnity.FiveRocks.TrackEvent("ゲーム結果", "FriendRequest",
				                                (labyrinth == null ? "ゲーム中以外" : 
				                                 (labyrinth.mJSONLabyrinthData.region_id + ":" +
				                                 labyrinth.mJSONLabyrinthData.name + ":" +
				                                 labyrinth.mJSONLabyrinthData.id)),
				                                receiverId,
				                                0);

				// As in approval, a false result is reported as the other side's list being full,
				// and either alert hides the panel when dismissed.
				FriendManager.GetInstance().SendFriendRequest(receiverId, delegate(bool isSucceeded) {
					if (isSucceeded) {
						ABGAlertView.Show(string.Empty, "フレンドリクエストを送信しました。", "OK", delegate {
							if (AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							Hide(true, didFinishActionDelegate);
						});
					}
					else {
						// failed - capacity of full friends
						ABGAlertView.Show(string.Empty, "相手のフレンド登録数が最大に達しているため、リクエストできませんでした。", "OK", delegate {
							if (AudioManager.GetInstance() != null) {
								AudioManager.GetInstance().PlaySE("MenuConfirm");
							}
							Hide(true, didFinishActionDelegate);
						});
					}
				}, delegate {
				});
			}
			else {
				// failed - capacity of full friends
				string title = "フレンドリクエストできません";
				string message = string.Format("フレンド登録数が最大に達しています。\n**{0}/{1}**", friendManager.GetFriendCount(), profile.friendCapacity);
				ABGAlertView.Show(title, message, "OK", delegate {
					if (AudioManager.GetInstance() != null) {
						AudioManager.GetInstance().PlaySE("MenuConfirm");
					}
				});
			}
		}, delegate {
		});
	}


	/// <summary>
	/// Copies the shown name and bio into the input fields and swaps the profile buttons for the
	/// editing buttons.
	/// </summary>
	private void BeginEditing(bool animated)
	{
		if (changingModeAnimation != null) {
			changingModeAnimation.Stop();
		}

		nameField.text = nameLabel.Text;
		bioField.text = bioLabel.Text;
		editingOverlay.SetActive(true);

		if (animated) {
			// The editing buttons start flattened on y. The overlay fades in over 0.3 s while the
			// profile buttons collapse in 0.15 s and the editing buttons then expand in 0.15 s;
			// buttonsForProfile is deactivated when this ends.
			buttonsForEditing.transform.localScale = new Vector3(1, 0, 1);
			float duration = 0.3f;
			// Holds the value Play returns so the next mode change can stop it.
			changingModeAnimation = ABGActionSet.Action(new ABGAction[] {
				ABGActionNGUITweenColorAlphaRecursive.Action(editingOverlay, duration, 0.001f, 1),
				ABGActionSequential.Action(new ABGAction[] {
					ABGActioniTween.Action(buttonsForProfile, "ScaleTo", new object[] {
						"time", duration / 2,
						"y", 0f,
						"islocal", true,
						"easetype", iTween.EaseType.easeInQuint
					}),
					ABGActioniTween.Action(buttonsForEditing, "ScaleTo", new object[] {
						"time", duration / 2,
						"y", 1f,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutQuint
					})
				})
			}).Play(delegate {
				buttonsForProfile.SetActive(false);
			});
		}
		else {
			buttonsForEditing.transform.localScale = Vector3.one;
			buttonsForProfile.SetActive(false);
			GameUIUtility.SetAlphaRecursively(editingOverlay, 1);
		}
	}


	/// <summary>
	/// Reverses BeginEditing. buttonsForProfile is reactivated first so its expand tween is
	/// visible, and the editing overlay is deactivated only after its fade-out.
	/// </summary>
	private void EndEditing(bool animated)
	{
		if (changingModeAnimation != null) {
			changingModeAnimation.Stop();
		}

		buttonsForProfile.SetActive(true);
		if (animated) {
			buttonsForProfile.transform.localScale = new Vector3(1, 0, 1);
			float duration = 0.3f;
			changingModeAnimation = ABGActionSet.Action(new ABGAction[] {
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(editingOverlay, duration, 0.001f),
				ABGActionSequential.Action(new ABGAction[] {
					ABGActioniTween.Action(buttonsForEditing, "ScaleTo", new object[] {
						"time", duration / 2,
						"y", 0f,
						"islocal", true,
						"easetype", iTween.EaseType.easeInQuint
					}),
					ABGActioniTween.Action(buttonsForProfile, "ScaleTo", new object[] {
						"time", duration / 2,
						"y", 1f,
						"islocal", true,
						"easetype", iTween.EaseType.easeOutQuint
					})
				})
			}).Play(delegate() {
				editingOverlay.SetActive(false);
			});
		}
		else {
			buttonsForProfile.transform.localScale = Vector3.one;
			editingOverlay.SetActive(false);
		}
	}


	/// <summary>
	/// Coroutine that downloads url at low thread priority. It hands the raw bytes to the success
	/// callback, or calls the failure callback when WWW reports an error.
	/// </summary>
	private IEnumerator GetBytesFromURL(string url, Action<byte[]> didSucceedDelegate, Action didFailDelegate)
	{
		string downloadUrl = url;

		var www = new WWW(downloadUrl);
		www.threadPriority = ThreadPriority.Low;
		yield return www;

		if (www.error == null) {
			if (didSucceedDelegate != null) {
				didSucceedDelegate(www.bytes);
			}
		}
		else {
			if (didFailDelegate != null) {
				didFailDelegate();
			}
		}
	}


	/// <summary>
	/// Coroutine that sends name, bio and icon bytes in one update request behind a loading
	/// overlay. On STATUS_OK it logs the user in again and calls the success callback when that
	/// login completes; otherwise it shows an alert and calls the failure callback.
	/// </summary>
	private IEnumerator SaveProfileChanges(string name, string bio, byte[] iconData, Action didSucceedDelegate, Action didFailDelegate)
	{
		LoadingIndicator.Show(LoadingIndicatorType.Overlay, "通信中...");
		
		NetworkRequest request = PLNetworkManager.Instance.UpdateUser(name, bio, iconData);
		yield return StartCoroutine(request.Send());
		
		// Hidden before the status check so the overlay is gone whichever branch follows.
		LoadingIndicator.Hide();

		int status = request.response.meta.status;
		if (status == (int)MetaJSON.StatusCode.STATUS_OK) {
			yield return StartCoroutine(ProfileManager.GetInstance().LoginUser(delegate() {
				if (didSucceedDelegate != null) {
					didSucceedDelegate.Invoke();
				}
			}, true));
		}
		else {
			ABGAlertView.Show(string.Empty, "Failed to save changes.", "OK", true);
			if (didFailDelegate != null) {
				didFailDelegate.Invoke();
			}
		}
	}


	void DidPressCloseButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuCancel");
		}
		// Closing always animates, and the call does nothing while an animation is still running.
		Hide(true, didCloseDelegate);
	}
	
	
	void DidPressRemoveButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		RemoveFriend();
	}


	void DidPressApproveButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		ApproveFriendRequest();
	}


	void DidPressIgnoreButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		IgnoreFriendRequest();
	}


	void DidPressRequestFriendButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		SendFriendRequest();
	}


	void DidPressDoNotRequestFriendButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		Hide(true, didFinishActionDelegate);
	}


	void DidPressEditButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		BeginEditing(true);
	}


	void DidPressDoneEditingButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// The trimmed name is checked for blocked words before anything is sent. An empty or
		// space-only name gets its own message and any other failure a generic one; dismissing the
		// alert puts focus back on the name field.
		string name = nameField.text.Trim();
		NGWordCheck.Result nameResult = NGWordCheck.CheckWords(name);
		if (nameResult != NGWordCheck.Result.SUSCCESSFUL) {
			string message;
			switch (nameResult) {
			case NGWordCheck.Result.IS_EMPTY_TEXT: 
			case NGWordCheck.Result.IS_SPACE_ONLY:
				message = "名前を入力してください。";
				break;
			default:
				message = "入力できない名前です。";
				break;
			}
			ABGAlertView.Show(string.Empty, message, "OK", delegate {
				if (AudioManager.GetInstance() != null) {
					AudioManager.GetInstance().PlaySE("MenuConfirm");
				}
				nameField.selected = true;
			});
			return;
		}
		
		nameField.text = string.Copy(name);
		// The name is cut after the check, so a 25-character name is saved as its first 20
		// characters.
		if (nameField.text.Length > 20) {
			nameField.text = nameField.text.Substring(0, 20);
		}

		byte[] iconData = null;
		
		// Only the name is taken from the inputs: the bio is sent as an empty string and the icon
		// as null. On success the bio label is cleared to match, the social bar refreshes and the
		// panel hides.
		StartCoroutine(SaveProfileChanges(nameField.text, "", iconData,
		                                  delegate() {
			nameLabel.Text = nameField.text;
            bioLabel.Text = "";
			SocialBarUIController.GetInstance().UpdateLabels(true);
			Hide(true, didFinishActionDelegate);
		}, delegate() {
		}));
	}


	void DidPressCancelEditingButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		EndEditing(true);
	}


	void DidPressCopyUserIDButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		// Requires userData to be a Profile; the alert that follows confirms the copy.
		ClipboardHelper.clipBoard = (userData as Profile).profileID;
		ABGAlertView.Show(string.Empty, "ユーザーIDをコピーしました。", "OK", delegate {
			if (AudioManager.GetInstance() != null) {
				AudioManager.GetInstance().PlaySE("MenuConfirm");
			}
		});
	}


	void DidPressChangeIconButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		
		// The button only shows an alert; no icon change is started here.
		ABGAlertView.Show("Sorry", "Available only iOS.", "OK", true);
	}


	private void SetUserIcon(string path)
	{
		// Turns a local file path into a URL and starts loading it into the icon texture; null or
		// empty paths are ignored.
		if (String.IsNullOrEmpty(path) == false) {
			Debug.Log("SetUserIcon path:" + path);
			iconTexture.BeginLoadingImage(FileUtility.URLFromFilePath(path), null, false);
		}
	}


	/* MonsterCard Callbacks */

	void MonsterCardDidPressLong(MonsterCard sender)
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}

		// The card info opens in the lobby controller when one exists, otherwise in the in-game
		// controller. With neither present, only the sound plays.
		if (LobbyUIController.GetInstance() != null) {
			LobbyUIController.GetInstance().ShowMonsterCardInfo(sender, false, false, false, false, false, null, null);
		}
		else if (InGameUIController.GetInstance() != null) {
			InGameUIController.GetInstance().ShowMonsterCardInfo(sender, false, false, false, false, false);
		}
	}
}
