/*
 * Keeps the lobby's top bar in step with the current profile. It shows rank with an experience
 * gauge, stamina with its recovery countdown, and two currency labels. Update advances two
 * separate counts: a stamina count started by AnimateStamina and a currency count started by
 * UpdateLabels. Whenever no stamina count runs, Update also refreshes stamina from the profile
 * once a second. Gauges are drawn by setting a bar's x scale to its configured length times a
 * ratio from 0 to 1. The title, sub-title, sub-menu and whole content appear or vanish through
 * Show and Hide, and each element's stored fade is stopped before a new one starts.
 */
using UnityEngine;
using System;

/// <summary>
/// The lobby's top bar: rank and experience, stamina with its recovery time, gold and
/// philosopher's stones, the tab title and subtitle, and the sub-menu shown over the map.
/// </summary>
public class SocialBarUIController : MonoBehaviour
{
	private static SocialBarUIController sharedInstance;

	[SerializeField] GameObject content;
	[SerializeField] UISysFontLabel titleLabel;
	[SerializeField] GameObject subTitle;
	[SerializeField] UISysFontLabel subTitleLabel;
	[SerializeField] GameObject subMenu;
	[SerializeField] GameObject pvpButton;
	[SerializeField] GameObject raidButton;
	[SerializeField] BadgeUIController eventBadge;

	[SerializeField] UILabel rankLabel;
	[SerializeField] GameObject experienceBar;
	/// <summary>
	/// Full width of the experience gauge; the x scale is this times the ratio, so 160 × 0.25 gives
	/// 40.
	/// </summary>
	[SerializeField] float experienceBarLength = 160.0f;
	[SerializeField] UILabel staminaLabel;
	[SerializeField] GameObject staminaBar;
	[SerializeField] float staminaBarLength = 160.0f;
	[SerializeField] UILabel staminaRecoveryTimeLabel;
	[SerializeField] UILabel moneyLabel;
	[SerializeField] UILabel premiumCurrencyLabel;

	[SerializeField] float countingDuration = 0.5f;

	private QUABERENAction subTitleAnimation;
	private QUABERENAction subMenuAnimation;
	private QUABERENAction showingAnimation;
	/// <summary>
	/// Seconds since the last stamina refresh; set to 1 when a stamina count ends, so the refresh
	/// below runs in that same frame.
	/// </summary>
	private float staminaUpdateTime;
	// スタミナのカウントアニメーション
	private bool isAnimatingStamina;
	private int staminaFrom;
	private int staminaTo;
	private float staminaDuration;
	private float staminaTime;
	// ゴールドと賢者の石のカウントアニメーション
	private bool isCountingCurrencies;
	private int moneyFrom;
	private int moneyTo;
	private int premiumCurrencyFrom;
	private int premiumCurrencyTo;
	private float countingTime;
	/// <summary>
	/// Last values written to the currency labels; a new count starts from these, so an interrupted
	/// count carries on from what was on screen.
	/// </summary>
	private int shownMoney;
	private int shownPremiumCurrency;

	public static SocialBarUIController GetInstance()
	{
		return sharedInstance;
	}

	void Awake()
	{
		sharedInstance = this;
	}

	void OnDestroy()
	{
		// Only the registered instance clears the reference, so a newer bar that has already
		// replaced it stays reachable through GetInstance.
		if (sharedInstance == this) {
			sharedInstance = null;
		}
	}

	void Start()
	{
	}

