// Tests of jobs 2-4 (home page and game menus, settings, localization and credits) through the host's boot scene.
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	public class MenuTests : GameTest
	{
		/// <summary>
		/// Path prefix of the home page buttons; each test adds a button name to it.
		/// </summary>
		const string Home = "HomePage/UI_MainPage/MainMenuCanvas/Button/";
		/// <summary>
		/// Path prefix of the menu pages, such as "Settings/" or "Contact/".
		/// </summary>
		const string Pages = "GameMenus/Canvas/Pages/";

		/// <summary>
		/// Waits 3 seconds after boot so the home page is up before the first click.
		/// </summary>
		static HostSession Boot()
		{
			var s = HostSession.Start();
			s.Execute("run 3");
			return s;
		}

		static string Text(string path) => HostSession.Find(path, true).GetComponent<Text>().text;
		static string Title => Text("GameMenus/Canvas/Title");
		/// <summary>
		/// A root counts as shown when Find, given false, returns an object; null means it is not
		/// shown.
		/// </summary>
		static bool Shown(string root) => HostSession.Find(root, false) != null;

		[Fact]
		public void Job2_HomePageOpensMenusThatGoBack_AndCancelQuits()
		{
			var s = Boot();
			Run(s, "click " + Home + "CONTACT");
			// The slide freezes time and gives it back when done.
			Assert.Equal(0f, Time.timeScale);
			Run(s, "run 1");
			Assert.Equal(1f, Time.timeScale);
			Assert.False(Shown("MenuPagesTransitions"));
			Assert.Equal("Contact", Title);
			Assert.Equal("Version 1.0", Text(Pages + "Contact/Version"));
			var output = Run(s, "click " + Pages + "Contact/Website", "click " + Pages + "Contact/RateUs");
			// The host prints the opened link instead of opening it.
			Assert.Contains("OpenURL: https://www.example.com/", output);
			Assert.Contains("Error: Rate Us not supported on this platform", output);

			Run(s, "click GameMenus/Canvas/BackButton", "run 1");
			Assert.True(Shown("HomePage") && !Shown("GameMenus"));
			// Back from a menu does not quit; only Cancel pressed on the home page sets
			// QuitRequested.
			Assert.False(EngineHost.QuitRequested);
			Assert.Contains("Quit", Run(s, "key Cancel"));
			Assert.True(EngineHost.QuitRequested);
			Run(s, "click " + Home + "PLAY", "run 1");
			Assert.True(Shown("WorldMap") && !Shown("HomePage"));
		}

		[Fact]
		public void Job3_SettingsSaveVolumesAndLanguage_AndResetClearsTheSave()
		{
			var s = Boot();
			// Save values are written before the reset, so the asserts below show that the reset
			// cleared them.
			PlayerPrefs.SetInt("LevelIndex", 4);
			PlayerPrefs.SetInt("SectionIndex", 2);
			PlayerPrefs.SetString("ExplorationItemsSaveState", "W1_W2_0_GEM_0_Gem1");
			PlayerPrefs.SetInt("FIRE", 1);
			PlayerPrefs.SetInt("fireCube", 2);
			PlayerPrefs.SetString("PlayerCurrentSkin", "Outfit2");
			PlayerPrefs.SetString("unlockedSkins_old", "Outfit2");

			Run(s, "click " + Home + "SETTINGS", "run 1",
				"slide " + Pages + "Settings/MusicVolume 0.5", "slide " + Pages + "Settings/SFXVolume 0.25");
			Assert.Equal(0.5f, PlayerPrefs.GetFloat("MusicVolume"));
			Assert.Equal(0.25f, PlayerPrefs.GetFloat("SFXVolume"));
			Assert.True(Scenes.Mixer.GetFloat("MusicVolume", out var music));
			// The mixer gets 13 times the natural log of the slider value: 0.5 gives about -9.011,
			// and 0.25 gives about -18.022.
			Assert.Equal(13f * Mathf.Log(0.5f), music, 3);
			Assert.True(Scenes.Mixer.GetFloat("SFXVolume", out var sfx));
			Assert.Equal(13f * Mathf.Log(0.25f), sfx, 3);

			Run(s, "click " + Pages + "Settings/Language", "run 1", "click " + Pages + "SettingsLanguage/French", "run 1");
			Assert.Equal((int)LocalizationManager.LanguageCode.FRENCH, PlayerPrefs.GetInt("LanguageCode"));
			Assert.Equal("Paramètres", Title);
			Assert.Equal("Musique", Text(Pages + "Settings/MusicVolume/Label"));

			Run(s, "click " + Pages + "Settings/Reset", "run 1", "click " + Pages + "SettingsReset/Yes", "run 1");
			// The reset keeps the chosen language: the title is still French.
			Assert.Equal("Paramètres", Title);
			Assert.Equal(0, PlayerPrefs.GetInt("LevelIndex"));
			Assert.Equal(0, PlayerPrefs.GetInt("SectionIndex"));
			Assert.Equal("", PlayerPrefs.GetString("ExplorationItemsSaveState"));
			// These two keys are deleted outright, not set to 0.
			Assert.False(PlayerPrefs.HasKey("FIRE") || PlayerPrefs.HasKey("fireCube"));
			Assert.Equal("", PlayerPrefs.GetString("PlayerCurrentSkin"));
			Assert.Equal("", PlayerPrefs.GetString("unlockedSkins_old"));

			Run(s, "click GameMenus/Canvas/BackButton", "run 1");
			// The home page button text is translated as well, not just the menu pages.
			Assert.Equal("Paramètres", Text(Home + "SETTINGS/Text"));
		}

		[Fact]
		public void Job4_CreditsListTheirPairsInTheChosenLanguage_ScrollAndGoBack()
		{
			var s = Boot();
			const string label = Pages + "SettingsCredits/Viewport/Content/Label";
			Run(s, "click " + Home + "SETTINGS", "run 1", "click " + Pages + "Settings/Credits", "run 1");
			Assert.Equal("Credits", Title);
			// Each credit pair is a bold heading at size 80 followed by its names, with a blank
			// line between pairs.
			Assert.StartsWith("<size=80><b>Design</b></size>\nThe design team\n\n<size=80><b>Programming</b></size>", Text(label));
			Assert.EndsWith("Thank you for playing!", Text(label));
			var content = HostSession.Find(Pages + "SettingsCredits/Viewport/Content", true).transform;
			float y = content.localPosition.y;
			Run(s, "run 2");
			// Two seconds at 200 a second move the content up 400.
			Assert.Equal(y + 400f, content.localPosition.y, 0);
			// The end: label height (1200) plus viewport height (1600), at 200 a second.
			Run(s, "run 12");
			// 1200 plus 1600 is 2800, and at 200 a second that takes 14 seconds, the 2 and 12
			// seconds run so far; the credits have then gone back to Settings.
			Assert.Equal("Settings", Title);

			Run(s, "click " + Pages + "Settings/Language", "run 1", "click " + Pages + "SettingsLanguage/French", "run 1",
				"click " + Pages + "Settings/Credits", "run 1");
			Assert.Equal("Crédits", Title);
			Assert.StartsWith("<size=80><b>Conception</b></size>\nL'équipe de conception", Text(label));
			// French texts use the font's French scale (0.9): 30 becomes 27.
			Assert.Equal(27, HostSession.Find(Pages + "Settings/Credits/Text", true).GetComponent<Text>().fontSize);
		}

		[Fact]
		public void GoBack_SubpagesReturnToSettings_TopPagesToHome()
		{
			var s = Boot();
			Run(s, "click " + Home + "SETTINGS", "run 1", "click " + Pages + "Settings/Reset", "run 1");
			// "No" leaves the save alone and returns to Settings, not to the home page.
			Run(s, "click " + Pages + "SettingsReset/No", "run 1");
			Assert.Equal("Settings", Title);
			Assert.True(Shown("GameMenus") && !Shown("HomePage"));
			// Cancel on a top page goes back home and does not quit.
			Run(s, "key Cancel", "run 1");
			Assert.True(Shown("HomePage") && !Shown("GameMenus"));
			Assert.False(EngineHost.QuitRequested);
		}

		[Fact]
		public void RateUs_OpensTheStorePage_OnlyOnPhones()
		{
			var s = Boot();
			// The platform is static host state, so it is saved here and put back in finally;
			// otherwise later tests would run on a phone platform.
			var platform = EngineHost.Platform;
			try
			{
				EngineHost.Platform = RuntimePlatform.Android;
				Run(s, "click " + Home + "SETTINGS", "run 1");
				// The RateUs button shows on a phone platform.
				Assert.True(Shown(Pages + "Settings/RateUs"));
				Assert.Contains("OpenURL: market://details?id=", Run(s, "click " + Pages + "Settings/RateUs"));
				EngineHost.Platform = RuntimePlatform.IPhonePlayer;
				// The link changes with the platform at click time, with no page reload.
				Assert.Contains("OpenURL: itms-apps://itunes.apple.com/app/id", Run(s, "click " + Pages + "Settings/RateUs"));
				EngineHost.Platform = RuntimePlatform.WindowsPlayer;
				Run(s, "click GameMenus/Canvas/BackButton", "run 1", "click " + Home + "SETTINGS", "run 1");
				// After reopening Settings on a desktop platform the button is hidden.
				Assert.False(Shown(Pages + "Settings/RateUs"));
			}
			finally { EngineHost.Platform = platform; }
		}

		[Fact]
		public void Language_SavedChoiceWinsOverSystem_UndefinedCodeIsIgnored()
		{
			// The system language is static host state as well, so it is put back in finally.
			var language = EngineHost.Language;
			try
			{
				// No saved choice: the system language picks the column.
				EngineHost.Language = SystemLanguage.French;
				var s = Boot();
				Assert.Equal("Jouer", Text(Home + "PLAY/Text"));
				// A code outside the enum saves nothing and keeps the texts (the page still goes back).
				Run(s, "click " + Home + "SETTINGS", "run 1", "click " + Pages + "Settings/Language", "run 1");
				// No button sends code 42, so the page method is called directly.
				HostSession.Find(Pages + "Settings", true).GetComponent<SettingsPage>().SelectLanguage(42);
				// Each test starts with an empty prefs folder, so HasKey being false means nothing
				// was ever saved.
				Assert.False(PlayerPrefs.HasKey("LanguageCode"));
				Assert.Equal("Paramètres", Title);
				// A saved choice wins over the system language.
				Run(s, "click " + Pages + "Settings/Language", "run 1", "click " + Pages + "SettingsLanguage/English", "run 1");
				Assert.Equal((int)LocalizationManager.LanguageCode.ENGLISH_DEFAULT, PlayerPrefs.GetInt("LanguageCode"));
				// English, saved, wins over the French system language.
				Assert.Equal("Settings", Title);
			}
			finally { EngineHost.Language = language; }
		}
	}
}
