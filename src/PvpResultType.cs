/// <summary>
/// Results with explicit values; Win is an alias sharing Won's value two.
/// </summary>
public enum PvpResultType {
	Won = 2,
	Died = 4,
	Win = Won,
}
