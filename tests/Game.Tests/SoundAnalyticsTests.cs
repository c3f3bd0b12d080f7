// Tests of jobs 17 (sound), 18 (analytics) and 19 (small behaviours), through the host's level scenes and art pieces.
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SoundAnalyticsTests : GameTest
	{
		static float Mixer(string name) { Scenes.Mixer.GetFloat(name, out float v); return v; }

		[Fact]
		public void Job17_SavedVolumesApplied_SfxFadesWithTheCurtain_ChimeRings()
		{
			PlayerPrefs.SetFloat("MusicVolume", 0.5f);
			PlayerPrefs.SetFloat("SFXVolume", 0.8f);
			PlayerPrefs.Save();
			var s = HostSession.Start(LevelScenes.Level);
			var start = Run(s, "run 6");
			Assert.Equal(13f * Mathf.Log(0.5f), Mixer("MusicVolume"), 2);
			Assert.Equal(13f * Mathf.Log(0.8f), Mixer("SFXVolume"), 2);
			Assert.Contains("audio: WindChime plays Chime", start);

			Run(s, "click HUD/RestartButton", "run 3");
			Assert.True(Mixer("SFXVolume") < -10f);
			Run(s, "run 6");
			Assert.Equal(13f * Mathf.Log(0.8f), Mixer("SFXVolume"), 2);
		}

		[Fact]
		public void Job18_RestartInTheProgressionLevel_IsCounted()
		{
			var s = HostSession.Start();
			Run(s, "run 5", "click HomePage/UI_MainPage/MainMenuCanvas/Button/PLAY", "run 2", "tap 0 0 0", "run 6", "click HUD/RestartButton", "run 4");
			Assert.Equal(1, PlayerPrefs.GetInt("FirstPlay"));
			Assert.Equal(1, PlayerPrefs.GetInt("RestartTimes"));
			Assert.Equal(0, PlayerPrefs.GetInt("DieTimes"));
		}

		[Fact]
		public void Job19_SmallBehaviours_RunInTheArtScene()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 3");
			GameObject Art(string path) => HostSession.Find("ArtSection0/" + path, true);
			Assert.Equal(Color.red, Art("ExampleRock").GetComponent<Renderer>().sharedMaterial.color);
			Assert.NotEqual(0f, Art("Windmill").transform.eulerAngles.y);
			Assert.NotEqual(0f, Art("MemoryShard").transform.eulerAngles.y);
			var viewer = Art("OrbitViewer").transform;
			var before = viewer.position;
			Run(s, "run 1");
			Assert.NotEqual(before, viewer.position);
			Assert.Equal(3f, Vector3.Distance(viewer.position, Art("Windmill").transform.position + Vector3.up), 2);
			Assert.True(Art("Totem").GetComponent<Animator>().GetFloat("Glow") > 0.9f);
			Assert.True(Art("Chest").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Open"));

			Run(s, "call ArtSection0/Outfit CustomColorsController.SetSkinColor 0.9 0.7 0.5");
			foreach (var part in new[] { "Outfit/Body", "Outfit/Hair" })
				Assert.Equal(new Color(0.9f, 0.7f, 0.5f), Art(part).GetComponent<Renderer>().sharedMaterial.GetColor("_SkinColor"));
		}

		// The gallery's first visit sends its own event once per install; the first launch zeroes the counters, later ones keep them.
		[Fact]
		public void Analytics_FirstGalleryVisitAndFirstPlay_OnlyOnce()
		{
			var s = HostSession.Start(LevelScenes.Level);
			var a = Singleton<AnalyticsManager>.Instance;
			a.LogEnterGallery();
			a.LogExitGallery();
			a.LogEnterGallery();
			Assert.Single(s.Output, l => l == "Analytics.CustomEvent: WatchGalleryFirstTime");
			Assert.Single(s.Output, l => l.StartsWith("Analytics.CustomEvent: WatchGallery {watch_time="));

			a.DieTimes = 3;
			a.LogApplicationStarted();
			Assert.Equal(3, PlayerPrefs.GetInt("DieTimes"));
			PlayerPrefs.DeleteKey("FirstPlay");
			a.LogApplicationStarted();
			Assert.Equal(0, PlayerPrefs.GetInt("DieTimes"));
		}

		// A replayed older level counts no deaths or restarts and reports a replay, not a finish.
		[Fact]
		public void Analytics_ReplayedLevel_CountsNothing()
		{
			var s = HostSession.Start(LevelScenes.Level);
			PlayerPrefs.SetInt("LevelIndex", 1);
			var a = Singleton<AnalyticsManager>.Instance;
			a.LogEnterLevel(0);
			a.LogRestartLevel();
			a.LogPlayerDie();
			a.LogFinishLevel();
			Assert.Equal(0, a.RestartTimes + a.DieTimes + a.NewLevelFinishCount);
			Assert.Contains("Analytics.CustomEvent: ReplayLevel00", s.Output);
			Assert.DoesNotContain(s.Output, l => l.StartsWith("Analytics.CustomEvent: FinishLevel"));
		}

		// AnimEventSoundPlayer starts muted and only a state load of a design section unmutes it: the art
		// scene's guardian fires its events and nothing plays.
		[Fact]
		public void AnimEventSounds_OutsideADesignSection_StayMuted()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 5");
			Assert.DoesNotContain(s.Output, l => l.StartsWith("audio: Roar") || l.StartsWith("audio: Stomp") || l.StartsWith("audio: Step"));
			Assert.False(HostSession.Find("ArtSection0/Guardian/Roar", true).GetComponent<AudioSource>().isPlaying);
		}
	}
}
