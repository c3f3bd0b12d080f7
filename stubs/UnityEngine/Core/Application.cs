// Stand-in for the engine's Application: platform, language, OpenURL and Quit (printed).
namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform => EngineHost.Platform;
		/// <summary>
		/// Fixed at true in this stub; Unity's is false in the Editor outside Play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static string version => EngineHost.Version;
		public static SystemLanguage systemLanguage => EngineHost.Language;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static void OpenURL(string url) => EngineHost.Print("OpenURL: " + url);
		public static void Quit() { EngineHost.Print("Quit"); EngineHost.QuitRequested = true; }
	}

	public enum RuntimePlatform
	{
		WindowsPlayer = 2, IPhonePlayer = 8, Android = 11,
	}

	public enum ThreadPriority { BelowNormal = 1, High = 4 }

	public enum SystemLanguage
	{
		Chinese = 6, Dutch = 9, English = 10, French = 14, German = 15, Italian = 21, Japanese = 22, Korean = 23,
		Polish = 27, Portuguese = 28, Russian = 30, Spanish = 34, Thai = 36, Turkish = 37, ChineseSimplified = 40,
		ChineseTraditional = 41,
	}
}
