// Stand-in for the engine's Time: a fixed step per frame (EngineHost.FrameTime) scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		internal static void Internal_Reset()
		{
			// The clocks and the frame count go on across a reset, as they would in a running player,
			// so a value a script keeps from an earlier session never matches a frame of this one.
			deltaTime = unscaledDeltaTime = 0f;
			timeScale = 1f;
		}
	}
}
