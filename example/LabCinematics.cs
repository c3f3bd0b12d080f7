// Host: the cinematics lab (job 15) as the editor would have saved it: two plates on the grid, each with a
// CinematicHandler naming a cinematic scene; the CinematicManager that loads those scenes additively; and the
// two cinematic scenes: a container (CinematicContainer and its Animator, whose animation events open the
// speechbox), a cinematic camera, dialog camera anchors, and the player and companion stand-ins of the
// cinematic (DialogCharacter, tagged CinematicEntity, named like their gameplay counterparts).
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class LabCinematics
	{
		public const string Talk = "Lab_Cinematics_Talk";	// a dialog, tapped through
		public const string End = "Lab_Cinematics_End";		// a cutscene that ends the level
		public static readonly Vector3 TalkPlate = new Vector3(1, 0, 1);
		public static readonly Vector3 EndPlate = new Vector3(2, 0, 1);

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(LevelScenes.Cubes);
			// The player's body: what the plates' trigger volumes meet.
			var player = section.transform.Find("Player").gameObject;
			var body = player.AddComponent<BoxCollider>();
			body.center = new Vector3(0, 0.5f, 0);
			body.size = new Vector3(0.8f, 1f, 0.8f);
			Plate(section.transform, TalkPlate, Talk);
			Plate(section.transform, EndPlate, End);
			Kit.Add<CinematicManager>(Kit.Go("CinematicManager"));

			EngineHost.RegisterScene(Talk, () => BuildCinematic(Talk, false,
				new[] { (0.2f, "CINE_LAB_TALK_01;CINE_LAB_TALK_02"), (0.6f, "CINE_LAB_TALK_03") }));
			EngineHost.RegisterScene(End, () => BuildCinematic(End, true, new[] { (0.3f, "CINE_LAB_END_01") }));
		}

		// A plate on the top face of a cube: the player stepping on it starts the cinematic once.
		static void Plate(Transform section, Vector3 grid, string cinematic)
		{
			var plate = Kit.Go("Plate_" + cinematic, section, new Vector3(grid.x * 2, grid.y * 2 + 1, grid.z * 2));
			var box = plate.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = new Vector3(1.8f, 0.4f, 1.8f);
			Kit.Add<NavigationCubeConnector>(plate);
			Kit.Add<TriggerController>(plate, ("m_Type", TriggerController.TriggerType.ON_ENTER_ONLY),
				("m_CanOnlyBeTriggeredOnce", true), ("m_TagOfTriggerer", new List<string> { "Player" }));
			Kit.Add<CinematicHandler>(plate, ("m_Mode", CinematicHandler.Mode.START), ("m_CinematicSceneName", cinematic));
		}

		// The cinematic scene: the container's clip runs 4 s; each event opens the speechbox with its lines.
		static void BuildCinematic(string name, bool endsLevel, (float at, string lines)[] events)
		{
			var root = Kit.Go(name);
			var clip = EngineHost.CreateController(name);
			EngineHost.DefineState(clip, "Play", 4f);
			EngineHost.HoldAtEnd(clip, "Play");
			foreach (var (at, lines) in events) EngineHost.AddAnimationEvent(clip, "Play", at, "ShowSpeechbox", lines);
			root.AddComponent<Animator>().runtimeAnimatorController = clip;
			Kit.Add<CinematicContainer>(root, ("m_PlayOnce", true), ("m_IsCutScene", true), ("m_DoesEndLevel", endsLevel));

			var cam = Kit.Go("CinematicCamera", root.transform, new Vector3(0, 6, -10));
			cam.AddComponent<Camera>();

			// One anchor per line that moves the camera (named like the line's key).
			var anchors = Kit.Go("DialogAnchors", root.transform);
			anchors.tag = "CinematicDialogCameraAnchors";
			int n = 0;
			foreach (var (_, lines) in events)
				foreach (var key in lines.Split(';'))
				{
					var a = Kit.Go(key, anchors.transform, new Vector3(n++ % 2 == 0 ? -3 : 3, 3, -5));
					a.transform.LookAt(Vector3.up);
				}

			Character(root.transform, "Player", DialogCharacter.CharacterType.PLAYER, new Vector3(-1, 0, 0));
			Character(root.transform, "Companion", DialogCharacter.CharacterType.COMPANION, new Vector3(1, 0, 0));
		}

		static void Character(Transform root, string name, DialogCharacter.CharacterType type, Vector3 pos)
		{
			var go = Kit.Go(name, root, pos);
			go.tag = "CinematicEntity";
			go.AddComponent<Animator>().runtimeAnimatorController = DialogController(name);
			Kit.Add<DialogCharacter>(go, ("m_Type", type));
		}

		// A dialog character's states: Idle, and Dialog (the mood clip picked by AnimIndex).
		static RuntimeAnimatorController DialogController(string name)
		{
			var c = EngineHost.CreateController(name + "Dialog");
			EngineHost.DefineState(c, "Idle", 2f, "Idle", true);
			EngineHost.DefineState(c, "Dialog", 2f, null, true);
			EngineHost.SetDefaultState(c, "Idle");
			return c;
		}
	}
}
