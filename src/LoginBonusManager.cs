/*
 * Keeps one shared instance that loads the login bonus card the player sees and claims the day's
 * login bonus. UpdateLoginBonusCardRequest clears all cached state, fetches the current card, the
 * next card and the content table, and only after that succeeds fetches the ids of bonuses already
 * collected. Cards are built from both responses and passed to success. Each failed request shows
 * an alert whose retry repeats only the failed step and whose cancel calls cancel.
 * ReceiveLoginBonusRequest first refreshes the profile when the stored refresh date is from an
 * earlier game day, then claims the bonus id named by the notify response.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class LoginBonusManager
{
		/// <summary>
		/// Filled by the first request; CreateLoginBonusCard reads both containers, so the ids step
		/// must not run before this is set.
		/// </summary>
		LoginBonusCardJSONContainer mCardContainer;
		LoginBonusCardJSONContainer mNextCardContainer;
		/// <summary>
		/// Content entries keyed by id and added with Add, so a response repeating a content id
		/// would throw there.
		/// </summary>
		Dictionary<string, LoginBonusContentJSONContainer> mContentContainers = new Dictionary<string, LoginBonusContentJSONContainer>();
		/// <summary>
		/// Ids of bonuses the player has already collected; a cell counts as collected when its
		/// loginbonus_id is in this list.
		/// </summary>
		List<string> mLoginBonusIds = new List<string>();
		/// <summary>
		/// Built cards, or null until the ids step succeeds with an "ids" key in its response.
		/// </summary>
		LoginBonusCard mCard;
		LoginBonusCard mNextCard;

		private static LoginBonusManager instance = null;
		/// <summary>
		/// Created on first call, so every caller shares the same cached cards and contents.
		/// </summary>
		public static LoginBonusManager GetInstance ()
		{
				if (instance == null) {
						instance = new LoginBonusManager ();
				}

				return instance;
		}

		/// <summary>
		/// Clearing is required because SetLoginBonusCardContainer adds content with Add and
		/// SetLoginBonusCard appends ids, so leftovers from an earlier load would collide or pile
		/// up.
		/// </summary>
		public void UpdateLoginBonusCardRequest (Action<LoginBonusCard, LoginBonusCard> success, Action cancel)
		{
				this.mCardContainer = null;
				this.mNextCardContainer = null;
				this.mCard = null;
				this.mNextCard = null;
				this.mLoginBonusIds.Clear ();
				this.mContentContainers.Clear ();

				ShowLoginBonusCardRequest (success, cancel);
		}

		void ShowLoginBonusCardRequest (Action<LoginBonusCard, LoginBonusCard> success, Action cancel)
		{
				NetworkRequest request = PLNetworkManager.Instance.ShowLoginBonusCard ();
				request.Send ((NetworkResponse response) => {

						this.SetLoginBonusCardContainer (response);
						// Chained inside the success callback so the ids step always sees the card
						// containers and content table it depends on.
						this.ShowLoginBonusIdsRequest (success, cancel);

				}, (response) => {

						// A failed card request shows an alert offering to retry or cancel.
						PLNetworkManager.ShowNetworkErrorAlertView ("通信に失敗しました", response.error, () => {
								this.RetryShowLoginBonusCardRequest (success, cancel);
						}, () => {
								if (cancel != null) {
										cancel ();
								}
						});
				});
		}

		/// <summary>
		/// Expects the keys "card", "nextcard" and "contents" in the result.
		/// </summary>
		void SetLoginBonusCardContainer (NetworkResponse response)
		{
				JsonData json = JsonMapper.ToObject (response.result);
				this.mCardContainer = JsonMapper.ToObject<LoginBonusCardJSONContainer> (json ["card"].ToJson ());
				this.mNextCardContainer = JsonMapper.ToObject<LoginBonusCardJSONContainer> (json ["nextcard"].ToJson ());
				LoginBonusContentJSONContainer[] contentContainers = JsonMapper.ToObject<LoginBonusContentJSONContainer[]> (json ["contents"].ToJson ());
				foreach (LoginBonusContentJSONContainer container in contentContainers) {
						this.mContentContainers.Add (container.id, container);
				}
		}

		/// <summary>
		/// Only reached after a failed send, before anything was stored, so the cleared state is
		/// still empty when it runs again.
		/// </summary>
		void RetryShowLoginBonusCardRequest (Action<LoginBonusCard, LoginBonusCard> success, Action cancel)
		{
				ShowLoginBonusCardRequest (success, cancel);
		}

		void ShowLoginBonusIdsRequest (Action<LoginBonusCard, LoginBonusCard> success, Action cancel)
		{
				NetworkRequest request = PLNetworkManager.Instance.ShowLoginBonusIds ();
				request.Send ((NetworkResponse response) => {

						this.SetLoginBonusCard (response);

						// If the response had no "ids" key, both cards are still null here and
						// success receives nulls.
						success (this.mCard, this.mNextCard);

				}, (response) => {

						PLNetworkManager.ShowNetworkErrorAlertView ("通信に失敗しました:031", response.error, () => {
								this.RetryShowLoginBonusIdsRequest (success, cancel);
						}, () => {
								if (cancel != null) {
										cancel ();
								}
						});
				});
		}

		void SetLoginBonusCard (NetworkResponse response)
		{
				JsonData json = JsonMapper.ToObject (response.result);
				// Without "ids" nothing is built, leaving mCard and mNextCard as cleared.
				if (!json.Keys.Contains ("ids")) {
						return;
				}
				string[] ids = JsonMapper.ToObject<string[]> (json ["ids"].ToJson ());
				foreach (string id in ids) {
						this.mLoginBonusIds.Add (id);
				}

				// Converted once so both cards are checked against the same snapshot with
				// Array.FindIndex.
				string[] loginBonusIdsArray = this.mLoginBonusIds.ToArray ();
				this.mCard = this.CreateLoginBonusCard (loginBonusIdsArray, this.mCardContainer);
				this.mNextCard = this.CreateLoginBonusCard (loginBonusIdsArray, this.mNextCardContainer);
		}

		/// <summary>
		/// Cells whose content_id is not in the content table are dropped, so the card can hold
		/// fewer cells than the container. Example: collected ids ["a","c"] and cells a, b, c all
		/// with known content give is_get_bonus true, false, true.
		/// </summary>
		LoginBonusCard CreateLoginBonusCard (string[] loginBonusIdsArray, LoginBonusCardJSONContainer cardContainer)
		{
				LoginBonusCard card = new LoginBonusCard ();
				List<LoginBonusCell> cells = new List<LoginBonusCell> ();
				foreach (LoginBonusCellJSONContainer cell in cardContainer.cells) {

						string contentId = cell.content_id;
						if (this.mContentContainers.ContainsKey (contentId)) {
								LoginBonusCell c = new LoginBonusCell ();
								c.loginbonus_id = cell.loginbonus_id;
								c.content = this.mContentContainers [contentId];
								int index = Array.FindIndex (loginBonusIdsArray, id => {
										return id == cell.loginbonus_id;
								});
								c.is_get_bonus = (index >= 0) ? true : false;
								cells.Add (c);
						}
				}
				card.id = cardContainer.id;
				card.cells = cells.ToArray ();
				// Dates from the server go through GetLocalDateTime, so startDate and endDate are
				// local times.
				card.startDate = ApplicationManager.GetInstance ().GetLocalDateTime (cardContainer.start_date);
				card.endDate = ApplicationManager.GetInstance ().GetLocalDateTime (cardContainer.end_date);
				return card;
		}

		/// <summary>
		/// Reuses the card containers from the first step; the ids list is still empty because the
		/// failed send added nothing.
		/// </summary>
		void RetryShowLoginBonusIdsRequest (Action<LoginBonusCard, LoginBonusCard> success, Action cancel)
		{
				ShowLoginBonusIdsRequest (success, cancel);
		}

		/// <summary>
		/// When a refresh is needed, the current time is saved before the claim is sent, so later
		/// calls on the same game day skip the refresh even if the claim then fails or is
		/// cancelled.
		/// </summary>
		public void ReceiveLoginBonusRequest (Action<LoginBonus, bool> success, Action cancel)
		{
				if (this.IsNecessaryLogin ()) {
						ProfileManager.GetInstance ().UpdateProfile (() => {
								this.updateLoginBonusDate = DateTime.Now.ToString ();
								this.StartReceiveLoginBonusRequest (success, cancel);
						});
				} else {
						this.StartReceiveLoginBonusRequest (success, cancel);
				}
		}

		void StartReceiveLoginBonusRequest (Action<LoginBonus, bool> success, Action cancel)
		{
				this.ShowLoginBonusNotifyRequest (success, cancel);
		}

		/// <summary>
		/// No Send here: the response is read straight from the request ShowLoginBonusNotify
		/// returns. With no response, success gets (null, false) and nothing is claimed.
		/// </summary>
		public void ShowLoginBonusNotifyRequest (Action<LoginBonus, bool> success, Action cancel)
		{
				NetworkRequest request = PLNetworkManager.Instance.ShowLoginBonusNotify ();
				if (request.response != null) {
						string bonusID = this.CreateLoginBonusID (request.response);
						this.ReceiveLoginBonusRequest (bonusID, success, cancel);
				} else {
						success (null, false);
				}
		}

		/// <summary>
		/// Returns null when "id" is absent or null, which makes the claim step report (null,
		/// false).
		/// </summary>
		string CreateLoginBonusID (NetworkResponse response)
		{
				JsonData jsonData = JsonMapper.ToObject (response.result);
				if (!jsonData.Keys.Contains ("id") || jsonData ["id"] == null) {
						return null;
				}
				return (string)jsonData ["id"];
		}

		void RetryShowLoginBonusNotifyRequest (Action<LoginBonus, bool> success, Action cancel)
		{
				this.ShowLoginBonusNotifyRequest (success, cancel);
		}

		/// <summary>
		/// A null id ends the flow with (null, false) and sends no request.
		/// </summary>
		void ReceiveLoginBonusRequest (string bonusID, Action<LoginBonus, bool> success, Action cancel)
		{
				if (bonusID == null) {
						success (null, false);
						return;
				}

				NetworkRequest request = PLNetworkManager.Instance.ReceiveLoginBonus (bonusID);
				request.Send ((NetworkResponse response) => {

						// Stays false when the result has no "expired" key.
						bool expired = false;
						JsonData jsonData = JsonMapper.ToObject (response.result);
						if (jsonData.Keys.Contains ("expired")) {
								expired = (bool)jsonData ["expired"];
						}

						LoginBonus loginBonus = null;
						// The bonus comes from an update whose uri contains "/loginbonus/show";
						// with several such updates the last one wins, and with none success gets
						// null.
						foreach (Update update in response.updates) {
								jsonData = JsonMapper.ToObject (update.content);
								if (update.uri.Contains ("/loginbonus/show")) {
										LoginBonusJSONContainer loginBonusJSONContainer = JsonMapper.ToObject<LoginBonusJSONContainer> (jsonData ["loginbonus"].ToJson ());
										loginBonus = new LoginBonus (loginBonusJSONContainer);
								}
						}

						// success runs only inside the profile update callback, so the caller sees
						// the refreshed profile.
						ProfileManager.GetInstance ().UpdateProfile (() => {
								success (loginBonus, expired);
						});
				}, (response) => {

						PLNetworkManager.ShowNetworkErrorAlertView ("通信に失敗しました:032", response.error, () => {
								this.RetryReceiveLoginBonusRequest (bonusID, success, cancel);
						}, () => {
								if (cancel != null) {
										cancel ();
								}
						});
				});
		}

		void RetryReceiveLoginBonusRequest (string bonusID, Action<LoginBonus, bool> success, Action cancel)
		{
				this.ReceiveLoginBonusRequest (bonusID, success, cancel);
		}

		/// <summary>
		/// Stored in PlayerPrefs so it survives restarts; reads as empty when never written.
		/// </summary>
		string updateLoginBonusDate {
				get {
						return PlayerPrefs.GetString ("update_login_bonus_date", string.Empty);
				}
				set {
						PlayerPrefs.SetString ("update_login_bonus_date", value);
				}
		}

		/// <summary>
		/// True when no refresh date was ever stored, or when the stored date falls on an earlier
		/// game day than now.
		/// </summary>
		bool IsNecessaryLogin ()
		{
				if (string.IsNullOrEmpty (this.updateLoginBonusDate)) {
						return true;
				}

				DateTime lastDate = DateTime.Parse (this.updateLoginBonusDate);
				DateTime now = DateTime.Now;
				int dateline = ApplicationManager.GetInstance ().GetDateline ();
				// A new game day starts at the dateline hour.
				// With dateline 4 and last date the 10th 23:00: now the 11th 03:00 gives false,
				// and the 11th 05:00 gives true.
				if (now.AddHours (-dateline).Date > lastDate.AddHours (-dateline).Date) {
						return true;
				}
				return false;
		}
}
