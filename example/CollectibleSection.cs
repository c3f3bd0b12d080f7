// Host: the exploration items as the editor saved them: the ExplorationItemData assets (the memories under
// Resources "Memories", a gem beside them), the items placed in a level's section (a memory on a cube, a gem
// behind burnable lianas that GodInteractableWrapper guards, with a fire brazier for the companion), and the
// HUD's item text and anchor.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class CollectibleSection
	{
		// The memory assets, in Resources "Memories" (made again after each EngineHost.Reset()).
		static ExplorationItemData s_ForestMemory, s_MountainMemory, s_LianasGem;

		// Where the items sit in section 0 (grid points on the cubes' tops), and the brazier that gives the
		// companion the fire that burns the lianas.
		public static readonly Vector3 MemoryCube = new Vector3(2, 0, 2);
		public static readonly Vector3 LianasCube = new Vector3(0, 0, 2);
		public static readonly Vector3 BrazierCube = new Vector3(0, 0, 0);

		public static void RegisterResources()
		{
			s_ForestMemory = Data("Memory_Forest", ExplorationItemData.ExplorationItemDataType.MEMORY_FRAGMENT, "MEM_FOREST");
			s_MountainMemory = Data("Memory_Mountain", ExplorationItemData.ExplorationItemDataType.MEMORY_FRAGMENT, "MEM_MOUNTAIN");
			s_LianasGem = Data("Gem_Lianas", ExplorationItemData.ExplorationItemDataType.GEM, "GEM_LIANAS");
			EngineHost.RegisterResource("Memories/" + s_ForestMemory.name, s_ForestMemory);
			EngineHost.RegisterResource("Memories/" + s_MountainMemory.name, s_MountainMemory);
		}

		// An item asset: its type, localized name and description (keys <loc>_NAME, <loc>_DESC), and the model
		// shown in the HUD and the memories gallery (it turns while selected there).
		static ExplorationItemData Data(string name, ExplorationItemData.ExplorationItemDataType type, string loc)
		{
			var data = Kit.New<ExplorationItemData>(name);
			var model = EngineHost.CreatePrefab(name + "Model", go =>
			{
				go.AddComponent<MeshRenderer>();
				Kit.Add<RotateObjectOverTime>(go).enabled = false;
			});
			Kit.Set(data, "m_ExplorationItemRepresentation", model);
			Kit.Set(data, "m_Type", type);
			Kit.Set(data, "m_ItemName", new LocalizedString(loc + "_NAME"));
			Kit.Set(data, "m_Description", new LocalizedString(loc + "_DESC"));
			return data;
		}

		// The collectibles of a level's section 0: the forest memory and the gem behind lianas in W01_L01, the
		// mountain memory in W02_L01.
		static ExplorationItemData[] Items(string level)
		{
			if (level == "W01_L01") return new[] { s_ForestMemory, s_LianasGem };
			return level == "W02_L01" ? new[] { s_MountainMemory } : new ExplorationItemData[0];
		}

		// ExplorationItemManager's count of the items placed in a level, from the items that Build places there.
		public static ExplorationItemManager.ItemsCount ItemsPlaced(string level)
		{
			var types = Items(level).Select(d => d.Type).ToList();
			return new ExplorationItemManager.ItemsCount { Gems = types.Count(t => t == ExplorationItemData.ExplorationItemDataType.GEM),
				MemoryFragments = types.Count(t => t == ExplorationItemData.ExplorationItemDataType.MEMORY_FRAGMENT) };
		}

		public static void Build(string level, Transform section)
		{
			foreach (var data in Items(level))
				if (data == s_LianasGem) LianasGem(section);
				else Item(data.name, section, MemoryCube, data, null);
		}

		// The gem sits behind lianas: burnable by the companion's fire (taken at the brazier), they burn out after
		// a turn and their fight skill then hides their vines, the cover the wrapper watches.
		static void LianasGem(Transform section)
		{
			var thicket = Kit.Go("LianasHideout", section);
			var lianas = LabAbilities.Burnable("Lianas", thicket.transform, LianasCube);
			Kit.Set(lianas.GetComponent<BurnableEntity>(), "m_BurnMaxDuration", 1);
			Kit.Set(lianas.GetComponent<BurnableEntity>(), "m_DoesInteractWithOtherBurnables", false);
			var vines = Kit.Go("Vines", lianas.transform);
			vines.AddComponent<MeshRenderer>();
			Kit.Set(lianas.GetComponent<FightAndDeathSkill>(), "m_GameObjectToDisableOnDeath", vines);
			Item("Gem_Lianas", thicket.transform, LianasCube, s_LianasGem, Kit.Add<GodInteractableWrapper>(thicket, ("m_Cover", vines)));
			LabAbilities.Dispenser(LabAbilities.Usable("FireBrazier", section, BrazierCube, CompanionAbilityController.Ability.NONE, null), "fire", true, -1, false);
		}

		static Vector3 OnTop(Vector3 grid) { return new Vector3(grid.x * 2, grid.y * 2 + 1.5f, grid.z * 2); }

		// An item on a cube's top: a tap collider (OnMouseUpAsButton), its mesh, and ExplorationItem.
		static void Item(string name, Transform parent, Vector3 grid, ExplorationItemData data, GodInteractableWrapper cover)
		{
			var go = Kit.Go(name, parent);
			go.transform.position = OnTop(grid);
			go.AddComponent<BoxCollider>().size = Vector3.one;
			Kit.Go("Mesh", go.transform).AddComponent<MeshRenderer>();
			Kit.Add<ExplorationItem>(go, ("m_ExplorationItemData", data), ("m_HidingContainer", cover), ("m_VerticalOffset", 0.5f));
		}

		// The HUD's item text (name and description, faded in and out by its Animator) and the anchor the
		// item's model is shown at; added to HUD.m_UIDictionary.
		public static void AddHUDElements(Transform hud, StringGameObjectDictionary ui)
		{
			var container = Kit.Go("ExplorationItemText", hud);
			var c = EngineHost.CreateController("ExplorationItemText");
			EngineHost.DefineState(c, "Hidden", 1f, null, true);
			EngineHost.DefineState(c, "ExplorationItemTextFadeIn", 0.5f);
			EngineHost.HoldAtEnd(c, "ExplorationItemTextFadeIn");
			EngineHost.DefineState(c, "ExplorationItemTextFadeOut", 0.5f);
			EngineHost.SetDefaultState(c, "Hidden");
			container.AddComponent<Animator>().runtimeAnimatorController = c;
			var name = Kit.Go("Name", container.transform).AddComponent<Text>();
			name.font = Scenes.TitleFont;
			name.fontSize = 40;
			var desc = Kit.Go("Description", container.transform).AddComponent<Text>();
			desc.font = Scenes.MainFont;
			desc.fontSize = 24;
			ui["explorationItemTextContainer"] = container;
			ui["explorationItemName"] = name.gameObject;
			ui["explorationItemDescription"] = desc.gameObject;
			ui["explorationItemAnchor"] = Kit.Go("ExplorationItemAnchor", hud);
		}
	}
}
