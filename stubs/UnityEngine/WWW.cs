// Stand-in for Unity's WWW: a real HTTP request (GET, or POST when there is a body) made with HttpClient; file:// URLs read local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient sClient = new HttpClient(new SocketsHttpHandler {
			UseCookies = false,
			AutomaticDecompression = DecompressionMethods.All
		}) { Timeout = Timeout.InfiniteTimeSpan };
		static int sInFlight;

		// Requests started and not yet finished.
		internal static int InFlight { get { return Volatile.Read(ref sInFlight); } }

		readonly string mUrl;
		readonly CancellationTokenSource mCancel = new CancellationTokenSource();
		volatile bool mIsDone;
		string mError;
		byte[] mBytes;
		Dictionary<string, string> mHeaders;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			mUrl = url;
			threadPriority = ThreadPriority.Normal;
			Interlocked.Increment(ref sInFlight);
			Task.Run(() => Run(postData, headers));
		}

		public string url { get { return mUrl; } }

		public bool isDone { get { return mIsDone; } }

		public ThreadPriority threadPriority { get; set; }

		public string error { get { return mIsDone ? mError : null; } }

		public byte[] bytes { get { return mIsDone && mBytes != null ? mBytes : new byte[0]; } }

		public string text
		{
			get
			{
				// This always decodes as UTF-8, or by a byte-order mark; Unity's WWW first uses
				// the charset named in the response's Content-Type.
				using (StreamReader reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true)) {
					return reader.ReadToEnd();
				}
			}
		}

		// Images are not decoded: each call gives a new blank texture.
		public Texture2D texture
		{
			get { return new Texture2D(); }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { return mIsDone && mHeaders != null ? mHeaders : new Dictionary<string, string>(); }
		}

		public void Dispose()
		{
			if (!mIsDone) mCancel.Cancel();
		}

		public static string EscapeURL(string s)
		{
			return WebUtility.UrlEncode(s);
		}

		async Task Run(byte[] postData, Dictionary<string, string> headers)
		{
			try {
				Uri uri = new Uri(mUrl);
				if (uri.IsFile) {
					string path = uri.LocalPath;
					if (File.Exists(path)) mBytes = await File.ReadAllBytesAsync(path, mCancel.Token);
					else mError = "Couldn't open file " + path;
					mHeaders = new Dictionary<string, string>();
					return;
				}
				using (HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri)) {
					if (postData != null) {
						request.Content = new ByteArrayContent(postData);
						request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/x-www-form-urlencoded");
					}
					if (headers != null) {
						foreach (KeyValuePair<string, string> h in headers) {
							if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) {
								if (request.Content != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
							} else if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) {
								continue;
							} else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null) {
								request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
							}
						}
					}
					using (HttpResponseMessage response = await sClient.SendAsync(request, mCancel.Token)) {
						mBytes = await response.Content.ReadAsByteArrayAsync(mCancel.Token);
						Dictionary<string, string> result = new Dictionary<string, string>();
						result["STATUS"] = "HTTP/" + response.Version.ToString(2) + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
						foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers)) {
							result[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						}
						mHeaders = result;
						if (!response.IsSuccessStatusCode) mError = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			} catch (Exception e) {
				mError = e.Message;
			} finally {
				mIsDone = true;
				Interlocked.Decrement(ref sInFlight);
			}
		}
	}
}
