using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

// This is the source of the localization kit. Use the static method GetString from the class LocalizationManager,
// defined below, to get the localized text used to display your content.


/// <summary>
/// For every language, you can associate a font used to display text. This font can be specific for each Font instance.
/// </summary>
[Serializable]
public class LanguageFontDictionary : MonoDictionary<LocalizationManager.LanguageCode, LocalizationManager.FontAndSizeScaler>
{
}

public class LocalizationManager : MonoSingleton<LocalizationManager>
{
	public enum LanguageCode
	{
		ENGLISH_DEFAULT,
		CHINESE,
		RUSSIAN,
		POLISH,
		GERMAN,
		KOREAN,
		FRENCH,
		ITALIAN,
		SPANISH,
		BRAZILIAN,
		JAPANESE,
		THAI,
		DUTCH,
		TURKISH
	}

	// Add in this structure any font you're using throughout the game. You can specify a different replacement for each language.
	[Serializable]
	public struct FontAndSizeScaler
	{
		public FontAndSizeScaler(Font font, float scale)
		{
			m_Font		= font;
			m_SizeScaler	= scale;
		}

		public Font						Font		{ get { return m_Font; } }
		public float						SizeScaler	{ get { return m_SizeScaler; } }

		[SerializeField]
		[Tooltip("The font to use as a replacement.")]
		Font							m_Font;
		[SerializeField]
		[Tooltip("A scale to apply on the original font size, to change its scale.")]
		float							m_SizeScaler;
	}

	[Serializable]
	class LocalizedFont
	{
		public Font						FontReference			{ get { return m_FontReference; } }

		public Font						GetFont()
		{
			return	GetFont(Language);
		}
		public Font						GetFont(LanguageCode languageId)
		{
			return GetFontAndSizeScaler(languageId).Font;
		}
		public float						GetFontSizeScaler(LanguageCode languageId)
		{
			return GetFontAndSizeScaler(languageId).SizeScaler;
		}
		public FontAndSizeScaler			GetFontAndSizeScaler(LanguageCode languageId)
		{
			FontAndSizeScaler result = new FontAndSizeScaler(m_FontReference, 1);

			// The default result is kept only when no replacement table is set. If the table
			// exists but has neither this language nor ENGLISH_DEFAULT, TryGetValue leaves result
			// at its default, a null font with scale 0.
			if (m_ReplacementFonts != null && !m_ReplacementFonts.TryGetValue(languageId, out result))
				m_ReplacementFonts.TryGetValue(LanguageCode.ENGLISH_DEFAULT, out result);

			return result;
		}

		[SerializeField]
		[Tooltip("The font reference, used as a font id.")]
		Font							m_FontReference;
		[SerializeField]
		[Tooltip("An list of font to use a replacement, one for each language.")]
		LanguageFontDictionary			m_ReplacementFonts;
	}

	public static LanguageCode Language
	{
		get
		{
			// A saved choice always wins over the system language; the stored int is cast back
			// without a range check.
			if (PlayerPrefs.HasKey("LanguageCode"))
				return (LanguageCode)PlayerPrefs.GetInt("LanguageCode");

			switch (Application.systemLanguage)
			{
				case SystemLanguage.ChineseSimplified:
				case SystemLanguage.ChineseTraditional:
				case SystemLanguage.Chinese:
					return LanguageCode.CHINESE;
				case SystemLanguage.Russian:
					return LanguageCode.RUSSIAN;
				case SystemLanguage.Polish:
					return LanguageCode.POLISH;
				case SystemLanguage.German:
					return LanguageCode.GERMAN;
				case SystemLanguage.Korean:
					return LanguageCode.KOREAN;
				case SystemLanguage.French:
					return LanguageCode.FRENCH;
				case SystemLanguage.Italian:
					return LanguageCode.ITALIAN;
				case SystemLanguage.Spanish:
					return LanguageCode.SPANISH;
				// Every Portuguese system language maps to the BRAZILIAN column.
				case SystemLanguage.Portuguese:
					return LanguageCode.BRAZILIAN;
				case SystemLanguage.Japanese:
					return LanguageCode.JAPANESE;
				case SystemLanguage.Thai:
					return LanguageCode.THAI;
				case SystemLanguage.Dutch:
					return LanguageCode.DUTCH;
				case SystemLanguage.Turkish:
					return LanguageCode.TURKISH;
				default:
					return LanguageCode.ENGLISH_DEFAULT;
			}
		}
		// Undefined values are ignored, so nothing is saved and texts are not reloaded.
		set
		{
			// Forced to be static to be accessible outside of this class, but... it can be nicer to have this function be a singleton's instance method.
			if (Enum.IsDefined(typeof(LanguageCode), value))
			{
				PlayerPrefs.SetInt("LanguageCode", (int)value);	// Note: We could want to store the value in a file, to make the game having a language different than the OS's, but we'll do that with playerPrefs, cause it's faster to implement. 
				PlayerPrefs.Save();

				// Reloading swaps the static text table, but labels already shown keep their old
				// text until they set it again.
				Instance.LoadLocalizationKit();
			}
		}
	}

