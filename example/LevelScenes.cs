// Host: the level scenes as the editor would have saved them: the level's main scene (ScenesManager),
// the global scene (managers, HUD, camera), the level-design scene and the art scene. The section
// (navigation cubes, the player and the companion) lives in the main scene, with ScenesManager.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

namespace Host
{
	public static class LevelScenes
	{
		public const string Level = "W01_L01";
		public const string GlobalScene = "Global";
		// The main scene's folder under Assets; its design and art scenes are loaded by "<folder>/<name>".
		public const string Folder = "Levels/W01_L01/";
		public const string DesignScene = Level + "_Design";
		public const string ArtScene = Level + "_Art";

		// The names for TimelineManager's m_LevelsList (the world map and the global scene use the same list).
		public static readonly List<string> LevelNames = new List<string> { Level };

		// Grid of the one section: cubes at grid (x, 0, z); the player starts at Start, the companion beside it.
		public static readonly Vector3[] Cubes = BuildGrid();
		public static readonly Vector3 Start = new Vector3(0, 0, 1);
		public static readonly Vector3 CompanionStart = new Vector3(0, 0, 0);

		static Vector3[] BuildGrid()
		{
			var l = new List<Vector3>();
			for (int x = 0; x < 4; x++) for (int z = 0; z < 3; z++) l.Add(new Vector3(x, 0, z));
			l.Add(new Vector3(3, 1, 0));	// one raised cube, to climb onto
			return l.ToArray();
		}

		static Skin s_PlayerSkin, s_CompanionSkin;
		static GameObject s_PathSign;

