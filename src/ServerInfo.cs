/// <summary>
/// Supplies the API version and the main and backup host names as constants through read-only
/// properties. Both root URL properties read the GAME_SERVER_ROOT environment variable on each
/// access and return it when non-empty. Only the fallback differs: an https root for
/// APISecureServerRoot and an http root for APIServerRoot. A set variable therefore makes both
/// identical.
/// </summary>
public class ServerInfo 
{

	/// <summary>
	/// API バージョン.
	/// リリース用サーバ用.
	/// </summary>
	const string kAPIVersion = "1.0";
	/// <summary>
	/// API サーバドメイン名.
	/// リリース用サーバ用.
	/// </summary>
	const string kAPIServerHost = "api.publisher.example";

    /// <summary>
    /// API サーバドメイン名.
    /// バックアップ用サーバ取得用.
    /// </summary>
	const string kAlternateAPIServerHost = "api-backup.publisher.example";


	public static string APIVersion {
		get {
			return kAPIVersion;
		}
	}

	public static string APIServerHost {
		get {
			return kAPIServerHost;
		}
	}

    public static string AlternateAPIServerHost {
        get {
            return kAlternateAPIServerHost;
        }
    }

	public static string APISecureServerRoot {
		get {
			return string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("GAME_SERVER_ROOT")) ? "https://api.publisher.example/" : System.Environment.GetEnvironmentVariable("GAME_SERVER_ROOT");
		}
	}

	public static string APIServerRoot {
		get {
			return string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("GAME_SERVER_ROOT")) ? "http://api.publisher.example/" : System.Environment.GetEnvironmentVariable("GAME_SERVER_ROOT");
		}
	}


}
