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
		public void Job18_RestartAndDeathInTheProgressionLevel_AreCounted()
		{
			var s = HostSession.Start();
			Run(s, "run 5", "click HomePage/UI_MainPage/MainMenuCanvas/Button/PLAY", "run 2", "tap 0 0 0", "run 6", "click HUD/RestartButton", "run 4");
			Assert.Equal(1, PlayerPrefs.GetInt("FirstPlay"));
			Assert.Equal(1, PlayerPrefs.GetInt("RestartTimes"));
			Assert.Equal(0, PlayerPrefs.GetInt("DieTimes"));

			// Into section 1 and onto the poisonous plant beside its strip: the player's death is logged.
			Run(s, "tap 1 0 1", "run 2", "tap 2 0 1", "run 2", "tap 3 0 1", "run 2", "tap 4 0 1", "run 6", "tap 11 0 1", "run 2", "tap 11 0 2", "run 8");
			Assert.Equal(1, PlayerPrefs.GetInt("DieTimes"));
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

			// A designer's setter that no script calls: called on the scene's component.
			Art("Outfit").GetComponent<CustomColorsController>().SetSkinColor(0.9f, 0.7f, 0.5f);
			foreach (var part in new[] { "Outfit/Body", "Outfit/Hair" })
				Assert.Equal(new Color(0.9f, 0.7f, 0.5f), Art(part).GetComponent<Renderer>().sharedMaterial.GetColor("_SkinColor"));
		}

		// The gallery's first visit sends its own event once per install, a visit left one timed exit; the first launch zeroes the counters, later ones keep them.
		[Fact]
		public void Analytics_FirstGalleryVisitAndFirstPlay_OnlyOnce()
		{
			var s = HostSession.Start();
			Run(s, "run 5", "click HomePage/UI_MainPage/MainMenuCanvas/Button/MEMORIES", "run 2",
				"click GameMenus/Canvas/BackButton", "run 2", "click HomePage/UI_MainPage/MainMenuCanvas/Button/MEMORIES", "run 2");
			var a = Singleton<AnalyticsManager>.Instance;
			Assert.Single(s.Output, l => l == "Analytics.CustomEvent: WatchGalleryFirstTime");
			Assert.Single(s.Output, l => l.StartsWith("Analytics.CustomEvent: WatchGallery {watch_time="));	// the first visit's exit, once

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

		// A pause in a level stops its timer and the focus after it starts it again: the finished level's time stays
		// the time played.
		[Fact]
		public void Analytics_PauseInALevel_KeepsThePlayTime()
		{
			HostSession.Start(LevelScenes.Level);
			var a = Singleton<AnalyticsManager>.Instance;
			a.LogEnterLevel(0);
			TimelineManager.Instance.OnApplicationPause(true);
			TimelineManager.Instance.OnApplicationFocus(true);
			a.LogFinishLevel();
			Assert.InRange(a.TotalPlayTimeInSeconds, 0f, 60f);
		}

		// Footsteps by surface (the player's step events): stone, the vine-faced cube, the pool; the
		// guardian of the design section plays its stomp at a random pitch and its roar.
		[Fact]
		public void Job17_FootstepsBySurface_GuardianSoundsInADesignSection()
		{
			var s = HostSession.Start("Lab_Sound");
			var start = Run(s, "run 8");
			Assert.Contains("audio: Stomp plays GuardianStomp at pitch", start);
			Assert.Contains("audio: Roar plays GuardianRoar at pitch 1", start);
			Assert.Contains("audio: StepVine plays", Run(s, "tap 1 0 1", "run 2"));
			Assert.Contains("audio: StepWater plays", Run(s, "tap 1 0 2", "run 2"));
			Assert.Contains("audio: StepStone plays", Run(s, "tap 2 0 2", "run 2"));
		}

		// AnimEventSoundPlayer starts muted and only a state load of a design section unmutes it: the player's
		// step sounds stay silent while a restart reloads the section.
		[Fact]
		public void AnimEventSounds_MutedUntilTheSectionStateIsLoaded()
		{
			var s = HostSession.Start("Lab_Sound");
			var steps = HostSession.Find("Section0/Player", true).GetComponent<AnimEventSoundPlayer>();
			steps.OnStepSound();
			Assert.DoesNotContain(s.Output, l => l.StartsWith("audio: StepStone"));
			Run(s, "run 8");
			steps.OnStepSound();
			Assert.Contains(s.Output, l => l.StartsWith("audio: StepStone"));
		}
	}
}
