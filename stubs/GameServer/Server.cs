// Stand-in for the game's server: answers the client's API calls (root + "1.0" + path) with the meta/result/updates envelope, serves its web pages (data/api/<path>.html) and the asset files under "cdn/".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	public class Server
	{
		HttpListener mListener;
		Task mLoop;
		int mSequence;
		readonly GameState mState;

		public Server(string dataFolder = null)
		{
			mState = new GameState(dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data"));
		}

		public string RootUrl { get; private set; }

		public GameState State { get { return mState; } }

		public void Start(int port)
		{
			RootUrl = "http://127.0.0.1:" + port + "/";
			mListener = new HttpListener();
			mListener.Prefixes.Add(RootUrl);
			mListener.Start();
			mState.Root = RootUrl;
			mLoop = Task.Run(Loop);
		}

		public void Stop()
		{
			mListener.Stop();
			mListener.Close();
			try { mLoop.Wait(); } catch (AggregateException) { }
		}

		async Task Loop()
		{
			while (mListener.IsListening)
			{
				HttpListenerContext context;
				try { context = await mListener.GetContextAsync(); }
				catch (HttpListenerException) { return; }
				catch (ObjectDisposedException) { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			string path = context.Request.Url.AbsolutePath;
			try
			{
				if (path.StartsWith("/cdn/"))
				{
					ServeAsset(context, path.Substring("/cdn/".Length));
				}
				else if (path.StartsWith("/1.0/"))
				{
					ServeApi(context, path.Substring("/1.0".Length));
				}
				else
				{
					Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[server] " + path + ": " + e);
				Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
			}
		}

		void ServeAsset(HttpListenerContext context, string relative)
		{
			string file = mState.AssetFile(Uri.UnescapeDataString(relative));
			if (file == null)
			{
				Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
				return;
			}
			Console.WriteLine("[server] asset " + relative);
			Reply(context, 200, "application/octet-stream", File.ReadAllBytes(file));
		}

		void ServeApi(HttpListenerContext context, string path)
		{
			if (path.EndsWith(".html"))
			{
				string page = mState.PageFile(path);
				Reply(context, page == null ? 404 : 200, "text/html; charset=utf-8", page == null ? Encoding.UTF8.GetBytes("not found") : File.ReadAllBytes(page));
				return;
			}
			if (path.EndsWith(".json"))
			{
				path = path.Substring(0, path.Length - ".json".Length);
			}
			ApiRequest request = new ApiRequest();
			request.path = path;
			request.accessToken = context.Request.Headers["X-PL-AccessToken"];
			request.parameters = ReadParameters(context.Request);

			int status = 0;
			string message = string.Empty;
			JsonNode result;
			try
			{
				mState.CheckAccessToken(request.accessToken);
				result = mState.Answer(request);
			}
			catch (ApiException e)
			{
				status = e.status;
				message = e.Message;
				result = new JsonObject();
			}
			Console.WriteLine("[server] " + context.Request.HttpMethod + " " + path + " -> " + status);

			JsonObject meta = new JsonObject();
			meta["status"] = status;
			meta["message"] = message;
			meta["url"] = context.Request.Url.ToString();
			meta["timestamp"] = mState.Timestamp(DateTime.UtcNow);
			meta["cache"] = false;
			meta["seq_id"] = Interlocked.Increment(ref mSequence).ToString();
			if (status != 0)
			{
				// The button of the client's error alert.
				meta["desc"] = new JsonObject { ["button_text"] = "OK", ["url_scheme"] = string.Empty, ["log"] = message };
			}

			JsonObject envelope = new JsonObject();
			envelope["meta"] = meta;
			envelope["result"] = result;
			envelope["updates"] = request.updates;
			Reply(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(envelope.ToJsonString()));
		}

		static Dictionary<string, string> ReadParameters(HttpListenerRequest request)
		{
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			AddUrlEncoded(parameters, request.Url.Query.TrimStart('?'));
			if (!request.HasEntityBody)
			{
				return parameters;
			}
			byte[] body;
			using (MemoryStream memory = new MemoryStream())
			{
				request.InputStream.CopyTo(memory);
				body = memory.ToArray();
			}
			string contentType = request.ContentType ?? string.Empty;
			int boundaryAt = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundaryAt >= 0)
			{
				AddMultipart(parameters, Encoding.UTF8.GetString(body), contentType.Substring(boundaryAt + "boundary=".Length).Trim('"'));
			}
			else
			{
				AddUrlEncoded(parameters, Encoding.UTF8.GetString(body));
			}
			return parameters;
		}

		static void AddUrlEncoded(Dictionary<string, string> parameters, string text)
		{
			foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int equals = pair.IndexOf('=');
				string key = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
				string value = equals < 0 ? string.Empty : WebUtility.UrlDecode(pair.Substring(equals + 1));
				parameters[key] = parameters.ContainsKey(key) ? parameters[key] + "," + value : value;
			}
		}

		static void AddMultipart(Dictionary<string, string> parameters, string body, string boundary)
		{
			foreach (string part in body.Split("--" + boundary))
			{
				int headerEnd = part.IndexOf("\r\n\r\n");
				int nameAt = part.IndexOf("name=\"");
				if (headerEnd < 0 || nameAt < 0 || nameAt > headerEnd)
				{
					continue;
				}
				nameAt += "name=\"".Length;
				string key = part.Substring(nameAt, part.IndexOf('"', nameAt) - nameAt);
				string value = part.Substring(headerEnd + 4);
				if (value.EndsWith("\r\n"))
				{
					value = value.Substring(0, value.Length - 2);
				}
				parameters[key] = parameters.ContainsKey(key) ? parameters[key] + "," + value : value;
			}
		}

		static void Reply(HttpListenerContext context, int code, string contentType, byte[] body)
		{
			context.Response.StatusCode = code;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}
	}

	public class ApiRequest
	{
		public string path;
		public string accessToken;
		public Dictionary<string, string> parameters;
		// What the answer changed of the replies that the client keeps (uri and content), sent as the envelope's updates.
		public JsonArray updates = new JsonArray();

		public string Get(string key)
		{
			string value;
			return parameters.TryGetValue(key, out value) ? value : null;
		}
	}

	public class ApiException : Exception
	{
		public int status;

		public ApiException(int status, string message) : base(message)
		{
			this.status = status;
		}
	}
}
