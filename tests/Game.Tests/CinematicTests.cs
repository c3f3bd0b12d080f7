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
		static Animator DialogAnimator(string who) => HostSession.Find(LabCinematics.Talk + "/" + who, true).GetComponent<DialogCharacter>().DialogAnimator;
		static bool BodyShown => HostSession.Find("Section0/Player/LionSkin(Clone)/SkinMesh", true).activeSelf;

		[Fact]
		public void Job15_PlateCinematicLocksInputShowsBarsTypesLinesWithSpeakerAndMood_ThenRestores()
		{
			var s = Lab();
			Run(s, "tap 1 0 1", "run 2");
			Assert.False(InputOn);
			Assert.True(Active("HUD/CinematicContainer/CinematicBars/SkipButton"));
			Assert.False(Active("HUD/RestartButton"));
			Assert.False(HostSession.Find("Section0/Player", true).GetComponent<SkinController>().enabled);	// its skin is hidden
			Assert.False(BodyShown);
			// The cinematic player wears a copy of the gameplay body, skinned on its own skeleton.
			var body = HostSession.Find(LabCinematics.Talk + "/Player/SkinMesh(Clone)", true).GetComponent<SkinnedMeshRenderer>();
			Assert.All(body.bones, b => Assert.Equal(HostSession.Find(LabCinematics.Talk + "/Player/Skin/Bip01", true).transform, b.name == "Bip01" ? b : b.parent));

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
			Assert.True(BodyShown);
			Assert.False(Active("HUD/CubesCounter"));	// hidden before the cinematic, hidden after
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

		// A cutscene that ends the level before its last section completes the section, waits for the curtain to
		// have faded, then shows the gameplay characters and the HUD again.
		[Fact]
		public void LevelEndingCutsceneBeforeTheLastSection_WaitsForTheCurtainThenRestores()
		{
			var s = Lab();
			Run(s, "tap 1 0 1", "run 1", Skip, "run 2", "tap 2 0 1", "run 2");
			Assert.False(InputOn);
			Run(s, Skip, "run 0.3");
			Assert.True(Active("HUD/CinematicContainer"));
			Assert.NotEqual(Curtain.State.FADE_COMPLETE, Object.FindObjectOfType<Curtain>().CurrentState);
			Run(s, "run 6");
			Assert.Equal("Section1", MonoSingleton<LevelController>.Instance.CurrentSection.name);
			Assert.False(Active("HUD/CinematicContainer"));
			Assert.True(Active("HUD/RestartButton"));
			Assert.True(GameObject.FindWithTag("Player").GetComponent<SkinController>().enabled);
			Assert.True(InputOn);
		}

		// In the last section, shown from section 0 (so the manager loaded its cinematic at the start), a plate plays a
		// cutscene that ends the level: skipped, the level is finished and the next one in the list loads.
		[Fact]
		public void LevelEndingCutsceneInTheLastSection_FinishesTheLevel()
		{
			var s = Lab();
			Run(s, "tap 1 0 1", "run 1", Skip, "run 2", "tap 2 0 1", "run 2", Skip, "run 7", "tap 11 0 1", "run 2");
			Assert.False(InputOn);
			Assert.True(Active("HUD/CinematicContainer"));
			Run(s, Skip, "run 6");
			Assert.Equal("W01_L01", UnityEngine.SceneManagement.SceneManager.GetSceneAt(0).name);
			Assert.False(Active("HUD/CinematicContainer"));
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
