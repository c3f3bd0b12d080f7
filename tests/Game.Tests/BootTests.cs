// Test of job 1 (boot): the Launcher's start through the host's boot scene.
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class BootTests : GameTest
	{
		[Fact]
		public void Job1_BootInitialisesFacebook_PlaysIntro_AndShowsOnlyTheHomePage()
		{
			var s = HostSession.Start();
			Run(s, "run 5");
			var log = string.Join("\n", s.Output);

			Assert.Contains("[FB] Init", log);
			Assert.Contains("[FB] ActivateApp", log);
			Assert.Contains("this code should only be exectuted on Android.", log);	// no OBB check off Android
			Assert.Contains("Handheld.PlayFullScreenMovie: Intro_TLK.mp4", log);
			Assert.Equal(new[] { "HomePage", "GameMenus", "WorldMap" },
				Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
			Assert.NotNull(HostSession.Find("HomePage", false));
			Assert.Null(HostSession.Find("GameMenus", false));
			Assert.Null(HostSession.Find("WorldMap", false));
			// The Launcher outlives the boot scene, its loading panel gone.
			var launcher = EngineHost.DontDestroyOnLoadRoots().Single(g => g.name == "Launcher");
			Assert.Null(launcher.transform.Find("LoadingPanel"));
		}

		// On Android with no main OBB the Launcher fetches it and waits for it, then goes on; the next boot finds it.
		[Fact]
		public void Boot_OnAndroid_FetchesTheMissingObbOnce_ThenShowsTheHomePage()
		{
			EngineHost.Platform = RuntimePlatform.Android;
			try
			{
				var s = HostSession.Start();
				var panel = HostSession.Find("Launcher/LoadingPanel", false).GetComponent<Text>();
				Run(s, "run 1");
				Assert.Contains("Main = MISSING", panel.text);
				Assert.DoesNotContain("Intro_TLK.mp4", string.Join("\n", s.Output));
				Run(s, "run 5");
				Assert.Matches("Main = .*main\\..*\\.obb", panel.text);
				Assert.NotNull(HostSession.Find("HomePage", false));

				s = HostSession.Start();
				Run(s, "run 5");
				var again = string.Join("\n", s.Output);
				Assert.DoesNotContain("FetchOBB", again);
				Assert.Contains("Intro_TLK.mp4", again);
			}
			finally { EngineHost.Platform = RuntimePlatform.WindowsPlayer; }
		}
	}
}
