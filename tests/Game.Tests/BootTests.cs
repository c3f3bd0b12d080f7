// Test of job 1 (boot): the Launcher's start through the host's boot scene.
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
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
	}
}
