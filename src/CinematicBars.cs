using System.Collections;
using UnityEngine;

/// <summary>
/// Cinematic bars.
/// </summary>

[RequireComponent(typeof(Animation))]
public class CinematicBars : MonoBehaviour
{
    private Animation m_Animation;
    
    public GameObject SkipCinematicButton;

    private bool m_IsCinematicsPlaying = true;


    private void Awake()
    {
        m_Animation = GetComponent<Animation>();
        // Playing the end animation on Awake leaves the bars hidden. IsCinematicsPlaying stays
        // true until that clip's length has passed.
        EndCinematics();
    }

    /// <summary>
    /// Init and launch the animation.
    /// </summary>
    public void BeginCinematics()
    {
        // Make sure that the cinematic bars are activated.
        this.gameObject.SetActive(true);
        
        SkipCinematicButton.SetActive(true);

        AnimationState animationState = m_Animation["Cinematics"];
        // The clip plays backward from its end to show the bars. EndCinematics plays it forward to
        // hide them.
        animationState.speed = -1.0f;
        animationState.time = animationState.length;

        StopAllCoroutines();
        m_IsCinematicsPlaying = true;

        m_Animation.Play();
    }
    
    /// <summary>
    /// Init and reverse the animation.
    /// </summary>
    public void EndCinematics()
    {
        SkipCinematicButton.SetActive(false);

        AnimationState animationState = m_Animation["Cinematics"];
        animationState.speed = 1.0f;
        m_Animation.Play();

        // The flag stays true for the full clip length after the bars start hiding.
        StartCoroutine(UnsetPlayingFlag(animationState.length));
    }

    IEnumerator UnsetPlayingFlag(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        m_IsCinematicsPlaying = false;
    }

    /// <summary>
    /// Is a cinematic playing ?
    /// </summary>
    public bool IsCinematicsPlaying
    {
        get
        {
            return m_IsCinematicsPlaying;
        }
    }
}