	void Update()
	{
		if (isAnimatingStamina) {
			staminaTime += Time.deltaTime;
			// Read on every frame of a count, so currentProfile has to be set while a stamina
			// count runs.
			int maxStamina = ProfileManager.GetInstance().currentProfile.maxStamina;
			if (staminaTime < staminaDuration) {
				// Linear and rounded to int: counting 10 to 4 over 0.5 s shows 7 at 0.25 s.
				SetStaminaLabels(Mathf.RoundToInt(Mathf.Lerp(staminaFrom, staminaTo, staminaTime / staminaDuration)), maxStamina);
			} else {
				// The count ends on the given value, then the profile's own value is shown.
				SetStaminaLabels(staminaTo, maxStamina);
				isAnimatingStamina = false;
				// With the timer at 1, the block below passes its check and shows the profile's
				// stamina in this same frame.
				staminaUpdateTime = 1.0f;
			}
		}

		// スタミナは時間で回復するので1秒ごとに表示を更新する
		staminaUpdateTime += Time.deltaTime;
		// Skipped during a stamina count so the profile's value does not overwrite the counted
		// one.
		if (staminaUpdateTime >= 1.0f && !isAnimatingStamina) {
			staminaUpdateTime = 0.0f;
			UpdateStaminaLabels();
		}

		if (isCountingCurrencies) {
			countingTime += Time.deltaTime;
			if (countingTime < countingDuration) {
				float t = countingTime / countingDuration;
				SetCurrencyLabels(Mathf.RoundToInt(Mathf.Lerp(moneyFrom, moneyTo, t)), Mathf.RoundToInt(Mathf.Lerp(premiumCurrencyFrom, premiumCurrencyTo, t)));
			} else {
				SetCurrencyLabels(moneyTo, premiumCurrencyTo);
				isCountingCurrencies = false;
			}
		}
	}

	#region Labels
	public void UpdateLabels(bool animated = true)
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		if (profile == null) {
			return;
		}

		rankLabel.text = string.Format("{0}", profile.rank);
		int currentRankExp = ProfileManager.GetInstance().ExperienceForLevel(profile.rank);
		int nextRankExp = ProfileManager.GetInstance().ExperienceForLevel(profile.rank + 1);
		// 最大ランクではゲージを満たす
		float experienceRatio = 1.0f;
		// Ratio of experience within the current rank: 100 needed for this rank, 200 for the next
		// and 150 earned gives 0.5. A next value that is not higher keeps the ratio at 1.
		if (nextRankExp > currentRankExp) {
			experienceRatio = Mathf.Clamp01((float)(profile.experience - currentRankExp) / (float)(nextRankExp - currentRankExp));
		}
		SetBarLength(experienceBar, experienceBarLength, experienceRatio);

		if (!isAnimatingStamina) {
			UpdateStaminaLabels();
		}

