using UnityEngine;
using UnityEngine.UI;

// ==============================================================
// This script must be placed on a TEXT Component !
// After entering your Ids in the TEXT, this script will load your string and place it in the TEXT.
// ==============================================================

[RequireComponent(typeof (Text))]
public class UITextLocalizer : MonoBehaviour 
{

	private string		m_LocID;
	private Font		m_Font;
	private int			m_FontSize = 1;

	void Awake ()
	{
		Text textComponent = GetComponent<Text>();
		if (textComponent == null)
			return;
		
		// The text typed in the editor is taken as the id, so this must run before anything
		// overwrites the label.
		m_LocID = textComponent.text;
		m_Font = textComponent.font;
		// Keeps the authored size so scaling always starts from it and never compounds across
		// enables.
		m_FontSize = textComponent.fontSize;
	}

	void OnEnable()
	{
		Text textComponent = GetComponent<Text>();
		if (textComponent == null)
			return;

		textComponent.text = LocalizationManager.GetString(m_LocID);
		LocalizationManager.FontAndSizeScaler fontAndSizeScaler = LocalizationManager.Instance.GetFontAndSizeScaler (m_Font);
		textComponent.font = fontAndSizeScaler.Font;
		// The scale is applied to the authored size and truncated, e.g. 1.15 * 30 gives 34.
		textComponent.fontSize = (int)(fontAndSizeScaler.SizeScaler * m_FontSize);
	}
	
}
