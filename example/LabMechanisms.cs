// Host: the lab of job 9 (plates, switches and the mechanisms that listen to them), one section as the editor
// would have saved it. Grid (x east-west on the screen, z rows): ground x = 0..4, z = 0..2, the player on
// (0,0,1), the companion on (0,0,0).
//   (1,0,1) a pressure plate sending "PlateA"; the Gate between (2,0,1) and (3,0,1) listens to it (all events,
//           cancelled by the second reception, as for a plate: press opens, release does not close), then closes
//           again after its turns, its path links blocked meanwhile;
//   (0,0,2) switch A sending "SwitchA": the lamp's EntityEnabler, switch B's PowerEntity, the turntable's
//           RotatableEntity (on (4,0,0)) and the bars' BlockerToggler (top of (4,0,2), open for 4 turns) listen;
//   (1,0,2) switch B sending "SwitchB", usable only while its PowerEntity is on; the banner's EntityEnabler waits
//           for SwitchA then SwitchB in that order;
//   (2,0,0) a bog, active from the start, that holds the player for a turn;
//   (5,0,1) a moving platform (its PathRoot: (5,0,1) -> (5,0,3)) whose own plate "Ride" moves it one node;
//   (1,0,0) a well that charges the companion with water, (4,0,1) the vines bridge's seed: watered through its
//           use icon, it makes the top of (3,0,3) (the bridge, not reachable until then) reachable.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class LabMechanisms
	{
		public static readonly Vector3 Plate = new Vector3(1, 0, 1);
		public static readonly Vector3 SwitchA = new Vector3(0, 0, 2);
		public static readonly Vector3 SwitchB = new Vector3(1, 0, 2);
		public static readonly Vector3 Bog = new Vector3(2, 0, 0);
		public static readonly Vector3 Bars = new Vector3(4, 0, 2);
		public static readonly Vector3 Turntable = new Vector3(4, 0, 0);
		public static readonly Vector3 PlatformStart = new Vector3(5, 0, 1);
		public static readonly Vector3 PlatformEnd = new Vector3(5, 0, 3);
		public static readonly Vector3 Well = new Vector3(1, 0, 0);
		public static readonly Vector3 Seed = new Vector3(4, 0, 1);
		public static readonly Vector3 Bridge = new Vector3(3, 0, 3);

		static Vector3 World(Vector3 g) { return new Vector3(g.x * 2, g.y * 2, g.z * 2); }
		static Vector3 OnTop(Vector3 g) { return World(g) + Vector3.up; }

		public static void Section0()
		{
			var cubes = new List<Vector3>();
			for (int x = 0; x < 5; x++) for (int z = 0; z < 3; z++) cubes.Add(new Vector3(x, 0, z));
			cubes.Add(Bridge);
			var section = LevelScenes.BuildSection(cubes).transform;
			NavigationCube Cube(Vector3 g) => section.Find("Cube_" + g.x + "_" + g.y + "_" + g.z).GetComponent<NavigationCube>();

			// The camera anchor's volume covers the platform's path too; its point sees the grid from x = 0 to 5.
			LevelScenes.MoveCameraAnchor(section, new Vector3(5, 1, 3), new Vector3(24, 10, 20), new Vector3(0, 18, -13));

			var gateCtrl = GateController();

			// ---- the plate and the gate it opens
			Trigger("PlateA", section, Plate, TriggerController.TriggerType.TRIGGER_PLATE, "PlateA");
			var gate = Kit.Go("Gate", section, World(new Vector3(2.5f, 0, 1)) + Vector3.up);
			var anim = gate.AddComponent<Animator>();
			anim.runtimeAnimatorController = gateCtrl;
			var blocking = Kit.Add<BlockingEntity>(gate, ("m_BlockingType", BlockingEntity.BlockingType.BLOCK_TILE | BlockingEntity.BlockingType.BLOCK_LINE_OF_SIGHT),
				("m_BlockingDirection", BlockingEntity.BlockingDirection.AXE_NONE));
			Listener(gate, true, true, false, "PlateA");
			var links = new CubeDirectionDictionary();
			links[Cube(new Vector3(2, 0, 1))] = new DirectionDirectionDictionary { { NavigationCube.Direction.UP, NavigationCube.Direction.NORTH } };
			links[Cube(new Vector3(3, 0, 1))] = new DirectionDirectionDictionary { { NavigationCube.Direction.UP, NavigationCube.Direction.SOUTH } };
			Kit.Add<Gate>(gate, ("m_GateAnimator", anim), ("m_NumberOfTurnBeforeBeingClosedAgain", 3), ("m_BlockingEntities", new[] { blocking }),
				("m_ActivablePathLinks", links), ("m_RotatedPathLinks", links));

			// ---- switch A and its listeners
			Switch("SwitchA", section, SwitchA, "SwitchA");
			var lamp = Kit.Go("Lamp", section, World(new Vector3(0, 1, 3)));
			lamp.AddComponent<MeshRenderer>();
			var lampEnabler = Kit.Go("LampEnabler", section);
			Listener(lampEnabler, false, false, false, "SwitchA");
			Kit.Add<EntityEnabler>(lampEnabler, ("m_GameObjectToToggle", lamp));

			var turntable = Kit.Go("Turntable", section, OnTop(Turntable));
			turntable.AddComponent<MeshRenderer>();
			Kit.Add<NavigationCubeConnector>(turntable);
			Kit.Add<LaserPathMonitor>(turntable);
			Listener(turntable, false, false, false, "SwitchA");
			Kit.Add<RotatableEntity>(turntable, ("m_TurnSpeed", 90f), ("m_QuarterTurnCount", 1), ("m_ToggleRotationDirectionEveryTime", false));

			var bars = Kit.Go("Bars", section, OnTop(Bars));
			var barsAnim = bars.AddComponent<Animator>();
			barsAnim.runtimeAnimatorController = gateCtrl;
			Kit.Add<BlockingEntity>(bars, ("m_BlockingType", BlockingEntity.BlockingType.BLOCK_TILE));
			Listener(bars, false, false, false, "SwitchA");
			Kit.Add<BlockerToggler>(bars, ("m_BlockerAnimator", barsAnim), ("m_NumberOfTurnBeforeBeingClosedAgain", 4),
				("m_ActivableFaces", new List<NavigationCube.Face> { new NavigationCube.Face(Cube(Bars), NavigationCube.Direction.UP) }));

			// ---- switch B, powered by switch A; the banner wants SwitchA then SwitchB
			var b = Switch("SwitchB", section, SwitchB, "SwitchB");
			var power = Kit.Go("Power", b.transform);
			var on = Kit.Go("PowerOn", power.transform);
			var off = Kit.Go("PowerOff", power.transform);
			Listener(power, false, false, false, "SwitchA");
			Kit.Add<PowerEntity>(power, ("m_PowerOnVFX", on), ("m_PowerOffVFX", off), ("m_IsPowerOn", false));
			var banner = Kit.Go("Banner", section, World(new Vector3(1, 1, 3)));
			banner.AddComponent<MeshRenderer>();
			banner.SetActive(false);
			var bannerEnabler = Kit.Go("BannerEnabler", section);
			Listener(bannerEnabler, true, false, true, "SwitchA", "SwitchB");
			Kit.Add<EntityEnabler>(bannerEnabler, ("m_GameObjectToToggle", banner));

			// ---- the bog
			var bog = Trigger("Bog", section, Bog, TriggerController.TriggerType.ON_ENTER_ONLY);
			var bogAnim = bog.AddComponent<Animator>();
			bogAnim.runtimeAnimatorController = Controller("Bog", "Idle", "Growing", "Catching", "UnCatching");
			Kit.Add<UsableEntity>(bog, ("m_AbilityNeededToUse", CompanionAbilityController.Ability.WATER_GROW));
			Kit.Add<global::Bog>(bog, ("m_ActivateOnStart", true), ("m_Animator", bogAnim));

			// ---- the well (water for the companion) and the vines bridge's seed, each with its companion use icon
			LabAbilities.Dispenser(LabAbilities.Usable("Well", section, Well, CompanionAbilityController.Ability.NONE, null), "water", true, -1, false);
			var seed = LabAbilities.Usable("VinesSeed", section, Seed, CompanionAbilityController.Ability.WATER_GROW, "water");
			Kit.Add<CollapsableEntity>(seed);
			var seedGfx = Kit.Go("Seed", seed.transform);
			var vines = seed.AddComponent<Animator>();
			vines.runtimeAnimatorController = Controller("VinesBridge", "Inactive", "Growing", "Collapsing", "CollapseBridge");
			Kit.Add<VinesBridge>(seed, ("m_SeedGFX", seedGfx), ("m_AnimatorController", vines),
				("m_ActivableFaces", new List<NavigationCube.Face> { new NavigationCube.Face(Cube(Bridge), NavigationCube.Direction.UP) }));

			// ---- the moving platform and its path
			var path = Kit.Go("PlatformPath", section);
			Kit.Add<PathRoot>(path, ("m_Type", PathRoot.PathType.PLATFORM), ("m_Wrap", PathRoot.PathWrap.PINGPONG));
			Kit.Add<PathNode>(Kit.Go("Node0", path.transform, World(PlatformStart)));
			Kit.Add<PathNode>(Kit.Go("Node1", path.transform, World(PlatformEnd)));
			var platform = Kit.Go("Platform", section, World(PlatformStart));
			Kit.Add<LaserPathMonitor>(platform);
			Listener(platform, true, true, false, "Ride");
			Kit.Add<MovingPlatform>(platform, ("m_MovingPath", path.GetComponent<PathRoot>()), ("m_ActionOnEvent", MovingPlatform.ActionType.MOVE_IMMEDIATELY), ("m_MoveSpeed", 2f));
			var pcube = Kit.Go("PlatformCube", platform.transform);
			pcube.layer = LayerMask.NameToLayer("Tile");
			pcube.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
			Kit.Add<NavigationCube>(pcube);
			Kit.Add<InTilePositioning>(pcube);
			Trigger("RidePlate", platform.transform, Vector3.zero, TriggerController.TriggerType.TRIGGER_PLATE, "Ride").transform.localPosition = Vector3.up;
		}

		// An EventListener with its rules, listening to the events named.
		internal static EventListener Listener(GameObject go, bool all, bool cancelOnSecond, bool ordered, params string[] events)
		{
			return Kit.Add<EventListener>(go, ("m_AreAllEventsRequired", all), ("m_ShouldCancelEventIfReceivedASecondTime", cancelOnSecond),
				("m_IsReceivingOrderRequired", ordered), ("m_EventsToListen", events.ToList()));
		}

		// A trigger on the top face of a cube (the player's tag triggers it), with its trigger volume and, if events
		// are named, the EventSender that sends them.
		static GameObject Trigger(string name, Transform parent, Vector3 grid, TriggerController.TriggerType type, params string[] events)
		{
			var go = Kit.Go(name, parent, OnTop(grid));
			var box = go.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1.6f, 0.2f, 1.6f);
			Kit.Add<NavigationCubeConnector>(go);
			if (events.Length > 0) Kit.Add<EventSender>(go, ("m_EventsToSend", events.ToList()));
			Kit.Add<TriggerController>(go, ("m_Type", type), ("m_TagOfTriggerer", new List<string> { "Player" }));
			return go;
		}

		// A lever used from its own tile: UsableEntity (open, usable at will), its EventSender and SwitchEntity.
		internal static GameObject Switch(string name, Transform parent, Vector3 grid, string evt)
		{
			var go = Kit.Go(name, parent, OnTop(grid));
			Kit.Add<NavigationCubeConnector>(go);
			Kit.Add<UsableEntity>(go, ("m_UserLocation", UsableEntity.CallerLocation.SAME_TILE), ("m_UseableMode", UsableEntity.UseableMode.USE),
				("m_UseableType", UsableEntity.UseableType.UNLOCK_AND_USE), ("m_IsLocked", false));
			Kit.Add<EventSender>(go, ("m_EventsToSend", new List<string> { evt }));
			Kit.Add<SwitchEntity>(go, ("m_Shape", SwitchEntity.Shape.LEVER));
			return go;
		}

		// The gate's (and the bars') animator: open, closed and about to close, a second each.
		static RuntimeAnimatorController GateController()
		{
			var c = EngineHost.CreateController("Gate");
			EngineHost.DefineState(c, "Gate_Closed", 1f, null, true);
			EngineHost.DefineState(c, "Gate_Open", 1f, null, true);
			EngineHost.DefineState(c, "Gate_AboutToClose", 1f);
			EngineHost.HoldAtEnd(c, "Gate_Open");
			EngineHost.SetDefaultState(c, "Gate_Closed");
			return c;
		}

		// A controller of one-second states, the first one looping and the default.
		static RuntimeAnimatorController Controller(string name, params string[] states)
		{
			var c = EngineHost.CreateController(name);
			foreach (var s in states)
				EngineHost.DefineState(c, s, 1f, null, s == states[0]);
			EngineHost.SetDefaultState(c, states[0]);
			return c;
		}
	}
}
