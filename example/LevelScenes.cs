// Host: the level scenes as the editor would have saved them: the level's main scene (ScenesManager),
// the global scene (managers, HUD, camera), the level-design scene and the art scene. The section
// (navigation cubes, the player and the companion) lives in the main scene, with ScenesManager.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Host
{
	public static class LevelScenes
	{
		public const string Level = "W01_L01";
		public const string GlobalScene = "Global";

		// The names for TimelineManager's m_LevelsList (the world map and the global scene use the same list).
		public static readonly List<string> LevelNames = Levels.Names();

		// Grid of the one section, cubes at grid points (2 units a side): rows z = 0..2 of flat ground
		// (x = 0..3); a step up at (3,1,0) (its top hides the top of (3,0,0), a blocked face); a wall two
		// cubes high at (3,1..2,2); north of (1,0,2) a post to jump onto (1,0,3), ground (1,0,4), stairs
		// (2,1,4) climbing toward +x and their landing (3,1,4). The player starts at Start, the companion beside it.
		// (Static fields are set in the order written: the grid is built after the points it names.)
		public static readonly Vector3 Start = new Vector3(0, 0, 1);
		public static readonly Vector3 CompanionStart = new Vector3(0, 0, 0);
		public static readonly Vector3 JumpPost = new Vector3(1, 0, 3);
		public static readonly Vector3 Stairs = new Vector3(2, 1, 4);
		public static readonly Vector3[] Cubes = BuildGrid();

		static Vector3[] BuildGrid()
		{
			var l = new List<Vector3>();
			for (int x = 0; x < 4; x++) for (int z = 0; z < 3; z++) l.Add(new Vector3(x, 0, z));
			l.Add(new Vector3(3, 1, 0));
			l.Add(new Vector3(3, 1, 2));
			l.Add(new Vector3(3, 2, 2));
			l.Add(JumpPost);
			l.Add(new Vector3(1, 0, 4));
			l.Add(Stairs);
			l.Add(new Vector3(3, 1, 4));
			return l.ToArray();
		}

		// The cubes whose faces the designers set otherwise than the default (every face walk-or-climb).
		static (string, object)[] CubeFaces(Vector3 c)
		{
			const NavigationCube.ReachabilityType none = NavigationCube.ReachabilityType.NOT_REACHABLE;
			if (c == JumpPost)
				return new (string, object)[] { ("m_Up", NavigationCube.ReachabilityType.JUMP), ("m_East", none), ("m_West", none) };
			// The cubes' compass: NORTH is +x, WEST is +z (NavigationCube.FACE_DIRECTIONS). The stairs climb toward +x,
			// so their ground entry is the face toward -x, SOUTH.
			if (c == Stairs)
				return new (string, object)[] { ("m_Up", none), ("m_North", none), ("m_East", none), ("m_West", none),
					("m_South", NavigationCube.ReachabilityType.STAIRS_GROUND_ENTRY) };
			return new (string, object)[0];
		}

		static Skin s_PlayerSkin, s_CompanionSkin, s_PlayerExplorerSkin;
		static GameObject s_PathSign;

		// SkinManager.m_SkinTable / m_WorldSkinMapping: the player's and the companion's default outfits, worn in every world.
		public static List<SkinManager.SkinTableEntry> SkinTable()
		{
			return new List<SkinManager.SkinTableEntry> {
				new SkinManager.SkinTableEntry { SkinName = "Default", SkinObject = s_PlayerSkin, SkinType = SkinManager.SkinType.Player },
				new SkinManager.SkinTableEntry { SkinName = "Default", SkinObject = s_CompanionSkin, SkinType = SkinManager.SkinType.Companion },
				// A second outfit for the player, unlocked by the items of worlds 1-2 (m_UnlockItemSkinMapping).
				new SkinManager.SkinTableEntry { SkinName = "Explorer", SkinObject = s_PlayerExplorerSkin, SkinType = SkinManager.SkinType.Player },
			};
		}
		public static List<SkinManager.WorldSkinMapping> WorldSkinMapping()
		{
			return new List<SkinManager.WorldSkinMapping> { new SkinManager.WorldSkinMapping { WorldFrom = 0, WorldTo = 99, SkinName = "Default" } };
		}

		public static void Register()
		{
			// Prefabs (assets outside any scene), made again after each EngineHost.Reset().
			s_PlayerSkin = BuildSkinPrefab("LionSkin", "Bip01", PlayerController(), typeof(PlayerAnimEventReceiver));
			s_PlayerExplorerSkin = BuildSkinPrefab("LionExplorerSkin", "Bip01", PlayerController(), typeof(PlayerAnimEventReceiver));
			s_CompanionSkin = BuildSkinPrefab("EdenSkin", "Eden", CompanionController(), typeof(CompanionAnimEventReceiver));
			s_PathSign = EngineHost.CreatePrefab("PathSign", go => go.AddComponent<MeshRenderer>());

			// Registered by their path under Assets (the level itself is loaded by its bare name).
			// Every level of Levels.All has its own folder with its main, design and art scenes.
			foreach (var level in LevelNames.Concat(Levels.Labs.Select(l => l.Name)))
			{
				var folder = "Levels/" + level + "/";
				EngineHost.RegisterScene(folder + level, () => BuildMain(level));
				EngineHost.RegisterScene(folder + level + "_Design", BuildDesign);
				EngineHost.RegisterScene(folder + level + "_Art", BuildArt);
			}
			EngineHost.RegisterScene(GlobalScene, BuildGlobal);
		}

		// ---------------------------------------------------------------- main scene
		static void BuildMain(string level)
		{
			// Made first: ScenesManager.Awake hides the scene's other roots before they wake, and they
			// wake when StartGameLogic shows them again, after the global scene is in and the events reset.
			// The LocalizationManager beside it (woken first) serves the loading screen that the first
			// load makes when the level is started on its own.
			var sm = Kit.Go("ScenesManager");
			Kit.Add<LocalizationManager>(sm, ("m_Fonts", Scenes.LevelFonts()));
			Kit.Add<ScenesManager>(sm,
				("m_GlobalSceneNames", new List<string> { GlobalScene }),
				("m_LocalSceneNames", new List<string> { level + "_Design" }),
				("m_ArtSceneNames", new List<string> { level + "_Art" }));

			// The level's turns and camera live with its sections (CinematicCharacter, CinematicContainer and
			// SoundManager look for the sections and the GameCamera in TurnManager's scene). TurnManager sits
			// under ScenesManager's object, so it stays active while the other roots are hidden: the loading
			// screen's end (SoundManager.AttachAudioListenerToGameCamera) finds it before the level starts.
			Kit.Add<TurnManager>(Kit.Go("TurnManager", sm.transform));
			// The level camera, looking down at the grid from the south, as the section's anchor places it.
			var cam = Kit.Go("GameCamera");
			cam.tag = "MainCamera";
			PlaceCamera(cam.transform);
			var camera = cam.AddComponent<Camera>();
			camera.fieldOfView = 50;
			cam.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();	// copied by cinematic cameras
			Kit.Add<GameCamera>(cam);

			// The level title, a root of its own: hidden with the others, it wakes after StartGameLogic's input reset,
			// so its lock holds until the curtains have opened over the intro clip.
			var intro = Kit.Go("LevelIntro");
			intro.AddComponent<Canvas>();
			intro.AddComponent<Animation>().AddClip(EngineHost.CreateClip("LevelIntro", 3f), "LevelIntro");
			var label = Text(Kit.Go("Title", intro.transform), level, 60);
			var sub = Text(Kit.Go("Subtitle", intro.transform), level + "_SUB", 36);
			Kit.Add<LevelIntro>(intro, ("m_Label", label), ("m_Subtitle", sub));

			// The level's sections (Levels.cs): the first one is BuildSection's grid.
			Levels.BuildSections(level);

			var light = Kit.Go("Directional Light");
			light.transform.rotation = Quaternion.Euler(50, -30, 0);
		}

		// ---------------------------------------------------------------- global scene
		static void BuildGlobal()
		{
			Kit.Add<GlobalParameters>(Kit.Go("GlobalParameters"), ("m_CompanionAbilityUnlockCubeCount", new StringIntDictionary()));
			Kit.Add<InputManager>(Kit.Go("InputManager"));

			var lc = Kit.Go("LevelController");
			Kit.Add<LevelController>(lc);
			Kit.Add<TimelineManager>(lc, ("m_LevelsList", new List<string>(LevelNames)));
			Kit.Add<GameManager>(lc);

			var sound = Kit.Go("SoundManager");
			var listener = Kit.Go("AudioListener", sound.transform);
			Kit.Add<SoundManager>(sound,
				("m_MasterAudioMixer", Scenes.Mixer),
				("m_AudioListener", listener),
				("m_StartLevelFadeIn", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1))),
				("m_CurtainFadeOut", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0))),
				("m_CurtainFadeIn", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1))));

			AddSkinManager(Kit.Go("SkinManager"));
			Kit.Add<ExplorationItemManager>(Kit.Go("ExplorationItemManager"), ("m_ItemsPlacedPerLevel", Levels.ItemsPlaced()));
			Kit.Add<WaterEffectManager>(Kit.Go("WaterEffectManager"));

			BuildHUD();
		}

		static readonly Vector3 GridCenter = new Vector3(4, 1, 4);
		static readonly Vector3 CameraOffset = new Vector3(0, 16, -12);
		static void PlaceCamera(Transform t)
		{
			t.position = GridCenter + CameraOffset;
			t.LookAt(GridCenter);
		}

		// The SkinManager prefab, placed both on the boot's persistent object and in the global scene (same tables).
		public static SkinManager AddSkinManager(GameObject go)
		{
			return Kit.Add<SkinManager>(go, ("m_SkinTable", SkinTable()), ("m_WorldSkinMapping", WorldSkinMapping()),
				("m_UnlockItemSkinMapping", new List<SkinManager.UnlockItemSkinMapping> { new SkinManager.UnlockItemSkinMapping { World = ExplorationItemData.ExplorationItemWorldType.W1_W2, SkinName = "Explorer" } }));
		}

		// A skin prefab: the model root with Skin, Animator and RootMovementController, the animation
		// event receiver, and the root bone with hand, bag and pocket points.
		static Skin BuildSkinPrefab(string name, string bone, RuntimeAnimatorController controller, Type receiver)
		{
			Skin skin = null;
			EngineHost.CreatePrefab(name, go =>
			{
				var root = Kit.Go(bone, go.transform);
				var left = Kit.Go("LeftHand", root.transform, new Vector3(-0.3f, 1f, 0.2f));
				var right = Kit.Go("RightHand", root.transform, new Vector3(0.3f, 1f, 0.2f));
				var bag = Kit.Go("Bag", root.transform, new Vector3(0, 1.2f, -0.3f));
				var pocket = Kit.Go("Pocket", root.transform, new Vector3(0.2f, 0.8f, 0));
				// The body mesh, skinned on the bones (a cinematic character retargets a copy of it to its own bones).
				var body = Kit.Go("SkinMesh", go.transform).AddComponent<SkinnedMeshRenderer>();
				body.sharedMaterial = new Material(Shader.Find("Standard")) { name = name };
				body.rootBone = root.transform;
				body.bones = new[] { root.transform, left.transform, right.transform };
				var anim = go.AddComponent<Animator>();
				anim.runtimeAnimatorController = controller;
				go.AddComponent<RootMovementController>();
				go.AddComponent(receiver);
				skin = Kit.Add<Skin>(go, ("m_LeftHandTransform", left.transform), ("m_RightHandTransform", right.transform),
					("m_BagTransform", bag.transform), ("m_PocketTransform", pocket.transform));
			});
			return skin;
		}

		static void BuildHUD()
		{
			var hud = Kit.Go("HUD");
			hud.AddComponent<Canvas>();
			var hudCam = Kit.Go("HUDCamera", hud.transform);
			var hc = hudCam.AddComponent<Camera>();
			hc.orthographic = true;
			hc.cullingMask = LayerMask.GetMask("UI");	// the HUD camera sees (and takes taps on) the UI layer only
			var ui3d = Kit.Go("UI3DCamera", hud.transform);
			ui3d.AddComponent<Camera>().cullingMask = LayerMask.GetMask("UI_3D");

			var curtain = Kit.Go("Curtain", hud.transform);
			var img = curtain.AddComponent<Image>();
			img.color = new Color(0, 0, 0, 0);
			Kit.Add<Curtain>(curtain);

			var restart = Button(hud, "RestartButton");
			var mainMenu = Button(hud, "MainMenuButton");
			var useIcons = Kit.Go("UseIconCanvas", hud.transform);
			var counter = Kit.Go("CubesCounter", hud.transform);
			// One icon per elemental cube ("<key>Counter", as CompanionAbilityController names them), hidden until counted.
			var iconsField = typeof(HUDCubesCounter).GetField("m_CubeIcons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			var icons = (System.Collections.IList)Activator.CreateInstance(iconsField.FieldType);
			foreach (var element in new[] { "fire", "water", "earth", "wind", "void", "hover" })
			{
				var iconGo = Kit.Go(element + "CubeIcon", counter.transform);
				iconGo.AddComponent<Image>();
				iconGo.SetActive(false);
				var icon = Activator.CreateInstance(iconsField.FieldType.GetGenericArguments()[0]);
				Kit.Set(icon, "Type", element + "CubeCounter");
				Kit.Set(icon, "Icon", iconGo);
				icons.Add(icon);
			}
			Kit.Add<HUDCubesCounter>(counter, ("m_CubeIcons", icons));
			counter.SetActive(false);
			var newOutfit = Kit.Go("NewOutfitUnlocked", hud.transform);
			var wait = Button(hud, "WaitButton"); wait.SetActive(false);
			var call = Button(hud, "CallButton"); call.SetActive(false);
			// Their clicks call ButtonAction's handlers (the buttons' persistent onClick calls).
			var waitAction = Kit.Add<ButtonAction>(wait);
			wait.GetComponent<AnimatedButton>().onClick.AddListener(waitAction.OnClickLionWait);
			var callAction = Kit.Add<ButtonAction>(call);
			call.GetComponent<AnimatedButton>().onClick.AddListener(callAction.OnClickCallLion);
			var cinematic = Kit.Go("CinematicContainer", hud.transform);
			cinematic.SetActive(false);
			// The cinematic bars (their clip shows them played backward, hides them forward) and the skip button.
			var bars = Kit.Go("CinematicBars", cinematic.transform);
			bars.AddComponent<Animation>().AddClip(EngineHost.CreateClip("Cinematics", 0.5f), "Cinematics");
			var skip = Kit.Ui("SkipButton", bars.transform);
			skip.AddComponent<Image>();
			skip.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 80);
			skip.AddComponent<AnimatedButton>().onClick.AddListener(Kit.Add<ButtonAction>(skip).OnClickSkipCutscene);
			Kit.Add<CinematicBars>(bars, ("SkipCinematicButton", skip));

			// The speech box is saved shown: its Awake hides it (and must run before the first Show); its box holds the
			// portrait and the text, with a portrait for each speaker that the lines' tags name.
			var speech = Kit.Go("Speechbox", hud.transform);
			var box = Kit.Go("Box", speech.transform);
			var portrait = Kit.Ui("Portrait", box.transform).AddComponent<Image>();
			var speechText = Text(Kit.Ui("Text", box.transform), "", 24);
			speechText.rectTransform.sizeDelta = new Vector2(900, 160);
			var speakers = new List<CinematicSpeechbox.Character> {
				new CinematicSpeechbox.Character { CharacterID = "Lion", CharacterType = DialogCharacter.CharacterType.PLAYER, Sprite = Kit.New<Sprite>("PortraitLion") },
				new CinematicSpeechbox.Character { CharacterID = "Eden", CharacterType = DialogCharacter.CharacterType.COMPANION, Sprite = Kit.New<Sprite>("PortraitEden") },
			};
			var speechBox = Kit.Add<CinematicSpeechbox>(speech, ("m_TextLabel", speechText), ("m_MainContainer", box),
				("m_CharacterImage", portrait), ("m_Characters", speakers));

			var ui = new StringGameObjectDictionary
			{
				{ "curtain", curtain }, { "restartSection", restart }, { "gotoMainMenu", mainMenu },
				{ "useIconCanvas", useIcons }, { "cubesCounter", counter }, { "newOutfitUnlocked", newOutfit },
				{ "wait", wait }, { "call", call }, { "cinematicContainer", cinematic },
				{ "skipCinematic", skip },
				{ "rateUs", Levels.BuildRateUs(hud.transform) },
			};
			CollectibleSection.AddHUDElements(hud.transform, ui);
			Kit.Add<HUD>(hud, ("m_UIDictionary", ui), ("m_HUDCamera", hc), ("m_UI3DCamera", ui3d.GetComponent<Camera>()),
				("m_CinematicSpeechbox", speechBox));
		}

		static Text Text(GameObject go, string text, int size)
		{
			var t = go.AddComponent<Text>();
			t.font = size >= 36 ? Scenes.TitleFont : Scenes.MainFont;
			t.text = text;
			t.fontSize = size;
			return t;
		}

		static GameObject Button(GameObject hud, string name)
		{
			var go = Kit.Go(name, hud.transform);
			go.AddComponent<Image>();
			go.AddComponent<AnimatedButton>();
			return go;
		}

		// ---------------------------------------------------------------- the section (main scene)
		internal static void BuildSection() { BuildSection(Cubes); }

		// Section 0 on the given cubes (the start cube among them), with the player and the companion on its start.
		internal static GameObject BuildSection(IEnumerable<Vector3> cubes)
		{
			var section = Kit.Go("Section0");
			Kit.Add<SnapToGrid>(section);
			Kit.Add<Section>(section, ("m_Index", 0), ("m_VisibleSectionList", new List<int>()));

			foreach (var c in cubes)
				GridCube(section.transform, c, c == Start ? CheckpointTrigger.Sequence.SECTION_START : CheckpointTrigger.Sequence.NONE, CubeFaces(c));
			CameraAnchor(section.transform, GridCenter, new Vector3(10, 8, 12), CameraOffset);

			BuildPlayer(section.transform);
			BuildCompanion(section.transform);
			return section;
		}

		// A navigation cube at grid point g (2 units a side) under parent, with a checkpoint on its top face unless NONE.
		internal static GameObject GridCube(Transform parent, Vector3 g, CheckpointTrigger.Sequence checkpoint = CheckpointTrigger.Sequence.NONE,
			params (string, object)[] faces)
		{
			var cube = Kit.Go("Cube_" + g.x + "_" + g.y + "_" + g.z, parent);
			cube.transform.position = g * 2;
			cube.layer = LayerMask.NameToLayer("Tile");
			cube.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
			Kit.Add<SnapToGrid>(cube);
			Kit.Add<NavigationCube>(cube, faces);
			Kit.Add<InTilePositioning>(cube);
			if (checkpoint != CheckpointTrigger.Sequence.NONE)
				Kit.Add<CheckpointTrigger>(cube, ("m_Type", checkpoint), ("m_Face", NavigationCube.Direction.UP));
			return cube;
		}

		// A section's camera anchor: its volume (size) around center; its point, where the camera sits, at center + offset.
		internal static GameObject CameraAnchor(Transform section, Vector3 center, Vector3 size, Vector3 offset)
		{
			var anchor = Kit.Go("CameraAnchor", section, center);
			var vol = anchor.AddComponent<BoxCollider>();
			vol.isTrigger = true;
			vol.size = size;
			anchor.layer = LayerMask.NameToLayer("Ignore Raycast");	// a volume only: taps go through it to the items
			var point = Kit.Go("CameraPoint", anchor.transform);
			point.transform.position = center + offset;
			point.transform.LookAt(center);
			Kit.Add<SectionCameraAnchor>(anchor, ("m_CameraAnchor", point.transform));
			return anchor;
		}

		// Moves section 0's camera anchor (BuildSection's) over a lab's own cubes.
		internal static void MoveCameraAnchor(Transform section, Vector3 center, Vector3 size, Vector3 offset)
		{
			var anchor = section.Find("CameraAnchor");
			anchor.position = center;
			anchor.GetComponent<BoxCollider>().size = size;
			var point = anchor.Find("CameraPoint");
			point.position = center + offset;
			point.LookAt(center);
		}

		static Vector3 OnTop(Vector3 grid) { return new Vector3(grid.x * 2, grid.y * 2 + 1, grid.z * 2); }

		static void BuildPlayer(Transform section)
		{
			var p = Kit.Go("Player", section, OnTop(Start));
			p.tag = "Player";
			p.layer = LayerMask.NameToLayer("Actor");
			AddBody(p);
			Kit.Add<SkinController>(p, ("m_SkinType", SkinManager.SkinType.Player));
			Kit.Add<FightAndDeathSkill>(p, ("m_UnitType", FightAndDeathSkill.UnitType.PLAYER));
			Kit.Add<PlayerEntity>(p);
			Kit.Add<NavigationCubeConnector>(p);
			Kit.Add<MovementModifier>(p);
			Kit.Add<LockKeysOwner>(p);
			Kit.Add<MovingEntityMonitor>(p);
			Kit.Add<FallingEntity>(p);
			// Blown, it is moved by its wind states (PlayerPushedByWindState), not by the component's own Update.
			Kit.Add<MoveableByWind>(p, ("m_IsMoveByAnimation", true));
			Kit.Add<OperationContinuousDetector>(p, ("m_PathSign", s_PathSign));
			Kit.Add<PlayerController>(p);
			Kit.Add<PlayerMeditationController>(p);
			// Its footsteps (the skin's step events, through PlayerAnimEventReceiver): one sound per surface.
			RandomSoundPitcher Step(string clip) { return Scenes.Pitcher(p.transform, clip, clip, 0.3f, 0.9f, 1.1f); }
			Kit.Add<AnimEventSoundPlayer>(p, ("m_SimpleSound", new StringAudioSourceDictionary()), ("m_RandomizedSound", new StringRandomSoundPitcherDictionary()),
				("m_StepOnStone", Step("StepStone")), ("m_StepOnVine", Step("StepVine")), ("m_StepIntoWater", Step("StepWater")));
		}

		// An actor's body: plates and bogs (TriggerController) take the entity's collider, and their trigger volumes
		// meet it. Half a cube high, so that from the camera it hides no top face of the cubes behind it (a tap
		// that hits an actor stands for a tap on its own face).
		static void AddBody(GameObject actor)
		{
			var body = actor.AddComponent<BoxCollider>();
			body.center = new Vector3(0, 0.5f, 0);
			body.size = new Vector3(1, 1, 1);
		}

		static void BuildCompanion(Transform section)
		{
			var c = Kit.Go("Companion", section, OnTop(CompanionStart));
			c.tag = "Companion";
			c.layer = LayerMask.NameToLayer("Actor");
			AddBody(c);
			var charged = new StringParticleSystemDictionary();
			foreach (var element in new[] { "void", "water", "fire", "wind", "earth" })
				charged[element] = Kit.Go("Charged_" + element, c.transform).AddComponent<ParticleSystem>();
			Kit.Add<SkinController>(c, ("m_SkinType", SkinManager.SkinType.Companion));
			Kit.Add<FightAndDeathSkill>(c, ("m_UnitType", FightAndDeathSkill.UnitType.COMPANION));
			Kit.Add<FallingEntity>(c);
			// Blown, it is moved by its wind states (CompanionPushedByWindState), not by the component's own Update.
			Kit.Add<MoveableByWind>(c, ("m_IsMoveByAnimation", true));
			Kit.Add<NavigationCubeConnector>(c);
			Kit.Add<MovingEntityMonitor>(c);
			Kit.Add<LockKeysOwner>(c);
			Kit.Add<CompanionAbilityController>(c);
			Kit.Add<CompanionEntity>(c, ("m_ChargedElementParticleSystems", charged));
		}

		// ---------------------------------------------------------------- level-design scene
		// The design helpers' scene: only the reference grid the designers snap to (no section here).
		static void BuildDesign()
		{
			Kit.Add<SnapToGrid>(Kit.Go("DesignGrid"));
		}

		// ---------------------------------------------------------------- art scene
		static void BuildArt()
		{
			var section = Kit.Go("ArtSection0");
			Kit.Add<SnapToGrid>(section);
			Kit.Add<Section>(section, ("m_Index", 0), ("m_VisibleSectionList", new List<int>()));
			foreach (var c in Cubes)
			{
				var mesh = Kit.Go("Rock_" + c.x + "_" + c.y + "_" + c.z, section.transform, new Vector3(c.x * 2, c.y * 2, c.z * 2));
				mesh.AddComponent<MeshRenderer>();
			}
			ArtPieces.Build(section.transform);
		}

		// ---------------------------------------------------------------- animator controllers
		// The player's states: each named like the trigger that enters it, tagged as the scripts test
		// (Idle, Dead, UseTeleporter), with the StateMachineBehaviour the scripts fetch.
		static RuntimeAnimatorController PlayerController()
		{
			var c = EngineHost.CreateController("Player");
			// Idle-tagged states show the call/wait icons (PlayerShowHideTeleportIconState).
			var icons = new PlayerShowHideTeleportIconState();
			EngineHost.DefineState(c, "Idle", 2f, "Idle", true, new PlayerIdleState(), icons);
			EngineHost.DefineState(c, "Wait", 2f, "Idle", false, icons);
			EngineHost.DefineState(c, "Meditate", 2f, "Idle", true, new PlayerIdleState(), icons);
			EngineHost.DefineState(c, "Walk", 0.6f, null, false, new PlayerWalkState());
			EngineHost.AddAnimationEvent(c, "Walk", 0.75f, "OnStepSound");
			DefinePlayerMoves(c);
			var pushPull = new PlayerPushPullState();
			foreach (var s in new[] { "StartPushPull", "PushPullIdle", "Push", "Pull", "AfterPushFinished", "AfterPullFinished", "EndPushPull1", "EndPushPull2", "CancelPushPull" })
				EngineHost.DefineState(c, s, 0.6f, null, s == "PushPullIdle", pushPull);
			// A push or pull lets go of the block (the companion waits for that), then the player steps back onto its face.
			EngineHost.AddAnimationEvent(c, "Push", 1f, "NotifyEndOfPush");
			EngineHost.AddAnimationEvent(c, "Pull", 1f, "NotifyEndOfPull");
			EngineHost.AddTransition(c, "Push", "AfterPushFinished", null);
			EngineHost.AddTransition(c, "Pull", "AfterPullFinished", null);
			EngineHost.AddTransition(c, "AfterPushFinished", "EndPushPull2", null);
			EngineHost.AddTransition(c, "AfterPullFinished", "EndPushPull2", null);
			var useItem = new PlayerUseItemState();
			foreach (var s in new[] { "UseSwitch", "UseButton", "PickupItem", "PickupItemInPocket", "SwapItem", "GiveFuelRod", "GiveGateKey", "GiveBrokenLever" })
				EngineHost.DefineState(c, s, 1f, null, false, useItem);
			// The lever or button is worked half-way through the clip (PlayerAnimEventReceiver.OnTriggerUseUsable).
			foreach (var s in new[] { "UseSwitch", "UseButton" })
				EngineHost.AddAnimationEvent(c, s, 0.5f, "OnTriggerUseUsable");
			EngineHost.DefineState(c, "UseTeleporter", 1f, "UseTeleporter", false, new PlayerShowHideTeleportIconState());
			EngineHost.DefineState(c, "CallCompanionWithTeleporter", 1f, "UseTeleporter", false, new PlayerShowHideTeleportIconState());
			EngineHost.AddAnimationEvent(c, "CallCompanionWithTeleporter", 0.5f, "OnTeleportCompanion");
			EngineHost.DefineState(c, "AskCompanionToStay", 1f);
			EngineHost.DefineState(c, "WaitWhileCompanionHack", 1f, null, true, useItem);
			// Its trigger enters it from any state, itself included: each hack round re-enters it, whose behaviour
			// ends the player's turn.
			EngineHost.AddTransition(c, null, "WaitWhileCompanionHack", "WaitWhileCompanionHack");
			EngineHost.AddTransition(c, "WaitWhileCompanionHack", "WaitWhileCompanionHack", "WaitWhileCompanionHack");
			var wind = new PlayerPushedByWindState();
			foreach (var s in new[] { "StartBeingPushedByWind", "PushedByWindStart", "PushedByWindLoop", "PushedByWindStop", "PushedByWindFallAndLand", "PushedByWindAndBlocked", "PushedByWindAndBlockedStart" })
				EngineHost.DefineState(c, s, 0.6f, null, false, wind);
			// The wind-up plays into the push start, whose clip pushes the player back by its own motion until the
			// next node's spot takes over (OnRootTranslationMode 1). Each pushed segment (start, loop, fall and land)
			// ends in PushedByWindTransition, an empty pass-through (as the companion's): the segment's exit
			// (PlayerPushedByWindState) sets the trigger for what follows (PushedByWind: the loop, StopBeingPushedByWind:
			// the stop; the others are named like their states) and the spot the next state reaches by its end.
			EngineHost.DefineState(c, "PushedByWindTransition", 0.6f);
			EngineHost.AddTransition(c, "StartBeingPushedByWind", "PushedByWindStart", null);
			EngineHost.SetRootMotion(c, "PushedByWindStart", new Vector3(0, 0, -1f), Vector3.zero);
			EngineHost.AddAnimationEvent(c, "PushedByWindStart", 0.5f, "OnRootTranslationMode", 1);
			foreach (var s in new[] { "PushedByWindStart", "PushedByWindLoop", "PushedByWindFallAndLand" })
				EngineHost.AddTransition(c, s, "PushedByWindTransition", null);
			EngineHost.AddTransition(c, "PushedByWindTransition", "PushedByWindLoop", "PushedByWind");
			EngineHost.AddTransition(c, "PushedByWindTransition", "PushedByWindStop", "StopBeingPushedByWind");
			var carried = new PlayerCarriedByCompanionState();
			EngineHost.DefineState(c, "StartBeingCarried", 1f, null, false, carried);
			EngineHost.DefineState(c, "StopBeingCarried", 1f, null, false, carried);
			// Picked up, the player rides the companion (held) until the drop-off sets it down on its face's cube.
			EngineHost.AddAnimationEvent(c, "StartBeingCarried", 1f, "OnGrabbedByCompanion", 1);
			EngineHost.HoldAtEnd(c, "StartBeingCarried");
			EngineHost.AddAnimationEvent(c, "StopBeingCarried", 1f, "OnGrabbedByCompanion", 0);
			// The drop-off hops forward off the companion by the clip's own motion, then the landing spot takes over.
			EngineHost.SetRootMotion(c, "StopBeingCarried", new Vector3(0, 0, 1.5f), Vector3.zero);
			EngineHost.AddAnimationEvent(c, "StopBeingCarried", 0.5f, "OnRootTranslationMode", 1);
			// The death clip (its end completes the death: PlayerDieState) ends in the Dead-tagged pose, held.
			EngineHost.DefineState(c, "Die", 2f, null, false, new PlayerDieState());
			EngineHost.DefineState(c, "Dead", 1f, "Dead", false, new PlayerDieState());
			EngineHost.HoldAtEnd(c, "Dead");
			EngineHost.AddTransition(c, "Die", "Dead", null);
			EngineHost.SetDefaultState(c, "Idle");

			// Initialize (set on each section load) re-enters Idle from any state, Idle itself included
			// (the any-state transition may go to itself), so it never lingers to cut a later state short.
			EngineHost.AddTransition(c, null, "Idle", "Initialize");
			EngineHost.AddTransition(c, "Idle", "Idle", "Initialize");
			EngineHost.AddTransition(c, null, "Meditate", "StartMeditate");
			EngineHost.AddTransition(c, "Meditate", "Idle", "StopMeditate");
			return c;
		}

		// The player's grid moves. Run: a sub-machine whose entry state picks the start clip by AnimIndex
		// (the relative direction that PlayerRunState sets on entering it), turning with the clip's own
		// rotation, then a loop step for each chained run; each clip's first event hands the translation
		// to the target (OnRootTranslationMode 1), and OnDecelerate near the end lets a cached move chain.
		// Climbs: the clip climbs by root motion, then the target takes over; climbing out onto a top face
		// (ClimbReachHorizontal) ends in Idle, else in ClimbIdle. Stairs: the start state walks to the
		// step, the step clip climbs it by root motion, then the stair idle.
		static void DefinePlayerMoves(RuntimeAnimatorController c)
		{
			const float run = 0.5f;
			EngineHost.DefineStateMachine(c, "Run", new PlayerRunState());
			EngineHost.DefineState(c, "Run/RunStart", 0.3f, null, true);
			EngineHost.AddAnimationEvent(c, "Run/RunStart", 0f, "OnRootTranslationMode", 0);
			string[] starts = { "RunStartFront", "RunStartBack", "RunStartLeft", "RunStartRight" };
			float[] turns = { 0f, 180f, -90f, 90f };
			for (int i = 0; i < starts.Length; i++)
			{
				EngineHost.DefineState(c, "Run/" + starts[i], run);
				EngineHost.SetRootMotion(c, "Run/" + starts[i], Vector3.zero, new Vector3(0, turns[i] / run, 0));
				EngineHost.AddTransition(c, "Run/RunStart", "Run/" + starts[i], "AnimIndex", i);
			}
			foreach (var s in new[] { "RunLoopRightFoot_1", "RunLoopLeftFoot_1" })
				EngineHost.DefineState(c, "Run/" + s, 0.4f);
			foreach (var s in starts)
				EngineHost.AddTransition(c, "Run/" + s, "Run/RunLoopRightFoot_1", "Run");
			EngineHost.AddTransition(c, "Run/RunLoopRightFoot_1", "Run/RunLoopLeftFoot_1", "Run");
			EngineHost.AddTransition(c, "Run/RunLoopLeftFoot_1", "Run/RunLoopRightFoot_1", "Run");
			foreach (var s in starts.Concat(new[] { "RunLoopRightFoot_1", "RunLoopLeftFoot_1" }))
			{
				EngineHost.AddAnimationEvent(c, "Run/" + s, 0f, "OnRootTranslationMode", 1);
				EngineHost.AddAnimationEvent(c, "Run/" + s, 0.85f, "OnDecelerate");
				EngineHost.AddAnimationEvent(c, "Run/" + s, 0.75f, "OnStepSound");	// a foot down late in the step
			}
			// After the chained steps above, so that a run already under way goes on with a loop step.
			EngineHost.AddTransition(c, null, "Run/RunStart", "Run");

			EngineHost.DefineState(c, "Jump", 0.8f, null, false, new PlayerJumpState());
			EngineHost.DefineState(c, "BounceBack", 0.6f, null, false, new PlayerBounceBackState());
			EngineHost.DefineState(c, "StuckInMud", 0.6f);

			// Climbs: up and down 2 units, sideways 2 units, in 0.8 s; the target takes the last 40 %.
			const float climb = 0.8f;
			var climbState = new PlayerClimbState();
			var moves = new (string name, Vector3 v)[] { ("ClimbUp", Vector3.up), ("ClimbDown", Vector3.down), ("ClimbLeft", Vector3.left), ("ClimbRight", Vector3.right) };
			EngineHost.DefineState(c, "ClimbIdle", 1f, null, true, climbState);
			foreach (var (name, v) in moves)
			{
				EngineHost.DefineState(c, name, climb, null, false, climbState);
				EngineHost.SetRootMotion(c, name, v * (2f / climb), Vector3.zero);
				EngineHost.AddAnimationEvent(c, name, 0.6f, "OnRootTranslationMode", 1);
				EngineHost.AddAnimationEvent(c, name, 1f, "NotifyEndOfClimb");
				EngineHost.AddTransition(c, name, "Idle", "ClimbReachHorizontal", true, atEnd: true);
				EngineHost.AddTransition(c, name, "ClimbIdle", null);
			}

			// Stairs: StartWalk* walks to the foot of the step (PlayerClimbStairState sets that target),
			// the step clip climbs one unit forward and one up (or down) by root motion.
			const float step = 0.4f;
			var stairs = new PlayerClimbStairState();
			foreach (var (dir, dy) in new[] { ("Up", 1f), ("Down", -1f) })
			{
				string machine = "Walk" + dir + "Stair";
				EngineHost.DefineState(c, machine + "/StartWalk" + dir + "Stair", 0.4f, null, false, stairs);
				EngineHost.DefineState(c, machine + "/" + dir + "StairStep", step, null, false, stairs);
				EngineHost.SetRootMotion(c, machine + "/" + dir + "StairStep", new Vector3(0, dy, 1) / step, Vector3.zero);
				EngineHost.AddAnimationEvent(c, machine + "/" + dir + "StairStep", 0f, "OnRootTranslationMode", 0);
				EngineHost.AddAnimationEvent(c, machine + "/" + dir + "StairStep", 0f, "OnRootRotationMode", 1);	// faces the stairs, not the foot just passed
				EngineHost.DefineState(c, dir + "StairIdle", 1f, null, true, stairs);
				EngineHost.AddTransition(c, null, machine + "/StartWalk" + dir + "Stair", machine);
				EngineHost.AddTransition(c, machine + "/StartWalk" + dir + "Stair", machine + "/" + dir + "StairStep", null);
				EngineHost.AddTransition(c, machine + "/" + dir + "StairStep", dir + "StairIdle", null);
			}
		}

		static RuntimeAnimatorController CompanionController()
		{
			var c = EngineHost.CreateController("Companion");
			EngineHost.DefineState(c, "Idle", 2f, "Idle", true, new CompanionIdleState());
			EngineHost.DefineState(c, "Idle Long", 3f, "Idle", false, new CompanionIdleState());
			EngineHost.DefineState(c, "Stay", 2f, "Idle", true, new CompanionIdleState());
			// Run: forward by root motion (2 units a second), the target takes the second half.
			EngineHost.DefineState(c, "Run", 0.5f, null, false, new CompanionRunState());
			EngineHost.SetRootMotion(c, "Run", new Vector3(0, 0, 2f), Vector3.zero);
			EngineHost.AddAnimationEvent(c, "Run", 0.5f, "OnRootTranslationMode", 1);
			EngineHost.DefineState(c, "Jump", 0.8f, null, false, new CompanionRunState());
			// Climbs move to the target (CompanionEntity sets the mode); they end hanging in Climb Idle,
			// or standing in Idle when Climb Exit (a bool) is set for climbing out onto a top face.
			var climb = new CompanionClimbState();
			EngineHost.DefineState(c, "Climb Idle", 1f, null, true, climb);
			foreach (var s in new[] { "Climb Up", "Climb Down", "Climb Left", "Climb Right" })
			{
				EngineHost.DefineState(c, s, 0.8f, null, false, climb);
				EngineHost.AddTransition(c, s, "Idle", "Climb Exit", true, atEnd: true);
				EngineHost.AddTransition(c, s, "Climb Idle", null);
			}
			var glide = new CompanionGlideState();
			// The glide loops until the drop-off (CompanionGlideState triggers it on reaching the far plate).
			foreach (var s in new[] { "Pick Up MC", "Glide", "Drop Off MC" })
				EngineHost.DefineState(c, s, 1f, null, s == "Glide", glide);
			// The pick-up plays to its end (the player reaches the companion and is grabbed) before the glide starts.
			EngineHost.AddTransition(c, "Pick Up MC", "Glide", "Glide", atEnd: true);
			EngineHost.DefineState(c, "Pickup", 1f);
			// A hack round: the start clip plays into Hack, whose behaviour walks up to the panel and hacks it once.
			EngineHost.DefineState(c, "Hack (Start)", 0.3f);
			EngineHost.DefineState(c, "Hack", 1f, null, false, new CompanionHackState());
			EngineHost.AddTransition(c, "Hack (Start)", "Hack", null);
			EngineHost.DefineState(c, "Attack", 1f, null, false, new CompanionAttackState());
			EngineHost.DefineState(c, "Hit", 1f, null, false, new CompanionHitState());
			// A lethal hit goes on into the Dead-tagged death clip, whose end makes the companion ready to restart
			// (CompanionHitState), then into the lying pose, held.
			EngineHost.DefineState(c, "Die", 2f, "Dead", false, new CompanionHitState());
			EngineHost.DefineState(c, "Dead", 1f);
			EngineHost.HoldAtEnd(c, "Dead");
			EngineHost.AddTransition(c, "Hit", "Die", null);
			EngineHost.AddTransition(c, "Die", "Dead", null);
			// Blown: the wind-up (entered by its trigger, CompanionEntity.OnBlewStart) plays into the push start, whose
			// clip pushes the companion back by its own motion until the next node's spot takes over (OnRootTranslationMode 1).
			// Each pushed segment (start, loop, fall end) ends in the empty "Pushed by wind transition"; the segment's exit
			// (CompanionPushedByWindState) sets the trigger for what follows (Pushed by Wind: the loop, Pushed by Wind End:
			// the end, Fall, Pushed by Wind Start, Idle) and the spot the next state reaches by its end.
			var wind = new CompanionPushedByWindState();
			foreach (var s in new[] { "Pushed by Wind", "Pushed by Wind (Start)", "Pushed by Wind (Loop)", "Pushed by Wind (End)", "Fall", "Fall (End)", "Pushed by wind transition" })
				EngineHost.DefineState(c, s, 0.6f, null, false, wind);
			EngineHost.AddTransition(c, "Pushed by Wind", "Pushed by Wind (Start)", null);
			EngineHost.SetRootMotion(c, "Pushed by Wind (Start)", new Vector3(0, 0, -1f), Vector3.zero);
			EngineHost.AddAnimationEvent(c, "Pushed by Wind (Start)", 0.5f, "OnRootTranslationMode", 1);
			EngineHost.AddTransition(c, "Fall", "Fall (End)", null);
			foreach (var s in new[] { "Pushed by Wind (Start)", "Pushed by Wind (Loop)", "Fall (End)" })
				EngineHost.AddTransition(c, s, "Pushed by wind transition", null);
			foreach (var (trigger, s) in new[] { ("Pushed by Wind", "Pushed by Wind (Loop)"), ("Pushed by Wind End", "Pushed by Wind (End)"),
				("Fall", "Fall"), ("Pushed by Wind Start", "Pushed by Wind (Start)") })
				EngineHost.AddTransition(c, "Pushed by wind transition", s, trigger);
			EngineHost.DefineState(c, "Teleport", 1f);
			EngineHost.DefineState(c, "Stuck", 1f);
			EngineHost.DefineState(c, "Bounce Back", 0.6f);
			EngineHost.DefineState(c, "Charge", 1f);
			// Ability and Craft: the usable is used halfway through (OnUseUsable); leaving the state ends the action.
			EngineHost.DefineState(c, "Ability", 1f, null, false, new CompanionAbilityState());
			EngineHost.AddAnimationEvent(c, "Ability", 0.5f, "OnUseUsable");
			EngineHost.DefineState(c, "Craft", 1f, null, false, new CompanionAbilityState());
			EngineHost.AddAnimationEvent(c, "Craft", 0.5f, "OnUseUsable");
			EngineHost.SetDefaultState(c, "Idle");
			EngineHost.AddTransition(c, null, "Idle", "Respawn");
			return c;
		}
	}
}
