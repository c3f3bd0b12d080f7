// Host: the lab of job 8 (push, pull, fall, collapse, cracks) as the editor would have saved it. Row z = 1 holds
// the start and a moveable block east of it (Block1 on (1,0,1)); past (2,0,1) the ground ends, with a lower cube
// (3,-1,1) below the edge and a unit on it. West of the start, Block2 on (-1,0,2) faces a collapsable tile (-1,0,3)
// that gives way under a block. North of the start a collapsable tile (0,0,2) on the walking path, then (0,0,3)
// and two plates: (1,0,3) starts the earthquake of the cracked tiles (1..3,0,5), (2,0,3) the stone bridge (3..4,0,3).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class LabPush
	{
		public static readonly Vector3 Block1 = new Vector3(1, 0, 1), Block2 = new Vector3(-1, 0, 2);
		public static readonly Vector3 Lower = new Vector3(3, -1, 1), BlockTrap = new Vector3(-1, 0, 3);
		// The floor of the abyss under the trap, below the altitude where things fall out of the level.
		public static readonly Vector3 Abyss = new Vector3(-1, -19, 3);
		public static readonly Vector3 PathTile = new Vector3(0, 0, 2), QuakePlate = new Vector3(1, 0, 3), BridgePlate = new Vector3(2, 0, 3);
		public static readonly Vector3[] Quake = { new Vector3(1, 0, 5), new Vector3(2, 0, 5), new Vector3(3, 0, 5) };
		public static readonly Vector3[] Bridge = { new Vector3(3, 0, 3), new Vector3(4, 0, 3) };

		static readonly Vector3[] Ground =
		{
			new Vector3(-1, 0, 1), LevelScenes.Start, Block1, new Vector3(2, 0, 1), LevelScenes.CompanionStart, Lower,
			Block2, new Vector3(0, 0, 3), QuakePlate, BridgePlate, Abyss,
		};

		static Vector3 OnTop(Vector3 g) { return new Vector3(g.x * 2, g.y * 2 + 1, g.z * 2); }

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(Ground).transform;
			// The camera anchor over this lab's cubes (x -1..4, z 0..5), a little higher to see them all.
			LevelScenes.MoveCameraAnchor(section, new Vector3(3, 0, 5), new Vector3(14, 8, 14), new Vector3(0, 20, -14));

			MoveableBlock(section, "Block1", Block1);
			MoveableBlock(section, "Block2", Block2);
			// The unit below the edge: it dies when a block lands on it (its body is hidden on death).
			var unit = Kit.Go("Unit", section, OnTop(Lower));
			var body = Kit.Go("Body", unit.transform);
			Kit.Add<NavigationCubeConnector>(unit);
			Kit.Add<FightAndDeathSkill>(unit, ("m_UnitType", FightAndDeathSkill.UnitType.AI), ("m_GameObjectToDisableOnDeath", body));
			Kit.Add<DestroyableEnvironmentEntity>(unit);

			var tile = TileController();
			// Gives way under a block entering it; a block on it falls out of the level.
			Collapsable(Cube(section, BlockTrap, tile), ("m_TagsOfEnterTriggerer", new List<string> { "Block" }),
				("m_TagsOfExitTriggerer", new List<string>()), ("m_NumEntriesExitsBeforeCollapse", 0));
			// On the walking path: counts the player's entry, collapses when the player leaves it.
			Collapsable(Cube(section, PathTile, tile), ("m_TagsOfEnterTriggerer", new List<string> { "Player" }),
				("m_TagsOfExitTriggerer", new List<string> { "Player" }));

			// The earthquake: the start tile listens to "Quake"; each earthquake tile cracks its neighbours, then collapses.
			for (int i = 0; i < Quake.Length; i++)
			{
				var q = Cube(section, Quake[i], tile);
				if (i == 0) Kit.Add<EventListener>(q, ("m_EventsToListen", new List<string> { "Quake" }));
				Collapsable(q, ("m_TagsOfEnterTriggerer", new List<string> { "Player" }), ("m_TagsOfExitTriggerer", new List<string>()));
				Kit.Add<CrackedTile>(q, ("m_IsEarthquakeTile", true));
				if (i == 0) Kit.Add<EarthquakeStartTile>(q);
			}

			// The stone bridge: "Bridge" collapses its first tile; each tile's collapse clip calls the next one.
			var bridge = Kit.Go("StoneBridge", section);
			var bridgeTile = BridgeTileController();
			var tiles = new List<CollapsableTile>();
			foreach (var b in Bridge)
			{
				var c = Cube(section, b, null);
				c.transform.SetParent(bridge.transform, true);
				var mesh = Kit.Go("Mesh", c.transform);
				mesh.AddComponent<Animator>().runtimeAnimatorController = bridgeTile;
				mesh.AddComponent<CollapsableTileAnimEventReceiver>();
				tiles.Add(Collapsable(c, ("m_TagsOfEnterTriggerer", new List<string>()), ("m_TagsOfExitTriggerer", new List<string>())));
			}
			Kit.Add<CollapsableEntity>(bridge);
			Kit.Add<EventListener>(bridge, ("m_EventsToListen", new List<string> { "Bridge" }));
			Kit.Add<StoneBridge>(bridge, ("m_BridgeTiles", tiles));

			Plate(section, QuakePlate, "Quake");
			Plate(section, BridgePlate, "Bridge");
		}

		// A block on top of a cube: pushed or pulled a cube a turn, falls (FallingEntity), crushes (PILLAR_DROP).
		static void MoveableBlock(Transform section, string name, Vector3 grid)
		{
			var block = Kit.Go(name, section, OnTop(grid) + Vector3.up);	// a cube of 2 units, its pivot at its centre
			block.tag = "Block";
			block.layer = LayerMask.NameToLayer("Actor");
			var box = block.AddComponent<BoxCollider>();
			box.size = new Vector3(2, 2, 2);
			block.AddComponent<Rigidbody>().isKinematic = true;
			Kit.Add<NavigationCubeConnector>(block, ("m_LocalPositionOnFace", Vector3.up));
			Kit.Add<LaserPathMonitor>(block);
			Kit.Add<MovingEntityMonitor>(block);
			Kit.Add<FallingEntity>(block);
			Kit.Add<FightAndDeathSkill>(block, ("m_UnitType", FightAndDeathSkill.UnitType.PILLAR_DROP), ("m_AttackType", FightAndDeathSkill.DeathType.CRUSHED));
			Kit.Add<MoveableEntity>(block);
		}

		// A navigation cube of the lab (replacing none of BuildSection's): collider on the Tile layer, its animator if any.
		static GameObject Cube(Transform section, Vector3 g, RuntimeAnimatorController controller)
		{
			var cube = LevelScenes.GridCube(section, g);
			if (controller != null) cube.AddComponent<Animator>().runtimeAnimatorController = controller;
			return cube;
		}

		static CollapsableTile Collapsable(GameObject cube, params (string, object)[] fields)
		{
			var skill = Kit.Go("Collapse", cube.transform);
			Kit.Add<FightAndDeathSkill>(skill, ("m_UnitType", FightAndDeathSkill.UnitType.COLLAPSABLE), ("m_AttackType", FightAndDeathSkill.DeathType.FALLEN_IN_COLLAPSABLE));
			return Kit.Add<CollapsableTile>(cube, fields);
		}

		// A plate on a cube's top face: the player stepping on it sends its event once.
		static void Plate(Transform section, Vector3 grid, string evt)
		{
			var plate = Kit.Go("Plate_" + evt, section, OnTop(grid));
			var box = plate.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1.8f, 0.4f, 1.8f);
			Kit.Add<NavigationCubeConnector>(plate);
			Kit.Add<EventSender>(plate, ("m_EventsToSend", new List<string> { evt }));
			Kit.Add<TriggerController>(plate, ("m_Type", TriggerController.TriggerType.ON_ENTER_ONLY),
				("m_CanOnlyBeTriggeredOnce", true), ("m_TagOfTriggerer", new List<string> { "Player" }));
		}

		// A tile's clips: Cracked (held), Collapsing (its event makes what stands on the tile fall, then held).
		static RuntimeAnimatorController TileController()
		{
			var c = EngineHost.CreateController("CollapsableTile");
			EngineHost.DefineState(c, "Idle", 1f, null, true);
			EngineHost.DefineState(c, "Cracked", 0.5f);
			EngineHost.HoldAtEnd(c, "Cracked");
			EngineHost.DefineState(c, "Collapsing", 1f);
			EngineHost.AddAnimationEvent(c, "Collapsing", 0.3f, "OnCollapsableKillVictimEvent");
			EngineHost.HoldAtEnd(c, "Collapsing");
			EngineHost.SetDefaultState(c, "Idle");
			return c;
		}

		// A stone bridge tile's clip: near its end it calls the bridge's next tile.
		static RuntimeAnimatorController BridgeTileController()
		{
			var c = EngineHost.CreateController("StoneBridgeTile");
			EngineHost.DefineState(c, "Idle", 1f, null, true);
			EngineHost.DefineState(c, "Collapsing", 1f);
			EngineHost.AddAnimationEvent(c, "Collapsing", 0.8f, "OnTriggerNextTile");
			EngineHost.HoldAtEnd(c, "Collapsing");
			EngineHost.SetDefaultState(c, "Idle");
			return c;
		}
	}
}
