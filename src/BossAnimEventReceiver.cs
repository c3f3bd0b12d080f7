/*
 * Passes animation sound and footstep events on to an AnimEventSoundPlayer found on this object or
 * a parent.
 */
using UnityEngine;

public class BossAnimEventReceiver : MonoBehaviour
{
    private AnimEventSoundPlayer m_SoundPlayer;
    
    void Awake ()
    {
        m_SoundPlayer = transform.GetComponentInParent<AnimEventSoundPlayer>();
    }

    void OnPlaySound(string soundId)
    {
        m_SoundPlayer.OnPlaySound(soundId);
    }

    void OnStepSound()
    {
        m_SoundPlayer.OnStepSound();
    }
}
