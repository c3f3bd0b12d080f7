// Host: the levels in TimelineManager's list, each with its sections as the editor saved them in the level's
// main scene: section 0 is LevelScenes' grid (player and companion on its start) with an exit cube that ends
// it; section 1 a short strip of cubes off to the side (W01_L01 keeps section 0 and its art in view from it).
// Also the loading screen's background per world.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class Levels
	{
		// A level: its name ("W<world>_L<level>", as TimelineManager reads the world from it) and the builders of
		// its sections (each makes one Section root in the main scene).
		public class Level
		{
			public string Name;
			public System.Action[] Sections;
		}

		public static readonly Level[] All =
		{
			new Level { Name = "W01_L01", Sections = new System.Action[] { FirstSection, () => { Kit.Set(Strip(1, 3).GetComponent<Section>(), "m_VisibleSectionList", new List<int> { 0 }); PoisonPlant(1, Poison); } } },
			new Level { Name = "W01_L02", Sections = new System.Action[] { FirstSection, () => Strip(1, 4) } },
			new Level { Name = "W02_L01", Sections = new System.Action[] { FirstSection, () => Strip(1, 3) } },
		};

		// Levels that are not in TimelineManager's list: each shows one job's mechanics, started on its own
		// (GameManager's standalone-level mode): `dotnet run --project example -- <Name>`. Section 0 holds the
		// player and the companion (LevelScenes.BuildSection).
		public static readonly Level[] Labs =
		{
			new Level { Name = "Lab_Lasers", Sections = new System.Action[] { LabLasers.Section0, LabLasers.Section1 } },
			new Level { Name = "Lab_Abilities", Sections = new System.Action[] { LabAbilities.Section0 } },
			new Level { Name = "Lab_Water", Sections = new System.Action[] { LabWater.Section0 } },
			new Level { Name = "Lab_Enemies", Sections = new System.Action[] { LabEnemies.Section0 } },
			new Level { Name = "Lab_Cinematics", Sections = new System.Action[] { LabCinematics.Section0, LabCinematics.Section1 } },
			new Level { Name = "Lab_Sound", Sections = new System.Action[] { ArtPieces.SoundSection0 } },
			new Level { Name = "Lab_Mechanisms", Sections = new System.Action[] { LabMechanisms.Section0 } },
			new Level { Name = "Lab_Push", Sections = new System.Action[] { LabPush.Section0 } },
			new Level { Name = "Lab_Elements", Sections = new System.Action[] { LabElements.Section0 } },
			new Level { Name = "Lab_Companion", Sections = new System.Action[] { LabCompanion.Section0, LabCompanion.Section1 } },
			new Level { Name = "Lab_Sections", Sections = new System.Action[] { LabSections.Section0, LabSections.Section1 } },
		};

		public static List<string> Names() { return All.Select(l => l.Name).ToList(); }

		// ExplorationItemManager.m_ItemsPlacedPerLevel, in the order of the level list: what CollectibleSection places.
		public static List<ExplorationItemManager.ItemsCount> ItemsPlaced()
		{
			return All.Select(l => CollectibleSection.ItemsPlaced(l.Name)).ToList();
		}

		// Where the exit of section 0 is (beside LevelScenes' grid), and where section 1 starts (grid x).
		public static readonly Vector3 Exit = new Vector3(4, 0, 1);
		public const int StripX = 10;

		public static void BuildSections(string level)
		{
			foreach (var build in All.Concat(Labs).First(l => l.Name == level).Sections) build();
			CollectibleSection.Build(level, GameObject.Find("Section0").transform);
		}

		// W01_L01's hazard: a poisonous plant on a cube beside section 1's strip (next to its middle cube, away
		// from the camera, off the walk along the strip); stepping onto it kills the player.
		public static readonly Vector3 Poison = new Vector3(StripX + 1, 0, 2);

		static void PoisonPlant(int index, Vector3 g)
		{
			var section = GameObject.Find("Section" + index).transform;
			LevelScenes.GridCube(section, g);
			PoisonPlant(section, g);
		}

		// A poisonous plant on the top of the section's cube g.
		public static void PoisonPlant(Transform section, Vector3 g)
		{
			var plant = Kit.Go("PoisonPlant", section, new Vector3(g.x * 2, g.y * 2 + 1, g.z * 2));
			plant.AddComponent<BoxCollider>().size = new Vector3(1, 1, 1);
			Kit.Add<NavigationCubeConnector>(plant);
			Kit.Add<FightAndDeathSkill>(plant, ("m_UnitType", FightAndDeathSkill.UnitType.POISONOUS_ORGANIC));
			Kit.Add<MoveableByWind>(plant);
			Kit.Add<PoisonousOrganicEntity>(plant);
		}

		// The loading screen's background for each world (Resources "LoadingScreenBackgrounds/World<N>"; the home page's load asks for
		// World0): blank placeholders.
		public static void RegisterResources()
		{
			foreach (int world in All.Select(l => l.Name).Append("HomePage").Select(n => TimelineManager.GetWorldIndexFromLevelName(n, 0)).Distinct())
			{
				var sprite = Kit.New<Sprite>("World" + world);
				EngineHost.RegisterResource("LoadingScreenBackgrounds/World" + world, sprite);
			}
		}

		// The HUD's rate-us panel (hidden until TimelineManager shows it): its three buttons call RateUs.
		public static GameObject BuildRateUs(Transform hud)
		{
			var go = Kit.Ui("RateUs", hud);
			go.SetActive(false);
			var rate = go.AddComponent<RateUs>();
			Scenes.Label("Message", go.transform, "UI_RateUs_Message", true);
			Scenes.Btn("Rate", go.transform, "UI_RateUs", rate, "Rate");
			Scenes.Btn("NotNow", go.transform, "UI_NotNow", rate, "NotNow");
			Scenes.Btn("Never", go.transform, "UI_Never", rate, "Never");
			return go;
		}

		// LevelScenes' grid section, and the cube beside it whose checkpoint ends the section.
		static void FirstSection()
		{
			LevelScenes.BuildSection();
			var section = GameObject.Find("Section0");
			LevelScenes.GridCube(section.transform, Exit, CheckpointTrigger.Sequence.SECTION_END_FINISH_LEVEL);
		}

		// Section `index`: a row of `length` cubes at grid x = StripX.., z = 1; the first is its start, the last its end.
		internal static Transform Strip(int index, int length, CheckpointTrigger.Sequence end = CheckpointTrigger.Sequence.SECTION_END_FINISH_LEVEL)
		{
			var section = Kit.Go("Section" + index);
			Kit.Add<SnapToGrid>(section);
			Kit.Add<Section>(section, ("m_Index", index), ("m_VisibleSectionList", new List<int>()));
			for (int i = 0; i < length; i++)
				LevelScenes.GridCube(section.transform, new Vector3(StripX + i, 0, 1),
					i == 0 ? CheckpointTrigger.Sequence.SECTION_START : i == length - 1 ? end : CheckpointTrigger.Sequence.NONE);

			// The camera anchor: its volume covers the strip, its point is where the camera sits.
			var center = new Vector3((StripX + (length - 1) / 2f) * 2, 1, 2);
			LevelScenes.CameraAnchor(section.transform, center, new Vector3(length * 2 + 2, 6, 6), new Vector3(0, 14, -10));
			return section.transform;
		}
	}
}