		if (animated) {
			isCountingCurrencies = true;
			countingTime = 0.0f;
			// A count starts from what is shown, not from the old profile values; before any label
			// was set, that is 0.
			moneyFrom = shownMoney;
			moneyTo = profile.money;
			premiumCurrencyFrom = shownPremiumCurrency;
			premiumCurrencyTo = profile.premiumCurrency;
		} else {
			// Also stops a running count, so the exact values replace it at once.
			isCountingCurrencies = false;
			SetCurrencyLabels(profile.money, profile.premiumCurrency);
		}
	}

	/// <summary>
	/// Counts the stamina label from one value to another, as when stamina is spent or restored.
	/// The profile's real value is shown again when the count ends.
	/// </summary>
	public void AnimateStamina(int fromValue, int toValue, float duration, bool isRecovering)
	{
		if (isRecovering && AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("Heal");
		}
		isAnimatingStamina = true;
		staminaFrom = fromValue;
		staminaTo = toValue;
		staminaDuration = duration;
		staminaTime = 0.0f;
		// The label jumps to fromValue at once; with a duration of 0 or less, the next Update ends
		// the count on toValue.
		SetStaminaLabels(fromValue, ProfileManager.GetInstance().currentProfile.maxStamina);
	}

	private void UpdateStaminaLabels()
	{
		Profile profile = ProfileManager.GetInstance().currentProfile;
		if (profile == null) {
			return;
		}
		SetStaminaLabels(ProfileManager.GetInstance().CalculateCurrentStaminaPoint(), profile.maxStamina);

		int seconds = ProfileManager.GetInstance().CalculateRecoveryStaminaInterval();
		// The interval is shown as minutes and zero-padded seconds, so 125 shows 2 and 05; 0 or
		// less hides the label.
		if (seconds > 0) {
			staminaRecoveryTimeLabel.gameObject.SetActive(true);
			staminaRecoveryTimeLabel.text = string.Format("あと{0}:{1:00}", seconds / 60, seconds % 60);
		} else {
			staminaRecoveryTimeLabel.gameObject.SetActive(false);
		}
	}

	private void SetStaminaLabels(int stamina, int maxStamina)
	{
		staminaLabel.text = string.Format("{0}/{1}", stamina, maxStamina);
		// A maximum of 0 or less draws an empty bar instead of dividing by zero; stamina above the
		// maximum is clamped to a full bar.
		SetBarLength(staminaBar, staminaBarLength, maxStamina > 0 ? Mathf.Clamp01((float)stamina / (float)maxStamina) : 0.0f);
	}

	private void SetCurrencyLabels(int money, int premiumCurrency)
	{
		shownMoney = money;
		shownPremiumCurrency = premiumCurrency;
		moneyLabel.text = string.Format("{0}", money);
		premiumCurrencyLabel.text = string.Format("{0}", premiumCurrency);
	}

	private void SetBarLength(GameObject bar, float length, float ratio)
	{
		bar.transform.localScale = new Vector3(length * ratio, bar.transform.localScale.y, bar.transform.localScale.z);
	}
	#endregion

	#region Title
	public void SetTitle(string text)
	{
		titleLabel.Text = text;
	}

	public void SetSubTitle(string text)
	{
		subTitleLabel.Text = text;
	}

	public void ShowSubTitle(bool animated)
	{
		// The returned fade replaces the stored one, or is null when the sub-title was shown
		// without a fade.
		subTitleAnimation = Show(subTitle, subTitleAnimation, animated);
	}

	public void HideSubTitle(bool animated)
	{
		subTitleAnimation = Hide(subTitle, subTitleAnimation, animated);
	}
	#endregion

	#region Sub menu
	public void ShowSubMenu(bool animated)
	{
		subMenuAnimation = Show(subMenu, subMenuAnimation, animated);
	}

	public void HideSubMenu(bool animated)
	{
		subMenuAnimation = Hide(subMenu, subMenuAnimation, animated);
	}

	public void ShowPvPButton()
	{
		pvpButton.SetActive(true);
	}

	public void HidePvPButton()
	{
		pvpButton.SetActive(false);
	}

	public void ShowRaidButton()
	{
		raidButton.SetActive(true);
	}

	public void HideRaidButton()
	{
		raidButton.SetActive(false);
	}

	public void SetEventBadgeValue(int value)
	{
		eventBadge.SetValue(value);
	}
	#endregion

	public void Hide(bool animated)
	{
		showingAnimation = Hide(content, showingAnimation, animated);
	}

	private QUABERENAction Show(GameObject target, QUABERENAction animation, bool animated)
	{
		if (animation != null) {
			animation.Stop();
			animation = null;
		}
		target.SetActive(true);
		if (animated) {
			return QUABERENActionNGUITweenColorAlphaRecursive.Action(target, 0.2f, 0.001f, 1.0f).Play(() => {
			});
		}
		GameUIUtility.SetAlphaRecursively(target, 1.0f);
		return null;
	}

	private QUABERENAction Hide(GameObject target, QUABERENAction animation, bool animated)
	{
		if (animation != null) {
			animation.Stop();
			animation = null;
		}
		// Without a fade, or when the element is already inactive in the hierarchy, it is
		// deactivated at once.
		if (animated && target.activeInHierarchy) {
			return QUABERENActionNGUITweenColorAlphaRecursive.ActionTo(target, 0.2f, 0.001f).Play(() => {
				target.SetActive(false);
			});
		}
		target.SetActive(false);
		return null;
	}

	/// <summary>
	/// Opens the player's own profile. Sent by the profile button here and by the others menu.
	/// </summary>
	private void DidPressProfileButton()
	{
		if (AudioManager.GetInstance() != null) {
			AudioManager.GetInstance().PlaySE("MenuConfirm");
		}
		LobbyUIController.GetInstance().ShowUserDetailView(UserDetailViewType.Profile, ProfileManager.GetInstance().currentProfile);
	}
}
