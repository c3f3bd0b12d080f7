using UnityEngine;

/// <summary>
/// Sits on TimelineManager's object and tells whether a level scene was started on its own (from
/// the editor or the host's command line), without the boot scene's Launcher: there is then no
/// timeline level list and progress is not saved.
/// </summary>
public class GameManager : MonoSingleton<GameManager>
{
	/********************* Getters & Setters *********************/

	public bool IsInStandaloneLevelTestMode
	{
		get { return MonoSingleton<Launcher>.Instance == null; }
	}
}
