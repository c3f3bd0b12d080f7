// Tests of job 15 (cinematics and dialogs) through the host's cinematics lab (example/LabCinematics.cs).
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class CinematicTests : GameTest
	{
		const string Box = "HUD/Speechbox/Box/";
		const string Skip = "click HUD/CinematicContainer/CinematicBars/SkipButton";
		const string Off = "tap 0 0 -3";	// a tap on the screen away from any cube and from the skip button

		static HostSession Lab() { var s = HostSession.Start("Lab_Cinematics"); s.Execute("run 8"); return s; }
		static string Line => HostSession.Find(Box + "Text", true).GetComponent<Text>().text;
		static bool InputOn => MonoSingleton<InputManager>.Instance.IsGameplayInputEnabled;
		static bool Active(string path) => HostSession.Find(path, false) != null;
		static Animator DialogAnimator(string who) => HostSession.Find(LabCinematics.Talk + "/" + who, true).GetComponent<Animator>();

		[Fact]
		public void Job15_PlateCinematicLocksInputShowsBarsTypesLinesWithSpeakerAndMood_ThenRestores()
		{
			var s = Lab();
			Run(s, "tap 1 0 1", "run 2");
			Assert.False(InputOn);
			Assert.True(Active("HUD/CinematicContainer/CinematicBars/SkipButton"));
			Assert.False(Active("HUD/RestartButton"));
			Assert.False(HostSession.Find("Section0/Player", true).GetComponent<SkinController>().enabled);	// its skin is hidden

			Run(s, "run 1.5");
			Assert.Equal("The plate woke something up.", Line);
			Assert.Equal("PortraitLion", HostSession.Find(Box + "Portrait", true).GetComponent<Image>().sprite.name);
			Assert.Equal(6, DialogAnimator("Player").GetInteger("AnimIndex"));	// happy
			Assert.Equal(0, DialogAnimator("Companion").GetInteger("AnimIndex"));	// listens
			var cam = HostSession.Find(LabCinematics.Talk + "/CinematicCamera", true).transform.position;
			Assert.Equal(HostSession.Find(LabCinematics.Talk + "/DialogAnchors/CINE_LAB_TALK_01", true).transform.position, cam);

			Run(s, Off, "run 1.5");
			Assert.Equal("Then let us see where it leads.", Line);
			Assert.Equal(5, DialogAnimator("Companion").GetInteger("AnimIndex"));	// puzzled
			Run(s, Off, "run 3", Off, "run 2", Off, "run 4");
			Assert.True(InputOn);
			Assert.False(Active("HUD/CinematicContainer"));
			Assert.True(Active("HUD/RestartButton"));
			Assert.False(Active("HUD/Speechbox"));
			Assert.True(HostSession.Find("Section0/Player", true).GetComponent<SkinController>().enabled);
		}

		// A tap while a line is typing shows the whole line; only the next tap moves on.
		[Fact]
		public void TapWhileTypingShowsTheWholeLineFirst()
		{
			var s = Lab();
			Run(s, "tap 1 0 1", "run 1.9");
			Assert.NotEqual("The plate woke something up.", Line);
			Run(s, Off);
			Assert.Equal("The plate woke something up.", Line);
			Run(s, "run 1");
			Assert.Equal("The plate woke something up.", Line);
		}

		// Skipping the cinematic that ends the level runs its default callback: the section (the lab's last) is
		// completed and the level is left for the next one.
		[Fact]
		public void SkippingALevelEndingCinematicCompletesTheSection()
		{
			var s = Lab();
			Run(s, "tap 1 0 1", "run 1", Skip, "run 2");
			Assert.True(InputOn);
			Run(s, "tap 2 0 1", "run 2");
			Assert.False(InputOn);
			var output = Run(s, Skip, "run 4");
			Assert.Contains("{is_skipped=True}", output);
			Assert.Contains("scene W01_L01:", output);
		}

		// A PlayOnce cinematic already played is refused, and stopping one that is not playing does nothing.
		[Fact]
		public void PlayOnceCinematicIsNotPlayedTwice()
		{
			var s = Lab();
			Run(s, "tap 1 0 1", "run 1", Skip, "run 2");
			var manager = Object.FindObjectOfType<CinematicManager>();
			manager.StopCinematic(LabCinematics.Talk);
			manager.PlayCinematic(LabCinematics.Talk, null);
			Run(s, "run 2");
			Assert.False(manager.IsPlaying(LabCinematics.Talk));
			Assert.True(InputOn);
		}
	}
}
