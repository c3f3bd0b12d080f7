// Host: one run of the game — starts at the boot scene (or a level), executes input commands, keeps the output log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
	public class HostSession
	{
		// Every line printed: what the game logged and what the commands found.
		public readonly List<string> Output = new List<string>();
		// Where lines also go as they come (the console in Program; null in tests).
		public Action<string> Echo;

		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static HostSession Start(string level = null, Action<string> echo = null)
		{
			var s = new HostSession { Echo = echo };
			EngineHost.Reset();
			Facebook.Unity.FB.ResetForNewLaunch();
			EngineHost.Log = s.Write;
			Scenes.RegisterAll();
			EngineHost.LoadSceneNow(level ?? Scenes.Boot);
			EngineHost.Step();
			return s;
		}

		void Write(string line)
		{
			Output.Add(line);
			Echo?.Invoke(line);
		}

		public List<string> Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return new List<string>();
			int start = Output.Count;
			Write("> " + line);
			var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (parts[0])
				{
					case "run": EngineHost.Run(F(parts[1])); ListScenes(); LevelStatus(); break;
					case "tap": Tap(Grid(parts, 1)); break;
					case "touch": Touch(parts[1], parts.Length > 2 ? F(parts[2]) : 0f); break;
					case "swipe": Swipe(Grid(parts, 1), Grid(parts, 4)); break;
					case "draw": Draw(Enumerable.Range(0, (parts.Length - 1) / 3).Select(i => Grid(parts, 1 + 3 * i)).ToList()); break;
					case "click": Click(parts[1]); break;
					case "slide": Slide(parts[1], F(parts[2])); break;
					case "key": Key(parts[1]); break;
					case "dump": Dump(line.Substring(5).Trim()); break;
					case "prefs": if (parts.Length > 2) SetPref(parts[1], parts[2]); else Prefs(); break;
					case "mixer": Mixer(parts[1]); break;
					case "inspect": Inspect(line.Substring(8).Trim()); break;
					case "where": Where(parts[1]); break;
					case "lasers": Lasers(); break;
					case "platform": EngineHost.Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), parts[1]); Write("platform " + Application.platform); break;
					default: Write("unknown command: " + parts[0]); break;
				}
			}
			catch (Exception e)
			{
				Write("error: " + e.GetType().Name + ": " + e.Message);
			}
			return Output.GetRange(start, Output.Count - start);
		}

		static float F(string s) => float.Parse(s, Inv);

		// The centre of the top face of the cube at grid point (x, y, z): cubes are 2 units a side.
		static Vector3 Grid(string[] p, int i) => new Vector3(F(p[i]) * 2f, F(p[i + 1]) * 2f + 1f, F(p[i + 2]) * 2f);

		static Vector2 ToScreen(Vector3 world)
		{
			var cam = Camera.main;
			if (cam == null) throw new InvalidOperationException("no main camera");
			var sp = cam.WorldToScreenPoint(world);
			return new Vector2(sp.x, sp.y);
		}

		// A finger down this frame and up the next one, seen both as touch 0 and as the left mouse button.
		void Tap(Vector3 world)
		{
			var p = ToScreen(world);
			Write(string.Format(Inv, "touch at screen ({0:0}, {1:0})", p.x, p.y));
			Pointer(TouchPhase.Began, p);
			EngineHost.Step();
			Pointer(TouchPhase.Ended, p);
			EngineHost.Step();
		}

		// `touch PATH [SECONDS]`: a finger on an object (a 3D button, a carousel cell) where its scene's camera shows it,
		// held that long, then lifted.
		void Touch(string path, float hold)
		{
			var go = Find(path, false);
			var cam = go != null ? go.transform.root.GetComponentInChildren<Camera>() ?? Camera.main : null;
			if (cam == null) { Write("not found (or inactive, or no camera): " + path); return; }
			var sp = cam.WorldToScreenPoint(go.transform.position);
			var p = new Vector2(sp.x, sp.y);
			Write(string.Format(Inv, "touch {0} at screen ({1:0}, {2:0}) for {3}s", path, p.x, p.y, hold));
			Pointer(TouchPhase.Began, p);
			EngineHost.Step();
			if (hold > 0) EngineHost.Run(hold);
			Pointer(TouchPhase.Ended, p);
			EngineHost.Step();
		}

		// Down at the first point, moved over several frames to the second, then up.
		void Swipe(Vector3 from, Vector3 to)
		{
			var a = ToScreen(from);
			var b = ToScreen(to);
			Write(string.Format(Inv, "swipe on screen ({0:0}, {1:0}) -> ({2:0}, {3:0})", a.x, a.y, b.x, b.y));
			const int steps = 8;
			Pointer(TouchPhase.Began, a);
			EngineHost.Step();
			for (int i = 1; i <= steps; i++)
			{
				Pointer(TouchPhase.Moved, Vector2.Lerp(a, b, i / (float)steps));
				EngineHost.Step();
			}
			Pointer(TouchPhase.Ended, b);
			EngineHost.Step();
		}

		// A drawn path: the finger held still on the first cube (long enough to enter path drawing),
		// then dragged over each next cube in turn, then up.
		void Draw(List<Vector3> cubes)
		{
			var pts = cubes.Select(ToScreen).ToList();
			Write("draw on screen " + string.Join(" -> ", pts.Select(p => string.Format(Inv, "({0:0}, {1:0})", p.x, p.y))));
			Pointer(TouchPhase.Began, pts[0]);
			EngineHost.Step();
			for (int i = 0; i < 24; i++) { Pointer(TouchPhase.Stationary, pts[0]); EngineHost.Step(); }
			for (int k = 1; k < pts.Count; k++)
				for (int i = 1; i <= 4; i++) { Pointer(TouchPhase.Moved, Vector2.Lerp(pts[k - 1], pts[k], i / 4f)); EngineHost.Step(); }
			// The path signs shown while the finger is still down (each over a step's origin cube).
			var signs = UnityEngine.Object.FindObjectsOfType<MeshRenderer>().Where(r => r.name.StartsWith("PathSign")).Select(r => r.transform.position);
			Write("path signs at " + string.Join(", ", signs.Select(p => string.Format(Inv, "({0:0.#}, {1:0.#}, {2:0.#})", p.x, p.y, p.z))));
			Pointer(TouchPhase.Ended, pts[pts.Count - 1]);
			EngineHost.Step();
		}

		// After a run: the loaded scenes, each with its root objects ("-" marks an inactive one).
		void ListScenes()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				var sc = SceneManager.GetSceneAt(i);
				Write("scene " + sc.name + ": " + string.Join(", ", sc.GetRootGameObjects().Select(g => (g.activeSelf ? "" : "-") + g.name)));
			}
		}

		string m_LastLevelStatus;

		// After a run in a level (printed when it changed): the sections LevelController gathered, where
		// the player and the companion stand (grid point) and their animator state, the intro's title,
		// whether gameplay input is on and whether ScenesManager heard LevelStarted.
		void LevelStatus()
		{
			var lc = MonoSingleton<LevelController>.Instance;
			if (lc == null || MonoSingleton<ScenesManager>.Instance == null) { m_LastLevelStatus = null; return; }
			string Names(string field) => string.Join(", ", ((System.Collections.IEnumerable)Kit.Get(lc, field)).Cast<Section>().Select(x => x.name));
			var lines = new List<string> { "level: sections [" + Names("m_Sections") + "], art [" + Names("m_ArtSections") + "], current " + (lc.CurrentSection != null ? lc.CurrentSection.name : "none") };
			lines.Add("  " + Actor("Player") + "; " + Actor("Companion"));
			var intro = UnityEngine.Object.FindObjectOfType<LevelIntro>();
			if (intro != null)
				lines.Add("  title \"" + ((Text)Kit.Get(intro, "m_Label")).text + "\" / \"" + ((Text)Kit.Get(intro, "m_Subtitle")).text + "\", intro " + intro.CurrentState);
			var sm = MonoSingleton<ScenesManager>.Instance;
			var input = MonoSingleton<InputManager>.Instance;
			var turns = MonoSingleton<TurnManager>.Instance;
			lines.Add("  gameplay input " + (input != null && input.IsGameplayInputEnabled ? "enabled" : "locked")
				+ "; LevelStarted " + (sm != null && (bool)Kit.Get(sm, "m_CanGoBackToMainMenu") ? "heard" : "not heard")
				+ "; turn " + (turns != null ? turns.TurnCount : 0));
			var status = string.Join("\n", lines);
			if (status == m_LastLevelStatus) return;
			m_LastLevelStatus = status;
			foreach (var l in lines) Write(l);
		}

		// `where NAME`: an object found by its name wherever it is (entities move under the cube they stand on):
		// its grid point, whether it is active, its fight skill's life and its animator's state.
		void Where(string name)
		{
			var go = Roots().SelectMany(r => r.GetComponentsInChildren<Transform>(true)).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
			if (go == null) { Write("not found: " + name); return; }
			var p = go.transform.position;
			var f = go.transform.forward;
			var skill = go.GetComponent<FightAndDeathSkill>();
			var anim = go.GetComponentInChildren<Animator>(true);
			var clip = anim != null && anim.isActiveAndEnabled ? anim.GetCurrentAnimatorClipInfo(0) : null;
			Write(string.Format(Inv, "{0} at grid ({1:0.#}, {2:0.#}, {3:0.#}) facing ({4:0}, {5:0}){6}{7}{8}", name, p.x / 2f, (p.y - 1f) / 2f, p.z / 2f, f.x, f.z,
				go.activeInHierarchy ? "" : " inactive", skill != null ? (skill.IsAlive ? " alive" : " dead") : "",
				clip != null && clip.Length > 0 ? " in " + clip[0].clip.name : ""));
		}

		// `lasers`: each beam in use (LaserManager's map), in chain order: its source, start cell, direction, power,
		// length, and the grid cells it crosses.
		void Lasers()
		{
			var map = (System.Collections.IDictionary)Kit.Get(Singleton<LaserManager>.Instance, "m_LaserPathDict");
			var beams = UnityEngine.Object.FindObjectsOfType<LaserBeam>().Where(b => b.OwnerLaserSource != null)
				.OrderBy(b => b.OwnerLaserSource.name).ThenBy(b => b.StartWorldPosition.x * 1000 + b.StartWorldPosition.z).ToList();
			if (beams.Count == 0) Write("no beam");
			foreach (var b in beams)
			{
				var p = b.StartWorldPosition;
				var cells = map.Contains(b) ? string.Join(" ", ((List<Vector3>)map[b]).Select(c => string.Format(Inv, "{0:0},{1:0},{2:0}", c.x, c.y, c.z))) : "";
				Write(string.Format(Inv, "beam of {0} from ({1:0.#}, {2:0.#}) dir ({3:0}, {4:0}) power {5} length {6:0.#}: {7}", b.OwnerLaserSource.name,
					p.x / 2f, p.z / 2f, b.Direction.x, b.Direction.z, b.PowerLevel, b.Scale, cells));
			}
			foreach (var boss in UnityEngine.Object.FindObjectsOfType<LaserBoss>())
			{
				var p = boss.transform.position;
				var line = boss.GetComponentInChildren<VolumetricLines.VolumetricLineBehavior>();
				var hit = ((GameObject)Kit.Get(boss, "m_HitGroundEffect")).transform.position;
				Write(string.Format(Inv, "boss {0} at grid ({1:0.#}, {2:0.#}): beam down {3:0.#}, hits the ground at ({4:0.#}, {5:0.#}, {6:0.#})",
					boss.name, p.x / 2f, p.z / 2f, -line.EndPos.y, hit.x, hit.y, hit.z));
			}
		}

		static string Actor(string tag)
		{
			var go = GameObject.FindGameObjectWithTag(tag);
			if (go == null) return tag + " none";
			var p = go.transform.position;
			var anim = go.GetComponentInChildren<Animator>();
			var clip = anim != null ? anim.GetCurrentAnimatorClipInfo(0) : null;
			return string.Format(Inv, "{0} at grid ({1:0.#}, {2:0.#}, {3:0.#}){4}", tag, p.x / 2f, (p.y - 1f) / 2f, p.z / 2f,
				clip != null && clip.Length > 0 ? " in " + clip[0].clip.name : "");
		}

		void Click(string path)
		{
			var go = Find(path, false);
			if (go == null) { Write("not found (or inactive): " + path); return; }
			// A click is a touch, as on the device: down on the button's frame, released the next
			// (at the screen's top-left corner, away from the scene behind the buttons).
			var corner = new Vector2(1, Screen.height - 1);
			Pointer(TouchPhase.Began, corner);
			bool ok = EngineHost.ClickUI(go);
			Write(ok ? "clicked " + path : "click not taken: " + path);
			EngineHost.Step();
			Pointer(TouchPhase.Ended, corner);
			EngineHost.Step();
		}

		void Slide(string path, float value)
		{
			var go = Find(path, false);
			var slider = go != null ? go.GetComponent<Slider>() : null;
			if (slider == null) { Write("no active slider at " + path); return; }
			slider.value = value;
			Write(string.Format(Inv, "slider {0} = {1}", path, slider.value));
			EngineHost.Step();
		}

		void Key(string name)
		{
			// A key of the keyboard (KeyCode) or an input button such as Cancel.
			if (Enum.TryParse(name, out KeyCode key)) EngineHost.PressKey(key);
			else EngineHost.PressButton(name);
			EngineHost.Step();
			EngineHost.Step();
		}

		void Dump(string path)
		{
			var go = Find(path, true);
			if (go == null) { Write("not found: " + path); return; }
			var pos = go.transform.position;
			Write(string.Format(Inv, "{0}: activeSelf={1} activeInHierarchy={2} position=({3:0.##}, {4:0.##}, {5:0.##})",
				path, go.activeSelf, go.activeInHierarchy, pos.x, pos.y, pos.z));
			var text = go.GetComponent<Text>() ?? go.GetComponentInChildren<Text>(true);
			if (text != null) Write("  text: " + (text.text ?? "").Replace("\n", "\\n") + " (font " + (text.font != null ? text.font.name : "none") + " " + text.fontSize + ")");
			var image = go.GetComponent<Image>();
			if (image != null) Write(string.Format(Inv, "  image: alpha {0:0.##}, sprite {1}", image.color.a, image.sprite != null ? image.sprite.name : "none"));
		}

		// `prefs KEY VALUE`: a saved value, as an earlier session of the game would have left it (an int, a float, or else a string).
		void SetPref(string key, string value)
		{
			if (int.TryParse(value, NumberStyles.Integer, Inv, out int i)) PlayerPrefs.SetInt(key, i);
			else if (float.TryParse(value, NumberStyles.Float, Inv, out float f)) PlayerPrefs.SetFloat(key, f);
			else PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
			Write("  " + key + " = " + value);
		}

		// `mixer NAME`: an exposed parameter of the master mixer (in dB), as SoundManager set it.
		void Mixer(string name)
		{
			Write(Scenes.Mixer.GetFloat(name, out float v) ? string.Format(Inv, "mixer {0} = {1:0.##}", name, v) : "mixer " + name + " not set");
		}

		// `inspect PATH`: what the engine would show of an object: its rotation, its renderer's colours, its
		// animator's state and its audio source.
		void Inspect(string path)
		{
			var go = Find(path, true);
			if (go == null) { Write("not found: " + path); return; }
			var e = go.transform.eulerAngles;
			var p = go.transform.position;
			Write(string.Format(Inv, "{0}: position ({1:0.##}, {2:0.##}, {3:0.##}) rotation ({4:0.#}, {5:0.#}, {6:0.#})", path, p.x, p.y, p.z, e.x, e.y, e.z));
			var r = go.GetComponent<Renderer>();
			if (r != null && r.sharedMaterial != null)
				foreach (var prop in new[] { "_Color", "_EyeColor", "_SkinColor", "_HairColor" })
					if (r.sharedMaterial.HasProperty(prop))
					{
						var c = r.sharedMaterial.GetColor(prop);
						Write(string.Format(Inv, "  material {0} = ({1:0.##}, {2:0.##}, {3:0.##})", prop, c.r, c.g, c.b));
					}
			var anim = go.GetComponent<Animator>();
			if (anim != null)
			{
				var clip = anim.GetCurrentAnimatorClipInfo(0);
				Write("  animator state " + (clip.Length > 0 ? clip[0].clip.name : "none"));
				foreach (var a in go.GetComponents<AnimatorToAnimationAdapter>())
				{
					var param = (string)Kit.Get(a, "m_TargetName");
					Write(string.Format(Inv, "  parameter {0} = {1:0.##}", param, anim.GetFloat(param)));
				}
			}
			var audio = go.GetComponent<AudioSource>();
			if (audio != null) Write(string.Format(Inv, "  audio {0}, pitch {1:0.###}", audio.isPlaying ? "playing" : "stopped", audio.pitch));
		}

		void Prefs()
		{
			foreach (var kv in EngineHost.PlayerPrefsEntries().OrderBy(k => k.Key, StringComparer.Ordinal))
				Write("  " + kv.Key + " = " + Convert.ToString(kv.Value, Inv));
		}

		// "Root/Child/..." across the loaded scenes (and the objects kept with DontDestroyOnLoad).
		public static GameObject Find(string path, bool includeInactive)
		{
			var names = path.Split('/');
			foreach (var root in Roots())
			{
				if (root.name != names[0]) continue;
				var t = names.Length == 1 ? root.transform : root.transform.Find(string.Join("/", names.Skip(1)));
				if (t != null && (includeInactive || t.gameObject.activeInHierarchy)) return t.gameObject;
			}
			return null;
		}

		static IEnumerable<GameObject> Roots()
		{
			for (int i = 0; i < SceneManager.sceneCount; i++)
				foreach (var go in SceneManager.GetSceneAt(i).GetRootGameObjects()) yield return go;
			// The DontDestroyOnLoad scene is not in sceneCount (as in the engine).
			foreach (var go in EngineHost.DontDestroyOnLoadRoots()) yield return go;
		}

		// --- this frame's input, through the stand-in's input setters ---
		// Touch 0 (the mouse follows it: left button down while the finger is).
		static void Pointer(TouchPhase phase, Vector2 pos) => EngineHost.Touch(pos, phase);
	}
}
