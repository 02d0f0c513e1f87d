/*
 * Extends MonsterDeck with sale UI. Sale slots are shown or hidden by fading saleTextMessage, and
 * gold and sell-point totals are shown on digit indicators that count up over 0.3s when animated.
 * Start fills the point caption from ApplicationManager.
 */
using UnityEngine;

public class SaleDeck : MonsterDeck
{
	[SerializeField]private GameUIDigitIndicatorController goldIndicator;
	[SerializeField]private GameUIDigitIndicatorController pointIndicator;
	[SerializeField]private UISysFontLabel pointCaptionLabel;
	[SerializeField]private UISysFontLabel saleTextLabel;
	[SerializeField]private GameObject saleTextMessage;


	int currentGold;
	int newGold;
	/// <summary>
	/// Shared by ShowSaleSlots and HideSaleSlots and stopped by each, so only the latest fade runs.
	/// </summary>
	ABGAction showingSaleSlotsAnimation;

	void Start()
	{
		pointCaptionLabel.Text = ApplicationManager.GetInstance().GetMonsterSellPointInventoryName();
	}

	void Update()
	{
		
	}
	
	/// <summary>
	/// Slots are revealed by fading out and deactivating saleTextMessage.
	/// </summary>
	public void ShowSaleSlots(bool animated, System.Action didFinishDelegate = null)
	{
		// The delegate runs after the fade ends, or at once when not animated.
		if (showingSaleSlotsAnimation != null)
		{
			showingSaleSlotsAnimation.Stop();
		}
		if (animated)
		{
			showingSaleSlotsAnimation = ABGActionSet.Action (
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(saleTextMessage, 0.3f, 0.001f)
				).Play(() => {
				saleTextMessage.SetActive(false);
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});	
		}
		else
		{
			saleTextMessage.SetActive(false);
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}
	}
	
	public void HideSaleSlots(bool animated = true, System.Action didFinishDelegate = null)
	{
		if (showingSaleSlotsAnimation != null)
		{
			showingSaleSlotsAnimation.Stop();
		}
		// Reactivated before fading in so the fade is visible.
		saleTextMessage.SetActive(true);
		if (animated)
		{
			showingSaleSlotsAnimation = ABGActionSet.Action (
				ABGActionNGUITweenColorAlphaRecursive.ActionTo(saleTextMessage, 0.3f, 1.0f)
				).Play(() => {
				if (didFinishDelegate != null)
				{
					didFinishDelegate();
				}
			});
		}
		else
		{
			GameUIUtility.SetAlphaRecursively(saleTextMessage, 1.0f);
			if (didFinishDelegate != null)
			{
				didFinishDelegate();
			}
		}
	}
	
	/// <summary>
	/// Any count already running is stopped so the new target replaces it; animated values count up
	/// over 0.3s.
	/// </summary>
	public void SetSaleResultGold(int value, bool animated)
	{
		if (goldIndicator.IsInProgress())
		{
			goldIndicator.StopProgress();
		}
		
		if (animated)
		{
			StartGoldIncreasing(value);
		}
		else
		{
			goldIndicator.SetValue(value);
		}
	}
	
	void StartGoldIncreasing(int toValue)
	{
		float duration = 0.3f;
		goldIndicator.didFinishDelegate = delegate() {
			DidFinishGoldIncreasing();
		};
		goldIndicator.StartProgress(duration, toValue);
	}
	
	void DidFinishGoldIncreasing()
	{
		
	}
	
	/// <summary>
	/// Works like SetSaleResultGold for the sell-point indicator, but sets no finish delegate.
	/// </summary>
	public void SetSellPoint(int value, bool animated)
	{
		if (pointIndicator.IsInProgress())
		{
			pointIndicator.StopProgress();
		}
		
		if (animated)
		{
			StartSellPointIncreasing (value);
		}
		else
		{
			pointIndicator.SetValue (value);
		}
	}
	
	void StartSellPointIncreasing(int toValue)
	{
		float duration = 0.3f;
		pointIndicator.StartProgress(duration, toValue);
	}
}
