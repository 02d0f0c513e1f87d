/// <summary>
/// The meta part of a server response.
/// </summary>
public class MetaJSON {
	public enum StatusCode {
		STATUS_OK = 0,
	}
}
