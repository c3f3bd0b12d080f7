// Test of job 6 (level start): the level's scenes, sections, characters, title and LevelStarted, from the menus and standalone.
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class LevelStartTests : GameTest
	{
		[Theory]
		[InlineData(false)]	// boot, world map, tap the first level
		[InlineData(true)]	// the level named on the command line (no Launcher)
		public void Job6_LevelStartsOnTheSectionStart_WithTitleAndInput(bool standalone)
		{
			HostSession s;
			string level = standalone ? "W02_L01" : LevelScenes.Level;
			if (standalone)
				s = HostSession.Start(level);
			else
			{
				s = HostSession.Start();
				Run(s, "run 5", "click HomePage/UI_MainPage/MainMenuCanvas/Button/PLAY", "run 2", "tap 0 0 0");
			}
			// A tap during the intro: input is locked until LevelStarted, so nobody moves.
			Run(s, "run 1", "tap 1 0 1", "run 6");

			var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i)).ToList();
			Assert.Equal(new[] { level, LevelScenes.GlobalScene, level + "_Design", level + "_Art" }, scenes.Select(x => x.name));
			// ScenesManager shows every root again; LevelController then hides the sections after the current one.
			Assert.All(scenes[0].GetRootGameObjects().Where(g => g.name != "Section1"), g => Assert.True(g.activeSelf, g.name + " hidden"));

			var lc = MonoSingleton<LevelController>.Instance;
			Assert.Equal("Section0", lc.CurrentSection.name);
			foreach (var tag in new[] { "Player", "Companion" })
			{
				var face = NavigationCube.GetCubeFaceOwningEntity(GameObject.FindGameObjectWithTag(tag));
				Assert.True(face.IsValid, tag + " on no cube");
				Assert.Equal(CheckpointTrigger.Sequence.SECTION_START, face.Cube.GetComponent<CheckpointTrigger>().Type);
			}

			// LevelStarted: ScenesManager heard it, the player meditates, input is on.
			Assert.True((bool)Kit.Get(MonoSingleton<ScenesManager>.Instance, "m_CanGoBackToMainMenu"));
			Assert.True(GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Meditate"));
			Assert.True(MonoSingleton<InputManager>.Instance.IsGameplayInputEnabled);
			Assert.Equal(0, MonoSingleton<TurnManager>.Instance.TurnCount);
			Run(s, "tap 1 0 1", "run 2");
			Assert.Equal(1, MonoSingleton<TurnManager>.Instance.TurnCount);

			var title = HostSession.Find("LevelIntro/Title", true).GetComponent<Text>().text;
			Assert.Equal(standalone ? level : LocalizationManager.GetString(level), title);
			Assert.NotEqual(standalone, title != level);
		}
	}
}
