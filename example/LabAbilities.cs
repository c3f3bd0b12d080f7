// Host: the lab level "Lab_Abilities" (jobs 12): the companion's keys and abilities, as the editor would have
// saved them on LevelScenes' grid: an elemental-cube shrine (a fireCube key, counted in the HUD), a fire
// brazier that charges the companion with fire, a crafting table, two bushes side by side that burn and
// spread; each usable has its companion use icon (a button over it that calls UseIconButton.ClickMe).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class LabAbilities
	{
		public static readonly Vector3 Shrine = new Vector3(1, 0, 0);
		public static readonly Vector3 Brazier = new Vector3(3, 0, 1);
		public static readonly Vector3 Table = new Vector3(2, 0, 0);
		public static readonly Vector3 Bush = new Vector3(2, 0, 2);
		public static readonly Vector3 Bush2 = new Vector3(1, 0, 2);

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(LevelScenes.Cubes).transform;

			// The shrine: one fireCube (an elemental cube), given once to the companion, then gone.
			var shrine = Usable("CubeShrine", section, Shrine, CompanionAbilityController.Ability.NONE, null);
			Kit.Add<ElementalCube>(shrine);
			Dispenser(shrine, "fireCube", false, 1, true);

			// The brazier: fire for the companion, as often as asked (unlimited stock, exclusive: one element at a time).
			var brazier = Usable("FireBrazier", section, Brazier, CompanionAbilityController.Ability.NONE, null);
			Dispenser(brazier, "fire", true, -1, false);

			// The crafting table: spends fireCubes to unlock the fire ability (its cost is GlobalParameters').
			var table = Usable("CraftingTable", section, Table, CompanionAbilityController.Ability.NONE, "fireCube");
			Kit.Add<CraftingTable>(table, ("m_AbilityToUnlock", CompanionAbilityController.Ability.FIRE));

			Burnable("Bush", section, Bush);
			Burnable("Bush2", section, Bush2);
		}

		// A bush: burnable by fire (its first usable, needing the companion's fire), put out by water (its second).
		public static GameObject Burnable(string name, Transform section, Vector3 grid)
		{
			var go = Usable(name, section, grid, CompanionAbilityController.Ability.FIRE, "fire");
			Kit.Set(go.GetComponent<UsableEntity>(), "m_UseableType", UsableEntity.UseableType.UNLOCK_EVERY_TIME);
			Kit.AddNew<UsableEntity>(go, ("m_AbilityNeededToUse", CompanionAbilityController.Ability.WATER_EXTINGUISH),
				("m_KeysRequirement", new StringIntDictionary { { "water", 1 } }),
				("m_UseableType", UsableEntity.UseableType.UNLOCK_EVERY_TIME));
			Kit.Add<FightAndDeathSkill>(go, ("m_UnitType", FightAndDeathSkill.UnitType.FIRE));
			var fire = Kit.Go("Fire", go.transform);
			Kit.Go("Flames", fire.transform).AddComponent<ParticleSystem>();
			Kit.Add<BurnableEntity>(go, ("m_BurnMaxDuration", 3), ("m_FireFX", Kit.Add<LoopingFXDisabler>(fire)));
			return go;
		}

		// An object on a cube's top with a UsableEntity (ability and one key needed, or none) and its use icon.
		public static GameObject Usable(string name, Transform section, Vector3 grid, CompanionAbilityController.Ability ability, string key)
		{
			var go = Kit.Go(name, section);
			go.transform.position = new Vector3(grid.x * 2, grid.y * 2 + 1.2f, grid.z * 2);
			go.AddComponent<MeshRenderer>();
			Kit.Add<NavigationCubeConnector>(go);
			var keys = new StringIntDictionary();
			if (key != null) keys.Add(key, 1);
			Kit.Add<UsableEntity>(go, ("m_AbilityNeededToUse", ability), ("m_KeysRequirement", keys));
			var icon = Kit.Go("Icon", go.transform, new Vector3(0, 1.5f, 0));
			icon.AddComponent<Image>();
			var button = icon.AddComponent<Button>();
			var useIcon = Kit.Add<UseIconButton>(go, ("m_IconType", UseIconButton.IconType.COMPANION), ("m_Icon", icon));
			button.onClick.AddListener(useIcon.ClickMe);
			return go;
		}

		public static LockKeyDispenser Dispenser(GameObject go, string key, bool exclusive, int stock, bool destroyOnOutOfStock)
		{
			var quantity = new LockKeyDispenser.Quantity { IsExclusive = exclusive, QuantityDispensedOnUse = 1, QuantityInStock = stock };
			return Kit.Add<LockKeyDispenser>(go, ("m_KeysDispensedOnUse", new StringQuantityDictionary { { key, quantity } }),
				("m_DestroyOnOutOfStock", destroyOnOutOfStock), ("m_isDispensingToEmptyHandsOnly", false));
		}
	}
}
