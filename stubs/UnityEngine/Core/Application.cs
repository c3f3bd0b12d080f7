// Stand-in for the engine's Application: platform, language, OpenURL and Quit (printed).
namespace UnityEngine
{
	public static class Application
	{
		public static RuntimePlatform platform => EngineHost.Platform;
		public static bool isPlaying => true;
		public static string version => EngineHost.Version;
		public static SystemLanguage systemLanguage => EngineHost.Language;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;
		public static void OpenURL(string url) => EngineHost.Print("OpenURL: " + url);
		public static void Quit() { EngineHost.Print("Quit"); EngineHost.QuitRequested = true; }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
		LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17,
	}

	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
	}
}
