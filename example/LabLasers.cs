// Host: the lasers lab (job 10), a level outside the timeline, as the editor would have saved it. One section on a
// floor of 8 x 6 cubes (grid x 0..7, z 0..5). Source A (tapped on) shoots north (+x) along z = 4 through a tunnel
// (2,0,4) to a turnable mirror (4,0,4) that sends it down (-z) the column x = 4 into a convergence crystal (4,0,1);
// source B (2,0,1), tapped on, shoots into the crystal from its back. The crystal shoots one beam on (+x) to a
// receiver (7,0,1) that needs power 2: its event switches source C (6,0,3) on, whose beam (+z) reaches a leak
// (6,0,5) that restarts the section, and turns the tripwire (1,0,0) off. A block (3,0,2) can be pushed (south) into
// source B's beam. The laser boss walks a path along z = 0, its beam aimed down at the tiles. Behind the mirror, an exit
// receiver (4,0,5) without an event sender ends the section (its LevelSectionEnder) once the turned mirror sends A's
// beam into it. Section 1 is a row of three cubes at z = 8.
using System.Collections.Generic;
using UnityEngine;
using VolumetricLines;

namespace Host
{
	public static class LabLasers
	{
		public const string PowerEvent = "Lab_Lasers_Power";
		public static readonly Vector3 SourceA = new Vector3(0, 0, 4), Tunnel = new Vector3(2, 0, 4), Mirror = new Vector3(4, 0, 4),
			Crystal = new Vector3(4, 0, 1), SourceB = new Vector3(2, 0, 1), Receiver = new Vector3(7, 0, 1),
			SourceC = new Vector3(6, 0, 3), Leak = new Vector3(6, 0, 5), Tripwire = new Vector3(1, 0, 0), Block = new Vector3(3, 0, 2),
			ExitReceiver = new Vector3(4, 0, 5);

		static readonly Quaternion North = Quaternion.Euler(0, 90, 0);	// forward +x
		static readonly Quaternion West = Quaternion.identity;			// forward +z

