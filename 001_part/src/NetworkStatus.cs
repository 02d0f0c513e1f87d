public enum NetworkStatus {
}
