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
	}
}