		public static void Section0()
		{
			var cubes = new List<Vector3>();
			for (int x = 0; x < 8; x++) for (int z = 0; z < 6; z++) cubes.Add(new Vector3(x, 0, z));
			var section = LevelScenes.BuildSection(cubes).transform;

			// The camera anchor covers the larger floor.
			LevelScenes.MoveCameraAnchor(section, new Vector3(7, 1, 5), new Vector3(18, 8, 14), new Vector3(0, 22, -16));

			var beam = BeamPrefab();
			Source("LaserSourceA", section, SourceA, North, beam, null);
			Source("LaserSourceB", section, SourceB, North, beam, null);
			Source("LaserSourceC", section, SourceC, West, beam, PowerEvent);

			// The tunnel lets a beam across it (its axis along z) and stops one along it.
			var tunnel = Entity("LaserTunnel", section, Tunnel, West);
			Kit.Add<BlockingEntity>(tunnel, ("m_BlockingType", BlockingEntity.BlockingType.BLOCK_LASER), ("m_BlockingDirection", BlockingEntity.BlockingDirection.AXE_WEST_EAST));
			Kit.Add<LaserTunnel>(tunnel);

			// The mirror turns a quarter on a tap.
			var mirror = Entity("Mirror", section, Mirror, West);
			Kit.Add<BlockingEntity>(mirror, ("m_BlockingType", BlockingEntity.BlockingType.BLOCK_LASER));
			Kit.Add<RotatableEntity>(mirror, ("m_QuarterTurnCount", 1));
			Kit.Add<Mirror>(mirror);
			Kit.Add<GodActionInputController>(mirror);

			var crystal = Entity("ConvergenceCrystal", section, Crystal, North);
			Kit.Add<BlockingEntity>(crystal, ("m_BlockingType", BlockingEntity.BlockingType.BLOCK_LASER));
			Kit.Add<ConvergenceCrystal>(crystal);

			var receiver = Entity("LaserReceiver", section, Receiver, North);
			Kit.Go("Mesh", receiver.transform, new Vector3(0, 1, 0)).AddComponent<MeshRenderer>();
			Kit.Add<EventSender>(receiver, ("m_EventsToSend", new List<string> { PowerEvent }));
			Kit.Add<LaserReceiver>(receiver, ("m_PowerLevelRequired", 2), ("m_LaserReceiverPowerLevelColorRamp", Ramp()),
				("m_OnIdleFX", Kit.Go("IdleFX", receiver.transform).AddComponent<ParticleSystem>()),
				("m_OnTriggerFX", Kit.Go("TriggerFX", receiver.transform).AddComponent<ParticleSystem>()));

			var exit = Entity("ExitReceiver", section, ExitReceiver, West);
			Kit.Go("Mesh", exit.transform, new Vector3(0, 1, 0)).AddComponent<MeshRenderer>();
			Kit.Add<LevelSectionEnder>(exit, ("m_WillWin", true));
			Kit.Add<LaserReceiver>(exit, ("m_PowerLevelRequired", 1), ("m_LaserReceiverPowerLevelColorRamp", Ramp()),
				("m_OnIdleFX", Kit.Go("IdleFX", exit.transform).AddComponent<ParticleSystem>()),
				("m_OnTriggerFX", Kit.Go("TriggerFX", exit.transform).AddComponent<ParticleSystem>()));

			var leak = Entity("LaserLeak", section, Leak, West);
			var particles = Kit.Go("Particles", leak.transform);
			particles.SetActive(false);
			Kit.Add<LevelSectionEnder>(leak, ("m_WillWin", false));
			Kit.Add<LaserLeak>(leak, ("m_ParticleSystemRoot", particles), ("m_DurationBeforeRestart", 2f));

			var trip = Entity("BeamTripwire", section, Tripwire, West);
			trip.GetComponent<BoxCollider>().isTrigger = true;
			var tripBeam = Kit.Go("Beam", trip.transform, new Vector3(0, 1, 0));
			Kit.Add<FightAndDeathSkill>(trip, ("m_UnitType", FightAndDeathSkill.UnitType.TRIPWIRE_BEAM), ("m_AttackType", FightAndDeathSkill.DeathType.DEADLY_ATTACKED));
			Kit.Add<EventListener>(trip, ("m_EventsToListen", new List<string> { PowerEvent }));
			Kit.Add<BeamTripwire>(trip, ("m_BeamTripwireGameObject", tripBeam));

			// A block that the player pushes (it falls and is re-traced through its LaserPathMonitor).
			// A cube of 2 units, its pivot at its centre, a unit above the face (as LabPush's blocks).
			var block = Kit.Go("Block", section, new Vector3(Block.x * 2, 2, Block.z * 2));
			block.tag = "Block";
			block.layer = LayerMask.NameToLayer("Actor");
			block.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
			block.AddComponent<Rigidbody>().isKinematic = true;
			Kit.Add<NavigationCubeConnector>(block, ("m_LocalPositionOnFace", Vector3.up));
			Kit.Add<LaserPathMonitor>(block);
			Kit.Add<FallingEntity>(block);
			Kit.Add<BlockingEntity>(block, ("m_BlockingType", BlockingEntity.BlockingType.BLOCK_LASER | BlockingEntity.BlockingType.BLOCK_TILE));
			Kit.Add<MoveableEntity>(block);

			Boss(section);
		}

		// Section 1: three cubes at z = 8, its start on the first, its camera anchor over them.
		public static void Section1()
		{
			var section = Kit.Go("Section1");
			Kit.Add<SnapToGrid>(section);
			Kit.Add<Section>(section, ("m_Index", 1), ("m_VisibleSectionList", new List<int>()));
			for (int x = 0; x < 3; x++)
				LevelScenes.GridCube(section.transform, new Vector3(x, 0, 8), x == 0 ? CheckpointTrigger.Sequence.SECTION_START : CheckpointTrigger.Sequence.NONE);
			var center = new Vector3(2, 1, 16);
			LevelScenes.CameraAnchor(section.transform, center, new Vector3(8, 6, 6), new Vector3(0, 14, -10));
		}

