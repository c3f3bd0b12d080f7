// Tests of job 13 (water) on the lab level Lab_Water: the water gate, opened by its lever, fills the pit a half cube
// a turn, the floating block rises with it, the unit at the bottom drowns, the bush on the pit's step is put out;
// the lever used again drains it. The lever's event also ignites the lava spit tiles.
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WaterTests : GameTest
	{
		static GameObject Find(string path) { return HostSession.Find(path, true); }

		[Fact]
		public void Job13_TheLeverOpensTheGate_TheWaterRisesEachTurn_TheBlockFloatsUp_TheUnitDrowns_TheFireGoesOut_ThenItDrains()
		{
			var s = HostSession.Start("Lab_Water");
			Run(s, "run 8");
			var gate = Find("Section0/WaterGate").transform;
			var block = Find("Section0/WaterRoot/FloatingBlock").transform;
			var skills = Object.FindObjectsOfType<FightAndDeathSkill>();
			var bush = Find("Section0/Cube_6_-1_1/Bush").GetComponent<BurnableEntity>();
			Run(s, "tap 1 0 1", "run 3");
			Assert.Equal(-3f, gate.position.y, 2);	// closed: a turn goes by, the water stays
			Run(s, "tap 1 0 2", "run 3", "tap 1 0 2", "run 3", "tap 1 0 1", "run 3");	// the lever opens it
			Assert.Equal(-2f, gate.position.y, 2);
			Assert.True(bush.IsBurning());	// the water is not up to the step yet
			// The lever's event also ignited the lava spit tiles; the next turn their lava killed the lizard, lit the
			// shrub, and cracked the tile where nothing stood.
			Assert.False(Find("Section0/Lizard").GetComponent<FightAndDeathSkill>().IsAlive);
			Assert.True(Find("Section0/Cube_2_0_0/Shrub").GetComponent<BurnableEntity>().IsBurning());
			Assert.True(Find("Section0/Cube_0_0_2").GetComponent<CrackedTile>().IsCracked);
			Assert.False(Find("Section0/Cube_2_0_0").GetComponent<CrackedTile>().IsCracked);
			Run(s, "tap 2 0 1", "run 3", "tap 1 0 1", "run 3", "tap 2 0 1", "run 3");
			Assert.Equal(1f, gate.position.y, 2);	// full: the ground's top
			Assert.Equal(0f, block.position.y, 2);	// level with the ground
			Assert.False(System.Array.Find(skills, f => f.name == "Unit").IsAlive);
			Assert.True(bush.IsNotBurning());

			// Full, the gate takes no more part in the turns: they go on, the water stays; the block bears the player.
			Run(s, "tap 3 0 1", "run 3", "tap 4 0 1", "run 3");
			Assert.Equal(1f, gate.position.y, 2);
			Assert.Equal(new Vector3(4, 0, 1), NavigationCube.GetCubeFaceOwningEntity(GameObject.FindGameObjectWithTag("Player")).Cube.GridPosition);

			// The lever used again closes the gate and drains the pit.
			Run(s, "tap 3 0 1", "run 3", "tap 2 0 1", "run 3", "tap 2 0 2", "run 3", "tap 1 0 2", "run 3", "tap 1 0 2", "run 3", "tap 1 0 1", "run 3");
			Assert.Equal(-3f, gate.position.y, 2);
			Assert.Equal(-2f, block.position.y, 2);	// drained, the block rests on the cube below it, not inside it
		}
	}
}
