/// <summary>
/// Passed to the web view callbacks: the pressed URL, or the error of a failed load.
/// </summary>
public class WebViewEventContext {
	public string message;
}
