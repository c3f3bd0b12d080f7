/*
 * Treats the version label's authored text as a localization key, then appends the full version
 * string on wake.
 */
using UnityEngine;
using UnityEngine.UI;

public class CommunicationPage : MonoBehaviour {
    [Tooltip("Text field for the version number"), SerializeField]
    Text m_VersionTextLabel;

    private void Awake(){
        m_VersionTextLabel.text = LocalizationManager.GetString( m_VersionTextLabel.text ) + VersionHelper.GetFullVersionString();
    }
}
