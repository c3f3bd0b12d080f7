// Host: the boot scene (Launcher with its loading panel and the persistent managers) and the LoadingScreen prefab.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Scenes
	{
		static void BuildBoot()
		{
			// Launcher: a full-screen canvas whose first child is the loading panel (OBB messages), destroyed after the intro.
			var launcher = Kit.Ui("Launcher");
			launcher.AddComponent<Canvas>();
			launcher.AddComponent<CanvasScaler>();
			launcher.AddComponent<Image>();
			var panel = Kit.Ui("LoadingPanel", launcher.transform);
			panel.AddComponent<Text>().font = MainFont;

			// Managers that live as long as the Launcher (DontDestroyOnLoad on the root keeps them).
			// LevelController, TimelineManager and GameManager are one object (LevelController reads its TimelineManager
			// with GetComponent and sends it OnCompleteCurrentSection), the same as in the global scene, whose copy the
			// first-woken instances here outlive.
			var managers = Kit.Go("GameManager", launcher.transform);
			Kit.Add<LevelController>(managers);
			Kit.Add<TimelineManager>(managers, ("m_LevelsList", new List<string>(Levels)), ("m_FinishLevelNumToAskRate", 10));
			Kit.Add<GameManager>(managers);
			Kit.Add<LocalizationManager>(managers, ("m_Fonts", Fonts()));
			var listener = Kit.Go("AudioListener", managers.transform);
			var curveIn = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			var curveOut = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
			Kit.Add<SoundManager>(managers, ("m_MasterAudioMixer", Mixer), ("m_AudioListener", listener),
				("m_StartLevelFadeIn", curveIn), ("m_CurtainFadeOut", curveOut), ("m_CurtainFadeIn", curveIn));
			Kit.Add<ExplorationItemManager>(managers, ("m_ItemsPlacedPerLevel", Host.Levels.ItemsPlaced()));
			LevelScenes.AddSkinManager(managers);

			// The page-transition controller: its own camera and blur; it deactivates itself in Awake.
			var transitions = Kit.Go("MenuPagesTransitions");
			var cam = Cam("TransitionCamera", transitions.transform, new Vector3(0, 0, -10));
			Kit.Add<MenuPagesTransitionsController>(transitions, ("m_Camera", cam), ("m_BlurEffect", cam.gameObject.AddComponent<UnityStandardAssets.ImageEffects.BlurEffect>()));

			launcher.AddComponent<Launcher>();
		}

		// LocalizationManager.m_Fonts: each font used by the texts, with a replacement per language (French slightly smaller).
		static Array Fonts()
		{
			var lfType = typeof(LocalizationManager).GetNestedType("LocalizedFont", System.Reflection.BindingFlags.NonPublic);
			var fonts = new[] { MainFont, TitleFont };
			var arr = Array.CreateInstance(lfType, fonts.Length);
			for (int i = 0; i < fonts.Length; i++)
			{
				var lf = Activator.CreateInstance(lfType, true);
				var repl = new LanguageFontDictionary();
				repl[LocalizationManager.LanguageCode.ENGLISH_DEFAULT] = new LocalizationManager.FontAndSizeScaler(fonts[i], 1f);
				repl[LocalizationManager.LanguageCode.FRENCH] = new LocalizationManager.FontAndSizeScaler(fonts[i], 0.9f);
				Kit.Set(lf, "m_FontReference", fonts[i]);
				Kit.Set(lf, "m_ReplacementFonts", repl);
				arr.SetValue(lf, i);
			}
			return arr;
		}

		// The LoadingScreen prefab (Resources/LoadingScreen): background, localized label (its text is the key), progress bar.
		static GameObject BuildLoadingScreenPrefab()
		{
			var root = Kit.Ui("LoadingScreen");
			root.SetActive(false);
			root.AddComponent<Canvas>();
			root.AddComponent<CanvasScaler>();
			var bg = Kit.Ui("Background", root.transform).AddComponent<Image>();
			var label = Label("LoadingLabel", root.transform, "UI_Loading", false, MainFont, 40);
			var bar = Kit.Ui("ProgressBar", root.transform).AddComponent<Slider>();
			Kit.Add<LoadingScreen>(root, ("m_BackgroundImage", bg), ("m_LoadingLabel", label), ("m_ProgressBar", bar));
			return root;
		}
	}
}
