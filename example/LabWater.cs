// Host: the lab level "Lab_Water" (job 13), as the editor would have saved it: LevelScenes' grid and, east of
// it, a pit two cubes deep (floor cubes at grid y = -2) with a water gate, opened by the lever on (1,0,2), that
// fills it a half cube a turn up to the ground's top (the lever used again drains it): a floating block in the
// pit rises with the water to ground level (a bridge), a unit at the bottom of the pit drowns once the water is
// over it, and a bush burning on a step of the pit is put out when the water reaches it. The lever's event also
// ignites three lava spit tiles by the start.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class LabWater
	{
		public static readonly Vector3[] PitFloor = { new Vector3(4, -2, 1), new Vector3(5, -2, 1), new Vector3(6, -1, 1) };
		public static readonly Vector3 Block = new Vector3(4, -1, 1);
		public static readonly Vector3[] WaterCells = { new Vector3(5, -1, 1), new Vector3(5, 0, 1), new Vector3(6, 0, 1) };
		public static readonly Vector3 Lever = new Vector3(1, 0, 2);
		public static readonly Vector3[] SpitTiles = { new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 0, 2) };

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(LevelScenes.Cubes).transform;
			foreach (var c in PitFloor) LevelScenes.GridCube(section, c);

			// The water: its gate sits on the pit's floor (top of the floor cubes, world y -3); two tiles of
			// rise at two steps a tile bring it to the ground's top (world y 1).
			var root = Kit.Go("WaterRoot", section);
			Kit.Add<SnapToGrid>(root);
			foreach (var c in WaterCells)
			{
				var cell = Kit.Go("Water_" + c.x + "_" + c.y + "_" + c.z, root.transform);
				cell.transform.position = c * 2;
				Kit.Add<SnapToGrid>(cell);
				Kit.Add<LockKeysOwner>(cell);
				Kit.Add<WaterEntity>(cell);
			}
			var block = LevelScenes.GridCube(root.transform, Block);
			block.name = "FloatingBlock";
			Kit.Add<FloatingBlock>(block);

			// Closed at the start: the lever's event reaches its listener, which both toggles its progression and
			// drains it (the first use opens it, the second closes it and lets the water down).
			var gate = Kit.Go("WaterGate", section);
			gate.transform.position = new Vector3(10, -3, 2);
			gate.AddComponent<MeshRenderer>();
			var listener = LabMechanisms.Listener(gate, false, false, false, "WaterLever");
			Kit.Add<WaterGate>(gate, ("m_WaterEntityRoot", root.GetComponent<WaterEntityRoot>() ?? Kit.Add<WaterEntityRoot>(root)),
				("m_IsActive", false), ("m_MinTileHeight", 0f), ("m_MaxTileHeight", 2f), ("m_WaterDivision", 2),
				("m_ToggleWaterProgressionListener", listener), ("m_DrainWaterListener", listener));
			LabMechanisms.Switch("WaterLever", section, Lever, "WaterLever");

			// Lava spit tiles ignited by the lever's event: the next turn each drops lava on its top, which kills
			// the unit on the first, lights the bush on the second, and cracks the third, where nothing stands.
			var spit = SpitTileController();
			foreach (var g in SpitTiles) SpitTile(section, g, spit);
			var lizard = Kit.Go("Lizard", section, new Vector3(SpitTiles[0].x * 2, 1, SpitTiles[0].z * 2));
			lizard.layer = LayerMask.NameToLayer("Actor");
			Kit.Add<NavigationCubeConnector>(lizard);
			Kit.Add<FightAndDeathSkill>(lizard, ("m_UnitType", FightAndDeathSkill.UnitType.AI));
			Kit.Add<DestroyableEnvironmentEntity>(lizard);	// takes part in the turns, so it is ready to die when hit
			LabAbilities.Burnable("Shrub", section, SpitTiles[1]);

			// A unit at the bottom of the pit (an AI: the matrix lets water kill it).
			var unit = Kit.Go("Unit", section);
			unit.transform.position = new Vector3(10, -3, 2);
			unit.layer = LayerMask.NameToLayer("Actor");
			Kit.Add<NavigationCubeConnector>(unit);
			Kit.Add<FightAndDeathSkill>(unit, ("m_UnitType", FightAndDeathSkill.UnitType.AI));

			// The bush, burning from the start and until water reaches it.
			var bush = LabAbilities.Burnable("Bush", section, PitFloor[2]).GetComponent<BurnableEntity>();
			Kit.Set(bush, "m_State", BurnableEntity.State.BURNING);
			Kit.Set(bush, "m_BurnMaxDuration", -1);
		}

		// A ground cube made a lava spit tile: its cracked (collapsable) tile, its animator, the listener of the lever's
		// event, and under it a LAVA skill on its top face and a COLLAPSABLE one.
		static void SpitTile(Transform section, Vector3 g, RuntimeAnimatorController controller)
		{
			var cube = section.Find("Cube_" + g.x + "_" + g.y + "_" + g.z).gameObject;
			cube.AddComponent<Animator>().runtimeAnimatorController = controller;
			Kit.Add<CollapsableTile>(cube, ("m_TagsOfEnterTriggerer", new List<string>()), ("m_TagsOfExitTriggerer", new List<string>()));
			Kit.Add<CrackedTile>(cube);
			LabMechanisms.Listener(cube, false, false, false, "WaterLever");
			var lava = Kit.Go("Lava", cube.transform, new Vector3(0, 0.9f, 0));
			Kit.Add<NavigationCubeConnector>(lava);
			Kit.Add<FightAndDeathSkill>(lava, ("m_UnitType", FightAndDeathSkill.UnitType.LAVA));
			Kit.Add<FightAndDeathSkill>(Kit.Go("Collapse", cube.transform), ("m_UnitType", FightAndDeathSkill.UnitType.COLLAPSABLE));
			Kit.Add<LavaSpitTile>(cube);
		}

		// The spit tile's clips: Ignite (held), DropLava (kills its victim halfway, then ends the tile's turn action),
		// then Cracked (held) when the tile was cracked.
		static RuntimeAnimatorController SpitTileController()
		{
			var c = EngineHost.CreateController("LavaSpitTile");
			EngineHost.DefineState(c, "Idle", 1f, null, true);
			EngineHost.DefineState(c, "Ignite", 0.5f);
			EngineHost.HoldAtEnd(c, "Ignite");
			EngineHost.DefineState(c, "DropLava", 1f);
			EngineHost.AddAnimationEvent(c, "DropLava", 0.5f, "OnLavaKillVictimEvent");
			EngineHost.AddAnimationEvent(c, "DropLava", 1f, "OnLavaDropAnimFinished");
			EngineHost.DefineState(c, "Cracked", 0.5f);
			EngineHost.HoldAtEnd(c, "Cracked");
			EngineHost.AddTransition(c, "DropLava", "Cracked", "CrackTileAfterDropLava", true, atEnd: true);
			EngineHost.SetDefaultState(c, "Idle");
			return c;
		}
	}
}
