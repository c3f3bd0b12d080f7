// Tests of job 7 (walking and turns) on the level's own section: taps and swipes move the player
// cube by cube through the game's input, animator states and root movement; the companion follows.
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WalkingTests : GameTest
	{
		static Vector3 GridOf(string tag)
		{
			return NavigationCube.GetCubeFaceOwningEntity(GameObject.FindGameObjectWithTag(tag)).Cube.GridPosition;
		}

		static Vector3 PositionOf(string tag) { return GameObject.FindGameObjectWithTag(tag).transform.position; }

		[Fact]
		public void Job7_TapWalksToTheNeighbour_ThenTheCalledCompanionFollowsASwipe()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 8");
			int turns = TurnManager.Instance.TurnCount;
			Run(s, "tap 1 0 1", "run 2");
			Assert.Equal(new Vector3(1, 0, 1), GridOf("Player"));
			Assert.Equal(2f, PositionOf("Player").x, 1);
			Assert.Equal(turns + 1, TurnManager.Instance.TurnCount);

			// The companion waits at the start until called back (HUD call button), then follows each move.
			Run(s, "click HUD/CallButton", "run 3");
			Vector3 companion = PositionOf("Companion");
			Run(s, "swipe 1 0 1 2 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 1), GridOf("Player"));
			Assert.Equal(new Vector3(2, 0, 1), GridOf("Companion"));
			Assert.True(PositionOf("Companion").x > companion.x + 1.5f);
			Assert.Equal(turns + 2, TurnManager.Instance.TurnCount);
		}

		[Fact]
		public void SwipeIntoTheBlockedFace_BouncesBack_AndUsesNoTurn()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 8", "swipe 0 0 1 1 0 1", "run 2", "swipe 1 0 1 2 0 1", "run 2", "swipe 2 0 1 2 0 0", "run 2");
			Assert.Equal(new Vector3(2, 0, 0), GridOf("Player"));
			int turns = TurnManager.Instance.TurnCount;
			Vector3 before = PositionOf("Player");
			// (3,0,0) lies under the step (3,1,0): its top face is covered.
			string output = Run(s, "swipe 2 0 0 3 0 0");
			var anim = GameObject.FindGameObjectWithTag("Player").GetComponentInChildren<Animator>();
			Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("BounceBack"), output);
			Run(s, "run 2");
			Assert.Equal(new Vector3(2, 0, 0), GridOf("Player"));
			Assert.Equal(before, PositionOf("Player"));
			Assert.Equal(turns, TurnManager.Instance.TurnCount);
		}

		[Fact]
		public void TapWhileInputIsLocked_DoesNothing()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 8");
			var locker = new object();
			InputManager.Instance.SetGameplayInputLockByCaller(locker, true);
			Run(s, "tap 1 0 1", "run 2");
			Assert.Equal(LevelScenes.Start, GridOf("Player"));
			InputManager.Instance.SetGameplayInputLockByCaller(locker, false);
			Run(s, "tap 1 0 1", "run 2");
			Assert.Equal(new Vector3(1, 0, 1), GridOf("Player"));
		}

		static string StateOf(string tag)
		{
			var clip = GameObject.FindGameObjectWithTag(tag).GetComponentInChildren<Animator>().GetCurrentAnimatorClipInfo(0);
			return clip.Length > 0 ? clip[0].clip.name : "";
		}

		[Fact]
		public void FarTap_TakesTheFirstStepOfTheAStarPath_AndTapsWorkAfterAHUDClick()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 8");
			// (2,0,1) is two cubes east of the start: the tap runs the first step of the A* path toward it.
			Run(s, "tap 2 0 1", "run 0.2");
			Assert.StartsWith("RunStart", StateOf("Player"));
			Run(s, "run 2");
			Assert.Equal(new Vector3(1, 0, 1), GridOf("Player"));
			// A click on the HUD is a touch too; the next tap on the ground still moves the player.
			Run(s, "click HUD/CallButton", "run 3", "tap 2 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 1), GridOf("Player"));
		}

		[Fact]
		public void JumpAndStairs_TakeTheirOwnLinks()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 8", "tap 1 0 1", "run 2", "tap 1 0 2", "run 2");
			// The post (1,0,3) has a JUMP top: the step onto it is a jump.
			Run(s, "swipe 1 0 2 1 0 3", "run 0.2");
			Assert.Equal("Jump", StateOf("Player"));
			Run(s, "run 2", "swipe 1 0 3 1 0 4", "run 2");
			Assert.Equal(new Vector3(1, 0, 4), GridOf("Player"));
			// Up the stairs (their ground entry faces the ground cube) and onto the landing.
			Run(s, "tap 2 1 4", "run 0.2");
			Assert.Equal("StartWalkUpStair", StateOf("Player"));
			Run(s, "run 3");
			Assert.Equal(LevelScenes.Stairs, GridOf("Player"));
			Run(s, "tap 3 1 4", "run 3");
			Assert.Equal(new Vector3(3, 1, 4), GridOf("Player"));
			Assert.Equal(3f, PositionOf("Player").y, 1);	// on top of the landing (grid y 1)
		}

		[Fact]
		public void DrawnPath_GivesSeveralSteps_WithPathSigns()
		{
			var s = HostSession.Start(LevelScenes.Level);
			Run(s, "run 8", "tap 1 0 1", "run 2");
			int turns = TurnManager.Instance.TurnCount;
			string output = Run(s, "draw 1 0 1 1 0 2 2 0 2 2 0 1");
			Assert.Contains("path signs at (2, 1.5, 2)", output);
			Assert.Contains("(4, 1.5, 4)", output);
			Run(s, "run 8");
			Assert.Equal(new Vector3(2, 0, 1), GridOf("Player"));
			Assert.Equal(turns + 3, TurnManager.Instance.TurnCount);
		}

		[Fact]
		public void ActorBodies_HideNoTapBehindThem_AndTheCompanionsTriggersAPlate()
		{
			var s = HostSession.Start(LevelScenes.Level);
			// A plate on (1,0,2) that only the companion triggers.
			var plate = Kit.Go("CompanionPlate", HostSession.Find("Section0", true).transform, new Vector3(2, 1, 4));
			var box = plate.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1.6f, 0.2f, 1.6f);
			Kit.Add<NavigationCubeConnector>(plate);
			var trigger = Kit.Add<TriggerController>(plate, ("m_Type", TriggerController.TriggerType.TRIGGER_PLATE), ("m_TagOfTriggerer", new System.Collections.Generic.List<string> { "Companion" }));
			var heard = new System.Collections.Generic.List<string>();
			trigger.RegisterTriggerEvent(go => heard.Add(go.tag));
			Run(s, "run 8", "tap 1 0 1", "run 2", "click HUD/CallButton", "run 3", "tap 1 0 2", "run 2", "tap 2 0 2", "run 3");
			Assert.Contains("Companion", heard);
			// Seen from the camera, the top of the post (1,0,3) lies just behind the player on (1,0,2).
			Run(s, "tap 1 0 2", "run 2", "tap 1 0 3", "run 3");
			Assert.Equal(LevelScenes.JumpPost, GridOf("Player"));
		}
	}
}
