/*
 * Rating prompt: on start it hides the HUD use-icon canvas, locks gameplay input with this
 * component as caller and re-enables sound. Every button ends in ContinueAfterClick, which undoes
 * those steps, hides the prompt and resumes the timeline.
 */
using UnityEngine;

public class RateUs : MonoBehaviour {

	// Use this for initialization
	protected void Start ()
	{
		MonoSingleton<HUD>.Instance.Hide("useIconCanvas");
		MonoSingleton<InputManager>.Instance.SetGameplayInputLockByCaller(this, true);

		MonoSingleton < SoundManager>.Instance.ReenableSoundForRateUs();
	}

	protected void ContinueAfterClick()
	{
		MonoSingleton<InputManager>.Instance.SetGameplayInputLockByCaller(this, false);

		MonoSingleton < SoundManager>.Instance.RedisableSoundAfterRateUs();
		gameObject.SetActive(false);
		MonoSingleton<TimelineManager>.Instance.ContinueAfterRateUs();
	}

    public void NotNow() 
	{
        ContinueAfterClick();
	}

    public void Never() 
	{
		// Never stores 2 and Rate stores 1 under the shared key, saved straight away.
		PlayerPrefs.SetInt(RateUsHelper.PREF_KEY_RATEDORNEVER, 2);
		PlayerPrefs.Save();

		ContinueAfterClick();
	}

    public void Rate()
    {
        RateUsHelper.RateUs();

		PlayerPrefs.SetInt(RateUsHelper.PREF_KEY_RATEDORNEVER, 1);
        PlayerPrefs.Save();

        ContinueAfterClick();
    }
}
