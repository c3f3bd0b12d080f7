// Host: the enemies lab (job 11), as the editor would have saved it: one section of flat ground with a
// patrolling enemy on its path, a stalker asleep at the end of a row, a straight-line walker in its own
// corridor, a void-key shrine, and, on an island out of reach, a protector whose weapon's laser sweeps a bush
// (dead until the restart) and a crate (brought back by a respawner plate).
// Grid (x east, z north): ground x 0..4, z 0..2 (player start (0,0,1)); the patroller's path on row z = 2;
// the stalker at (4,0,0) looking west; the corridor z = 4, x 0..4 (apart from the rest: no cubes at z = 3),
// its west end under a wall cube (0,1,4); the shrine at (1,0,0); the plate that the protector watches at (0,0,0);
// the island row z = -2, x 0..4: the protector at (0,0,-2) looking east, the bush at (2,0,-2), the crate at (3,0,-2).
// The cubes are listed east to west, as the hierarchy holds them: the A* search takes the last-listed of equal
// candidates first, so the stalker's path runs over the tops toward the west, not down the (blocked) side faces.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class LabEnemies
	{
		public static readonly Vector3 PatrolStart = new Vector3(4, 0, 2), PatrolEnd = new Vector3(1, 0, 2);
		public static readonly Vector3 StalkerAt = new Vector3(4, 0, 0);
		public static readonly Vector3 WalkerAt = new Vector3(2, 0, 4);
		public static readonly Vector3 ShrineAt = new Vector3(1, 0, 0), SightPlateAt = new Vector3(0, 0, 0);
		public static readonly Vector3 ProtectorAt = new Vector3(0, 0, -2), BushAt = new Vector3(2, 0, -2), CrateAt = new Vector3(3, 0, -2);
		public const string SightEvent = "Lab_Enemies_Sight";

		static Vector3[] Grid()
		{
			var l = new List<Vector3>();
			for (int x = 4; x >= 0; x--) for (int z = 0; z < 3; z++) l.Add(new Vector3(x, 0, z));
			for (int x = 4; x >= 0; x--) l.Add(new Vector3(x, 0, 4));
			for (int x = 4; x >= 0; x--) l.Add(new Vector3(x, 0, -2));
			l.Add(new Vector3(0, 1, 4));
			return l.ToArray();
		}

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(Grid());
			var s = section.transform;
			NavigationCube Cube(Vector3 g) => s.Find("Cube_" + g.x + "_" + g.y + "_" + g.z).GetComponent<NavigationCube>();

			// The patroller walks its path (ping-pong between its two ends) one cube a turn.
			var path = Kit.Go("PatrolPath", s);
			Kit.Add<PathRoot>(path, ("m_Type", PathRoot.PathType.ACTOR), ("m_Wrap", PathRoot.PathWrap.PINGPONG));
			for (float x = PatrolStart.x; x >= PatrolEnd.x; x--)
			{
				var g = new Vector3(x, 0, 2);
				var node = Kit.Go("Node_" + x, path.transform, OnTop(g));
				Kit.Add<PathNode>(node, ("m_LinkedFace", new NavigationCube.Face(Cube(g), NavigationCube.Direction.UP)));
			}
			var patroller = Enemy("Patroller", s, PatrolStart, Vector3.left, EnemyController("Patroller", false));
			Kit.Add<PathFollower>(patroller, ("m_MovingPath", path.GetComponent<PathRoot>()), ("m_BehaviorWhenBlocked", PathFollower.BehaviorWhenBlocked.WAIT));
			Kit.Add<PatrollingEntity>(patroller);

			// The stalker sleeps until the player is in its line of sight, two cubes at most.
			var stalker = Enemy("Stalker", s, StalkerAt, Vector3.left, EnemyController("Stalker", true));
			Kit.Add<StalkerEntity>(stalker, ("m_NumTilesDistanceToStartChase", 2));

			// The walker goes ahead and turns back where the way is blocked.
			var walker = Enemy("Walker", s, WalkerAt, Vector3.left, EnemyController("Walker", false));
			Kit.Add<StraightLineAIEntity>(walker);

			// The shrine gives one void key to the companion (its use icon sends it there).
			var shrine = LabAbilities.Usable("VoidShrine", s, ShrineAt, CompanionAbilityController.Ability.NONE, null);
			LabAbilities.Dispenser(shrine, "void", false, 1, false);

			// The protector watches the plate at (0,0,0): its weapon group hears the plate's event.
			var sight = Kit.Go("SightPlate", s, OnTop(SightPlateAt));
			var box = sight.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1.6f, 0.2f, 1.6f);
			Kit.Add<NavigationCubeConnector>(sight);
			Kit.Add<EventSender>(sight, ("m_EventsToSend", new List<string> { SightEvent }));
			Kit.Add<TriggerController>(sight, ("m_Type", TriggerController.TriggerType.ON_ENTER_ONLY), ("m_TagOfTriggerer", new List<string> { "Player" }));
			Protector(s);

			// The bush and the crate, in the protector's line of fire: each dies by the laser (AI units).
			Destroyable("Bush", s, BushAt);
			var crate = Destroyable("Crate", s, CrateAt);

			// The respawner plate: two turns after the crate dies, it restarts it.
			var plate = Kit.Go("RespawnerPlate", s, OnTop(CrateAt));
			Kit.Add<RespawnerPlate>(plate, ("m_RespawnEntity", crate), ("m_CanRespawn", true), ("m_WaitTurnBeforeRespawn", 2));
			var summoner = Kit.Go("Summoner", s, OnTop(new Vector3(4, 0, -2)) + Vector3.up * 4);
			Kit.Add<FightAndDeathSkill>(summoner, ("m_UnitType", FightAndDeathSkill.UnitType.NONE));
			Kit.Add<RespawnerController>(summoner, ("m_SummonerFADS", summoner.GetComponent<FightAndDeathSkill>()),
				("m_RespawnerPlate", new List<RespawnerPlate> { plate.GetComponent<RespawnerPlate>() }));
		}

		// The protector (its states by trigger), its weapon group (hearing the sight event) and one weapon: a laser
		// source that the companion's void shot can kill while the protector rests.
		static void Protector(Transform s)
		{
			var protector = Kit.Go("Protector", s, OnTop(ProtectorAt));
			protector.transform.rotation = Quaternion.LookRotation(Vector3.right);
			var model = Kit.Go("Model", protector.transform);
			model.AddComponent<MeshRenderer>();
			var c = EngineHost.CreateController("Protector");
			foreach (var state in new[] { "Idle", "Detection", "AttackStart", "AttackEnd", "Die" })
				EngineHost.DefineState(c, state, 0.5f, null, state == "Idle");
			EngineHost.HoldAtEnd(c, "Die");
			model.AddComponent<Animator>().runtimeAnimatorController = c;
			Kit.Add<ProtectorEntity>(protector, ("m_NeedTurnCountForRest", 2), ("m_NeedTurnCountForProtectRest", 1));

			var weapon = LabAbilities.Usable("Weapon", protector.transform, ProtectorAt, CompanionAbilityController.Ability.VOID_SHOOT, "void");
			weapon.transform.rotation = protector.transform.rotation;
			weapon.tag = "Enemy";
			weapon.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
			Kit.Add<LaserPathMonitor>(weapon);
			Kit.Add<EventListener>(weapon, ("m_EventsToListen", new List<string>()));
			var gun = Kit.Go("Gunpoint", weapon.transform, new Vector3(0, 0.8f, 0));
			Kit.Add<LaserSource>(weapon, ("m_LaserBeamPrefab", LabLasers.BeamPrefab()), ("m_Gunpoint", gun.transform));
			Kit.Add<FightAndDeathSkill>(weapon, ("m_UnitType", FightAndDeathSkill.UnitType.AI));
			Kit.Add<ShootableByCompanion>(weapon);
			var pw = Kit.Add<ProtectorWeapon>(weapon);

			var group = Kit.Go("WeaponGroup", protector.transform);
			Kit.Add<EventListener>(group, ("m_EventsToListen", new List<string> { SightEvent }));
			Kit.Add<ProtectorWeaponGroup>(group, ("m_ProtectorWeapons", new List<ProtectorWeapon> { pw }), ("m_AttackDirection", ProtectorWeaponGroup.AttackDirection.FRONT));
		}

		// An environment piece that dies (its Death state, held at its end) and stays dead until restarted.
		static GameObject Destroyable(string name, Transform s, Vector3 grid)
		{
			var go = Kit.Go(name, s, OnTop(grid));
			go.layer = LayerMask.NameToLayer("Actor");
			go.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
			var model = Kit.Go("Model", go.transform);
			model.AddComponent<MeshRenderer>();
			var c = EngineHost.CreateController(name);
			EngineHost.DefineState(c, "Idle", 1f, null, true);
			EngineHost.DefineState(c, "Death", 0.5f);
			EngineHost.HoldAtEnd(c, "Death");
			EngineHost.AddAnimationEvent(c, "Death", 1f, "OnDieEnd");
			model.AddComponent<Animator>().runtimeAnimatorController = c;
			model.AddComponent<EnemyAnimEventReceiver>();
			Kit.Add<FightAndDeathSkill>(go, ("m_UnitType", FightAndDeathSkill.UnitType.AI), ("m_GameObjectToDisableOnDeath", model));
			Kit.Add<NavigationCubeConnector>(go);
			Kit.Add<LaserPathMonitor>(go);
			Kit.Add<DestroyableEnvironmentEntity>(go);
			return go;
		}

		static Vector3 OnTop(Vector3 g) { return new Vector3(g.x * 2, g.y * 2 + 1, g.z * 2); }

		// An enemy as its prefab is made: the entity on the top of its cube (fight skill: an AI unit that attacks
		// the cube in front), and the model child with the Animator, the root movement and the animation events.
		static GameObject Enemy(string name, Transform section, Vector3 grid, Vector3 forward, RuntimeAnimatorController controller)
		{
			var e = Kit.Go(name, section, OnTop(grid));
			e.transform.rotation = Quaternion.LookRotation(forward);
			e.layer = LayerMask.NameToLayer("Actor");
			e.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
			var model = Kit.Go("Model", e.transform);
			model.AddComponent<MeshRenderer>();
			model.AddComponent<Animator>().runtimeAnimatorController = controller;
			model.AddComponent<RootMovementController>();
			model.AddComponent<EnemyAnimEventReceiver>();
			Kit.Add<FightAndDeathSkill>(e, ("m_UnitType", FightAndDeathSkill.UnitType.AI), ("m_CanAttackInFront", true), ("m_GameObjectToDisableOnDeath", model));
			Kit.Add<NavigationCubeConnector>(e);
			Kit.Add<MovementModifier>(e);
			Kit.Add<MovingEntityMonitor>(e);
			Kit.Add<FallingEntity>(e);
			Kit.Add<MoveableByWind>(e);
			return e;
		}

		// The enemies' states: idle, the attacks (the victim is killed at mid-attack, the attack's end hands the
		// turn back), the death (held at its end, which completes it), and the stalker's sleep and walk.
		static RuntimeAnimatorController EnemyController(string name, bool sleeps)
		{
			var c = EngineHost.CreateController(name);
			EngineHost.DefineState(c, "idle", 1f, "Idle", true, new EnemyIdleState());
			foreach (var attack in new[] { "Attack (Front)", "Attack (Same)" })
			{
				EngineHost.DefineState(c, attack, 1f, null, false, new EnemyAttackState());
				EngineHost.AddAnimationEvent(c, attack, 0.5f, "OnKillEnemy");
			}
			EngineHost.DefineState(c, "Die", 1f, null, false, new EnemyDieState());
			EngineHost.AddAnimationEvent(c, "Die", 1f, "OnDieEnd");
			EngineHost.HoldAtEnd(c, "Die");
			EngineHost.DefineState(c, "Move", 0.5f);
			EngineHost.DefineState(c, "Stuck", 0.5f);
			if (sleeps)
			{
				// Asleep by default; the sleep toggle wakes it (IsSleep false) or puts it back to sleep.
				EngineHost.DefineState(c, "asleep", 1f, null, true, new EnemyIdleState());
				EngineHost.DefineState(c, "WakeUp", 0.6f);
				EngineHost.DefineState(c, "FallAsleep", 0.6f);
				EngineHost.SetDefaultState(c, "asleep");
				EngineHost.AddTransition(c, "asleep", "WakeUp", "toggleSleepState");
				EngineHost.AddTransition(c, "WakeUp", "idle", null);
				EngineHost.AddTransition(c, "idle", "FallAsleep", "toggleSleepState");
				EngineHost.AddTransition(c, "FallAsleep", "asleep", null);
				EngineHost.AddTransition(c, "Move", "idle", null);
				EngineHost.AddTransition(c, "Attack (Front)", "idle", null);
				EngineHost.AddTransition(c, "Attack (Same)", "idle", null);
				EngineHost.AddTransition(c, null, "asleep", "initialize");
				EngineHost.AddTransition(c, "asleep", "asleep", "initialize");
			}
			else
			{
				EngineHost.SetDefaultState(c, "idle");
				// Initialize (set on each load) re-enters idle from any state, idle itself included, so it never lingers.
				EngineHost.AddTransition(c, null, "idle", "initialize");
				EngineHost.AddTransition(c, "idle", "idle", "initialize");
			}
			return c;
		}
	}
}
