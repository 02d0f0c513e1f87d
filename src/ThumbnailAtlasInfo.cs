/// <summary>
/// Names an atlas and its index range. The constructor's arguments always replace the field
/// defaults.
/// </summary>
public class ThumbnailAtlasInfo {
	public string name;
	public int minIndex = int.MinValue;
	public int maxIndex = int.MaxValue;

	public ThumbnailAtlasInfo(string name, int minIndex, int maxIndex) {
		this.name = name;
		this.minIndex = minIndex;
		this.maxIndex = maxIndex;
	}
}
