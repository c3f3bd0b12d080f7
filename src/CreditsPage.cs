/*
 * Fills the credits label from localized entries whose keys share a prefix, read in heading and
 * body pairs, then scrolls it upward each frame. Once the content passes the label height plus the
 * viewport height, it returns to the previous menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class CreditsPage : MonoBehaviour {
    [Tooltip("The main label"), SerializeField]
    Text m_Label;
    [SerializeField, Tooltip("The pattern to pass to string.Format() when seeding the label")]
    string m_LabelTextFormatPattern = "<size=80><b>{0}</b></size>\n{1}\n\n";
    [Tooltip("The ScrollRect component"),SerializeField]
    ScrollRect m_ScrollRect;
    [SerializeField,Tooltip("Speed of the auto-scroll")]
    float m_AutoscrollSpeed = 200f; // pixel per seconds

    float m_MaxContentY = -1;

    private void OnEnable(){
        StartCoroutine(Init());
    }
    IEnumerator Init(){
        string fullText = string.Empty;
        IList<KeyValuePair<string,string>> localizations = LocalizationManager.GetLocalizationsListByPrefix("CRD_");
        // Entry i is the heading and i+1 the body, so four entries give two blocks.
        for(int i = 0; i < localizations.Count; i += 2){
            fullText += string.Format(m_LabelTextFormatPattern, localizations[i].Value, localizations[i+1].Value);
        }
        m_Label.text = fullText.TrimEnd('\n');
        m_ScrollRect.content.localPosition = Vector3.zero;
        // Waits one frame so the layout can size the label before its height is read.
        yield return null;
        m_MaxContentY = m_Label.rectTransform.rect.size.y + m_ScrollRect.viewport.rect.size.y;
    }

    private void LateUpdate(){
        RectTransform content = m_ScrollRect.content;
        content.localPosition += new Vector3(0, m_AutoscrollSpeed * Time.deltaTime);
        // -1 means Init has not measured yet, so scrolling runs with no end check until then.
        if(m_MaxContentY != -1){
            if(m_ScrollRect.content.localPosition.y > m_MaxContentY){
                GameMenus.FindObjectOfType<GameMenus>().GoBack();
            }
        }
    }
}
