public enum NetworkStatus {
	// The access token is not the user's: an unknown user, or the device that the user moved from.
	InvalidAccessToken = 401,
}
