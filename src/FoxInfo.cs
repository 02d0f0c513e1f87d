/// <summary>
/// Two public integer constants, finishTutorialLTV and purchasePremiumCurrencyLTV, grouped for
/// lookup by name.
/// </summary>
public class FoxInfo {
	public const int finishTutorialLTV = 2229;
	public const int purchasePremiumCurrencyLTV = 2230;
}
