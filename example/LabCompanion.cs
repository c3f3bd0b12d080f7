// Host: the lab level "Lab_Companion" (jobs 12 and 13), as the editor would have saved it. Section 0: ground
// x 0..3, z 0..2 (player start (0,0,1), companion (0,0,0)); a plate at (1,0,1) whose automatic dispenser gives
// the player the teleporter key (its teleporter mesh beside it); a control panel on (2,0,0) hacked in three
// turns (its companion use icon); hover plates on (3,0,1) and, over a gap, (5,0,1) (the big-jump icon on the
// first); lava on (2,0,2) with a unit standing in it; a poisonous plant on (3,0,2); north of (0,0,2) the cube
// (0,0,3) ending the section. Section 1: a strip of two cubes at x = 10 (section 0 stays visible from it).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class LabCompanion
	{
		public static readonly Vector3 KeyPlate = new Vector3(1, 0, 1), Panel = new Vector3(2, 0, 0);
		public static readonly Vector3 HoverA = new Vector3(3, 0, 1), HoverB = new Vector3(5, 0, 1);
		public static readonly Vector3 Lava = new Vector3(2, 0, 2), Poison = new Vector3(3, 0, 2), End = new Vector3(0, 0, 3);

		static Vector3 OnTop(Vector3 g) { return new Vector3(g.x * 2, g.y * 2 + 1, g.z * 2); }

		public static void Section0()
		{
			var cubes = new List<Vector3>();
			for (int x = 0; x < 4; x++) for (int z = 0; z < 3; z++) cubes.Add(new Vector3(x, 0, z));
			cubes.Add(HoverB);
			var section = LevelScenes.BuildSection(cubes).transform;
			LevelScenes.GridCube(section, End, CheckpointTrigger.Sequence.SECTION_END_FINISH_LEVEL);

			// The key plate: entering it dispenses a teleporter key to the player (as often as it is consumed).
			var plate = Kit.Go("KeyPlate", section, OnTop(KeyPlate));
			var box = plate.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1.6f, 0.2f, 1.6f);
			Kit.Add<NavigationCubeConnector>(plate);
			LabAbilities.Dispenser(plate, "Teleporter", false, -1, false);
			Kit.Add<TriggerController>(plate, ("m_Type", TriggerController.TriggerType.ON_ENTER_AND_EXIT), ("m_TagOfTriggerer", new List<string> { "Player" }));
			Kit.Add<AutomaticKeyDispenser>(plate);
			var teleporter = Kit.Go("Teleporter", plate.transform);
			var mesh = Kit.Go("Mesh", teleporter.transform);
			mesh.AddComponent<MeshRenderer>();
			Kit.Add<MeshLender>(teleporter);
			Kit.Add<TeleporterEntity>(teleporter, ("m_Meshes", new List<GameObject> { mesh }));

			// The control panel: three turns of hacking, a marker lit per turn, then its event.
			var panel = LabAbilities.Usable("ControlPanel", section, Panel, CompanionAbilityController.Ability.NONE, null);
			Kit.Set(panel.GetComponent<UsableEntity>(), "m_UseableType", UsableEntity.UseableType.UNLOCK_EVERY_TIME);
			Kit.Add<SnapToFace>(panel);
			Kit.Add<EventSender>(panel, ("m_EventsToSend", new List<string> { "PanelHacked" }));
			var markers = new List<GameObject>();
			for (int i = 0; i < 3; i++) { var m = Kit.Go("Marker" + i, panel.transform); m.SetActive(false); markers.Add(m); }
			var done = Kit.Go("Hacked", panel.transform);
			done.SetActive(false);
			Kit.Add<ControlPanel>(panel, ("m_NumberOfTurn", 3), ("m_VisualGOOfTurnCounter", markers), ("m_HackSuccessVisualGO", done),
				("m_InitializeHackingSound", Scenes.Pitcher(panel.transform, "HackStart", "HackStart", 0f, 0.9f, 1.1f)),
				("m_HackingSound", Scenes.Pitcher(panel.transform, "Hack", "Hack", 0f, 0.9f, 1.1f)));

			// The hover plates: the first's icon makes the companion carry the player to the second.
			var hoverB = LabAbilities.Usable("HoverPlateB", section, HoverB, CompanionAbilityController.Ability.WIND_GLIDE, null);
			var hoverA = LabAbilities.Usable("HoverPlateA", section, HoverA, CompanionAbilityController.Ability.WIND_GLIDE, null);
			Kit.Set(hoverA.GetComponent<UseIconButton>(), "m_IconType", UseIconButton.IconType.BIG_JUMP);
			Kit.Set(hoverB.GetComponent<UseIconButton>(), "m_IconType", UseIconButton.IconType.BIG_JUMP);
			var b = Kit.Add<HoverPlate>(hoverB);
			Kit.Add<HoverPlate>(hoverA, ("m_LinkedHoverPlate", b));
			Kit.Set(b, "m_LinkedHoverPlate", hoverA.GetComponent<HoverPlate>());

			// Lava (active while its blocker is closed) with a unit standing in it, and a poisonous plant.
			var lava = Kit.Go("Lava", section, OnTop(Lava) + Vector3.down * 0.9f);
			Kit.Add<NavigationCubeConnector>(lava);
			Kit.Add<FightAndDeathSkill>(lava, ("m_UnitType", FightAndDeathSkill.UnitType.LAVA));
			Kit.Add<BlockerToggler>(lava);
			Kit.Add<LavaEntity>(lava);
			var unit = Kit.Go("Unit", section, OnTop(Lava));
			unit.layer = LayerMask.NameToLayer("Actor");
			Kit.Add<NavigationCubeConnector>(unit);
			Kit.Add<FightAndDeathSkill>(unit, ("m_UnitType", FightAndDeathSkill.UnitType.AI));

			Levels.PoisonPlant(section, Poison);
		}

		public static void Section1()
		{
			var section = Kit.Go("Section1");
			Kit.Add<SnapToGrid>(section);
			Kit.Add<Section>(section, ("m_Index", 1), ("m_VisibleSectionList", new List<int> { 0 }));
			LevelScenes.GridCube(section.transform, new Vector3(10, 0, 1), CheckpointTrigger.Sequence.SECTION_START);
			LevelScenes.GridCube(section.transform, new Vector3(11, 0, 1), CheckpointTrigger.Sequence.SECTION_END_FINISH_LEVEL);
			var center = new Vector3(21, 1, 2);
			LevelScenes.CameraAnchor(section.transform, center, new Vector3(6, 6, 6), new Vector3(0, 14, -10));
		}
	}
}
