// Host: the lab level "Lab_Sections" (jobs 6 and 14: the entities of a section that is off at level start, and the
// sections seen from the current one), as the editor would have saved it. Section 0: LevelScenes' grid, section 1
// visible from it; a rock saved hidden (inactive) on top of (2,0,1); its exit cube (4,0,1) ends the section.
// Section 1: a strip x = 10..12 at z = 1, its start (10,0,1) first; on top of (11,0,1) a plate sending
// "Section1Plate", which the lamp's EntityEnabler (lamp off at start) listens to.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class LabSections
	{
		public static readonly Vector3 Rock = new Vector3(2, 0, 1), Exit = new Vector3(4, 0, 1), Plate = new Vector3(11, 0, 1);

		static Vector3 OnTop(Vector3 g) { return new Vector3(g.x * 2, g.y * 2 + 1, g.z * 2); }

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(LevelScenes.Cubes);
			Kit.Set(section.GetComponent<Section>(), "m_VisibleSectionList", new List<int> { 1 });
			LevelScenes.GridCube(section.transform, Exit, CheckpointTrigger.Sequence.SECTION_END_FINISH_LEVEL);
			var rock = Kit.Go("Rock", section.transform, OnTop(Rock));
			rock.AddComponent<MeshRenderer>();
			Kit.Add<NavigationCubeConnector>(rock);
			Kit.Add<BlockingEntity>(rock, ("m_BlockingType", BlockingEntity.BlockingType.BLOCK_TILE));
			rock.SetActive(false);
		}

		public static void Section1()
		{
			var section = Levels.Strip(1, 3, CheckpointTrigger.Sequence.NONE).gameObject;

			var plate = Kit.Go("Plate", section.transform, OnTop(Plate));
			var box = plate.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1.6f, 0.2f, 1.6f);
			Kit.Add<NavigationCubeConnector>(plate);
			Kit.Add<EventSender>(plate, ("m_EventsToSend", new List<string> { "Section1Plate" }));
			Kit.Add<TriggerController>(plate, ("m_Type", TriggerController.TriggerType.ON_ENTER_ONLY), ("m_TagOfTriggerer", new List<string> { "Player" }));

			var lamp = Kit.Go("Lamp", section.transform, new Vector3(24, 2, 4));
			lamp.AddComponent<MeshRenderer>();
			lamp.SetActive(false);
			var enabler = Kit.Go("LampEnabler", section.transform);
			Kit.Add<EventListener>(enabler, ("m_EventsToListen", new List<string> { "Section1Plate" }));
			Kit.Add<EntityEnabler>(enabler, ("m_GameObjectToToggle", lamp));
		}
	}
}
