// Host: the art scene's small set pieces, as the editor would have saved them under its art section: a rock
// whose script turns it red, a windmill and a memory shard that turn, a viewer orbiting the windmill, a totem
// and a chest whose Animator parameters follow curves of their legacy clips, a wind chime whose clip rings
// its AudioSource, and an outfit whose parts take custom colours.
// Also the sound lab "Lab_Sound" (job 17): its design section holds a stone guardian whose animation events play
// its sounds (steps by the material of the cube below, a stomp at a random pitch, a roar), a cube faced with
// vines and a shallow pool (a water cell at the surface above a cube) for the player's footsteps.
using UnityEngine;

namespace Host
{
	public static class ArtPieces
	{
		// Grid point under the guardian, the vine-faced cube and the cube under the pool (cubes of section 0).
		public static readonly Vector3 GuardianCube = new Vector3(2, 0, 2);
		public static readonly Vector3 VineCube = new Vector3(1, 0, 1);
		public static readonly Vector3 PoolCube = new Vector3(1, 0, 2);

		public static void SoundSection0()
		{
			var section = LevelScenes.BuildSection(LevelScenes.Cubes).transform;
			Kit.Set(section.Find(CubeName(VineCube)).GetComponent<NavigationCube>(), "m_UpMaterial", NavigationCube.MaterialType.VINE);
			BuildGuardian(section);

			// The pool: a water cell over the cube, its gate (never opened) holding the surface half a cube above the cube's top.
			var pool = Kit.Go("Pool", section);
			Kit.Add<SnapToGrid>(pool);
			var cell = Kit.Go("Water", pool.transform);
			cell.transform.position = (PoolCube + Vector3.up) * 2;
			Kit.Add<SnapToGrid>(cell);
			Kit.Add<LockKeysOwner>(cell);
			Kit.Add<WaterEntity>(cell);
			var gate = Kit.Go("PoolGate", section);
			gate.transform.position = PoolCube * 2 + new Vector3(0, 1.5f, 0);
			Kit.Add<WaterGate>(gate, ("m_WaterEntityRoot", Kit.Add<WaterEntityRoot>(pool)), ("m_MinTileHeight", 0f), ("m_MaxTileHeight", 0f));
		}

		static string CubeName(Vector3 c) { return "Cube_" + c.x + "_" + c.y + "_" + c.z; }

		public static void Build(Transform section)
		{
			var rock = Piece("ExampleRock", section, new Vector3(-2, 1, 6), new Color(0.5f, 0.5f, 0.5f));
			rock.AddComponent<example>();

			var windmill = Piece("Windmill", section, new Vector3(-4, 2, 6), Color.white);
			Kit.Add<SimpleRotate>(windmill, ("DegPerSec", 90f));

			var shard = Piece("MemoryShard", section, new Vector3(-4, 2, 0), Color.white);
			Kit.Add<RotateObjectOverTime>(shard, ("m_DegreesPerSecond", new Vector3(0, 45, 0)));

			var viewer = Kit.Go("OrbitViewer", section);
			Kit.Add<OrbitViewer>(viewer, ("Target", windmill.transform), ("OrbitEnabled", true), ("Offset", Vector3.up), ("distance", 3f), ("Speed", 20f));

			// The totem's glow parameter rises with its wake clip, 0 to 1 over 2 seconds.
			var totem = Animated("Totem", section, new Vector3(-2, 1, 0), "Totem", "Idle");
			Kit.Add<AnimatorToAnimationAdapter>(totem, ("m_ModeValue", AnimatorToAnimationAdapter.Mode.FLOAT), ("m_TargetName", "Glow"));
			Clip(totem, "TotemWake", 2f, false, typeof(AnimatorToAnimationAdapter), "m_TargetFloatValue",
				new AnimationCurve(new Keyframe(0, 0, 0.5f, 0.5f), new Keyframe(2, 1, 0.5f, 0.5f)));

			// The chest's clip turns its bool on at 1 s: the adapter plays the Open state once.
			var chest = Animated("Chest", section, new Vector3(-2, 1, 2), "Chest", "Closed", "Open");
			Kit.Add<AnimatorToAnimationAdapter>(chest, ("m_ModeValue", AnimatorToAnimationAdapter.Mode.STATE_NAME), ("m_TargetName", "Open"));
			Clip(chest, "ChestOpen", 2f, false, typeof(AnimatorToAnimationAdapter), "m_TargetBoolValue", Step(1f, 2f));

			// The chime's looping clip raises its bool from 1 s to 1.5 s of each 2 s: one ring a loop.
			var chime = Kit.Go("WindChime", section, new Vector3(-4, 2, 2));
			Scenes.Sound(chime, "Chime", 0.5f);
			chime.AddComponent<AudioSourceToAnimationAdapter>();
			Clip(chime, "ChimeSwing", 2f, true, typeof(AudioSourceToAnimationAdapter), "m_WillPlaySound", Step(1f, 1.5f));

			var outfit = Kit.Go("Outfit", section, new Vector3(-6, 1, 2));
			outfit.AddComponent<CustomColorsController>();
			foreach (var part in new[] { "Body", "Hair" })
				Piece(part, outfit.transform, Vector3.zero, Color.white).AddComponent<CustomColors>();
		}

