// Tests of job 11 (enemies, death and restart) on the enemies lab (LabEnemies): the patroller's attack kills the
// player, the curtain falls and the section restarts with every entity where it was saved; the HUD's restart too.
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class EnemyTests : GameTest
	{
		static GameObject Find(string name) { return GameObject.Find(name); }

		static Vector3 GridOf(string name) { return NavigationCube.GetCubeFaceOwningEntity(Find(name)).Cube.GridPosition; }
		static bool Alive(string name) { return Find(name).GetComponent<FightAndDeathSkill>().IsAlive; }

		[Fact]
		public void Job11_PatrollerKillsThePlayerInFront_ThenTheSectionRestarts()
		{
			var s = HostSession.Start("Lab_Enemies");
			Run(s, "run 8", "tap 1 0 1", "run 2");
			Assert.Equal(new Vector3(3, 0, 2), GridOf("Patroller"));
			Assert.Equal(new Vector3(1, 0, 4), GridOf("Walker"));

			// The player steps where the patroller will face after its step: its attack kills him, the companion dies too.
			Run(s, "tap 1 0 2", "run 3");
			Assert.False(Alive("Player"));
			Assert.False(Alive("Companion"));
			Assert.Equal(new Vector3(2, 0, 2), GridOf("Patroller"));

			// Curtain, restart: everyone back on the saved state.
			Run(s, "run 6");
			Assert.True(Alive("Player"));
			Assert.Equal(LevelScenes.Start, GridOf("Player"));
			Assert.Equal(LabEnemies.PatrolStart, GridOf("Patroller"));
			Assert.Equal(LabEnemies.WalkerAt, GridOf("Walker"));

			// The HUD's restart button does the same.
			Run(s, "tap 1 0 1", "run 2");
			Assert.Equal(new Vector3(3, 0, 2), GridOf("Patroller"));
			Run(s, "click HUD/RestartButton", "run 4");
			Assert.Equal(LabEnemies.PatrolStart, GridOf("Patroller"));
			Assert.Equal(LevelScenes.Start, GridOf("Player"));
		}

		[Fact]
		public void AttackMatrix_EnemiesKillPlayerAndCompanion_OnlyTheCompanionKillsEnemies()
		{
			Assert.True(FightAndDeathSkill.CanEntityKillAnotherOne(FightAndDeathSkill.UnitType.AI, FightAndDeathSkill.UnitType.PLAYER));
			Assert.True(FightAndDeathSkill.CanEntityKillAnotherOne(FightAndDeathSkill.UnitType.AI, FightAndDeathSkill.UnitType.COMPANION));
			Assert.False(FightAndDeathSkill.CanEntityKillAnotherOne(FightAndDeathSkill.UnitType.AI, FightAndDeathSkill.UnitType.AI));
			Assert.False(FightAndDeathSkill.CanEntityKillAnotherOne(FightAndDeathSkill.UnitType.PLAYER, FightAndDeathSkill.UnitType.AI));
			Assert.True(FightAndDeathSkill.CanEntityKillAnotherOne(FightAndDeathSkill.UnitType.COMPANION, FightAndDeathSkill.UnitType.AI));
		}

		[Fact]
		public void Walker_TurnsBackWhereTheWayIsBlocked()
		{
			var s = HostSession.Start("Lab_Enemies");
			Run(s, "run 8", "tap 1 0 1", "run 2");
			// From (2,0,4) west to (1,0,4): beyond it (0,0,4) lies under a wall cube, so it now faces east.
			Assert.Equal(new Vector3(1, 0, 4), GridOf("Walker"));
			Assert.True(Find("Walker").transform.forward.x > 0.9f);
			Run(s, "tap 2 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 4), GridOf("Walker"));
		}
	}
}
