// Host: the cinematics lab (job 15) as the editor would have saved it: plates with a CinematicHandler naming a
// cinematic scene (in section 0: a dialog, and a cutscene that ends the level before its last section, section 1,
// which is shown from section 0; in section 1: a cutscene that ends the level);
// the CinematicManager that loads those scenes additively;
// and the cinematic scenes: a container (CinematicContainer and its Animator, whose animation events open the
// speechbox), a cinematic camera, dialog camera anchors, and the cinematic's player and companion (tagged
// CinematicEntity, named like their gameplay counterparts): each a CinematicCharacter with its own skeleton and
// skinned mesh, its part of the cinematic on its Animator, a SkinController and a DialogCharacter.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static class LabCinematics
	{
		public const string Talk = "Lab_Cinematics_Talk";	// a dialog, tapped through
		public const string Chapter = "Lab_Cinematics_Chapter";	// a cutscene that ends the level in section 0 (not the last)
		public const string Finale = "Lab_Cinematics_Finale";	// a cutscene that ends the level in section 1 (the last)
		public static readonly Vector3 TalkPlate = new Vector3(1, 0, 1);
		public static readonly Vector3 ChapterPlate = new Vector3(2, 0, 1);
		// Section 1 (the last): a strip of three cubes at z = 1 from x = Levels.StripX, its start first.
		public static readonly Vector3 FinalePlate = new Vector3(Levels.StripX + 1, 0, 1);

		public static void Section0()
		{
			var section = LevelScenes.BuildSection(LevelScenes.Cubes);
			Kit.Set(section.GetComponent<Section>(), "m_VisibleSectionList", new List<int> { 1 });
			Plate(section.transform, TalkPlate, Talk);
			Plate(section.transform, ChapterPlate, Chapter);
			Kit.Add<CinematicManager>(Kit.Go("CinematicManager"));

			EngineHost.RegisterScene(Talk, () => BuildCinematic(Talk, false,
				new[] { (0.2f, "CINE_LAB_TALK_01;CINE_LAB_TALK_02"), (0.6f, "CINE_LAB_TALK_03") }));
			EngineHost.RegisterScene(Chapter, () => BuildCinematic(Chapter, true, new[] { (0.3f, "CINE_LAB_END_01") }));
		}

		// Section 1: the strip, its start cube first.
		public static void Section1()
		{
			var section = Levels.Strip(1, 3, CheckpointTrigger.Sequence.NONE).gameObject;
			Plate(section.transform, FinalePlate, Finale);
			EngineHost.RegisterScene(Finale, () => BuildCinematic(Finale, true, new[] { (0.3f, "CINE_LAB_END_01") }));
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
			var controller = EngineHost.CreateController(name);
			EngineHost.DefineState(controller, "Play", 4f);
			EngineHost.HoldAtEnd(controller, "Play");
			foreach (var (at, lines) in events) EngineHost.AddAnimationEvent(controller, "Play", at, "ShowSpeechbox", lines);
			root.AddComponent<Animator>().runtimeAnimatorController = controller;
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

			Character(root.transform, name, "Player", SkinManager.SkinType.Player, "Bip01", DialogCharacter.CharacterType.PLAYER, new Vector3(-1, 0, 0));
			Character(root.transform, name, "Companion", SkinManager.SkinType.Companion, "Eden", DialogCharacter.CharacterType.COMPANION, new Vector3(1, 0, 0));
		}

		// A cinematic character: its skeleton (the root bone as the modelling tool exports it, turned a quarter
		// so that its -right is the character's forward) and its skinned mesh; its own clip of the cinematic.
		static void Character(Transform root, string cinematic, string name, SkinManager.SkinType skin, string bone,
			DialogCharacter.CharacterType type, Vector3 pos)
		{
			var go = Kit.Go(name, root, pos);
			go.tag = "CinematicEntity";
			var rootBone = Kit.Go(bone, go.transform).transform;
			rootBone.localRotation = Quaternion.Euler(0, 90, 0);
			var left = Kit.Go("LeftHand", rootBone, new Vector3(-0.3f, 1f, 0.2f)).transform;
			var right = Kit.Go("RightHand", rootBone, new Vector3(0.3f, 1f, 0.2f)).transform;
			var mesh = Kit.Go("Mesh", go.transform).AddComponent<SkinnedMeshRenderer>();
			mesh.rootBone = rootBone;
			mesh.bones = new[] { rootBone, left, right };
			var controller = EngineHost.CreateController(cinematic + "_" + name);
			EngineHost.DefineState(controller, "Cinematic", 4f);
			EngineHost.HoldAtEnd(controller, "Cinematic");
			go.AddComponent<Animator>().runtimeAnimatorController = controller;
			Kit.Add<SkinController>(go, ("m_SkinType", skin));
			Kit.Add<CinematicCharacter>(go);
			Kit.Add<DialogCharacter>(go, ("m_Type", type));
		}
	}
}
