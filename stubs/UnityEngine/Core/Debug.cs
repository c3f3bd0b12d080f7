// Stand-in for the engine's Debug: log calls print through EngineHost.Print.

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => EngineHost.Print(message?.ToString() ?? "Null");
		public static void Log(object message, Object context) => Log(message);
		public static void LogError(object message) => EngineHost.Print("Error: " + message);
		public static void LogError(object message, Object context) => LogError(message);
	}
}
