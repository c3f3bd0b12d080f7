// Stand-in for the engine's Handheld (full-screen movie) and Analytics: both print what they were asked and do nothing else.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum FullScreenMovieControlMode { CancelOnInput = 2, Hidden = 3 }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			// Nothing is played and bgColor is ignored; on handheld devices the engine plays the
			// movie on that background colour.
			EngineHost.Print("Handheld.PlayFullScreenMovie: " + path + " (" + controlMode + ")");
			return true;
		}
	}
}

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok = 0 }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName)
		{
			return CustomEvent(customEventName, null);
		}
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : " {" + string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value)) + "}";
			EngineHost.Print("Analytics.CustomEvent: " + customEventName + data);
			return AnalyticsResult.Ok;
		}
	}
}