		// SkinManager.m_SkinTable / m_WorldSkinMapping: the player's and the companion's default outfits, worn in every world.
		public static List<SkinManager.SkinTableEntry> SkinTable()
		{
			return new List<SkinManager.SkinTableEntry> {
				new SkinManager.SkinTableEntry { SkinName = "Default", SkinObject = s_PlayerSkin, SkinType = SkinManager.SkinType.Player },
				new SkinManager.SkinTableEntry { SkinName = "Default", SkinObject = s_CompanionSkin, SkinType = SkinManager.SkinType.Companion },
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
			s_CompanionSkin = BuildSkinPrefab("EdenSkin", "Eden", CompanionController(), typeof(CompanionAnimEventReceiver));
			s_PathSign = EngineHost.CreatePrefab("PathSign", go => go.AddComponent<MeshRenderer>());

			// Registered by their path under Assets (the level itself is loaded by its bare name).
			EngineHost.RegisterScene(Folder + Level, BuildMain);
			EngineHost.RegisterScene(GlobalScene, BuildGlobal);
			EngineHost.RegisterScene(Folder + DesignScene, BuildDesign);
			EngineHost.RegisterScene(Folder + ArtScene, BuildArt);
		}

		// ---------------------------------------------------------------- main scene
		static void BuildMain()
		{
			// Made first: ScenesManager.Awake hides the scene's other roots before they wake, and they
			// wake when StartGameLogic shows them again, after the global scene is in and the events reset.
			// The LocalizationManager beside it (woken first) serves the loading screen that the first
			// load makes when the level is started on its own.
			var sm = Kit.Go("ScenesManager");
			Kit.Add<LocalizationManager>(sm, ("m_Fonts", Scenes.LevelFonts()));
			Kit.Add<ScenesManager>(sm,
				("m_GlobalSceneNames", new List<string> { GlobalScene }),
				("m_LocalSceneNames", new List<string> { DesignScene }),
				("m_ArtSceneNames", new List<string> { ArtScene }));

			BuildSection();

			var light = Kit.Go("Directional Light");
			light.transform.rotation = Quaternion.Euler(50, -30, 0);
		}

		// ---------------------------------------------------------------- global scene
		static void BuildGlobal()
		{
			Kit.Add<GlobalParameters>(Kit.Go("GlobalParameters"), ("m_CompanionAbilityUnlockCubeCount", new StringIntDictionary()));
			Kit.Add<InputManager>(Kit.Go("InputManager"));
			Kit.Add<TurnManager>(Kit.Go("TurnManager"));

			var lc = Kit.Go("LevelController");
			Kit.Add<LevelController>(lc);
			Kit.Add<TimelineManager>(lc, ("m_LevelsList", new List<string>(LevelNames)));
			Kit.Add<GameManager>(lc);

			var sound = Kit.Go("SoundManager");
			var listener = Kit.Go("AudioListener", sound.transform);
			var flat = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
			Kit.Add<SoundManager>(sound,
				("m_MasterAudioMixer", Scenes.Mixer),
				("m_AudioListener", listener),
				("m_StartLevelFadeIn", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1))),
				("m_CurtainFadeOut", new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0))),
				("m_CurtainFadeIn", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1))));

			AddSkinManager(Kit.Go("SkinManager"));
			Kit.Add<ExplorationItemManager>(Kit.Go("ExplorationItemManager"));
			Kit.Add<WaterEffectManager>(Kit.Go("WaterEffectManager"));

			// The level camera, looking down at the grid from the south, as the section's anchor places it.
			var cam = Kit.Go("GameCamera");
			cam.tag = "MainCamera";
			PlaceCamera(cam.transform);
			var camera = cam.AddComponent<Camera>();
			camera.fieldOfView = 50;
			Kit.Add<GameCamera>(cam);

			BuildHUD();
		}

		static readonly Vector3 GridCenter = new Vector3(3, 1, 2);
		static void PlaceCamera(Transform t)
		{
			t.position = GridCenter + new Vector3(0, 14, -10);
			t.LookAt(GridCenter);
		}

		// The SkinManager prefab, placed both on the boot's persistent object and in the global scene (same tables).
		public static SkinManager AddSkinManager(GameObject go)
		{
			return Kit.Add<SkinManager>(go, ("m_SkinTable", SkinTable()), ("m_WorldSkinMapping", WorldSkinMapping()));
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
			var ui3d = Kit.Go("UI3DCamera", hud.transform);
			ui3d.AddComponent<Camera>();

			var curtain = Kit.Go("Curtain", hud.transform);
			var img = curtain.AddComponent<Image>();
			img.color = new Color(0, 0, 0, 0);
			Kit.Add<Curtain>(curtain);

			// The level title: the curtains open over the intro clip, then input is given back.
			var intro = Kit.Go("LevelIntro", hud.transform);
			var animation = intro.AddComponent<Animation>();
			animation.AddClip(EngineHost.CreateClip("LevelIntro", 3f), "LevelIntro");
			var label = Text(Kit.Go("Title", intro.transform), Level, 60);
			var sub = Text(Kit.Go("Subtitle", intro.transform), Level + "_SUB", 36);
			Kit.Add<LevelIntro>(intro, ("m_Label", label), ("m_Subtitle", sub));

			var restart = Button(hud, "RestartButton");
			var mainMenu = Button(hud, "MainMenuButton");
			var useIcons = Kit.Go("UseIconCanvas", hud.transform);
			var counter = Kit.Go("CubesCounter", hud.transform);
			Kit.Add<HUDCubesCounter>(counter, ("m_CubeIcons", Activator.CreateInstance(typeof(HUDCubesCounter).GetField("m_CubeIcons", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType)));
			counter.SetActive(false);
			var newOutfit = Kit.Go("NewOutfitUnlocked", hud.transform);
			var wait = Button(hud, "WaitButton"); wait.SetActive(false);
			var call = Button(hud, "CallButton"); call.SetActive(false);
			var cinematic = Kit.Go("CinematicContainer", hud.transform);
			cinematic.SetActive(false);

			// The speech box starts hidden (its Awake hides it too when first shown).
			var speech = Kit.Go("Speechbox", hud.transform);
			speech.SetActive(false);
			var speechText = Text(Kit.Go("Text", speech.transform), "", 24);
			var speechBox = Kit.Add<CinematicSpeechbox>(speech, ("m_TextLabel", speechText), ("m_MainContainer", speech));

			var ui = new StringGameObjectDictionary
			{
				{ "curtain", curtain }, { "restartSection", restart }, { "gotoMainMenu", mainMenu },
				{ "useIconCanvas", useIcons }, { "cubesCounter", counter }, { "newOutfitUnlocked", newOutfit },
				{ "wait", wait }, { "call", call }, { "cinematicContainer", cinematic }, { "levelIntro", intro },
			};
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
		static void BuildSection()
		{
			var section = Kit.Go("Section0");
			Kit.Add<SnapToGrid>(section);
			Kit.Add<Section>(section, ("m_Index", 0), ("m_VisibleSectionList", new List<int>()));

			int tile = LayerMask.NameToLayer("Tile");
			foreach (var c in Cubes)
			{
				var cube = Kit.Go("Cube_" + c.x + "_" + c.y + "_" + c.z, section.transform, new Vector3(c.x * 2, c.y * 2, c.z * 2));
				cube.layer = tile;
				var box = cube.AddComponent<BoxCollider>();
				box.size = new Vector3(2, 2, 2);
				Kit.Add<SnapToGrid>(cube);
				Kit.Add<NavigationCube>(cube);
				Kit.Add<InTilePositioning>(cube);
				if (c == Start)
					Kit.Add<CheckpointTrigger>(cube, ("m_Type", CheckpointTrigger.Sequence.SECTION_START), ("m_Face", NavigationCube.Direction.UP));
			}

			// The camera anchor: its volume covers the section; its point is where the camera sits.
			var anchor = Kit.Go("CameraAnchor", section.transform, GridCenter);
			var vol = anchor.AddComponent<BoxCollider>();
			vol.isTrigger = true;
			vol.size = new Vector3(10, 6, 8);
			var point = Kit.Go("CameraPoint", anchor.transform);
			PlaceCamera(point.transform);
			Kit.Add<SectionCameraAnchor>(anchor, ("m_CameraAnchor", point.transform));

			BuildPlayer(section.transform);
			BuildCompanion(section.transform);
		}

		static Vector3 OnTop(Vector3 grid) { return new Vector3(grid.x * 2, grid.y * 2 + 1, grid.z * 2); }

		static void BuildPlayer(Transform section)
		{
			var p = Kit.Go("Player", section, OnTop(Start));
			p.tag = "Player";
			p.layer = LayerMask.NameToLayer("Actor");
			Kit.Add<SkinController>(p, ("m_SkinType", SkinManager.SkinType.Player));
			Kit.Add<FightAndDeathSkill>(p, ("m_UnitType", FightAndDeathSkill.UnitType.PLAYER));
			Kit.Add<PlayerEntity>(p);
			Kit.Add<NavigationCubeConnector>(p);
			Kit.Add<MovementModifier>(p);
			Kit.Add<LockKeysOwner>(p);
			Kit.Add<MovingEntityMonitor>(p);
			Kit.Add<FallingEntity>(p);
			Kit.Add<MoveableByWind>(p);
			Kit.Add<OperationContinuousDetector>(p, ("m_PathSign", s_PathSign));
			Kit.Add<PlayerController>(p);
			Kit.Add<PlayerMeditationController>(p);
		}

		static void BuildCompanion(Transform section)
		{
			var c = Kit.Go("Companion", section, OnTop(CompanionStart));
			c.tag = "Companion";
			c.layer = LayerMask.NameToLayer("Actor");
			var charged = new StringParticleSystemDictionary();
			foreach (var element in new[] { "void", "water", "fire", "wind", "earth" })
				charged[element] = Kit.Go("Charged_" + element, c.transform).AddComponent<ParticleSystem>();
			Kit.Add<SkinController>(c, ("m_SkinType", SkinManager.SkinType.Companion));
			Kit.Add<FightAndDeathSkill>(c, ("m_UnitType", FightAndDeathSkill.UnitType.COMPANION));
			Kit.Add<FallingEntity>(c);
			Kit.Add<MoveableByWind>(c);
			Kit.Add<NavigationCubeConnector>(c);
			Kit.Add<MovingEntityMonitor>(c);
			Kit.Add<LockKeysOwner>(c);
			Kit.Add<CompanionAbilityController>(c);
			Kit.Add<CompanionEntity>(c, ("m_ChargedElementParticleSystems", charged));
			Kit.Add<OperationContinuousDetector>(c, ("m_PathSign", s_PathSign));
			Kit.Add<CompanionController>(c);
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
		}

		// ---------------------------------------------------------------- animator controllers
		// The player's states: each named like the trigger that enters it, tagged as the scripts test
		// (Idle, Dead, UseTeleporter), with the StateMachineBehaviour the scripts fetch.
		static RuntimeAnimatorController PlayerController()
		{
			var c = EngineHost.CreateController("Player");
			EngineHost.DefineState(c, "Idle", 2f, "Idle", true, new PlayerIdleState());
			EngineHost.DefineState(c, "Wait", 2f, "Idle");
			EngineHost.DefineState(c, "Meditate", 2f, "Idle", true, new PlayerIdleState());
			EngineHost.DefineState(c, "Walk", 0.6f, null, false, new PlayerWalkState());
			EngineHost.DefineState(c, "Run", 0.5f, null, false, new PlayerRunState());
			EngineHost.DefineState(c, "Jump", 0.8f, null, false, new PlayerJumpState());
			EngineHost.DefineState(c, "BounceBack", 0.6f, null, false, new PlayerBounceBackState());
			EngineHost.DefineState(c, "StuckInMud", 0.6f);
			foreach (var s in new[] { "ClimbUp", "ClimbDown", "ClimbLeft", "ClimbRight", "ClimbReachHorizontal" })
				EngineHost.DefineState(c, s, 0.8f, null, false, new PlayerClimbState());
			EngineHost.DefineState(c, "ClimbIdle", 1f, null, true, new PlayerClimbState());
			foreach (var s in new[] { "WalkUpStair", "WalkDownStair" })
				EngineHost.DefineState(c, s, 0.7f, null, false, new PlayerClimbStairState());
			foreach (var s in new[] { "UpStairIdle", "DownStairIdle" })
				EngineHost.DefineState(c, s, 1f, null, true, new PlayerClimbStairState());
			var pushPull = new PlayerPushPullState();
			foreach (var s in new[] { "StartPushPull", "PushPullIdle", "Push", "Pull", "AfterPushFinished", "AfterPullFinished", "EndPushPull1", "EndPushPull2", "CancelPushPull" })
				EngineHost.DefineState(c, s, 0.6f, null, s == "PushPullIdle", pushPull);
			var useItem = new PlayerUseItemState();
			foreach (var s in new[] { "UseSwitch", "UseButton", "PickupItem", "PickupItemInPocket", "SwapItem", "GiveFuelRod", "GiveGateKey", "GiveBrokenLever" })
				EngineHost.DefineState(c, s, 1f, null, false, useItem);
			EngineHost.DefineState(c, "UseTeleporter", 1f, "UseTeleporter", false, new PlayerShowHideTeleportIconState());
			EngineHost.DefineState(c, "CallCompanionWithTeleporter", 1f, "UseTeleporter", false, new PlayerShowHideTeleportIconState());
			EngineHost.DefineState(c, "AskCompanionToStay", 1f);
			EngineHost.DefineState(c, "WaitWhileCompanionHack", 1f, null, true);
			var wind = new PlayerPushedByWindState();
			foreach (var s in new[] { "StartBeingPushedByWind", "PushedByWindStart", "PushedByWindLoop", "PushedByWindStop", "PushedByWindFallAndLand", "PushedByWindAndBlocked", "PushedByWindAndBlockedStart" })
				EngineHost.DefineState(c, s, 0.6f, null, false, wind);
			var carried = new PlayerCarriedByCompanionState();
			EngineHost.DefineState(c, "StartBeingCarried", 1f, null, false, carried);
			EngineHost.DefineState(c, "StopBeingCarried", 1f, null, false, carried);
			EngineHost.DefineState(c, "Die", 2f, "Dead", false, new PlayerDieState());
			EngineHost.HoldAtEnd(c, "Die");
			EngineHost.SetDefaultState(c, "Idle");

			// Initialize (set on each section load) re-enters Idle from any state, Idle itself included
			// (the any-state transition may go to itself), so it never lingers to cut a later state short.
			EngineHost.AddTransition(c, null, "Idle", "Initialize");
			EngineHost.AddTransition(c, "Idle", "Idle", "Initialize");
			EngineHost.AddTransition(c, null, "Meditate", "StartMeditate");
			EngineHost.AddTransition(c, "Meditate", "Idle", "StopMeditate");
			return c;
		}

		static RuntimeAnimatorController CompanionController()
		{
			var c = EngineHost.CreateController("Companion");
			EngineHost.DefineState(c, "Idle", 2f, "Idle", true, new CompanionIdleState());
			EngineHost.DefineState(c, "Idle Long", 3f, "Idle", false, new CompanionIdleState());
			EngineHost.DefineState(c, "Stay", 2f, "Idle", true, new CompanionIdleState());
			EngineHost.DefineState(c, "Run", 0.5f, null, false, new CompanionRunState());
			EngineHost.DefineState(c, "Jump", 0.8f, null, false, new CompanionRunState());
			foreach (var s in new[] { "Climb Up", "Climb Down", "Climb Left", "Climb Right", "Climb Exit" })
				EngineHost.DefineState(c, s, 0.8f, null, false, new CompanionClimbState());
			var glide = new CompanionGlideState();
			foreach (var s in new[] { "Pick Up MC", "Glide", "Drop Off MC" })
				EngineHost.DefineState(c, s, 1f, null, false, glide);
			EngineHost.DefineState(c, "Pickup", 1f);
			EngineHost.DefineState(c, "Hack (Start)", 1f, null, false, new CompanionHackState());
			EngineHost.DefineState(c, "Attack", 1f, null, false, new CompanionAttackState());
			EngineHost.DefineState(c, "Hit", 1f, null, false, new CompanionHitState());
			EngineHost.DefineState(c, "Die", 2f, "Dead", false, new CompanionHitState());
			EngineHost.HoldAtEnd(c, "Die");
			EngineHost.DefineState(c, "Pushed by Wind", 1f, null, false, new CompanionPushedByWindState());
			EngineHost.DefineState(c, "Teleport", 1f);
			EngineHost.DefineState(c, "Stuck", 1f);
			EngineHost.DefineState(c, "Bounce Back", 0.6f);
			EngineHost.DefineState(c, "Charge", 1f);
			EngineHost.DefineState(c, "Ability", 1f, null, false, new CompanionAbilityState());
			EngineHost.DefineState(c, "Craft", 1f);
			EngineHost.SetDefaultState(c, "Idle");
			EngineHost.AddTransition(c, null, "Idle", "Respawn");
			return c;
		}
	}
}
