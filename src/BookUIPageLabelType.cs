/// <summary>
/// Kinds of label a book UI page can show: page number, content number or custom.
/// </summary>
public enum BookUIPageLabelType {
	PageNumber,
	ContentNumber,
	Custom,
}
