// Stand-in for the engine's Time: a fixed step per frame (EngineHost.FrameTime) scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		internal static void Internal_Reset()
		{
			deltaTime = time = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
			frameCount = 0; timeScale = 1f;
		}
	}
}
