// Host: the enemies lab (job 11), as the editor would have saved it: one section of flat ground with a
// patrolling enemy on its path, a stalker asleep at the end of a row, a straight-line walker in its own
// corridor, a destroyable bush, and a respawner plate that brings the patroller back.
// Grid (x east, z north): ground x 0..4, z 0..2 (player start (0,0,1)); the patroller's path on row z = 2;
// the stalker at (4,0,0) looking west; the corridor z = 4, x 0..4 (apart from the rest: no cubes at z = 3),
// its west end under a wall cube (0,1,4); the bush at (1,0,0).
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
		public static readonly Vector3 BushAt = new Vector3(1, 0, 0);

		static Vector3[] Grid()
		{
			var l = new List<Vector3>();
			for (int x = 0; x < 5; x++) for (int z = 0; z < 3; z++) l.Add(new Vector3(x, 0, z));
			for (int x = 0; x < 5; x++) l.Add(new Vector3(x, 0, 4));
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

			// A bush that the companion can destroy (the companion kills AI units): dead until the restart.
			var bush = Kit.Go("Bush", s, OnTop(BushAt));
			bush.layer = LayerMask.NameToLayer("Actor");
			bush.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
			var bushModel = Kit.Go("Model", bush.transform);
			bushModel.AddComponent<MeshRenderer>();
			var bc = EngineHost.CreateController("Bush");
			EngineHost.DefineState(bc, "Idle", 1f, null, true);
			EngineHost.DefineState(bc, "Death", 0.5f);
			EngineHost.HoldAtEnd(bc, "Death");
			EngineHost.AddAnimationEvent(bc, "Death", 1f, "OnDieEnd");
			bushModel.AddComponent<Animator>().runtimeAnimatorController = bc;
			bushModel.AddComponent<EnemyAnimEventReceiver>();
			Kit.Add<FightAndDeathSkill>(bush, ("m_UnitType", FightAndDeathSkill.UnitType.AI), ("m_GameObjectToDisableOnDeath", bushModel));
			Kit.Add<NavigationCubeConnector>(bush);
			Kit.Add<DestroyableEnvironmentEntity>(bush);

			// The respawner plate: two turns after the patroller dies, it restarts it (and its path).
			var plate = Kit.Go("RespawnerPlate", s, OnTop(PatrolStart));
			Kit.Add<RespawnerPlate>(plate, ("m_RespawnEntity", patroller), ("m_CanRespawn", true), ("m_WaitTurnBeforeRespawn", 2));
			var summoner = Kit.Go("Summoner", s, OnTop(new Vector3(4, 0, 4)) + Vector3.up * 4);
			Kit.Add<FightAndDeathSkill>(summoner, ("m_UnitType", FightAndDeathSkill.UnitType.NONE));
			Kit.Add<RespawnerController>(summoner, ("m_SummonerFADS", summoner.GetComponent<FightAndDeathSkill>()),
				("m_RespawnerPlate", new List<RespawnerPlate> { plate.GetComponent<RespawnerPlate>() }));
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
