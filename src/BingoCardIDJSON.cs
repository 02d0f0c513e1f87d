/// <summary>
/// Plain data holder pairing a bundle_id string with a card_id string.
/// </summary>
public class BingoCardIDJSON{
	public string bundle_id;
	public string card_id;
}
