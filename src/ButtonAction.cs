using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fabric;

/// <summary>
/// Class ButtonAction. Make a button quickly access for an object in the scene
/// </summary>
public class ButtonAction : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Name of the method to call on the object on which this button is attached.
    /// </summary>
    [SerializeField]
    [Tooltip("Name of the method to call on the object on which this button is attached.")]
    string m_MethodToCall;

    /// <summary>
    /// Return a delegate to the method named by the m_MethodToCall value on the given behavior.
    /// </summary>
    /// <returns>UnityAction calling the method, or null if no method name is set</returns>
    public UnityEngine.Events.UnityAction GetMethodToCallOnObject(MonoBehaviour behavior)
    {
        // The named method is bound on the given behaviour's instance. It must take no parameters
        // and return void, or CreateDelegate throws.
        if ( m_MethodToCall != null && m_MethodToCall != string.Empty )
        {
            return System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), behavior, m_MethodToCall) as UnityEngine.Events.UnityAction;
        }
        else
        {
            return null;
        }
    }

    public void OnClickCallLion()
    {
        var lion = PlayerController.OptionnalInstance;
        // The HUD changes only when the command succeeds.
        if (lion.CommandTeleportCompanion())
        {
            MonoSingleton<HUD>.Instance.Hide("call");
        }
    }

    public void OnClickLionWait()
    {
        var lion = PlayerController.OptionnalInstance;
        if (lion.CommandAskCompanionToWait())
        {
            MonoSingleton<HUD>.Instance.Hide("wait");
            // Once the companion waits, the wait button is swapped for the call button.
            MonoSingleton<HUD>.Instance.Show("call");
        }
    }

    public void OnClickSkipCutscene()
    {
        Singleton<AnalyticsManager>.Instance.LogCinematicSkip(true);
        UnityEngine.Object.FindObjectOfType<CinematicManager>().StopAllCinematics();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // The flag is set on pointer down, before any click handler runs.
        UseIconButton.HasAnIconBeenUsedThisTurn = true;
    }
}
