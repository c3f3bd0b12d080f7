// Host: the lab level "Lab_Elements" (job 12): the companion's elements on their targets, as the editor would
// have saved them on LevelScenes' grid: springs that charge the companion with water, earth, void and wind
// (exclusive: one element at a time); a bush that burns from the start (fire, then water usables); a golem
// that earth petrifies for two turns (its stone double beside it); a shade that void shoots (the companion's
// bullet, its explosion FX not looping); a wind totem (its wind off until the companion's wind wakes it)
// on the cube by the start, blowing along column x = 1 toward +z (its user stands on its cube).
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class LabElements
	{
		public static readonly Vector3 WaterSpring = new Vector3(1, 0, 0), Bush = new Vector3(2, 0, 0);
		public static readonly Vector3 EarthSpring = new Vector3(3, 1, 0), Golem = new Vector3(2, 0, 1);
		public static readonly Vector3 VoidSpring = new Vector3(3, 0, 1), Shade = new Vector3(1, 0, 4);
		public static readonly Vector3 WindSpring = new Vector3(3, 1, 4), Totem = new Vector3(1, 0, 1);

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(LevelScenes.Cubes).transform;

			foreach (var (name, grid, key) in new[] { ("WaterSpring", WaterSpring, "water"), ("EarthSpring", EarthSpring, "earth"),
				("VoidSpring", VoidSpring, "void"), ("WindSpring", WindSpring, "wind") })
				LabAbilities.Dispenser(LabAbilities.Usable(name, section, grid, CompanionAbilityController.Ability.NONE, null), key, true, -1, false);

			// The bush burns from the start, without end, and does not spread.
			var bush = LabAbilities.Burnable("Bush", section, Bush);
			Kit.Set(bush.GetComponent<BurnableEntity>(), "m_State", BurnableEntity.State.BURNING);
			Kit.Set(bush.GetComponent<BurnableEntity>(), "m_BurnMaxDuration", -1);
			Kit.Set(bush.GetComponent<BurnableEntity>(), "m_DoesInteractWithOtherBurnables", false);

			// The golem: petrified by earth for two turns; its stone double shows the turns left.
			var golem = Enemy("Golem", section, Golem, CompanionAbilityController.Ability.EARTH_PETRIFY, "earth");
			var stone = Kit.Go("Golem_Stone", section, golem.transform.position);
			Model(stone.transform);
			var timer = Kit.Go("UI_Timer_Frame", stone.transform);
			for (int i = 1; i <= 2; i++) Kit.Go("UI_Number_" + i, timer.transform);
			Kit.Add<PetrifiedEntity>(stone);
			Kit.Add<PetrifieableEntity>(golem, ("m_PetrifiedEntity", stone.GetComponent<PetrifiedEntity>()), ("m_HowManyTurnsPetrified", 2));

			// The shade: void shoots it.
			var shade = Enemy("Shade", section, Shade, CompanionAbilityController.Ability.VOID_SHOOT, "void");
			Kit.Add<ShootableByCompanion>(shade);

			// The companion's void bullet (a trigger that flies to the target), its flight and explosion FX.
			var companion = section.Find("Companion");
			var bullet = Kit.Go("VoidBullet", companion, Vector3.zero);
			bullet.AddComponent<BoxCollider>().isTrigger = true;
			var flight = Kit.Go("BulletFX", bullet.transform);
			flight.AddComponent<ParticleSystem>();
			var explosion = Kit.Go("ExplosionFX", bullet.transform);
			Kit.Add<ParticleSystem>(explosion, ("m_Looping", false), ("m_Duration", 0.5f), ("m_StartLifetime", 0.5f));
			var shot = Kit.Add<VoidShootBullet>(bullet, ("m_BulletVFX", flight), ("m_ExplosionVFX", explosion), ("m_BulletSpeed", 10f));
			Kit.Set(companion.GetComponent<CompanionEntity>(), "m_VoidShootBullet", shot);

			// The wind totem: wind used on it (from its own cube) wakes its wind, which blows toward +z over two cubes.
			var totem = LabAbilities.Usable("WindTotem", section, Totem, CompanionAbilityController.Ability.WIND_BLOW, "wind");
			Kit.Set(totem.GetComponent<UsableEntity>(), "m_UserLocation", UsableEntity.CallerLocation.SAME_TILE);
			Kit.Add<FightAndDeathSkill>(totem, ("m_UnitType", FightAndDeathSkill.UnitType.NONE));
			Kit.Add<FallingEntity>(totem);
			Kit.Add<MoveableByWind>(totem, ("m_WindResistance", 10));
			var wind = Kit.Go("Wind", totem.transform, Vector3.zero);
			wind.transform.rotation = Quaternion.LookRotation(Vector3.forward);
			Kit.Add<WindSource>(wind, ("m_Range", 2), ("m_Force", 2), ("m_IsBlowing", false));
		}

		// An enemy standing on its cube (an AI unit, tagged Enemy) that the companion's element is used on.
		static GameObject Enemy(string name, Transform section, Vector3 grid, CompanionAbilityController.Ability ability, string key)
		{
			var e = LabAbilities.Usable(name, section, grid, ability, key);
			e.tag = "Enemy";
			e.layer = LayerMask.NameToLayer("Actor");
			e.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
			var model = Model(e.transform);
			Kit.Add<FightAndDeathSkill>(e, ("m_UnitType", FightAndDeathSkill.UnitType.AI), ("m_GameObjectToDisableOnDeath", model));
			return e;
		}

		static GameObject Model(Transform parent)
		{
			var model = Kit.Go("Model", parent);
			model.AddComponent<MeshRenderer>();
			var c = EngineHost.CreateController("Idle");
			EngineHost.DefineState(c, "idle", 1f, null, true);
			model.AddComponent<Animator>().runtimeAnimatorController = c;
			return model;
		}
	}
}
