// Host: the registry of every scene and resource the editor would have saved, and the shared assets.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
	public static partial class Scenes
	{
		public const string Boot = "Boot";

		// The levels in TimelineManager's list, in order (from the level scenes, example/LevelScenes.cs).
		public static readonly List<string> Levels = new List<string>();

		// Project assets shared by the scenes (made again after each EngineHost.Reset()).
		public static Font MainFont, TitleFont;
		public static AudioMixer Mixer;
		// The mixer's sound-effects group, the output of the scenes' sound effects.
		public static AudioMixerGroup SFX;

		// Implemented by the level scenes (example/LevelRegistration.cs): register their scenes and add the names to Levels.
		static partial void RegisterLevels();

		public static void RegisterAll()
		{
			MainFont = Kit.New<Font>("MainFont");
			TitleFont = Kit.New<Font>("TitleFont");
			Mixer = Kit.New<AudioMixer>("MasterMixer");
			SFX = Kit.New<AudioMixerGroup>("Master/SFX");
			Kit.Set(Mixer, "m_Groups", new List<AudioMixerGroup> { SFX });
			Levels.Clear();
			RegisterLevels();
			EngineHost.RegisterScene(Boot, BuildBoot);
			EngineHost.RegisterScene("HomePage", BuildHomePage);
			EngineHost.RegisterScene("GameMenus", BuildGameMenus);
			EngineHost.RegisterScene("WorldMap", BuildWorldMap);
			EngineHost.RegisterResource("LoadingScreen", BuildLoadingScreenPrefab());
		}

		// --- sound effects shared by the level scenes ---

		// An AudioSource on the SFX group, with a clip of `length` seconds, played only when the scripts ask.
		public static AudioSource Sound(GameObject go, string clip, float length)
		{
			var asset = Kit.New<AudioClip>(clip);
			Kit.Set(asset, "m_Length", length);
			return Kit.Add<AudioSource>(go, ("m_Clip", asset), ("m_PlayOnAwake", false), ("m_Output", SFX));
		}

		// A sound on its own child of parent, played at a random pitch between min and max.
		public static RandomSoundPitcher Pitcher(Transform parent, string name, string clip, float length, float min, float max)
		{
			var go = Kit.Go(name, parent);
			Sound(go, clip, length);
			return Kit.Add<RandomSoundPitcher>(go, ("m_MinPitch", min), ("m_MaxPitch", max));
		}

		// --- small UI builders shared by the menu scenes ---

		public static Text Label(string name, Transform parent, string text, bool localized = false, Font font = null, int size = 30)
		{
			var go = Kit.Ui(name, parent);
			var t = go.AddComponent<Text>();
			t.font = font ?? MainFont;
			t.fontSize = size;
			t.text = text;
			if (localized) go.AddComponent<UITextLocalizer>();
			return t;
		}

		// A button with a localized caption, whose onClick calls target.method(arg) as the editor's event list would.
		public static Button Btn(string name, Transform parent, string locKey, Object target, string method, object arg = null, bool hasArg = false)
		{
			var go = Kit.Ui(name, parent);
			go.AddComponent<Image>();
			var b = go.AddComponent<Button>();
			if (target != null)
			{
				if (arg != null || hasArg) b.onClick.AddPersistentListener(target, method, arg);
				else b.onClick.AddPersistentListener(target, method);
			}
			if (locKey != null) Label("Text", go.transform, locKey, true);
			return b;
		}

		public static Camera Cam(string name, Transform parent, Vector3 pos, string tag = null)
		{
			var go = Kit.Go(name, parent);
			go.transform.position = pos;
			if (tag != null) go.tag = tag;
			return go.AddComponent<Camera>();
		}

		public static Canvas CanvasGo(string name, Transform parent)
		{
			var go = Kit.Ui(name, parent);
			var c = go.AddComponent<Canvas>();
			go.AddComponent<CanvasScaler>();
			go.AddComponent<GraphicRaycaster>();
			return c;
		}
	}
}