	/// <summary>
	/// Static so GetString can be used without the instance, but filled only once the instance has
	/// run Awake.
	/// </summary>
	static Dictionary<string, string>	m_Texts				= new Dictionary<string, string>();
	/// <summary>
	/// Keeps file order, because the dictionary gives no ordering guarantee for prefix listings.
	/// </summary>
	static IList<string>				m_LocKeysOrder		= new List<string>();

	[SerializeField]
	[Tooltip("All the fonts used in game.")]
	LocalizedFont[]						m_Fonts;

	protected override void Awake()
	{
		base.Awake();

		LoadLocalizationKit();
	}

	void			LoadLocalizationKit()
	{
		// Clears all old strings
		m_Texts.Clear();
		m_LocKeysOrder.Clear();

		// Column 0 holds the key, so the enum value shifted by one picks the language column;
		// ENGLISH_DEFAULT (0) reads column 1 and TURKISH (13) reads column 14. Reordering the enum
		// or the sheet columns must keep both in step.
		int languageColumn = (int)Language + 1;

		TextAsset csvFile = Resources.Load("LocaKit") as TextAsset; 

		// Parses the lines of text composing the CSV.
		string[] lines = csvFile.text.Replace("\r\n", "\n").Split('\n');

		// For each line
		foreach (string line in lines)
		{
			string[] columns = line.Split('\t');

			// The key is the first column
			string key = columns[0];

			// If the key exists
			if (!key.Equals(string.Empty))
			{
				// If we have enough columns
				if (languageColumn < columns.Length)
				{
					// Add the localized text
					string text = columns[languageColumn].Replace("\\n", "\n").Replace("\\t", "\t");
					// Add throws on a repeated key, so every key in the resource must be unique;
					// lines too short for the current language are skipped, not stored as empty.
					m_Texts.Add(key, text);
					m_LocKeysOrder.Add(key);
				}
			}
		}
	}

	public Font						GetFont(Font fontReference)
	{
		foreach (LocalizedFont localizedFont in m_Fonts)
		{
			if (localizedFont.FontReference == fontReference)
				return localizedFont.GetFont(Language);
		}

		return fontReference;
	}

	/// <summary>
	/// The first entry of m_Fonts serves as the default font.
	/// </summary>
	public Font						GetDefaultFont()
	{
		if (m_Fonts.Length > 0)
			return m_Fonts[0].GetFont(LanguageCode.ENGLISH_DEFAULT);

		return null;
	}

	public float					GetFontSizeScaler(Font fontReference)
	{
		foreach (LocalizedFont localizedFont in m_Fonts)
		{
			if (localizedFont.FontReference == fontReference)
				return localizedFont.GetFontSizeScaler(Language);
		}

		return 1;
	}

	public FontAndSizeScaler		GetFontAndSizeScaler(Font fontReference)
	{
		foreach (LocalizedFont localizedFont in m_Fonts)
		{
			if (localizedFont.FontReference == fontReference)
				return localizedFont.GetFontAndSizeScaler(Language);
		}

		// Fonts not listed in m_Fonts are kept unchanged at scale 1.
		return new FontAndSizeScaler(fontReference, 1);
	}

	// Use this function to get a localized string
	public static string			GetString(string locId)
	{
		// Missing or empty texts show as the id in angle brackets, e.g. "<MENU_PLAY>", so gaps are
		// visible on screen.
		return m_Texts.ContainsKey(locId) && !string.IsNullOrEmpty(m_Texts[locId]) ? m_Texts[locId] : string.Format("<{0}>", locId);
	}

	public static IList<KeyValuePair<string, string>> GetLocalizationsListByPrefix(string locIDPrefix)
	{
		// IndexOf makes this scan the order list once per match, so cost grows with matches times
		// keys.
		return m_Texts.Where(arg => arg.Key.StartsWith(locIDPrefix)).OrderBy(arg => m_LocKeysOrder.IndexOf(arg.Key)).ToList();
	}
}


// This structure is used to encapsulate a localized string in an structure. Use this on member variables that are used for a localized text, and use it like a string.
[Serializable]
public struct LocalizedString
{
	public LocalizedString(string id)
	{
		m_Id = id;
	}

	/// <summary>
	/// Each conversion looks the text up again, so the result follows the current language.
	/// </summary>
	public static implicit operator string(LocalizedString locaString)
	{
		return LocalizationManager.GetString(locaString.m_Id);
	}

	[SerializeField]
	[Tooltip("The string id, as defined in the localization kit.")]
	string	m_Id;

}
