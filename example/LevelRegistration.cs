// Host: hooks the level scenes (LevelScenes) into the scene registry and TimelineManager's level list.
namespace Host
{
	public static partial class Scenes
	{
		static partial void RegisterLevels()
		{
			LevelScenes.Register();
			Host.Levels.RegisterResources();
			CollectibleSection.RegisterResources();
			Levels.AddRange(LevelScenes.LevelNames);
		}

		// The fonts table of the boot scene's LocalizationManager, for the level's own one.
		internal static System.Array LevelFonts() { return Fonts(); }
	}
}
