/*
 * Switches between named sub-pages, turning on only the page whose ID matches and setting a
 * localized title. Each switch sends OnMenuExit to the old page and then OnMenuEnter to the new
 * one. Cancel and GoBack send top-level pages back to the home scene and settings sub-pages back
 * to the settings page.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class GameMenus : MonoBehaviour
{
    [Serializable]
    struct Page
    {
        public string PageID;
        public GameObject Target;
    }
    string m_CurrentPageID;
    [SerializeField]
    [Tooltip("Map of sub pages")]
    List<Page> m_Pages;
    [Tooltip("Title label"), SerializeField]
    Text m_TitleLabel;

    public void GoBack()
    {
        // Any other ID, including null, matches no case and does nothing.
        switch(m_CurrentPageID)
        {
            case "settings":
            case "contact":
            case "memories":
            case "outfits":
                SendMenuExitMsg();
                // With the ID cleared, a later exit message finds no page and sends nothing.
                m_CurrentPageID = null;
                MonoSingleton<Launcher>.Instance.OpenScene("HomePage", true, false);
                break;
            case "settings_language":
            case "settings_reset":
            case "settings_legal":
            case "settings_credits":
                OpenPage("settings");
                break;
        }
    }
    void Update()
    {
        if(Input.GetButtonUp("Cancel"))
        {
            GoBack();
        }
    }
    public void OpenPage(string pageID)
    {
        // The exit message must go out while m_CurrentPageID still holds the old page.
        SendMenuExitMsg();
        m_CurrentPageID = pageID;
        // The key capitalizes the first letter, so "settings" becomes "UI_Settings".
        m_TitleLabel.text = LocalizationManager.GetString("UI_"+pageID.Substring(0,1).ToUpper()+pageID.Substring(1));
        foreach(Page page in m_Pages)
        {
            page.Target.SetActive(page.PageID == pageID);
        }
        SendMenuEnterMsg();
    }
    public void OpenHyperlink(string url)
    {
        Application.OpenURL(url);
    }
    public void RateUs()
    {
        RateUsHelper.RateUs();
    }

    // Standard event used by the child Gameobject
    private void SendMenuEnterMsg()
    {
        // Find returns a default Page with a null Target when no ID matches, and the null check
        // covers that case.
        Page page = m_Pages.Find(arg => arg.PageID.Equals(m_CurrentPageID));
        if(page.Target != null)
        {
            page.Target.SendMessage("OnMenuEnter", SendMessageOptions.DontRequireReceiver);
        }
    }
    private void SendMenuExitMsg()
    {
        Page page = m_Pages.Find(arg => arg.PageID.Equals(m_CurrentPageID));
        if(page.Target != null)
        {
            page.Target.SendMessage("OnMenuExit", SendMessageOptions.DontRequireReceiver);
        }
    }
}
