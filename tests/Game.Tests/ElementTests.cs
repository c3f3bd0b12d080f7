// Tests of job 12 (the companion's elements on their targets) on the lab level Lab_Elements: water puts out a
// burning bush (its second usable), earth petrifies a golem for two turns, void shoots a shade, wind woken on
// its totem blows the player, and the companion that follows it, along its line.
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ElementTests : GameTest
	{
		const string Bush = "Section0/Cube_2_0_0/Bush", Golem = "Section0/Cube_2_0_1/Golem", Shade = "Section0/Cube_1_0_4/Shade";

		static GameObject Find(string path) { return HostSession.Find(path, true); }

		// The level started, the player stepped once, the companion follows and took the spring's element.
		static HostSession Charged(string spring)
		{
			var s = HostSession.Start("Lab_Elements");
			Run(s, "run 8", "tap 1 0 1", "run 2", "click HUD/CallButton", "run 3", "click Section0/" + spring + "/Icon", "run 3");
			return s;
		}

		[Fact]
		public void Job12_Water_PutsOutTheBurningBush()
		{
			var s = Charged("Cube_1_0_0/WaterSpring");
			Assert.True(Find(Bush + "/Icon").activeSelf);	// its water usable, not its first (fire) one, can be used
			Run(s, "click " + Bush + "/Icon", "run 3");
			Assert.True(Find(Bush).GetComponent<BurnableEntity>().IsNotBurning());
		}

		[Fact]
		public void Job12_Earth_PetrifiesTheGolem_ForTwoTurns()
		{
			var s = Charged("Cube_3_1_0/EarthSpring");
			var golem = Find(Golem).GetComponent<PetrifieableEntity>();
			Run(s, "click " + Golem + "/Icon", "run 3");
			Assert.True(golem.IsPetrified);
			Assert.False(golem.gameObject.activeSelf);
			Assert.True(Find("Section0/Cube_2_0_1/Golem_Stone").activeSelf);

			Run(s, "tap 0 0 1", "run 2");
			Assert.True(golem.IsPetrified);
			Run(s, "tap 1 0 1", "run 2");
			Assert.False(golem.IsPetrified);
			Assert.True(golem.gameObject.activeSelf);
		}

		[Fact]
		public void Job12_Void_ShootsTheShade()
		{
			var s = Charged("Cube_3_0_1/VoidSpring");
			var shade = Find(Shade).GetComponent<FightAndDeathSkill>();
			Run(s, "click " + Shade + "/Icon", "run 3");
			Assert.False(shade.IsAlive);
		}

		[Fact]
		public void Job12_Wind_WokenOnItsTotem_BlowsThePlayerAlongItsLine()
		{
			var s = Charged("Cube_3_1_4/WindSpring");
			Run(s, "click Section0/Cube_1_0_1/WindTotem/Icon", "run 3");
			Assert.True(Find("Section0/Cube_1_0_1/WindTotem/Wind").GetComponent<WindSource>().IsBlowing);
			// The player steps one cube into the wind's line and is blown on to the cell just past its range.
			Run(s, "tap 1 0 2", "run 4");
			var player = GameObject.FindGameObjectWithTag("Player");
			Assert.Equal(new Vector3(1, 0, 4), NavigationCube.GetCubeFaceOwningEntity(player).Cube.GridPosition);
			// and is drawn there: on that cube's top (its centre (2, 1, 8)), not between cubes.
			Assert.True(Vector3.Distance(new Vector3(2, 1, 8), player.transform.position) < 1f, player.transform.position.ToString());
			// The companion, following it into the line, is blown too and lands on the same cube's top.
			var companion = GameObject.FindGameObjectWithTag("Companion");
			Assert.Equal(new Vector3(1, 0, 4), NavigationCube.GetCubeFaceOwningEntity(companion).Cube.GridPosition);
			Assert.True(Vector3.Distance(new Vector3(2, 1, 8), companion.transform.position) < 1f, companion.transform.position.ToString());
		}
	}
}
