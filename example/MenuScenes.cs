// Host: the menu scenes HomePage, GameMenus and WorldMap, as the editor saved them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Scenes
	{
		static GameObject Container(string name)
		{
			var root = Kit.Go(name);
			root.tag = "MenuContainer";
			return root;
		}

		static void BuildHomePage()
		{
			var root = Container("HomePage");
			Cam("Camera", root.transform, new Vector3(0, 0, -10));
			// HomePage looks its optional buttons up from itself: "../UI_MainPage/MainMenuCanvas/Button/…".
			var home = Kit.Go("HomePageController", root.transform).AddComponent<HomePage>();
			var ui = Kit.Go("UI_MainPage", root.transform);
			var canvas = CanvasGo("MainMenuCanvas", ui.transform);
			Label("Title", canvas.transform, "Home", false, TitleFont, 80);
			var buttons = Kit.Ui("Button", canvas.transform);
			Btn("PLAY", buttons.transform, "UI_Play", home, "OpenPage", "worldMap");
			Btn("SETTINGS", buttons.transform, "UI_Settings", home, "OpenPage", "settings");
			Btn("CONTACT", buttons.transform, "UI_Contact", home, "OpenPage", "contact");
			Btn("MEMORIES", buttons.transform, "UI_Memories", home, "OpenPage", "memories");
			Btn("OUTFITS", buttons.transform, "UI_Outfits", home, "OpenPage", "outfits");
			Btn("ALPHAHUB", buttons.transform, null, null, null);
			Btn("REMOVE_ADS", buttons.transform, null, null, null);
		}


		static void BuildGameMenus()
		{
			var root = Container("GameMenus");
			var menus = root.AddComponent<GameMenus>();
			Cam("Camera", root.transform, new Vector3(0, 0, -10));
			var canvas = CanvasGo("Canvas", root.transform);
			// A screen-space canvas 10 units in front of the camera: the engine scales it so one unit is one pixel on screen.
			canvas.transform.localScale = Vector3.one * (20f * Mathf.Tan(30f * Mathf.Deg2Rad) / Screen.height);
			var title = Label("Title", canvas.transform, "", false, TitleFont, 60);
			// The back button is an arrow icon with no caption: it stays on screen across pages, so a caption would keep its old language.
			var back = Btn("BackButton", canvas.transform, null, menus, "GoBack");
			Kit.Ui("Arrow", back.transform).AddComponent<Image>();
			var pages = Kit.Ui("Pages", canvas.transform);
			var defs = new List<(string id, GameObject go)>();
			GameObject Page(string id, string name)
			{
				var go = Kit.Ui(name, pages.transform);
				go.SetActive(false);
				defs.Add((id, go));
				return go;
			}

			// settings
			var settingsGo = Page("settings", "Settings");
			var sfx = SliderGo("SFXVolume", settingsGo.transform, "UI_SFX");
			var music = SliderGo("MusicVolume", settingsGo.transform, "UI_Music");
			var settings = settingsGo.AddComponent<SettingsPage>();
			sfx.onValueChanged.AddPersistentListener(settings, "OnSoundVolumeSlider");
			music.onValueChanged.AddPersistentListener(settings, "OnMusicVolumeSlider");
			var rate = Btn("RateUs", settingsGo.transform, "UI_RateUs", menus, "RateUs");
			Kit.Set(settings, "m_SFXVolume", sfx);
			Kit.Set(settings, "m_MusicVolume", music);
			Kit.Set(settings, "m_RateUs", rate.gameObject);
			Btn("Language", settingsGo.transform, "UI_Settings_language", menus, "OpenPage", "settings_language");
			Btn("Reset", settingsGo.transform, "UI_Settings_reset", menus, "OpenPage", "settings_reset");
			Btn("Legal", settingsGo.transform, "UI_Settings_legal", menus, "OpenPage", "settings_legal");
			Btn("Credits", settingsGo.transform, "UI_Settings_credits", menus, "OpenPage", "settings_credits");

			// settings_language: each button passes its LanguageCode to SettingsPage.SelectLanguage
			var lang = Page("settings_language", "SettingsLanguage");
			Btn("English", lang.transform, "UI_Language_English", settings, "SelectLanguage", (int)LocalizationManager.LanguageCode.ENGLISH_DEFAULT);
			Btn("French", lang.transform, "UI_Language_French", settings, "SelectLanguage", (int)LocalizationManager.LanguageCode.FRENCH);

			var reset = Page("settings_reset", "SettingsReset");
			Label("Message", reset.transform, "UI_Reset_Confirm", true);
			Btn("Yes", reset.transform, "UI_Yes", settings, "ResetGameData");
			Btn("No", reset.transform, "UI_No", menus, "GoBack");

			var legal = Page("settings_legal", "SettingsLegal");
			Label("Text", legal.transform, "UI_Legal_Text", true);

			// settings_credits: the label inside a scroll view's content, scrolled by CreditsPage
			var credits = Page("settings_credits", "SettingsCredits");
			var scroll = credits.AddComponent<ScrollRect>();
			var viewport = Kit.Ui("Viewport", credits.transform);
			var content = Kit.Ui("Content", viewport.transform);
			var creditsLabel = Label("Label", content.transform, "", false, MainFont, 40);
			// Sizes as the layout left them: a screen-high viewport, the label as tall as its text.
			((RectTransform)viewport.transform).sizeDelta = new Vector2(1000, 1600);
			((RectTransform)creditsLabel.transform).sizeDelta = new Vector2(1000, 1200);
			scroll.viewport = (RectTransform)viewport.transform;
			scroll.content = (RectTransform)content.transform;
			Kit.Add<CreditsPage>(credits, ("m_Label", creditsLabel), ("m_ScrollRect", scroll));

			// contact: version label (its text is the key), a hyperlink and rate-us
			var contact = Page("contact", "Contact");
			var version = Label("Version", contact.transform, "UI_Version", false, MainFont, 24);
			Kit.Add<CommunicationPage>(contact, ("m_VersionTextLabel", version));
			Btn("Website", contact.transform, "UI_Website", menus, "OpenHyperlink", "https://www.example.com/");
			Btn("RateUs", contact.transform, "UI_RateUs", menus, "RateUs");

			MemoriesPage(Page("memories", "Memories"));
			OutfitsPage(Page("outfits", "Outfits"));

			Kit.Set(menus, "m_TitleLabel", title);
			Kit.Set(menus, "m_Pages", PageList(defs));
		}

		// GameMenus.m_Pages is a List of its private struct Page {PageID, Target}.
		static object PageList(List<(string id, GameObject go)> defs)
		{
			var pageType = typeof(GameMenus).GetNestedType("Page", System.Reflection.BindingFlags.NonPublic);
			var list = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(pageType));
			foreach (var (id, go) in defs)
			{
				object p = System.Activator.CreateInstance(pageType);
				Kit.Set(p, "PageID", id);
				Kit.Set(p, "Target", go);
				list.Add(p);
			}
			return list;
		}

		static Slider SliderGo(string name, Transform parent, string locKey)
		{
			var go = Kit.Ui(name, parent);
			var s = go.AddComponent<Slider>();
			Label("Label", go.transform, locKey, true);
			return s;
		}

		static void BuildWorldMap()
		{
			var root = Container("WorldMap");
			// The map camera looks down at the level buttons; the swipe puts it on an anchor (anchors sit where the camera stands).
			var cam = Cam("Camera", root.transform, new Vector3(0, 30, -25), "MainCamera");
			cam.transform.rotation = Quaternion.Euler(50, 0, 0);
			cam.gameObject.AddComponent<WorldMapCameraSwipe>();
			var canvas = CanvasGo("Canvas", root.transform);
			var worldName = Label("WorldName", canvas.transform, "", false, TitleFont, 50);
			var dotsGo = Kit.Ui("Dots", canvas.transform);
			var map = root.AddComponent<WorldMap>();
			Btn("BackButton", canvas.transform, "UI_Back", map, "GoBackToHomePage");
			Btn("Previous", canvas.transform, null, map, "SwitchWorld", false);
			Btn("Next", canvas.transform, null, map, "SwitchWorld", true);

			// Levels split over two worlds (the first half in world 1), one button each, 10 units apart on x (grid x = 0, 5, 10, ...).
			var worlds = new List<GameObject>();
			var dots = new List<Button>();
			int perWorld = System.Math.Max(1, (Levels.Count + 1) / 2);
			for (int w = 0; w < 2; w++)
			{
				var world = Kit.Go("World" + (w + 1), root.transform);
				worlds.Add(world);
				var anchors = Kit.Go("Anchors", world.transform);
				anchors.tag = "WorldMapSwipeAnchors";
				var buttons = Kit.Go("Levels", world.transform);
				int first = w * perWorld, last = System.Math.Min(Levels.Count, first + perWorld);
				for (int i = first; i < last; i++)
				{
					var x = (i - first) * 10f;
					Kit.Go("Anchor" + (i - first), anchors.transform).transform.position = new Vector3(x, 30, -25);
					LevelButton(buttons.transform, Levels[i], new Vector3(x, 0, 0));
				}
				if (last <= first) Kit.Go("Anchor0", anchors.transform).transform.position = new Vector3(0, 30, -25);
				world.SetActive(w == 0);

				var dot = Btn("Dot" + (w + 1), dotsGo.transform, null, null, null);
				Kit.Ui("ON", dot.transform).AddComponent<Image>();
				Kit.Ui("OFF", dot.transform).AddComponent<Image>();
				dots.Add(dot);
			}
			var colors = new WorldMap.WorldDotColors { Unlocked = Color.white, Locked = Color.gray };
			Kit.Set(map, "m_WorldMaps", worlds);
			Kit.Set(map, "m_WorldDots", dots);
			Kit.Set(map, "m_WorldNameLabel", worldName);
			Kit.Set(map, "m_WorldDotColor", colors);
		}

		// A 3D level button on the map: tapped through its collider (OnMouseUpAsButton).
		static void LevelButton(Transform parent, string level, Vector3 pos)
		{
			var go = Kit.Go("Level_" + level, parent);
			go.transform.position = pos;
			var col = go.AddComponent<BoxCollider>();
			col.size = new Vector3(4, 2, 4);
			var lockIcon = Kit.Go("LockIcon", go.transform);
			var next = Kit.Go("NextLevel", go.transform);
			var canvas = CanvasGo("Canvas", go.transform);
			var items = Label("ItemsCount", canvas.transform, "", false, MainFont, 24);
			var index = Label("LevelIndex", canvas.transform, "", false, MainFont, 32);
			Kit.Add<WorldMapLevelButton>(go, ("m_LockIcon", lockIcon), ("m_NextLevel", next),
				("m_ExplorationItemsCountLabel", items), ("m_LevelIndexLabel", index), ("m_LevelName", level));
		}
	}
}