		// An entity on the top face of the cube at grid point c: a box collider over that face, attached by its connector.
		static GameObject Entity(string name, Transform section, Vector3 c, Quaternion rot)
		{
			var go = Kit.Go(name, section, new Vector3(c.x * 2, c.y * 2 + 1, c.z * 2));
			go.transform.rotation = rot;
			var box = go.AddComponent<BoxCollider>();
			box.center = new Vector3(0, 0.9f, 0);
			box.size = new Vector3(1.6f, 1.6f, 1.6f);
			Kit.Add<NavigationCubeConnector>(go);
			Kit.Add<LaserPathMonitor>(go);
			return go;
		}

		static void Source(string name, Transform section, Vector3 c, Quaternion rot, LaserBeam beam, string listen)
		{
			var go = Entity(name, section, c, rot);
			var gun = Kit.Go("Gunpoint", go.transform, new Vector3(0, 1, 0));
			Kit.Add<EventListener>(go, ("m_EventsToListen", listen == null ? new List<string>() : new List<string> { listen }));
			Kit.Add<LaserSource>(go, ("m_LaserBeamPrefab", beam), ("m_Gunpoint", gun.transform));
			Kit.Add<GodActionInputController>(go);
		}

		// Power 1 blue to power 5 white.
		static Gradient Ramp()
		{
			var g = new Gradient();
			g.SetKeys(new[] { new GradientColorKey(new Color(0.2f, 0.4f, 1f), 0f), new GradientColorKey(Color.white, 1f) },
				new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
			return g;
		}

		// The beam prefab: a trigger box along its forward axis (scaled by LaserBeam) and its volumetric line.
		internal static LaserBeam BeamPrefab()
		{
			LaserBeam beam = null;
			EngineHost.CreatePrefab("LaserBeam", go =>
			{
				go.layer = LayerMask.NameToLayer("Ignore Raycast");
				var box = go.AddComponent<BoxCollider>();
				box.isTrigger = true;
				box.size = new Vector3(0.4f, 0.4f, 0f);
				var line = Kit.Go("Line", go.transform);
				line.AddComponent<MeshRenderer>();
				line.AddComponent<VolumetricLineBehavior>();
				var fx = Kit.Go("AttackFX", go.transform);
				fx.SetActive(false);
				beam = Kit.Add<LaserBeam>(go, ("m_LaserPowerLevelColorRamp", Ramp()), ("m_AttackFX", fx));
			});
			return beam;
		}

		// The boss walks (ping-pong) along z = 0 from x = 5 to 7; its droid hovers 3 units up, its beam aimed down.
		static void Boss(Transform section)
		{
			var path = Kit.Go("BossPath", section);
			// Each node's face, as the editor links it (PathNode.RecomputeLink in edit mode).
			for (int x = 5; x < 8; x++)
				Kit.Add<PathNode>(Kit.Go("Node" + x, path.transform, new Vector3(x * 2, 1, 0)),
					("m_LinkedFace", new NavigationCube.Face(section.Find("Cube_" + x + "_0_0").GetComponent<NavigationCube>(), NavigationCube.Direction.UP)));
			Kit.Add<PathRoot>(path, ("m_Wrap", PathRoot.PathWrap.PINGPONG));

			var boss = Kit.Go("LaserBoss", section, new Vector3(10, 1, 0));
			boss.transform.rotation = North;
			Kit.Add<NavigationCubeConnector>(boss);
			Kit.Add<FightAndDeathSkill>(boss, ("m_UnitType", FightAndDeathSkill.UnitType.BOSS), ("m_AttackType", FightAndDeathSkill.DeathType.KILLED_BY_LASER));
			Kit.Add<EventListener>(boss);
			Kit.Add<PathFollower>(boss, ("m_MovingPath", path.GetComponent<PathRoot>()));
			var droid = Kit.Go("Droid", boss.transform, new Vector3(0, 3, 0));
			var laser = Kit.Go("Laser", droid.transform);
			laser.AddComponent<MeshRenderer>();
			var hit = Kit.Go("HitGround", section);
			Kit.Add<LaserBoss>(boss, ("m_DroidTransform", droid.transform), ("m_Laser", laser.AddComponent<VolumetricLineBehavior>()), ("m_HitGroundEffect", hit));
		}
	}
}
