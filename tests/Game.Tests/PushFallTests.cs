// Tests of job 8 (push, pull, fall, collapse, cracks) on the Lab_Push level: swipes push and pull a block a cube a
// turn, a block pushed off the edge lands on the cube below and crushes the unit there, a block on a tile that
// gives way falls out of the level; a walked tile collapses; plates start the earthquake and the stone bridge.
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PushFallTests : GameTest
	{
		static GameObject Find(string name) { return GameObject.Find("Section0").GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject; }
		static Vector3 GridOf(string name) { return NavigationCube.GetCubeFaceOwningEntity(Find(name)).Cube.GridPosition; }
		static CollapsableTile Tile(Vector3 g) { return Find("Cube_" + g.x + "_" + g.y + "_" + g.z).GetComponent<CollapsableTile>(); }

		[Fact]
		public void Job8_PushPullFallCrush_CollapseAndChains()
		{
			var s = HostSession.Start("Lab_Push");
			Run(s, "run 8");
			int turns = TurnManager.Instance.TurnCount;
			Run(s, "swipe 0 0 1 1 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 1), GridOf("Block1"));
			Assert.Equal(new Vector3(1, 0, 1), GridOf("Player"));
			// The player steps back from the block onto its face's centre, where it is drawn.
			Assert.True(Vector3.Distance(new Vector3(2, 1, 2), Find("Player").transform.position) < 0.05f);
			Assert.Equal(turns + 1, TurnManager.Instance.TurnCount);
			// The opposite swipe, started on the block, pulls it back.
			Run(s, "swipe 2 1 1 1 1 1", "run 2");
			Assert.Equal(new Vector3(1, 0, 1), GridOf("Block1"));
			Assert.Equal(LevelScenes.Start, GridOf("Player"));
			// Pushed twice more: over the edge, onto the lower cube and the unit on it.
			Run(s, "swipe 0 0 1 1 0 1", "run 2", "swipe 1 0 1 2 0 1", "run 3");
			Assert.Equal(LabPush.Lower, GridOf("Block1"));
			Assert.Equal(0f, Find("Block1").transform.position.y, 2);
			Assert.False(Find("Unit").GetComponent<FightAndDeathSkill>().IsAlive);
			Assert.False(Find("Body").activeSelf);

			// Block2 pushed onto the tile that gives way: it falls out of the level and is disabled.
			Run(s, "swipe 2 0 1 1 0 1", "run 2", "swipe 1 0 1 0 0 1", "run 2", "swipe 0 0 1 -1 0 1", "run 2", "swipe -1 0 1 -1 0 2", "run 4");
			Assert.False(Find("Block2").activeSelf);
			Assert.True(Tile(LabPush.BlockTrap).IsCollapsed);

			// The path tile collapses once walked over and left: its top face is no longer reachable.
			Run(s, "swipe -1 0 2 0 0 2", "run 2");
			Assert.False(Tile(LabPush.PathTile).IsCollapsed);
			Run(s, "swipe 0 0 2 0 0 3", "run 4");
			Assert.True(Tile(LabPush.PathTile).IsCollapsed);
			Assert.Equal(NavigationCube.ReachabilityType.NOT_REACHABLE, Tile(LabPush.PathTile).GetComponent<NavigationCube>().GetReachabilityByFaceID(NavigationCube.Direction.UP));

			// The plates: the earthquake cracks its start tile, spreads to the next tiles turn by turn; the bridge falls tile by tile.
			Run(s, "swipe 0 0 3 1 0 3", "run 3");
			Assert.True(Tile(LabPush.Quake[0]).GetComponent<CrackedTile>().IsCracked);
			Run(s, "swipe 1 0 3 2 0 3", "run 3", "swipe 2 0 3 1 0 3", "run 3", "swipe 1 0 3 2 0 3", "run 3", "swipe 2 0 3 1 0 3", "run 3");
			Assert.All(LabPush.Quake, q => Assert.True(Tile(q).IsCollapsed, q.ToString()));
			Assert.All(LabPush.Bridge, b => Assert.True(Tile(b).IsCollapsed, b.ToString()));
		}

		[Fact]
		public void Push_NeedsAFaceBelowTheTarget_AndALandedBlockIsHarmlessAgain()
		{
			var s = HostSession.Start("Lab_Push");
			Run(s, "run 8");
			var block = Find("Block1").GetComponent<MoveableEntity>();
			var playerFace = NavigationCube.GetCubeFaceOwningEntity(Find("Player"));
			// Along z (the game's EAST is -z, WEST +z) nothing lies below the target, down to the search's depth:
			// no push there; along +x (NORTH) the next cube takes it.
			Assert.False(block.IsPushable(playerFace, NavigationCube.Direction.EAST));
			Assert.False(block.IsPushable(playerFace, NavigationCube.Direction.WEST));
			Assert.True(block.IsPushable(playerFace, NavigationCube.Direction.NORTH));

			// A pillar block harms only while it moves: once landed it is harmless again.
			var skill = block.GetComponent<FightAndDeathSkill>();
			Assert.False(skill.IsHarmfull);
			Run(s, "swipe 0 0 1 1 0 1", "run 0.2");
			Assert.Equal(MoveableEntity.BlockState.STATE_MOVE, block.MoveableState);
			Assert.True(skill.IsHarmfull);
			Run(s, "run 1.8");
			Assert.Equal(MoveableEntity.BlockState.STATE_IDLE, block.MoveableState);
			Assert.False(skill.IsHarmfull);
		}

		[Fact]
		public void StoneBridge_EventsPastItsLastTileDoNothing_AndAReloadStartsAgain()
		{
			var s = HostSession.Start("Lab_Push");
			Run(s, "run 8");
			var bridge = Find("StoneBridge").GetComponent<StoneBridge>();
			for (int i = 0; i < LabPush.Bridge.Length + 2; i++) bridge.TriggerNextTile();
			Assert.All(LabPush.Bridge, b => Assert.True(Tile(b).IsCollapsed));
			Run(s, "click HUD/RestartButton", "run 9");
			Assert.All(LabPush.Bridge, b => Assert.False(Tile(b).IsCollapsed));
			bridge.TriggerNextTile();
			Assert.True(Tile(LabPush.Bridge[0]).IsCollapsed);
			Assert.False(Tile(LabPush.Bridge[1]).IsCollapsed);
		}
	}
}