		// The guardian: AnimEventSoundPlayer with its sounds on the root; its model's Idle clip steps at 0.25
		// and 0.75, stomps at 0.5 and roars at the end, through BossAnimEventReceiver.
		static void BuildGuardian(Transform section)
		{
			var g = Kit.Go("Guardian", section, new Vector3(GuardianCube.x * 2, GuardianCube.y * 2 + 1, GuardianCube.z * 2));
			var roar = Scenes.Sound(Kit.Go("Roar", g.transform), "GuardianRoar", 0.5f);
			var stomp = Scenes.Pitcher(g.transform, "Stomp", "GuardianStomp", 0.5f, 0.8f, 1.2f);
			var stone = Scenes.Pitcher(g.transform, "GuardianStepStone", "StepStone", 0.5f, 0.9f, 1.1f);
			var vine = Scenes.Pitcher(g.transform, "GuardianStepVine", "StepVine", 0.5f, 0.9f, 1.1f);
			var water = Scenes.Pitcher(g.transform, "GuardianStepWater", "StepWater", 0.5f, 0.9f, 1.1f);
			Kit.Add<AnimEventSoundPlayer>(g,
				("m_SimpleSound", new StringAudioSourceDictionary { { "roar", roar } }),
				("m_RandomizedSound", new StringRandomSoundPitcherDictionary { { "stomp", stomp } }),
				("m_StepOnStone", stone), ("m_StepOnVine", vine), ("m_StepIntoWater", water));

			var c = EngineHost.CreateController("Guardian");
			EngineHost.DefineState(c, "Idle", 2f, "Idle", true);
			EngineHost.AddAnimationEvent(c, "Idle", 0.25f, "OnStepSound");
			EngineHost.AddAnimationEvent(c, "Idle", 0.5f, "OnPlaySound", "stomp");
			EngineHost.AddAnimationEvent(c, "Idle", 0.75f, "OnStepSound");
			EngineHost.AddAnimationEvent(c, "Idle", 1f, "OnPlaySound", "roar");
			var model = Kit.Go("Model", g.transform);
			model.AddComponent<Animator>().runtimeAnimatorController = c;
			model.AddComponent<BossAnimEventReceiver>();
		}

		static GameObject Piece(string name, Transform parent, Vector3 localPos, Color color)
		{
			var go = Kit.Go(name, parent, localPos);
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = name, color = color };
			return go;
		}

		static GameObject Animated(string name, Transform parent, Vector3 localPos, string controller, params string[] states)
		{
			var go = Piece(name, parent, localPos, Color.white);
			var c = EngineHost.CreateController(controller);
			// The first state loops; the others stay at their end once played.
			foreach (var s in states)
			{
				EngineHost.DefineState(c, s, 1f, null, s == states[0]);
				if (s != states[0]) EngineHost.HoldAtEnd(c, s);
			}
			go.AddComponent<Animator>().runtimeAnimatorController = c;
			return go;
		}

		// A legacy clip on the object's Animation, played automatically, with one curve on a field of its component.
		static void Clip(GameObject go, string name, float length, bool loop, System.Type type, string field, AnimationCurve curve)
		{
			var clip = EngineHost.CreateClip(name, length, loop);
			clip.SetCurve("", type, field, curve);
			go.AddComponent<Animation>().AddClip(clip, name);
		}

		// 0, then 1 from `on` to `off` (stepped keys).
		static AnimationCurve Step(float on, float off)
		{
			float inf = float.PositiveInfinity;
			return new AnimationCurve(new Keyframe(0, 0, inf, inf), new Keyframe(on, 1, inf, inf), new Keyframe(off, 0, inf, inf), new Keyframe(off + 10, 0, inf, inf));
		}

	}
}
