/*
 * Ends the current section when the sibling EventListener fires. If the flag is true, it completes
 * the section through the level controller; if false, it restarts the section after the curtain
 * fade.
 */
using UnityEngine;

public class LevelSectionEnder : MonoBehaviour
{
	[Tooltip("True to end the level like we walked on the exit tile, false to lose the level.")]
	[SerializeField]
	private bool m_WillWin = false;

    private void Awake()
    {
        EventListener listener = GetComponent<EventListener>();
        // Without an EventListener on this object, EndLevelSection runs only when it is called
        // directly.
        if (listener != null)
        {
            listener.Register(EndLevelSection);
        }
    }

    public void EndLevelSection()
	{
		if (m_WillWin) // VICTORY
		{
			MonoSingleton<LevelController>.Instance.CompleteCurrentSection();
		}
		else // DEFEAT
		{
			MonoSingleton<LevelController>.Instance.RestartCurrentSectionAfterCurtainFadeIn();
		}
	}
}
