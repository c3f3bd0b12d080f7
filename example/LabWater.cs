// Host: the lab level "Lab_Water" (job 13), as the editor would have saved it: LevelScenes' grid and, east of
// it, a pit two cubes deep (floor cubes at grid y = -2) with a water gate, opened by the lever on (1,0,2), that
// fills it a half cube a turn up to the ground's top (the lever used again drains it): a floating block in the
// pit rises with the water to ground level (a bridge), a unit at the bottom of the pit drowns once the water is
// over it, and a bush burning on a step of the pit is put out when the water reaches it.
using UnityEngine;

namespace Host
{
	public static class LabWater
	{
		public static readonly Vector3[] PitFloor = { new Vector3(4, -2, 1), new Vector3(5, -2, 1), new Vector3(6, -1, 1) };
		public static readonly Vector3 Block = new Vector3(4, -1, 1);
		public static readonly Vector3[] WaterCells = { new Vector3(5, -1, 1), new Vector3(5, 0, 1), new Vector3(6, 0, 1) };
		public static readonly Vector3 Lever = new Vector3(1, 0, 2);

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

			// A unit at the bottom of the pit (an AI: the matrix lets water kill it).
			var fish = Kit.Go("Unit", section);
			fish.transform.position = new Vector3(10, -3, 2);
			fish.layer = LayerMask.NameToLayer("Actor");
			Kit.Add<NavigationCubeConnector>(fish);
			Kit.Add<FightAndDeathSkill>(fish, ("m_UnitType", FightAndDeathSkill.UnitType.AI));

			// The bush, burning from the start and until water reaches it.
			var bush = LabAbilities.Burnable("Bush", section, PitFloor[2]).GetComponent<BurnableEntity>();
			Kit.Set(bush, "m_State", BurnableEntity.State.BURNING);
			Kit.Set(bush, "m_BurnMaxDuration", -1);
		}
	}
}
