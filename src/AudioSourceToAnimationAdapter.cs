/*
 * Plays the sibling AudioSource once each time the serialized bool changes from false to true
 * between Updates; staying true does not replay it.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AudioSourceToAnimationAdapter : MonoBehaviour
{
    [Tooltip("When this value toggles to TRUE, AudioSourceToAnimation will call AudioSource.Play()")]
    [SerializeField]
    private bool m_WillPlaySound;
    private bool m_CachedWillPlaySound;

    protected virtual void Update()
    {
        if (m_WillPlaySound && !m_CachedWillPlaySound)
        {
            GetComponent<AudioSource>().Play();
        }
        m_CachedWillPlaySound = m_WillPlaySound;
    }
}
