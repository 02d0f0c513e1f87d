// Stand-in for Unity's Debug: log lines to the console ("Warning: "/"Error: " before warnings and errors).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static readonly object sLock = new object();

		static void Write(string prefix, object message)
		{
			lock (sLock) {
				Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
				Console.Out.Flush();
			}
		}

		public static void Log(object message) { Write(string.Empty, message); }
		/// <summary>
		/// The context argument is ignored by each overload that takes it; Unity uses it to link
		/// the console entry to that object.
		/// </summary>
		public static void Log(object message, Object context) { Write(string.Empty, message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Error: ", exception); }
		public static void LogException(Exception exception, Object context) { Write("Error: ", exception); }
	}
}
