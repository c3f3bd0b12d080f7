// Tests of jobs 5 (world map) and 14 (section and level completion), and of the progression rules they rest on.
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class ProgressionTests : GameTest
	{
		const string Play = "click HomePage/UI_MainPage/MainMenuCanvas/Button/PLAY";
		const string Level = "WorldMap/World1/Levels/Level_";
		// Walked by taps, cube after cube: section 0 east to its exit cube, section 1 along its strip to its end.
		static readonly string[] Section0 = { "tap 1 0 1", "run 2", "tap 2 0 1", "run 2", "tap 3 0 1", "run 2", "tap 4 0 1", "run 6" };
		static readonly string[] Section1 = { "tap 11 0 1", "run 2", "tap 12 0 1", "run 6" };

		// Boots with these saved values (as an earlier session left them) and opens the world map.
		static HostSession ToMap(params string[] prefs)
		{
			var s = HostSession.Start();
			Run(s, prefs.Select(p => "prefs " + p).ToArray());
			Run(s, "run 5", Play, "run 2");
			return s;
		}

		static int Pref(string key) => PlayerPrefs.GetInt(key, -1);
		static string CurrentScene => SceneManager.GetSceneAt(0).name;
		static string Section => MonoSingleton<LevelController>.Instance.CurrentSection.name;
		static bool Active(string path) => HostSession.Find(path, false) != null;

		[Fact]
		public void Job5_MapLocksLevelsPastProgress_CountsItems_Pans_AndStartsALevel()
		{
			var s = ToMap("LevelIndex 1", "SectionIndex 1", "ExplorationItemsSaveState W1_W2_0_GEM_0_Gem_Lianas_Gem_Lianas");
			Assert.Equal("1", HostSession.Find(Level + "W01_L01/Canvas/LevelIndex", false).GetComponent<Text>().text);
			Assert.Equal("1/2", HostSession.Find(Level + "W01_L01/Canvas/ItemsCount", false).GetComponent<Text>().text);
			Assert.True(Active(Level + "W01_L02/NextLevel"));

			// World 2's only level is past the progress: locked, a tap on it starts nothing.
			Run(s, "click WorldMap/Canvas/Next", "tap 0 0 0", "run 1");
			Assert.True(Active("WorldMap/World2/Levels/Level_W02_L01/LockIcon"));
			Assert.Equal("0/1", HostSession.Find("WorldMap/World2/Levels/Level_W02_L01/Canvas/ItemsCount", false).GetComponent<Text>().text);
			Assert.Equal("HomePage", CurrentScene);
			Assert.True(Active("WorldMap/World2"));

			// Back on world 1 the camera is on the first anchor; it follows a drag to the left, then snaps to the next anchor.
			Run(s, "click WorldMap/Canvas/Previous");
			var cam = HostSession.Find("WorldMap/Camera", false).transform;
			Assert.Equal(0f, cam.position.x, 1);
			Run(s, "swipe 3 0 0 -3 0 0");
			Assert.True(cam.position.x > 20f);
			Run(s, "run 2");
			Assert.Equal(10f, cam.position.x, 0);

			Run(s, "key Cancel", "run 2");
			Assert.True(Active("HomePage/UI_MainPage"));
			Run(s, Play, "run 2", "tap 5 0 0");
			Assert.Equal("World1", LoadingScreen.Instance.transform.Find("Background").GetComponent<Image>().sprite.name);
			Run(s, "run 8");
			// The saved level resumes at its saved section.
			Assert.Equal(("W01_L02", "Section1"), (CurrentScene, Section));
		}

		[Fact]
		public void Job14_SectionsAndLevelComplete_SavesProgress_RateUs_AndBackToMenus()
		{
			var s = ToMap("NewLevelFinishCount 9");
			try
			{
				Run(s, "platform Android", "tap 0 0 0", "run 6");
				Run(s, Section0.Take(Section0.Length - 1).ToArray());
				Run(s, "run 1");
				Assert.Equal(Curtain.State.FADING_IN, MonoSingleton<HUD>.Instance.GetComponentInChildren<Curtain>().CurrentState);
				Run(s, "run 5");
				Assert.Equal(("Section1", 1, 0), (Section, Pref("SectionIndex"), Pref("LevelIndex")));

				bool levelEnded = false;
				Singleton<EventManager>.Instance.StartListening("LevelEnded", id => levelEnded = true);
				// Section 0's art stays in view: its wind chime rings as the rate-us shows, and the rate-us stops it.
				Run(s, "tap 11 0 1", "run 3", "tap 12 0 1", "run 3.9");
				var chime = HostSession.Find("ArtSection0/WindChime", false).GetComponent<AudioSource>();
				Assert.True(chime.isPlaying);
				Run(s, "run 0.0667");
				Assert.False(chime.isPlaying);
				// The tenth new level: rate-us holds the level's end until a button is pressed.
				Assert.True(Active("HUD/RateUs"));
				Assert.False(levelEnded);
				Run(s, "click HUD/RateUs/Never", "run 8");
				Assert.True(levelEnded);
				Assert.Equal((1, 0, 10, 2), (Pref("LevelIndex"), Pref("SectionIndex"), Pref("NewLevelFinishCount"), Pref("RatedOrNever")));
				Assert.Equal("W01_L02", CurrentScene);

				Run(s, "click HUD/MainMenuButton", "run 3");
				Assert.True(Active("HomePage/UI_MainPage"));
				Run(s, Play, "run 2", "tap 5 0 0", "run 8", "key Cancel", "run 3");
				Assert.True(Active("HomePage/UI_MainPage"));
			}
			finally { EngineHost.Platform = RuntimePlatform.WindowsPlayer; }
		}

		// A replayed level neither resumes at the saved section nor moves the saved progress; the level after it loads.
		[Fact]
		public void ReplayedLevel_StartsAtSection0_AndLeavesProgress()
		{
			var s = ToMap("LevelIndex 1", "SectionIndex 1");
			Run(s, "tap 0 0 0", "run 6");
			Assert.Equal("Section0", Section);
			Run(s, Section0);
			Run(s, Section1);
			Run(s, "run 6");
			Assert.Equal((1, 1, -1), (Pref("LevelIndex"), Pref("SectionIndex"), Pref("NewLevelFinishCount")));
			Assert.Equal("W01_L02", CurrentScene);
		}

		// Started on its own, a level reads no saved section and saves nothing.
		[Fact]
		public void StandaloneLevel_NeitherReadsNorWritesProgress()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "prefs LevelIndex 0", "prefs SectionIndex 1", "run 6");
			Assert.Equal("Section0", Section);
			Run(s, Section0);
			Assert.Equal("Section1", Section);
			Assert.Equal((0, 1), (Pref("LevelIndex"), Pref("SectionIndex")));
		}
	}
}
