// Tests of job 11 (enemies, death and restart) on the enemies lab (LabEnemies): the patroller's attack kills the
// player, the curtain falls and the section restarts with every entity where it was saved; the HUD's restart too;
// the stalker's chase; the protector's laser, rest and death; the destroyable, the respawner and a key on restart.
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

		[Fact]
		public void Stalker_WakesOnSight_ThenChasesAlongItsPath()
		{
			var s = HostSession.Start("Lab_Enemies");
			Run(s, "run 8", "tap 1 0 1", "run 2", "tap 2 0 1", "run 2", "tap 2 0 0", "run 2");
			Assert.Equal(LabEnemies.StalkerAt, GridOf("Stalker"));	// the player two cubes ahead: it wakes
			Assert.Contains("in idle", Run(s, "where Stalker"));
			Run(s, "tap 2 0 1", "run 2");
			Assert.Equal(new Vector3(3, 0, 0), GridOf("Stalker"));
			Run(s, "tap 1 0 1", "run 2");
			Assert.Equal(new Vector3(2, 0, 0), GridOf("Stalker"));
			Assert.True(Find("Stalker").transform.forward.z > 0.9f);	// toward the next face of its path
		}

		[Fact]
		public void Protector_FiresOnSight_ThenRests_TheCrateRespawns_TheBushStaysDeadUntilTheRestart()
		{
			var s = HostSession.Start("Lab_Enemies");
			Run(s, "run 8", "tap 0 0 0", "run 3");	// the player on the watched plate: alert
			Assert.Contains("no beam", Run(s, "lasers"));
			Run(s, "tap 0 0 1", "run 3");
			Assert.Contains("beam of Weapon", Run(s, "lasers"));
			Assert.False(Alive("Bush"));
			Assert.False(Alive("Crate"));
			Run(s, "tap 0 0 0", "run 3");
			Assert.Contains("no beam", Run(s, "lasers"));	// resting
			Assert.Equal(ProtectorEntity.State.VULNERABLE_REST, Find("Protector").GetComponent<ProtectorEntity>().CurrentState);
			Run(s, "tap 0 0 1", "run 3");
			Assert.True(Alive("Crate"));	// its respawner's turn
			Assert.False(Alive("Bush"));
			Run(s, "click HUD/RestartButton", "run 4");
			Assert.True(Alive("Bush"));
		}

		[Fact]
		public void Protector_DiesWithItsWeapon_VoidShotDuringItsRest_TheKeyIsBackAfterRestart()
		{
			var s = HostSession.Start("Lab_Enemies");
			Run(s, "run 8", "tap 1 0 1", "run 2", "click HUD/CallButton", "run 3", "click Section0/Cube_1_0_0/VoidShrine/Icon", "run 3");
			var keys = GameObject.FindGameObjectWithTag("Companion").GetComponent<LockKeysOwner>();
			Assert.True(keys.HasKey("void"));
			Run(s, "tap 0 0 1", "run 3", "tap 0 0 0", "run 3", "tap 0 0 1", "run 3", "tap 0 0 0", "run 3");
			Run(s, "click Section0/Cube_0_0_-2/Weapon/Icon", "run 4");
			Assert.False(Alive("Weapon"));
			Assert.Contains("in Die", Run(s, "where Protector"));
			Run(s, "tap 0 0 1", "run 3");
			Assert.Equal(ProtectorEntity.State.DEAD, Find("Protector").GetComponent<ProtectorEntity>().CurrentState);

			Run(s, "click HUD/RestartButton", "run 4");
			Assert.False(keys.HasKey("void"));
			Assert.NotNull(HostSession.Find("Section0/Cube_1_0_0/VoidShrine", false));
			Assert.True(Alive("Weapon"));
		}

		[Fact]
		public void RestartGameObject_SetsAMovedEntityBackOnTheCubeItWasSavedOn()
		{
			var s = HostSession.Start("Lab_Enemies");
			Run(s, "run 8", "tap 1 0 1", "run 2");
			Assert.Equal("Cube_1_0_4", Find("Walker").transform.parent.name);
			LevelController.Instance.RestartGameObject(Find("Walker"));	// as a respawner restarts its entity
			Assert.Equal(LabEnemies.WalkerAt, GridOf("Walker"));
			Assert.Equal("Cube_2_0_4", Find("Walker").transform.parent.name);
		}

		[Fact]
		public void Restart_DropsAKeyTypeThatADispenserGotSinceTheSave()
		{
			var s = HostSession.Start("Lab_Enemies");
			Run(s, "run 8", "tap 1 0 1", "run 2");
			var shrine = HostSession.Find("Section0/Cube_1_0_0/VoidShrine", false).GetComponent<LockKeyDispenser>();
			shrine.AddToStock("fire", new LockKeyDispenser.Quantity { QuantityOwned = 1 });	// as a discarded key comes back
			Run(s, "click HUD/RestartButton", "run 4");
			Assert.False(shrine.KeysDispensedOnUse.ContainsKey("fire"));
			Assert.True(shrine.KeysDispensedOnUse.ContainsKey("void"));
			Assert.Equal(LabEnemies.PatrolStart, GridOf("Patroller"));
		}
	}
}
