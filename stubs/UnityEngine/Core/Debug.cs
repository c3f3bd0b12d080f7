// Stand-in for the engine's Debug: log calls print through EngineHost.Print.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => EngineHost.Print(message?.ToString() ?? "Null");
		public static void Log(object message, Object context) => Log(message);
		public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
		public static void LogWarning(object message) => EngineHost.Print("Warning: " + message);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
		public static void LogError(object message) => EngineHost.Print("Error: " + message);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
		public static void LogException(Exception exception) => EngineHost.Report(exception);
		public static void LogException(Exception exception, Object context) => EngineHost.Report(exception);
	}
}
